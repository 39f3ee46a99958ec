using OOFindReplace.Desktop.Models;

namespace OOFindReplace.Desktop.Services;

/// <summary>
/// Hands the image chosen on the image list to the page that opens next.
/// </summary>
public static class ImageNavigationService
{
    private static ImageInfo? _selectedImage;

    public static void SetSelectedImage(ImageInfo imageInfo) => _selectedImage = imageInfo;

    public static ImageInfo? GetSelectedImage() => _selectedImage;

    public static void ClearSelectedImage() => _selectedImage = null;
}
