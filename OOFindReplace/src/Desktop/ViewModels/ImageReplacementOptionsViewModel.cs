/*
 * Edits how one extracted image will be replaced, bound to a view through change notifications and
 * relay commands: four mutually exclusive sizing modes, a scale percentage and a remove-cropping
 * flag. SetImageInfo attaches an ImageInfo and copies its settings into the fields while a loading
 * flag suppresses saving. After that, each effective change writes the settings back to that
 * ImageInfo. It also starts a background task that waits its turn on a semaphore, pauses 500 ms,
 * reloads the app state from AppStateService, patches the image with the matching Id and saves it,
 * retrying on locked files. SaveChangesAndReturn copies the settings once more and navigates back
 * one page.
 */
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace OOFindReplace.Desktop.ViewModels;

public partial class ImageReplacementOptionsViewModel : ObservableObject, IDisposable
{
    private ImageInfo? _imageInfo;
    /// <summary>
    /// True only while LoadImageSettings copies values in, so the property setters it triggers
    /// neither write back nor schedule a save.
    /// </summary>
    private bool _isLoading;
    private readonly AppStateService _appStateService;
    /// <summary>
    /// Replaced on every debounced save; Dispose cancels the latest one.
    /// </summary>
    private CancellationTokenSource? _saveCancellationTokenSource;
    /// <summary>
    /// Initial count and maximum of one, so only one debounced save runs at a time and later ones
    /// queue behind it.
    /// </summary>
    private readonly SemaphoreSlim _saveSemaphore = new SemaphoreSlim(1, 1);
    private bool _maintainOriginalWidth;
    private bool _maintainOriginalHeight;
    /// <summary>
    /// Until SetImageInfo is called the view shows this mode as selected, while the other three
    /// flags start false.
    /// </summary>
    private bool _maintainOriginalDimensions = true; // Default true
    private bool _recalculateBasedOnDpi;
    /// <summary>
    /// The toolkit generates a RemoveCropping property from this field and calls
    /// OnRemoveCroppingChanged when its value changes.
    /// </summary>
    [ObservableProperty]
private bool removeCropping;
    private int _scalePercentage;

    public ImageReplacementOptionsViewModel(AppStateService appStateService)
    {
        _appStateService = appStateService;
    }

