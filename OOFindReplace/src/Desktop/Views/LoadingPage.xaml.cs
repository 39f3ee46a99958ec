using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// Shown over the main page while Execute runs: the file being processed and the progress.
/// </summary>
public partial class LoadingPage : ContentPage
{
    public LoadingPage(MainViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    // The run ends the page; the back button does not.
    protected override bool OnBackButtonPressed() => true;
}
