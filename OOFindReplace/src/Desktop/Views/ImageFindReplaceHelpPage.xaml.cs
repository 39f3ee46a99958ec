/*
 * Help page whose close button removes it from the modal navigation stack.
 */
namespace OOFindReplace.Desktop.Views;

public partial class ImageFindReplaceHelpPage : ContentPage
{
    public ImageFindReplaceHelpPage()
    {
        InitializeComponent();
    }

    private async void OnCloseClicked(object? sender, EventArgs e)
    {
        // Shown modally by ImageFindReplacePage's ❓ button.
        await Navigation.PopModalAsync();
    }
}
