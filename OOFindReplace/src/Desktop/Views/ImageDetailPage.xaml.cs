using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// The original and replacement picture of the image chosen on ImageFindReplacePage, their sizes and
/// the documents that hold it.
/// </summary>
public partial class ImageDetailPage : ContentPage
{
    private readonly ImageDetailViewModel _viewModel;

    public ImageDetailPage(ImageDetailViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The image list hands over the image it opened this page for.
        if (ImageNavigationService.GetSelectedImage() is { } imageInfo)
            _viewModel.SetImageInfo(imageInfo);
    }
}
