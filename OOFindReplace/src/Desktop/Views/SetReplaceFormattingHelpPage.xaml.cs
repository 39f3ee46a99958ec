/*
 * Builds the page from its XAML layout, and its close handler dismisses whichever modal page is
 * topmost.
 */
namespace OOFindReplace.Desktop.Views;

public partial class SetReplaceFormattingHelpPage : ContentPage
{
    public SetReplaceFormattingHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        // This assumes the page was pushed modally and is still on top.
        await Navigation.PopModalAsync();
    }
}
