using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

public partial class ImageFindReplacePage : ContentPage
{
    private readonly ImageFindReplaceViewModel _viewModel;
    private double _originalWidth = -1;
    private double _originalHeight = -1;
    private CollectionView ImagesCollectionView;

    public ImageFindReplacePage(ImageFindReplaceViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Expand window on laptops
        var window = Microsoft.Maui.Controls.Application.Current?.MainPage?.Window;
        // The -1 sentinel is set again when the size is restored, so the size saved is always the
        // one from before this enlargement, never 1400x900.
        if (window != null && _originalWidth == -1) // -1 means not set
        {
             _originalWidth = window.Width;
             _originalHeight = window.Height;
             
             window.Width = 1400;
             window.Height = 900;
        }

        // InitializeAsync runs unless an earlier run is still busy.
        if (!_viewModel.IsBusy)
        {
             await _viewModel.InitializeAsync();
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        
        // Restore window size if we changed it
        var window = Microsoft.Maui.Controls.Application.Current?.MainPage?.Window;
        // The saved fields are reset once restored, so the next appearance enlarges the window
        // again.
        if (window != null && _originalWidth != -1 && _originalHeight != -1)
        {
            window.Width = _originalWidth;
            window.Height = _originalHeight;
            _originalWidth = _originalHeight = -1;
        }
    }

    private async void OnDocumentNamesClicked(object sender, EventArgs e)
    {
        try
        {
            if (sender is Label label && label.BindingContext is OOFindReplace.Desktop.Models.ImageInfo image)
            {
                // Each document path goes on its own line of the alert, and an empty list gives an
                // empty message.
                var docs = string.Join("\n", image.DocumentPaths);
                await DisplayAlert("Documents containing this image", docs, "OK");
            }
        }
        catch (Exception)
        {
            // Ignore alert errors
        }
    }

    private async void OnHelpClicked(object sender, EventArgs e)
    {
        try
        {
            // A new help page is built on every click and shown modally above this page.
            var helpPage = new ImageFindReplaceHelpPage();
            await Navigation.PushModalAsync(helpPage);
        }
        catch (Exception)
        {
            // Ignore navigation errors
        }
    }
}
