using System.Runtime.CompilerServices;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views
{
    /// <summary>
    /// OptionsPage's members that need MainViewModel.
    /// </summary>
    public partial class OptionsPage : TabbedPage
    {
        /// <summary>
        /// Null when the page is built with the parameterless constructor.
        /// </summary>
        private MainViewModel? _viewModel;

        /// <summary>
        /// Chains to the parameterless constructor, so the view is built and filled before the view
        /// model is attached; bindings resolve once BindingContext is set.
        /// </summary>
        public OptionsPage(MainViewModel viewModel) : this()
        {
            _viewModel = viewModel;
            viewModel.UseSettings(Settings);
            BindingContext = viewModel;
        }

        /// <summary>
        /// The page's handlers change its own Settings; the bindings read the view model's, so the
        /// view model is given the page's settings each time they change.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Settings))
                _viewModel?.UseSettings(Settings);
        }
    }
}
