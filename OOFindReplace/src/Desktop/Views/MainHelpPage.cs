/*
 * Shows a help page whose close button pops the topmost modal page off the navigation stack.
 */
namespace OOFindReplace.Desktop.Views;

public partial class MainHelpPage : ContentPage
{
    public MainHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
