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
            BindingContext = viewModel;
        }
    }
}
