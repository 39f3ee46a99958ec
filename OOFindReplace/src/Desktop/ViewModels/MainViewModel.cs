/*
 * Drives the main page: document types and folders, ticked files, output choices, and the Execute
 * run. Each choice saves its part of AppState over a freshly read copy, and LoadAsync copies the
 * saved state back. _loading mutes the change handlers during a load, and _changes lets a load
 * that a newer choice overtook give up. Execute checks the trial, saves, reads the state back and
 * hands it to RunAsync. RunAsync backs up the inputs and then, for each ticked file, runs the text
 * processor, the image processor on its output and an optional soffice PDF conversion, logging and
 * messaging every result.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.DocumentProcessing.Factory;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;
using OOFindReplace.Desktop.Views;
using ImageInfo = OOFindReplace.Desktop.Models.ImageInfo;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The main page's five steps and the Execute run. A singleton: its state lasts across navigations,
/// and everything the user chooses is kept in AppState through AppStateService, as the other pages
/// keep theirs.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Source label on every message this run adds to the log shown on the Messages tab.
    /// </summary>
    private const string Source = "Execute";

    private readonly AppStateService _appStateService;
    private readonly ITrialService _trialService;
    private readonly ILoggingService _loggingService;
    private readonly IMessagingService _messagingService;
    private readonly DocumentProcessorFactory _processorFactory;
    private readonly ImageProcessorFactory _imageProcessorFactory;
    private readonly IWatermarkService _watermarkService;
    private readonly OdfWatermarkService _odfWatermarkService;
    private readonly AppSettingsService _settingsService;
    private readonly IFolderPickerService _folderPickerService;
    /// <summary>
    /// True while LoadCoreAsync copies saved values into the properties, so their change handlers
    /// neither rescan folders nor save.
    /// </summary>
    private bool _loading;
    private readonly SemaphoreSlim _saveLock = new(1, 1);
    /// <summary>
    /// Counts the saves requested; LoadCoreAsync compares it before and after its reads to detect a
    /// change made in between.
    /// </summary>
    private int _changes;

    [ObservableProperty] private bool isOdtChecked;
    [ObservableProperty] private bool isOdsChecked;
    [ObservableProperty] private bool isOdpChecked;
    [ObservableProperty] private bool searchSubfolders;
    [ObservableProperty] private bool convertToPdf;
    /// <summary>
    /// True for a brand-new view model; LoadCoreAsync replaces it with the saved value.
    /// </summary>
    [ObservableProperty] private bool keepInputSubfolders = true;
    [ObservableProperty] private bool overwriteOriginalDocs;
    [ObservableProperty] private string destinationFolderPath = string.Empty;
    [ObservableProperty] private int findReplaceCount;
    [ObservableProperty] private int imageChangesCount;
    [ObservableProperty] private bool hasAdditionalOptions;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string progressText = string.Empty;
    [ObservableProperty] private double progressValue;
    [ObservableProperty] private AppSettings settings = new();

    public MainViewModel(AppStateService appStateService, ITrialService trialService, ILoggingService loggingService,
        IMessagingService messagingService, DocumentProcessorFactory processorFactory, ImageProcessorFactory imageProcessorFactory,
        IWatermarkService watermarkService, OdfWatermarkService odfWatermarkService, AppSettingsService settingsService,
        IFolderPickerService folderPickerService)
    {
        _appStateService = appStateService;
        _trialService = trialService;
        _loggingService = loggingService;
        _messagingService = messagingService;
        _processorFactory = processorFactory;
        _imageProcessorFactory = imageProcessorFactory;
        _watermarkService = watermarkService;
        _odfWatermarkService = odfWatermarkService;
        _settingsService = settingsService;
        _folderPickerService = folderPickerService;

        // The lambda reaches the view model through r, so it captures nothing; the weak messenger
        // does not by itself keep this view model alive.
        WeakReferenceMessenger.Default.Register<ImageChangesCountChangedMessage>(this, (r, m) => ((MainViewModel)r).ImageChangesCount = m.Value);
    }

    public ObservableCollection<string> SelectedFolders { get; } = new();
    public ObservableCollection<CustomFileInfo> SelectedFiles { get; } = new();

    public int SelectedFileCount => SelectedFiles.Count(f => f.IsSelected);
    public bool HasFiles => SelectedFiles.Count > 0;
    public bool HasTextParameters => FindReplaceCount > 0;
    public bool HasImageChanges => ImageChangesCount > 0;
    public bool HasDocumentTypes => IsOdtChecked || IsOdsChecked || IsOdpChecked;
    /// <summary>
    /// With 3 ticked files and overwrite off, a destination is needed; with overwrite on, the
    /// destination may stay empty. A count of 0 always blocks.
    /// </summary>
    public bool CanExecuteRun => SelectedFileCount > 0 && (OverwriteOriginalDocs || !string.IsNullOrWhiteSpace(DestinationFolderPath));
    public string LogFilePath => _loggingService.CurrentLogPath;

    /// <summary>The message log, for the Settings page built over this view model.</summary>
    public ObservableCollection<AppMessage> Messages => _messagingService.Messages;

    /// <summary>
    /// The Settings page's settings become these, and its bindings over this view model read them again.
    /// </summary>
    public void UseSettings(AppSettings settings)
    {
        Settings = settings;
        // The generated setter raises only when the reference changes; raising again makes
        // bindings reread even when the same object is passed in.
        OnPropertyChanged(nameof(Settings));
    }

    /// <summary>
    /// The last load started; the page starts one each time it appears.
    /// </summary>
    public Task Loading { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Reads the saved state and settings again (the other pages write their parts of the state).
    /// </summary>
    public Task LoadAsync() => Loading = LoadCoreAsync();

    private async Task LoadCoreAsync()
    {
        // Snapshot of the save counter, compared once both reads below have finished.
        var changes = _changes;
        var state = await _appStateService.LoadStateAsync() ?? new AppState();
        // The settings are taken even when the rest of the state is then dropped by the check
        // below.
        Settings = await _settingsService.LoadAsync();
        // A choice made while the state was being read is newer than what was read.
        if (changes != _changes)
            return;
        // Cleared in the finally, so an exception partway through the copy does not leave saving
        // switched off.
        _loading = true;
        try
        {
            IsOdtChecked = state.IsOdtChecked;
            IsOdsChecked = state.IsOdsChecked;
            IsOdpChecked = state.IsOdpChecked;
            SearchSubfolders = state.SearchSubfolders;
            ConvertToPdf = state.ConvertToPdf;
            KeepInputSubfolders = state.KeepInputSubfolders;
            OverwriteOriginalDocs = state.OverwriteOriginalDocs;
            DestinationFolderPath = state.DestinationFolderPath;
            // Only rows that FindsSomething are counted, so empty rows do not light up the text
            // step.
            FindReplaceCount = state.FindReplaceParameters.Count(p => p.FindsSomething());
            ImageChangesCount = state.ImageChangesCount;
            // Any one of these Settings options marks the additional-options step as used.
            HasAdditionalOptions = Settings.RemoveWriterHeaders || Settings.RemoveWriterFooters || Settings.RemoveHighlightWriterAndImpress
                || Settings.RemoveFontColorWriterAndImpress || Settings.RemoveHyperlinksKeepText
                || Settings.ReplaceWriterHeaderEnable || Settings.ReplaceWriterFooterEnable;
            SelectedFolders.Clear();
            foreach (var folder in state.SelectedFolders)
                SelectedFolders.Add(folder);
            // The saved list is taken as it is, without rescanning the folders, so files added one
            // by one and their ticks come back.
            SetFiles(state.SelectedFiles);
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Writes this page's part of the state over the latest saved copy, so the other pages' parts stay.
    /// </summary>
    public async Task SaveStateAsync()
    {
        // Counted before waiting for the lock, so a load that is already reading sees the change
        // even while this save is still queued.
        Interlocked.Increment(ref _changes);
        // One save at a time: a change's save must not land after a later one with older values.
        await _saveLock.WaitAsync();
        try
        {
            await SaveStateCoreAsync();
        }
        finally
        {
            _saveLock.Release();
        }
    }

    private async Task SaveStateCoreAsync()
    {
        // Read again under the lock, so the parts written by other pages, such as text rows and
        // image choices, are kept.
        var state = await _appStateService.LoadStateAsync() ?? new AppState();
        state.IsOdtChecked = IsOdtChecked;
        state.IsOdsChecked = IsOdsChecked;
        state.IsOdpChecked = IsOdpChecked;
        state.SearchSubfolders = SearchSubfolders;
        state.ConvertToPdf = ConvertToPdf;
        state.KeepInputSubfolders = KeepInputSubfolders;
        state.OverwriteOriginalDocs = OverwriteOriginalDocs;
        state.DestinationFolderPath = DestinationFolderPath;
        state.SelectedFolders = SelectedFolders.ToList();
        // Stores the file entries themselves, ticks included, which Execute reads back to choose
        // the files.
        state.SelectedFiles = SelectedFiles.ToList();
        await _appStateService.SaveStateAsync(state);
    }

    /// <summary>
    /// Type and subfolder changes alter which files are listed; the other choices only affect
    /// whether Execute may run.
    /// </summary>
    partial void OnIsOdtCheckedChanged(bool value) => OnSelectionRulesChanged();
    partial void OnIsOdsCheckedChanged(bool value) => OnSelectionRulesChanged();
    partial void OnIsOdpCheckedChanged(bool value) => OnSelectionRulesChanged();
    partial void OnSearchSubfoldersChanged(bool value) => OnSelectionRulesChanged();
    partial void OnConvertToPdfChanged(bool value) => OnChoiceChanged();
    partial void OnKeepInputSubfoldersChanged(bool value) => OnChoiceChanged();
    partial void OnOverwriteOriginalDocsChanged(bool value) => OnChoiceChanged();
    partial void OnDestinationFolderPathChanged(string value) => OnChoiceChanged();
    partial void OnFindReplaceCountChanged(int value) => OnPropertyChanged(nameof(HasTextParameters));
    partial void OnImageChangesCountChanged(int value) => OnPropertyChanged(nameof(HasImageChanges));

    private void OnSelectionRulesChanged()
    {
        OnPropertyChanged(nameof(HasDocumentTypes));
        // HasDocumentTypes is raised even during a load; the rescan and the save are not.
        if (_loading) return;
        RefreshFiles();
        // A property setter cannot await, so the save runs unobserved; SaveStateAsync orders
        // itself through the lock.
        _ = SaveStateAsync();
    }

    private void OnChoiceChanged()
    {
        OnPropertyChanged(nameof(CanExecuteRun));
        if (!_loading) _ = SaveStateAsync();
    }

    private IEnumerable<string> CheckedExtensions()
    {
        if (IsOdtChecked) yield return ".odt";
        if (IsOdsChecked) yield return ".ods";
        if (IsOdpChecked) yield return ".odp";
    }

    /// <summary>
    /// Lists the documents of the checked types in the chosen folders (and their subfolders when
    /// asked), keeping files added one by one and each file's tick.
    /// </summary>
    private void RefreshFiles()
    {
        // Extensions are compared ignoring case, so REPORT.ODT matches .odt.
        var extensions = CheckedExtensions().ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Existing entries keep their objects, so a file that is listed again keeps its tick.
        var previous = SelectedFiles.ToDictionary(f => f.FullPath);
        var files = new List<CustomFileInfo>();
        var option = SearchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // Folders that no longer exist are skipped, so their files drop out of the list.
        foreach (var folder in SelectedFolders.Where(Directory.Exists))
        {
            // Sorted within each folder, with folders taken in the order they were added.
            foreach (var path in Directory.EnumerateFiles(folder, "*", option).Where(p => extensions.Contains(Path.GetExtension(p))).Order())
                files.Add(previous.GetValueOrDefault(path) ?? CreateFileInfo(path, folder));
        }
        // Files added on their own are those whose source folder is not one of the chosen folders.
        files.AddRange(previous.Values.Where(f => !SelectedFolders.Contains(f.SourceFolderPath)
            && extensions.Contains(f.Extension) && files.All(x => x.FullPath != f.FullPath)));
        SetFiles(files);
    }

    private void SetFiles(IEnumerable<CustomFileInfo> files)
    {
        // Handlers come off the old items first, so an item that is dropped stops updating the
        // counts and an item that is kept gets one handler, not two.
        foreach (var file in SelectedFiles)
            file.PropertyChanged -= OnFilePropertyChanged;
        SelectedFiles.Clear();
        foreach (var file in files)
        {
            file.PropertyChanged += OnFilePropertyChanged;
            SelectedFiles.Add(file);
        }
        // The counts are raised once after the whole swap, not once per item.
        OnFilesChanged();
    }

    private void OnFilePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => OnFilesChanged();

    private void OnFilesChanged()
    {
        OnPropertyChanged(nameof(SelectedFileCount));
        OnPropertyChanged(nameof(HasFiles));
        OnPropertyChanged(nameof(CanExecuteRun));
    }

    private static CustomFileInfo CreateFileInfo(string path, string sourceFolder)
    {
        var info = new FileInfo(path);
        // Extension is stored in lower case. SourceFolderPath is the chosen folder for scanned
        // files, or the file's own folder for picked ones, and RefreshFiles uses it to tell picked
        // files apart.
        return new CustomFileInfo
        {
            FullPath = info.FullName,
            FileName = info.Name,
            DirectoryPath = info.DirectoryName ?? string.Empty,
            Size = info.Length,
            LastModified = info.LastWriteTime,
            Extension = info.Extension.ToLowerInvariant(),
            SourceFolderPath = sourceFolder
        };
    }

    [RelayCommand]
    private async Task AddFolder()
    {
        var folder = await _folderPickerService.PickFolderAsync();
        // A cancelled dialog, or a folder already listed, changes nothing.
        if (string.IsNullOrEmpty(folder) || SelectedFolders.Contains(folder))
            return;
        SelectedFolders.Add(folder);
        RefreshFiles();
        await SaveStateAsync();
    }

    [RelayCommand]
    private async Task AddFiles()
    {
        var picked = await FilePicker.Default.PickMultipleAsync(new PickOptions { PickerTitle = "Select OpenDocument files" });
        var extensions = CheckedExtensions().ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var file in picked ?? [])
        {
            // Picked files of an unchecked type, or ones already listed, are skipped: with only
            // .odt checked, a picked .ods is ignored.
            if (!extensions.Contains(Path.GetExtension(file.FullPath)) || SelectedFiles.Any(f => f.FullPath == file.FullPath))
                continue;
            // The file's own folder is its source, so its backup and output paths get no extra
            // subfolder.
            var info = CreateFileInfo(file.FullPath, Path.GetDirectoryName(file.FullPath) ?? string.Empty);
            info.PropertyChanged += OnFilePropertyChanged;
            SelectedFiles.Add(info);
        }
        OnFilesChanged();
        await SaveStateAsync();
    }

    [RelayCommand]
    private async Task BrowseDestination()
    {
        var folder = await _folderPickerService.PickFolderAsync();
        // Setting the property runs OnDestinationFolderPathChanged, which does the save.
        if (!string.IsNullOrEmpty(folder))
            DestinationFolderPath = folder;
    }

    [RelayCommand]
    private Task ReviewFiles() => Shell.Current.GoToAsync(nameof(ReviewFilesPage));

    [RelayCommand]
    private Task OpenTextFindReplace() => Shell.Current.GoToAsync(nameof(ParameterEntryPage));

    [RelayCommand]
    private Task OpenImageFindReplace() => Shell.Current.GoToAsync(nameof(ImageFindReplacePage));

    [RelayCommand]
    private void ToggleConvertToPdf() => ConvertToPdf = !ConvertToPdf;

    [RelayCommand]
    private async Task OpenLogFile()
    {
        // The path names the current or last run's file, so it stays empty until a run has started
        // in this session.
        if (string.IsNullOrEmpty(LogFilePath) || !File.Exists(LogFilePath))
        {
            _messagingService.AddWarning("No log file yet: run Execute first.", "Log");
            return;
        }
        await Launcher.Default.OpenAsync(new OpenFileRequest("Log", new ReadOnlyFile(LogFilePath)));
    }

    /// <summary>
    /// RESET: clears the selections, rows, image choices and destination, and starts fresh.
    /// </summary>
    [RelayCommand]
    private async Task Reset()
    {
        // An empty state is written first, so LoadAsync reads the defaults back and the other
        // pages' parts are cleared too.
        await _appStateService.SaveStateAsync(new AppState());
        await LoadAsync();
        // Every registered recipient, this view model included, gets a count of zero.
        WeakReferenceMessenger.Default.Send(new ImageChangesCountChangedMessage(0));
        _messagingService.AddInfo("All selections and settings were reset.", "Reset");
    }

    /// <summary>
    /// Step 5: runs the text rows, image choices, options and PDF conversion over the ticked files.
    /// </summary>
    [RelayCommand]
    private async Task Execute()
    {
        // A second press while a run is in progress returns at once.
        if (IsBusy) return;

        var (canExecute, error) = await _trialService.CanExecuteOperationAsync();
        if (!canExecute)
        {
            // A null reason falls back to a generic text, and the message links to the purchase
            // URL.
            _messagingService.AddClickableError(error ?? "This run is not allowed.", "Trial", _trialService.GetPurchaseUrl());
            var status = await _trialService.GetTrialStatusAsync();
            if (status.IsTrialExpired)
                await _trialService.SendTrialExpiredNotificationAsync();
            return;
        }

        // Saved and then read back, so the run uses the text rows and image choices the other
        // pages wrote together with this page's current choices.
        await SaveStateAsync();
        var state = await _appStateService.LoadStateAsync() ?? new AppState();
        var files = state.SelectedFiles.Where(f => f.IsSelected).ToList();
        if (files.Count == 0)
        {
            _messagingService.AddWarning("No files are selected.", Source);
            return;
        }
        if (!state.OverwriteOriginalDocs && string.IsNullOrWhiteSpace(state.DestinationFolderPath))
        {
            _messagingService.AddError("Choose a destination folder, or overwrite the original documents.", Source);
            return;
        }

        IsBusy = true;
        try
        {
            await RunAsync(state, files);
        }
        finally
        {
            IsBusy = false;
            // Progress is cleared whether the run ended normally or threw.
            ProgressText = string.Empty;
            ProgressValue = 0;
        }
    }

    private async Task RunAsync(AppState state, List<CustomFileInfo> files)
    {
        Settings = await _settingsService.LoadAsync();
        // Anything that is not licensed counts as trial: replacement pictures and PDFs get the
        // watermark, and telemetry is sent after the run.
        var trial = !(await _trialService.GetTrialStatusAsync()).IsLicensed;
        var rows = state.FindReplaceParameters.Where(p => p.FindsSomething()).ToList();
        // Mapped once for all files; a replacement picture is watermarked once, however many documents hold it.
        var replacements = rows.ToTextReplacements();
        // File-name rows only rename outputs; rows whose find text is empty are left out here.
        var fileNameReplacements = rows.Where(p => p.FileName && !string.IsNullOrEmpty(p.TextToFind)).ToTextReplacements();
        // Each changed picture is converted once together with its document list, and is matched
        // to files by path inside the loop.
        var images = state.ImageExtractionState.ExtractedImages.Where(i => i.OperationType != ImageOperationType.None)
            .Select(i => (i.DocumentPaths, Operation: ForDocument(i, trial))).ToList();
        // Without soffice the run still goes ahead; only the PDF step is skipped for every file.
        var soffice = state.ConvertToPdf ? FindSoffice(Settings) : null;
        if (state.ConvertToPdf && soffice == null)
            _messagingService.AddError("Convert To PDF: soffice was not found; set its path in Settings.", Source);

        await _loggingService.LogStartProcessingAsync();
        await _loggingService.LogParametersAsync(rows.Select(p => $"\"{p.TextToFind}\" -> \"{p.TextToReplace}\""
            + (p.IsFindRegexMode ? " (regex)" : "") + (p.FileName ? " (file name)" : "")));
        // Runs outside the per-file try, before any output is written.
        BackupInputs(files);

        int done = 0, failed = 0, textChanges = 0, imagesReplaced = 0, pdfs = 0;
        foreach (var file in files)
        {
            // For the third of 10 files, with one failure so far, this shows "3 of 10" and a bar
            // at 0.2.
            ProgressText = $"Processing {file.FileName} ({done + failed + 1} of {files.Count})";
            ProgressValue = (double)(done + failed) / files.Count;
            var watch = Stopwatch.StartNew();
            try
            {
                var outputPath = OutputPathFor(file, state, fileNameReplacements);
                // The processor writes to outputPath, which is the original itself when
                // overwriting, and is disposed before the next file.
                using (var processor = _processorFactory.CreateProcessor(file.FullPath, outputPath, state.OverwriteOriginalDocs,
                           new Progress<ProcessingProgress>(), replacements))
                {
                    await processor.ProcessDocument();
                    textChanges += processor.ChangesMade;
                    foreach (var message in processor.GetProcessingErrors())
                        _messagingService.AddWarning($"{file.FileName}: {message}", Source);
                    var changes = processor.ChangesMade;

                    var operations = images.Where(i => i.DocumentPaths.Contains(file.FullPath)).Select(i => i.Operation).ToList();
                    var imagesDone = 0;
                    if (operations.Count > 0)
                    {
                        // Input and output are the same file with overwrite on, so the image pass
                        // edits in place the file that ProcessDocument just wrote.
                        using var imageProcessor = _imageProcessorFactory.CreateImageProcessor(outputPath, outputPath, true);
                        await imageProcessor.ProcessImageOperations(operations);
                        imagesDone = imageProcessor.ImagesProcessed;
                        imagesReplaced += imagesDone;
                        foreach (var message in imageProcessor.GetProcessingErrors())
                            _messagingService.AddWarning($"{file.FileName}: {message}", Source);
                    }

                    // A failed conversion only adds a message; the file still counts as processed.
                    if (soffice != null && await ConvertToPdfAsync(soffice, outputPath, trial))
                        pdfs++;

                    // The size logged is that of the output file after the text and image passes.
                    await _loggingService.LogProcessedFileAsync(file.FullPath, "Processed", changes, imagesDone,
                        watch.ElapsedMilliseconds, new FileInfo(outputPath).Length);
                }
                done++;
            }
            catch (Exception ex)
            {
                // A failing file is counted, reported and logged, and the loop moves on to the
                // next file.
                failed++;
                _messagingService.AddError($"{file.FileName}: {ex.Message}", Source);
                await _loggingService.LogProcessedFileAsync(file.FullPath, 0, "Failed: " + ex.Message);
            }
        }

        // For example: "9 of 10 files processed, 1 failed; 42 text changes, 3 images changed, 9
        // PDFs made."
        var summary = $"{done} of {files.Count} files processed, {failed} failed; {textChanges} text changes, "
            + $"{imagesReplaced} images changed" + (state.ConvertToPdf ? $", {pdfs} PDFs made" : "") + ".";
        await _loggingService.LogEndProcessingAsync(false, summary);
        _messagingService.AddInfo(summary, Source);
        OnPropertyChanged(nameof(LogFilePath));

        // Recorded once for each run that reaches this point, however many files it held or how
        // many failed.
        await _trialService.RecordTrialExecutionAsync();
        if (trial)
            await _trialService.SendTrialTelemetryAsync(done, textChanges, imagesReplaced, pdfs > 0, OptionsUsed(state));
    }

    /// <summary>
    /// Copies each input into a timestamped folder under the settings' backup folder.
    /// </summary>
    private void BackupInputs(List<CustomFileInfo> files)
    {
        if (string.IsNullOrWhiteSpace(Settings.BackupDirectory))
        {
            _messagingService.AddWarning("No backup folder is set in Settings: the inputs were not backed up.", Source);
            return;
        }
        // One timestamped folder per run. Files keep their path below their source folder:
        // C:\Docs\A\x.odt from source C:\Docs goes to Backup_…\A\x.odt.
        var backup = Path.Combine(Settings.BackupDirectory, $"Backup_{DateTime.Now:yyyyMMdd_HHmmss_fff}");
        foreach (var file in files)
        {
            var target = Path.Combine(backup, Path.GetRelativePath(file.SourceFolderPath, file.DirectoryPath), file.FileName);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // An existing copy with the same name in the backup folder is overwritten.
            File.Copy(file.FullPath, target, true);
        }
        _messagingService.AddInfo($"{files.Count} input files backed up to {backup}", Source);
    }

    /// <summary>
    /// The original, or the destination (with the input's subfolders when asked) under the name the
    /// File Name rows give.
    /// </summary>
    private static string OutputPathFor(CustomFileInfo file, AppState state, List<TextReplacement> fileNameReplacements)
    {
        if (state.OverwriteOriginalDocs)
            return file.FullPath;
        // With source C:\Docs, file C:\Docs\Sub\r.odt and destination D:\Out, kept subfolders give
        // D:\Out\Sub; otherwise the output goes to D:\Out.
        var folder = state.KeepInputSubfolders
            ? Path.Combine(state.DestinationFolderPath, Path.GetRelativePath(file.SourceFolderPath, file.DirectoryPath))
            : state.DestinationFolderPath;
        // Rows change only the name without its extension: a row draft -> final turns
        // draft_notes.odt into final_notes.odt, and rows apply in order, each on the previous
        // result.
        var name = Path.GetFileNameWithoutExtension(file.FileName);
        foreach (var replacement in fileNameReplacements)
            name = replacement.GetRegex().Replace(name, m => replacement.ProcessReplacementText(m, replacement.ReplacementText));
        // GetFullPath removes the "." left by a file whose folder is its own source.
        return Path.GetFullPath(Path.Combine(folder, name + Path.GetExtension(file.FileName)));
    }

    /// <summary>
    /// The library's form of an image choice; in trial mode a replacement picture carries the watermark.
    /// </summary>
    private DocumentProcessing.Models.ImageInfo ForDocument(ImageInfo image, bool trial)
    {
        var operation = image.ToProcessorImage();
        // Only picture replacements that carry data get the watermark; text replacements and
        // removals pass through unchanged.
        if (trial && operation.OperationType == ImageOperationType.ReplaceWithImage && operation.ReplacementImageData != null)
            operation.ReplacementImageData = _watermarkService.AddTrialWatermark(operation.ReplacementImageData, image.FileName);
        return operation;
    }

    private string[] OptionsUsed(AppState state)
    {
        var options = new List<string>();
        if (Settings.RemoveWriterHeaders) options.Add("Remove Writer headers");
        if (Settings.RemoveWriterFooters) options.Add("Remove Writer footers");
        if (Settings.ReplaceWriterHeaderEnable) options.Add("Replace Writer header");
        if (Settings.ReplaceWriterFooterEnable) options.Add("Replace Writer footer");
        if (Settings.RemoveHighlightWriterAndImpress) options.Add("Remove highlighting");
        if (Settings.RemoveFontColorWriterAndImpress) options.Add("Remove font colour");
        if (Settings.RemoveHyperlinksKeepText) options.Add("Remove hyperlinks");
        if (state.ConvertToPdf) options.Add("Convert To PDF");
        if (state.OverwriteOriginalDocs) options.Add("Overwrite originals");
        return options.ToArray();
    }

    /// <summary>
    /// The settings' soffice path, else soffice on the PATH or in the usual install folders.
    /// </summary>
    internal static string? FindSoffice(AppSettings settings)
    {
        if (!string.IsNullOrWhiteSpace(settings.SofficePathOverride) && File.Exists(settings.SofficePathOverride))
            return settings.SofficePathOverride;
        // The names to look for depend on the OS: .exe and .com on Windows, soffice or libreoffice
        // elsewhere.
        var names = OperatingSystem.IsWindows() ? new[] { "soffice.exe", "soffice.com" } : new[] { "soffice", "libreoffice" };
        var folders = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator)
            .Concat(OperatingSystem.IsWindows()
                ? new[] { @"C:\Program Files\LibreOffice\program", @"C:\Program Files (x86)\LibreOffice\program", @"C:\Program Files (x86)\OpenOffice 4\program" }
                : new[] { "/usr/bin", "/usr/lib/libreoffice/program", "/opt/libreoffice/program", "/Applications/LibreOffice.app/Contents/MacOS" });
        // PATH entries come first, then the install folders, each tried with every name; the first
        // file that exists wins, and empty PATH entries are skipped.
        return folders.Where(f => f.Length > 0).SelectMany(f => names.Select(n => Path.Combine(f, n))).FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// Makes the PDF beside the output with `soffice --headless --convert-to pdf`; in trial mode from
    /// a watermarked copy of the output.
    /// </summary>
    private async Task<bool> ConvertToPdfAsync(string soffice, string documentPath, bool trial)
    {
        // In trial mode the conversion reads a watermarked copy of the output; the copy's folder
        // is deleted in the finally.
        var input = trial ? await _odfWatermarkService.CreateWatermarkedCopyAsync(documentPath, TrialModeConfig.WatermarkText) : documentPath;
        var outputFolder = Path.GetDirectoryName(documentPath)!;
        var start = new ProcessStartInfo(soffice) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        // A profile of the app's own, so a running office (or another run) does not hold the conversion.
        var profile = new Uri(Path.Combine(FileSystem.AppDataDirectory, "soffice-profile")).AbsoluteUri;
        // -env:UserInstallation takes a file URL, hence the Uri. The arguments go through
        // ArgumentList, so paths containing spaces need no quoting.
        foreach (var argument in new[] { "-env:UserInstallation=" + profile, "--headless", "--convert-to", "pdf", "--outdir", outputFolder, input })
            start.ArgumentList.Add(argument);
        try
        {
            using var process = Process.Start(start)!;
            // Both streams are drained while waiting, so a full pipe cannot stall soffice; only
            // stderr is kept, for the error message.
            var stderr = process.StandardError.ReadToEndAsync();
            _ = process.StandardOutput.ReadToEndAsync();
            // Three minutes per document; on timeout the whole process tree is killed and the file
            // gets no PDF.
            using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(3));
            try
            {
                await process.WaitForExitAsync(timeout.Token);
            }
            catch (OperationCanceledException)
            {
                process.Kill(true);
                _messagingService.AddError($"PDF of {Path.GetFileName(documentPath)}: soffice did not finish in time.", Source);
                return false;
            }
            // soffice names the PDF after the file it was given, which in trial mode is the
            // watermarked copy.
            var pdf = Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(input) + ".pdf");
            // Success needs both exit code 0 and the PDF on disk; otherwise stderr is reported.
            if (process.ExitCode == 0 && File.Exists(pdf))
                return true;
            _messagingService.AddError($"PDF of {Path.GetFileName(documentPath)} failed: {(await stderr).Trim()}", Source);
            return false;
        }
        finally
        {
            if (trial)
                Directory.Delete(Path.GetDirectoryName(input)!, true);
        }
    }
}
