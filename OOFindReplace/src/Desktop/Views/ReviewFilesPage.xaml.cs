using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// The files Execute will process; unticking one leaves it out. Bound to the main page's view model.
/// </summary>
public partial class ReviewFilesPage : ContentPage
{
    private readonly MainViewModel _viewModel;

    public ReviewFilesPage(MainViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    private async void OnSaveAndReturnClicked(object sender, EventArgs e)
    {
        await _viewModel.SaveStateAsync();
        await Shell.Current.GoToAsync("..");
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        await _viewModel.SaveStateAsync();
    }
}
