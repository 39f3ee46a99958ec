/*
 * Describes one image found in documents: its bytes, thumbnail, size, the documents that contain
 * it, and the operation chosen for it with replacement options. Setters of operation, replacement
 * data, text, fill mode and selection raise PropertyChanged, and OperationType and
 * ReplacementImageData also notify the computed display properties that read them.
 * ToProcessorImage converts it to the library's image type by a JSON round trip.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OOFindReplace.Desktop.Models;

public class ImageInfo : INotifyPropertyChanged
{
    private bool _isSelected;
    private ImageOperationType _operationType;
    private byte[]? _replacementImageData;
    private string? _replacementText;
    private bool _isFillMode;
    private const int MaxDisplayedDocuments = 5;

    /// <summary>
    /// Each new instance gets a fresh GUID string; deserialization may overwrite it with the stored
    /// one.
    /// </summary>
    [JsonInclude] public string Id { get; set; } = Guid.NewGuid().ToString();
    [JsonInclude] public string FileName { get; set; }
    [JsonInclude] public string Extension { get; set; }
    [JsonInclude] public byte[] OriginalImageData { get; set; }
    [JsonInclude] public byte[] ThumbnailImageData { get; set; }
    [JsonInclude] public int Width { get; set; }
    [JsonInclude] public int Height { get; set; }
    [JsonInclude] public int ReplacementWidth { get; set; }
    [JsonInclude] public int ReplacementHeight { get; set; }
    [JsonInclude] public int OriginalFrameWidth { get; set; }
    [JsonInclude] public int OriginalFrameHeight { get; set; }
    [JsonInclude] public ImageReplacementMode ReplacementMode { get; set; }
    [JsonInclude] public int ScalePercentage { get; set; }
    [JsonInclude] public bool RemoveCropping { get; set; }
    [JsonInclude] public List<string> DocumentPaths { get; set; } = new();
    [JsonInclude] public DateTime ExtractedAt { get; set; } = DateTime.Now;

    /// <summary>
    /// Recounted from DocumentPaths on each read, with no change notification.
    /// </summary>
    public int DocumentCount => DocumentPaths.Count;

    /// <summary>
    /// Shows at most five file names; e.g. seven paths give the first five names followed by "+2
    /// more".
    /// </summary>
    public string DocumentNames
    {
        get
        {
            var names = DocumentPaths.Select(p => Path.GetFileName(p)).ToList();
            if (names.Count <= MaxDisplayedDocuments)
                return string.Join(", ", names);

            var visible = string.Join(", ", names.Take(MaxDisplayedDocuments));
            var remaining = names.Count - MaxDisplayedDocuments;
            return $"{visible} +{remaining} more";
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    [JsonInclude]
    public ImageOperationType OperationType
    {
        get => _operationType;
        set
        {
            // BackgroundColor, DisplayImageData, ShowResetButton and ShowOptionsButton all read
            // OperationType, so each is notified by hand.
            _operationType = value;
            OnPropertyChanged(nameof(OperationType));
            OnPropertyChanged(nameof(BackgroundColor));
            OnPropertyChanged(nameof(DisplayImageData));
            OnPropertyChanged(nameof(ShowResetButton));
            OnPropertyChanged(nameof(ShowOptionsButton));
        }
    }

    [JsonInclude]
    public byte[]? ReplacementImageData
    {
        get => _replacementImageData;
        set
        {
            _replacementImageData = value;
            OnPropertyChanged(nameof(ReplacementImageData));
            OnPropertyChanged(nameof(DisplayImageData));
        }
    }

    [JsonInclude]
    public string? ReplacementText
    {
        get => _replacementText;
        set
        {
            _replacementText = value;
            OnPropertyChanged(nameof(ReplacementText));
        }
    }

    [JsonInclude]
    public bool IsFillMode
    {
        get => _isFillMode;
        set
        {
            _isFillMode = value;
            OnPropertyChanged(nameof(IsFillMode));
        }
    }

    /// <summary>
    /// None and any other value leave the item transparent.
    /// </summary>
    public Color BackgroundColor => OperationType switch
    {
        ImageOperationType.ReplaceWithImage => Colors.Blue,
        ImageOperationType.ReplaceWithText => Colors.Green,
        ImageOperationType.Remove => Colors.Red,
        _ => Colors.Transparent
    };

    /// <summary>
    /// The replacement is shown only for ReplaceWithImage with data present; a ReplaceWithImage
    /// choice without data, or ReplaceWithText, still shows the thumbnail.
    /// </summary>
    public byte[] DisplayImageData =>
        OperationType == ImageOperationType.ReplaceWithImage && ReplacementImageData != null
            ? ReplacementImageData
            : ThumbnailImageData;

    /// <summary>
    /// The reset button appears for any operation other than None.
    /// </summary>
    public bool ShowResetButton => OperationType != ImageOperationType.None;

    public bool ShowOptionsButton => OperationType == ImageOperationType.ReplaceWithImage;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void Reset()
    {
        // Only the first three assignments raise notifications; the rest are plain
        // auto-properties. IsFillMode and the original image data are left as they are.
        OperationType = ImageOperationType.None;
        ReplacementImageData = null;
        ReplacementText = null;
        ReplacementMode = ImageReplacementMode.MaintainOriginalDimensions;
        ScalePercentage = 0;
        RemoveCropping = false;
        ReplacementWidth = 0;
        ReplacementHeight = 0;
    }

    /// <summary>
    /// The library's copy of this image and the operation chosen for it, for the image processors
    /// (their ImageInfo has the same stored properties).
    /// </summary>
    public DocumentProcessing.Models.ImageInfo ToProcessorImage() =>
        JsonSerializer.Deserialize<DocumentProcessing.Models.ImageInfo>(JsonSerializer.SerializeToUtf8Bytes(this))!;
}
