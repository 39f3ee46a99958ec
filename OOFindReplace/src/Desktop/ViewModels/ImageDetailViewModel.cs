/*
 * Holds the display state for one image's detail page: the size captions, the list of documents
 * containing the image, and the original and replacement previews. SetImageInfo must be called
 * after construction. It stores the model and calls Initialize, which fills the text properties
 * and then hands off to SetupImageDisplay for the previews and the label. The properties generated
 * by ObservableProperty raise change notifications, so bound controls update as each value is set.
 * SaveAndReturnAsync backs the generated command that leaves the page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OOFindReplace.Desktop.Models;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;

namespace OOFindReplace.Desktop.ViewModels;

public partial class ImageDetailViewModel : ObservableObject
{
    /// <summary>
    /// Stays null until SetImageInfo runs; both setup methods return early while it is null.
    /// </summary>
    private ImageInfo? _imageInfo;

    [ObservableProperty]
    private string? imageSizeText;

    [ObservableProperty]
    private string? replacementImageSizeText;

    [ObservableProperty]
    private string? documentCountText;

    [ObservableProperty]
    private List<string>? documentPaths;

    [ObservableProperty]
    private ImageSource? originalImageSource;

    [ObservableProperty]
    private ImageSource? replacementImageSource;

    [ObservableProperty]
    private bool showOriginalImage;

    [ObservableProperty]
    private bool showReplacementImage;

    [ObservableProperty]
    private string? originalImageLabel;

    public ImageDetailViewModel()
    {
        // Image data will be set after construction via SetImageInfo
    }

    /// <summary>
    /// Public entry point; calling it again replaces the model and recomputes every displayed
    /// value.
    /// </summary>
    public void SetImageInfo(ImageInfo imageInfo)
    {
        if (imageInfo == null)
        {
            throw new ArgumentNullException(nameof(imageInfo));
        }

        _imageInfo = imageInfo;
        Initialize();
    }

    private void Initialize()
    {
        try
        {
            if (_imageInfo == null)
            {
                return;
            }

            ImageSizeText = $"Original Image Size is H: {_imageInfo.Height} W: {_imageInfo.Width}";
            ReplacementImageSizeText = $"Replacement Image Size is H: {_imageInfo.ReplacementHeight} W: {_imageInfo.ReplacementWidth}";
            // Pluralises on the count, so a count of 1 gives "This image is in 1 document:" and a
            // count of 3 gives "documents:".
            DocumentCountText = $"This image is in {_imageInfo.DocumentCount} document{(_imageInfo.DocumentCount != 1 ? "s" : "")}:";
            // ToList builds a new list, and a null source becomes an empty list, so the bound list
            // is never null.
            DocumentPaths = _imageInfo.DocumentPaths?.ToList() ?? new List<string>();

            SetupImageDisplay();
        }
        catch (Exception)
        {
            // Error initializing image detail view model
        }
    }

    private void SetupImageDisplay()
    {
        try
        {
            if (_imageInfo == null)
            {
                return;
            }

            // Always show original image
            ShowOriginalImage = true;

            // Set original image source
            if (_imageInfo.OriginalImageData != null)
            {
                // The factory reads the field each time it is invoked, so every load gets a fresh
                // stream over the current bytes.
                OriginalImageSource = ImageSource.FromStream(() => new MemoryStream(_imageInfo.OriginalImageData));
            }

            // Determine what to show based on operation type
            switch (_imageInfo.OperationType)
            {
                case ImageOperationType.ReplaceWithImage:
                    // The replacement preview is shown only when replacement bytes exist, even for
                    // this operation type.
                    ShowReplacementImage = _imageInfo.ReplacementImageData != null;
                    OriginalImageLabel = "Original Image";
                    
                    if (_imageInfo.ReplacementImageData != null)
                    {
                        ReplacementImageSource = ImageSource.FromStream(() => new MemoryStream(_imageInfo.ReplacementImageData));
                    }
                    break;

                case ImageOperationType.ReplaceWithText:
                    ShowReplacementImage = false;
                    // A null ReplacementText interpolates as empty, giving quotes with nothing
                    // between them.
                    OriginalImageLabel = $"Original Image (will be replaced with text: \"{_imageInfo.ReplacementText}\")";
                    break;

                case ImageOperationType.Remove:
                    ShowReplacementImage = false;
                    OriginalImageLabel = "Original Image (will be removed)";
                    break;

                // Any other enum value falls back to a plain label with no replacement preview.
                default:
                    ShowReplacementImage = false;
                    OriginalImageLabel = "Original Image";
                    break;
            }
        }
        catch (Exception)
        {
            // Error setting up image display
        }
    }

    /// <summary>
    /// The toolkit generates SaveAndReturnCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    public async Task SaveAndReturnAsync()
    {
        try
        {
            // Return to previous page
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception)
        {
            // Error returning
        }
    }
}