    public bool MaintainOriginalDimensions 
    { 
        get => _maintainOriginalDimensions;
        set
        {
            // Only turning the flag on clears the other three and saves; setting it to false just
            // notifies, leaves the stored mode untouched, and can leave all four flags false.
            if (SetProperty(ref _maintainOriginalDimensions, value) && value)
            {
                _maintainOriginalWidth = false;
                _maintainOriginalHeight = false;
                _recalculateBasedOnDpi = false;
                OnPropertyChanged(nameof(MaintainOriginalWidth));
                OnPropertyChanged(nameof(MaintainOriginalHeight));
                OnPropertyChanged(nameof(RecalculateBasedOnDpi));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }
    public bool MaintainOriginalWidth 
    { 
        get => _maintainOriginalWidth;
        set
        {
            // Same pattern as MaintainOriginalDimensions: the other modes' backing fields are
            // written directly, not through their setters, so this block saves once rather than
            // several times.
            if (SetProperty(ref _maintainOriginalWidth, value) && value)
            {
                _maintainOriginalDimensions = false;
                _maintainOriginalHeight = false;
                _recalculateBasedOnDpi = false;
                OnPropertyChanged(nameof(MaintainOriginalDimensions));
                OnPropertyChanged(nameof(MaintainOriginalHeight));
                OnPropertyChanged(nameof(RecalculateBasedOnDpi));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }
    public bool MaintainOriginalHeight 
    { 
        get => _maintainOriginalHeight;
        set
        {
            if (SetProperty(ref _maintainOriginalHeight, value) && value)
            {
                _maintainOriginalDimensions = false;
                _maintainOriginalWidth = false;
                _recalculateBasedOnDpi = false;
                OnPropertyChanged(nameof(MaintainOriginalDimensions));
                OnPropertyChanged(nameof(MaintainOriginalWidth));
                OnPropertyChanged(nameof(RecalculateBasedOnDpi));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }
    public bool RecalculateBasedOnDpi 
    { 
        get => _recalculateBasedOnDpi;
        set
        {
            if (SetProperty(ref _recalculateBasedOnDpi, value) && value)
            {
                _maintainOriginalDimensions = false;
                _maintainOriginalWidth = false;
                _maintainOriginalHeight = false;
                OnPropertyChanged(nameof(MaintainOriginalDimensions));
                OnPropertyChanged(nameof(MaintainOriginalWidth));
                OnPropertyChanged(nameof(MaintainOriginalHeight));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }
    
    public int ScalePercentage
    {
        get => _scalePercentage;
        set
        {
            // Any actual change also notifies ScalePercentageValue, because both properties read
            // the same field.
            if (SetProperty(ref _scalePercentage, value))
            {
                OnPropertyChanged(nameof(ScalePercentageValue));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }

    /// <summary>
    /// Double-typed view of the same backing field as ScalePercentage.
    /// </summary>
    public double ScalePercentageValue
    {
        get => _scalePercentage;
        set
        {
            // Math.Round uses banker's rounding by default: 72.6 becomes 73, 50.5 becomes 50 and
            // 51.5 becomes 52.
            int intValue = (int)Math.Round(value);
            // Raises the change under the name ScalePercentage, so the next line raises it for
            // this property too; an unchanged rounded value, such as 72.6 when the field is
            // already 73, does nothing.
            if (SetProperty(ref _scalePercentage, intValue, nameof(ScalePercentage)))
            {
                OnPropertyChanged(nameof(ScalePercentageValue));
                if (!_isLoading) SaveSettingsToImageInfo();
            }
        }
    }

    /// <summary>
    /// Called by the generated setter only when RemoveCropping actually changes.
    /// </summary>
    partial void OnRemoveCroppingChanged(bool value)
    {
        if (!_isLoading) SaveSettingsToImageInfo();
    }

    /// <summary>
    /// Throws on null; each call replaces the attached image and reloads every option from it.
    /// </summary>
    public void SetImageInfo(ImageInfo imageInfo)
    {
        if (imageInfo == null) throw new ArgumentNullException(nameof(imageInfo));
        _imageInfo = imageInfo;
        LoadImageSettings();
    }

    private void LoadImageSettings()
    {
        if (_imageInfo == null)
            return;

        // Set before any assignment so the ScalePercentage and RemoveCropping setters below skip
        // SaveSettingsToImageInfo; the finally block clears it even if something throws.
        _isLoading = true;
        try
        {
            // Set the replacement mode flags from ImageInfo
            _maintainOriginalDimensions = _imageInfo.ReplacementMode == ImageReplacementMode.MaintainOriginalDimensions;
            _maintainOriginalWidth = _imageInfo.ReplacementMode == ImageReplacementMode.MaintainOriginalWidth;
            _maintainOriginalHeight = _imageInfo.ReplacementMode == ImageReplacementMode.MaintainOriginalHeight;
            // If ReplacementMode matches none of the four modes, all four flags end up false.
            _recalculateBasedOnDpi = _imageInfo.ReplacementMode == ImageReplacementMode.RecalculateBasedOnDpi;
            
            // Notify UI of property changes
            OnPropertyChanged(nameof(MaintainOriginalDimensions));
            OnPropertyChanged(nameof(MaintainOriginalWidth));
            OnPropertyChanged(nameof(MaintainOriginalHeight));
            OnPropertyChanged(nameof(RecalculateBasedOnDpi));
            
            // Set scale and cropping options
            ScalePercentage = _imageInfo.ScalePercentage;
            RemoveCropping = _imageInfo.RemoveCropping;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Copies the current options into the attached ImageInfo and then schedules the persisted
    /// save; with no image attached it does nothing.
    /// </summary>
    private void SaveSettingsToImageInfo()
    {
        if (_imageInfo == null)
            return;

        // Update the replacement mode based on the selected option
        if (_maintainOriginalDimensions)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalDimensions;
        }
        else if (_maintainOriginalWidth)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalWidth;
        }
        else if (_maintainOriginalHeight)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalHeight;
        }
        else if (_recalculateBasedOnDpi)
        {
            // With all four flags false, no branch runs and ReplacementMode keeps its previous
            // value.
            _imageInfo.ReplacementMode = ImageReplacementMode.RecalculateBasedOnDpi;
        }

        // Update scale percentage
        _imageInfo.ScalePercentage = ScalePercentage;

        // Update cropping option
        _imageInfo.RemoveCropping = RemoveCropping;

        // Save these options with debouncing to prevent race conditions
        _ = Task.Run(async () =>
        {
            // Fire-and-forget on the thread pool: the setter returns at once and never observes
            // the save or its errors.
            await SaveToAppStateWithDebounceAsync();
        });
    }
    
    /// <summary>
    /// Each call waits for the semaphore, so calls run one after another; each then replaces the
    /// token source, waits 500 ms and, unless the token was cancelled, writes the image's options
    /// to the app state. Cancellation and any other exception end the call quietly, and the finally
    /// block always releases the semaphore.
    /// </summary>
    private async Task SaveToAppStateWithDebounceAsync()
    {
        await _saveSemaphore.WaitAsync();
        
        try
        {
            // Cancel any previous save attempts
            _saveCancellationTokenSource?.Cancel();
            // Dispose cancels this source, which ends a pending delay with
            // OperationCanceledException.
            _saveCancellationTokenSource = new CancellationTokenSource();
            
            // Wait a short period to batch multiple changes
            await Task.Delay(500, _saveCancellationTokenSource.Token);
            
            // Only proceed if this task wasn't canceled
            if (!_saveCancellationTokenSource.Token.IsCancellationRequested)
            {
                await SaveToAppStateAsync();
            }
        }
        catch (OperationCanceledException)
        {
            // This is expected when debouncing - ignore
        }
        catch (Exception)
        {
        }
        finally
        {
            _saveSemaphore.Release();
        }
    }

    /// <summary>
    /// Reloads the whole app state rather than keeping a copy, patches only the image whose Id
    /// matches the attached ImageInfo, and saves it back. If the state, its image list or the
    /// matching image is missing, nothing is saved and the loop ends as if it had succeeded.
    /// </summary>
    private async Task SaveToAppStateAsync()
    {
        int retryCount = 0;
        const int maxRetries = 3;

        while (retryCount < maxRetries)
        {
            try
            {
                // Add delay for retries
                if (retryCount > 0)
                {
                    // Backoff doubles each time: the second attempt waits 100 ms and the third 200
                    // ms, while the first attempt has no delay.
                    await Task.Delay(100 * (int)Math.Pow(2, retryCount - 1));
                }
                
                var appState = await _appStateService.LoadStateAsync();
                if (appState?.ImageExtractionState?.ExtractedImages != null)
                {
                    // Find and update the image in the app state
                    var imageToUpdate = appState.ImageExtractionState.ExtractedImages
                        .FirstOrDefault(img => img.Id == _imageInfo.Id);
                    
                    if (imageToUpdate != null)
                    {
                        imageToUpdate.ReplacementMode = _imageInfo.ReplacementMode;
                        imageToUpdate.ScalePercentage = _imageInfo.ScalePercentage;
                        imageToUpdate.RemoveCropping = _imageInfo.RemoveCropping;
                        await _appStateService.SaveStateAsync(appState);
                    }
                }
                break; // Success, exit retry loop
            }
            catch (IOException ioEx) when (ioEx.Message.Contains("being used by another process"))
            {
                // File locked, retry with exponential backoff
                retryCount++;
                // Only locked-file IOExceptions, recognised by their message text, are retried;
                // with maxRetries 3 there are at most three attempts, after which the new options
                // remain only in the in-memory ImageInfo.
                if (retryCount >= maxRetries)
                {
                    break;
                }
            }
            catch (Exception)
            {
                // Any other exception ends the loop without a retry.
                break;
            }
        }
    }

    /// <summary>
    /// Setting this flag true first clears the other three, so the false assignments that follow
    /// change nothing; one save happens, and only if the flag was off before.
    /// </summary>
    [RelayCommand]
    private void SelectMaintainOriginalDimensions()
    {
        MaintainOriginalDimensions = true;
        MaintainOriginalWidth = false;
        MaintainOriginalHeight = false;
        RecalculateBasedOnDpi = false;
    }

    /// <summary>
    /// Dimensions = false only notifies; Width = true then clears the rest and saves. Starting with
    /// Dimensions selected, this schedules exactly one save.
    /// </summary>
    [RelayCommand]
    private void SelectMaintainOriginalWidth()
    {
        MaintainOriginalDimensions = false;
        MaintainOriginalWidth = true;
        MaintainOriginalHeight = false;
        RecalculateBasedOnDpi = false;
    }

    [RelayCommand]
    private void SelectMaintainOriginalHeight()
    {
        MaintainOriginalDimensions = false;
        MaintainOriginalWidth = false;
        MaintainOriginalHeight = true;
        RecalculateBasedOnDpi = false;
    }

    [RelayCommand]
    private void SelectRecalculateBasedOnDpi()
    {
        MaintainOriginalDimensions = false;
        MaintainOriginalWidth = false;
        MaintainOriginalHeight = false;
        RecalculateBasedOnDpi = true;
    }

    /// <summary>
    /// Goes through the generated property, so the change triggers OnRemoveCroppingChanged and a
    /// save.
    /// </summary>
    [RelayCommand]
    private void ToggleRemoveCropping()
    {
        RemoveCropping = !RemoveCropping;
    }

    /// <summary>
    /// Writes the same options into ImageInfo synchronously without scheduling an app-state save,
    /// then goes back one page through Shell navigation with the relative route "..".
    /// </summary>
    [RelayCommand]
    private async Task SaveChangesAndReturn()
    {
        if (_imageInfo == null)
        {
            return;
        }

        // Update the replacement mode based on the selected option
        if (_maintainOriginalDimensions)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalDimensions;
        }
        else if (_maintainOriginalWidth)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalWidth;
        }
        else if (_maintainOriginalHeight)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.MaintainOriginalHeight;
        }
        else if (_recalculateBasedOnDpi)
        {
            _imageInfo.ReplacementMode = ImageReplacementMode.RecalculateBasedOnDpi;
        }
        
        // Update scale percentage
        _imageInfo.ScalePercentage = ScalePercentage;

        // Update cropping option
        _imageInfo.RemoveCropping = RemoveCropping;

        // Just navigate back - changes are already saved to ImageInfo
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>
    /// Cancels a pending 500 ms wait of the latest debounced save, then disposes the token source
    /// and the semaphore.
    /// </summary>
    public void Dispose()
    {
        _saveCancellationTokenSource?.Cancel();
        _saveCancellationTokenSource?.Dispose();
        _saveSemaphore?.Dispose();
    }
}
