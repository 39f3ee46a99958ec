/*
 * Lists the distinct pictures found in the ticked documents and records what should happen to each
 * one: replaced by a picture or by text, removed, reset, filled or fitted. InitializeAsync reuses
 * the list held in memory, else the saved ImageExtractionState, else runs ExtractAsync, which
 * hashes each picture's bytes so that a picture used in several documents becomes one ImageInfo
 * listing every document. The commands change ImageInfo items in place. SaveAndCloseAsync writes
 * the extraction back into AppState, and SaveWithChangesCountAsync sends the count of changed
 * pictures to the main page through the messenger.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.Views;
using OOFindReplace.DocumentProcessing.Factory;
using ProcessingProgress = OOFindReplace.DocumentProcessing.Models.ProcessingProgress;
using TextReplacement = OOFindReplace.DocumentProcessing.Models.TextReplacement;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The pictures of the selected documents, one item per distinct picture, and the operation chosen
/// for each. The choices are kept in AppState by Save And Return and applied at Execute.
/// </summary>
public partial class ImageFindReplaceViewModel : ObservableObject
{
    /// <summary>
    /// Longest side of a list thumbnail, in pixels; ReadPicture leaves pictures whose longer side
    /// is at or under this size unscaled.
    /// </summary>
    private const int ThumbnailSize = 256;

    private readonly AppStateService _appStateService;
    private readonly DocumentProcessorFactory _processorFactory;
    private readonly IFolderPickerService _folderPickerService;
    /// <summary>
    /// The extraction on show; null until InitializeAsync first reads the saved state, and
    /// afterwards the object that SaveAndCloseAsync writes back into AppState.
    /// </summary>
    private ImageExtractionState? _extraction;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool isExtracting;

    [ObservableProperty]
    private bool isExtractingComplete;

    [ObservableProperty]
    private string progressText = string.Empty;

    [ObservableProperty]
    private double progressValue;

    [ObservableProperty]
    private ObservableCollection<ImageInfo> extractedImages = new();

    [ObservableProperty]
    private string fillButtonText = "Fill";

    [ObservableProperty]
    private string statusMessage = string.Empty;

    public ImageFindReplaceViewModel(AppStateService appStateService, DocumentProcessorFactory processorFactory,
        IFolderPickerService folderPickerService)
    {
        _appStateService = appStateService;
        _processorFactory = processorFactory;
        _folderPickerService = folderPickerService;
    }

    /// <summary>
    /// Lists the pictures of the selected files: the list already shown, with its choices, on a later
    /// appearance, else the saved extraction while none of the files changed since, else extracted
    /// again through the library's processors.
    /// </summary>
    public async Task InitializeAsync()
    {
        IsBusy = true;
        IsExtractingComplete = false;
        try
        {
            // The state is read fresh on every appearance, because the main page may have changed
            // the file ticks since the last visit.
            var state = await _appStateService.LoadStateAsync() ?? new AppState();
            var files = state.SelectedFiles.Where(f => f.IsSelected).Select(f => f.FullPath).ToList();
            // A list from an earlier appearance, with its unsaved choices, is kept while
            // NeedsReExtraction reports the ticked files unchanged. A null _extraction yields null
            // here, which is not false, so the first call carries on.
            if (_extraction?.NeedsReExtraction(files) == false)
                return;
            _extraction = state.ImageExtractionState;
            // The saved extraction is reused when it still matches. Otherwise the new list
            // replaces its images and is saved at once, so the main page's count follows the new
            // list.
            if (_extraction.NeedsReExtraction(files))
            {
                IsExtracting = true;
                _extraction.UpdateState(files, await ExtractAsync(files));
                await SaveWithChangesCountAsync(state);
            }
            ExtractedImages = new ObservableCollection<ImageInfo>(_extraction.ExtractedImages);
            StatusMessage = _extraction.ExtractionSummary;
        }
        catch (Exception ex)
        {
            // Failures from the state, the processors or the save end up only as this status line;
            // the finally block still clears the busy flags.
            StatusMessage = $"Image extraction failed: {ex.Message}";
        }
        finally
        {
            IsExtracting = false;
            IsExtractingComplete = true;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Files are handled one at a time, each on the thread pool, and progress is set to i of n
    /// before each one: with 4 files the bar shows 0, 0.25, 0.5, 0.75 and then 1.
    /// </summary>
    private async Task<List<ImageInfo>> ExtractAsync(List<string> files)
    {
        // Keyed by content, so a picture in several documents is one item listing them all.
        var images = new Dictionary<string, ImageInfo>();
        for (int i = 0; i < files.Count; i++)
        {
            var file = files[i];
            ProgressText = $"Extracting images from {Path.GetFileName(file)} ({i + 1} of {files.Count})";
            ProgressValue = (double)i / files.Count;
            var extracted = await Task.Run(async () =>
            {
                // The processor gets the file as both input and output, no overwrite, a throwaway
                // progress and no replacements; only ExtractImages is called on it.
                using var processor = _processorFactory.CreateProcessor(file, file, false, new Progress<ProcessingProgress>(), new List<TextReplacement>());
                return await processor.ExtractImages();
            });
            foreach (var picture in extracted)
            {
                // The first document to hold a given picture supplies its name, extension, size
                // and thumbnail; later hits only add their document path.
                var key = Convert.ToHexString(SHA256.HashData(picture.ImageData));
                if (!images.TryGetValue(key, out var image))
                {
                    images[key] = image = new ImageInfo
                    {
                        FileName = picture.FileName,
                        Extension = picture.Extension,
                        OriginalImageData = picture.ImageData,
                        ThumbnailImageData = ReadPicture(picture.ImageData).Thumbnail,
                        Width = picture.Width,
                        Height = picture.Height
                    };
                }
                // A document that holds the same picture twice is listed only once in
                // DocumentPaths.
                if (!image.DocumentPaths.Contains(file))
                    image.DocumentPaths.Add(file);
            }
        }
        ProgressValue = 1;
        return images.Values.ToList();
    }

    /// <summary>
    /// The picture's pixel size and a small copy for the list; the picture itself (size 0 x 0) when
    /// it can't be read.
    /// </summary>
    private static (int Width, int Height, byte[] Thumbnail) ReadPicture(byte[] data)
    {
        // Decoding goes through System.Drawing. Any exception, such as a format it cannot read,
        // falls through to the catch.
        try
        {
            using var input = new MemoryStream(data);
            using var bitmap = new System.Drawing.Bitmap(input);
            // For example, a 1024 x 512 picture gives a scale of 0.25 and a 256 x 128 thumbnail,
            // while a 200 x 100 picture gives 1.28 and is returned as it is.
            double scale = ThumbnailSize / (double)Math.Max(bitmap.Width, bitmap.Height);
            if (scale >= 1)
                return (bitmap.Width, bitmap.Height, data);
            // Each side is kept at 1 pixel or more, so a 4000 x 10 strip (scale 0.064) does not
            // round its short side down to 0.
            using var thumbnail = new System.Drawing.Bitmap(bitmap, Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
            using var output = new MemoryStream();
            // Thumbnails made here are PNG whatever the original format was; pictures returned
            // unscaled keep their own bytes.
            thumbnail.Save(output, System.Drawing.Imaging.ImageFormat.Png);
            return (bitmap.Width, bitmap.Height, output.ToArray());
        }
        catch (Exception)
        {
            return (0, 0, data);
        }
    }

    /// <summary>
    /// Copied with ToList, so the loops below can change IsSelected while walking the list; each
    /// read builds a new list.
    /// </summary>
    private IEnumerable<ImageInfo> SelectedImages => ExtractedImages.Where(i => i.IsSelected).ToList();

    /// <summary>
    /// The first window's page hosts the text prompt; when there is none, AskTextAsync returns
    /// null, just as if the prompt were cancelled.
    /// </summary>
    private static Page? CurrentPage => Application.Current?.Windows.FirstOrDefault()?.Page;

    /// <summary>
    /// Without a Shell, navigation is skipped and a completed task is returned.
    /// </summary>
    private static Task GoToAsync(string route) => Shell.Current?.GoToAsync(route) ?? Task.CompletedTask;

    /// <summary>The picture chosen in the file dialog, or null when cancelled.</summary>
    private static async Task<byte[]?> PickImageAsync()
    {
        var result = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "Choose the replacement image" });
        // A cancelled dialog gives a null result and therefore null data, which the callers treat
        // as doing nothing.
        return result == null ? null : await File.ReadAllBytesAsync(result.FullPath);
    }

    private static Task<string?> AskTextAsync() =>
        CurrentPage?.DisplayPromptAsync("Replace With Text", "Text to put in place of the image:") ?? Task.FromResult<string?>(null);

    /// <summary>
    /// Only the size is kept from ReadPicture, so an unreadable picture records 0 x 0. Setting a
    /// picture clears the text, and SetReplacementText clears the picture, so an item holds one
    /// replacement at a time.
    /// </summary>
    private static void SetReplacementImage(ImageInfo image, byte[] data)
    {
        (image.ReplacementWidth, image.ReplacementHeight, _) = ReadPicture(data);
        image.ReplacementImageData = data;
        image.ReplacementText = null;
        image.OperationType = ImageOperationType.ReplaceWithImage;
    }

    private static void SetReplacementText(ImageInfo image, string text)
    {
        image.ReplacementImageData = null;
        image.ReplacementText = text;
        image.OperationType = ImageOperationType.ReplaceWithText;
    }

    [RelayCommand]
    private async Task ShowImageDetailAsync(ImageInfo image)
    {
        // The detail page reads its item from ImageNavigationService, so the item has to be set
        // before navigating.
        ImageNavigationService.SetSelectedImage(image);
        await GoToAsync(nameof(ImageDetailPage));
    }

    [RelayCommand]
    private async Task ShowImageOptionsAsync(ImageInfo image)
    {
        ImageNavigationService.SetSelectedImage(image);
        await GoToAsync(nameof(ImageReplacementOptionsPage));
    }

    [RelayCommand]
    private async Task ReplaceImageAsync(ImageInfo image)
    {
        if (await PickImageAsync() is { } data)
            SetReplacementImage(image, data);
    }

    [RelayCommand]
    private async Task ReplaceWithTextAsync(ImageInfo image)
    {
        if (await AskTextAsync() is { } text)
            SetReplacementText(image, text);
    }

    [RelayCommand]
    private void ResetImage(ImageInfo image) => image.Reset();

    [RelayCommand]
    private void SelectAllImages()
    {
        foreach (var image in ExtractedImages)
            image.IsSelected = true;
    }

    [RelayCommand]
    private async Task ReplaceSelectedWithImageAsync()
    {
        // The selection is taken before the dialog opens; the dialog result is then applied to
        // exactly these items.
        var selected = SelectedImages;
        if (!selected.Any())
        {
            StatusMessage = "Select the images to replace first.";
            return;
        }
        if (await PickImageAsync() is not { } data)
            return;
        foreach (var image in selected)
        {
            SetReplacementImage(image, data);
            // Changed items are unticked, so the next bulk action starts from an empty selection.
            image.IsSelected = false;
        }
    }

    [RelayCommand]
    private async Task ReplaceSelectedWithTextAsync()
    {
        var selected = SelectedImages;
        if (!selected.Any())
        {
            StatusMessage = "Select the images to replace first.";
            return;
        }
        if (await AskTextAsync() is not { } text)
            return;
        foreach (var image in selected)
        {
            SetReplacementText(image, text);
            image.IsSelected = false;
        }
    }

    [RelayCommand]
    private void RemoveSelectedImages()
    {
        foreach (var image in SelectedImages)
        {
            image.Reset();
            // Reset runs before Remove is set, so it cannot undo the removal.
            image.OperationType = ImageOperationType.Remove;
            image.IsSelected = false;
        }
    }

    /// <summary>Fill or fit for the selected images, or for all when none is selected.</summary>
    [RelayCommand]
    private void ToggleFillMode()
    {
        // The button text holds the state: "Fill" means this press sets fill, and afterwards the
        // button shows "Fit". If two of five pictures are ticked, only those two change, and they
        // stay ticked.
        bool fill = FillButtonText == "Fill";
        var targets = SelectedImages.Any() ? SelectedImages : ExtractedImages;
        foreach (var image in targets)
            image.IsFillMode = fill;
        FillButtonText = fill ? "Fit" : "Fill";
    }

    [RelayCommand]
    private void ResetAllImages()
    {
        foreach (var image in ExtractedImages)
        {
            image.Reset();
            image.IsFillMode = false;
            image.IsSelected = false;
        }
        FillButtonText = "Fill";
    }

    /// <summary>Writes each listed picture, as found in the documents, into a chosen folder.</summary>
    [RelayCommand]
    private async Task ExportImagesAsync()
    {
        var folder = await _folderPickerService.PickFolderAsync();
        if (folder == null)
            return;
        try
        {
            // Names are compared ignoring case. A second photo.png is written as photo_2.png and a
            // third as photo_3.png, so names.Count equals the number of files written.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var image in ExtractedImages)
            {
                var name = image.FileName;
                for (int n = 2; !names.Add(name); n++)
                    name = $"{Path.GetFileNameWithoutExtension(image.FileName)}_{n}{Path.GetExtension(image.FileName)}";
                await File.WriteAllBytesAsync(Path.Combine(folder, name), image.OriginalImageData);
            }
            StatusMessage = $"Exported {names.Count} images to {folder}";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Export failed: {ex.Message}";
        }
    }

    /// <summary>
    /// Keeps the choices in AppState with the count of changed pictures, tells the main page, and
    /// goes back.
    /// </summary>
    [RelayCommand]
    private async Task SaveAndCloseAsync()
    {
        var state = await _appStateService.LoadStateAsync() ?? new AppState();
        // The state is reloaded so that the other pages' parts are kept; if nothing was extracted
        // yet, the saved extraction stays.
        state.ImageExtractionState = _extraction ?? state.ImageExtractionState;
        await SaveWithChangesCountAsync(state);
        await GoToAsync("..");
    }

    /// <summary>Saves the state with the count of its extraction's choices and tells the main page that count.</summary>
    private async Task SaveWithChangesCountAsync(AppState state)
    {
        // Any operation other than None counts: two replaced pictures and one removed picture give
        // 3.
        state.ImageChangesCount = state.ImageExtractionState.ExtractedImages.Count(i => i.OperationType != ImageOperationType.None);
        await _appStateService.SaveStateAsync(state);
        // MainViewModel registers for this message and copies the value into its
        // ImageChangesCount.
        WeakReferenceMessenger.Default.Send(new ImageChangesCountChangedMessage(state.ImageChangesCount));
    }
}
