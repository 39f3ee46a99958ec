using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views
{
    /// <summary>
    /// The additional options; each change is saved by the view model as it is made.
    /// </summary>
    public partial class AdditionalOptionsPage : ContentPage
    {
        public AdditionalOptionsPage(AdditionalOptionsViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        private async void OnCloseClicked(object? sender, EventArgs e)
        {
            if (Navigation.ModalStack.Contains(this))
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync();
        }
    }
}
