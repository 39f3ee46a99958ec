using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.Services;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// Options page for configuring application settings and viewing messages.
/// </summary>
public partial class OptionsPage : TabbedPage
{
    private readonly AppSettingsService _settingsService;
    private readonly IMessagingService _messagingService;

    public AppSettings Settings { get; private set; } = new();
    
    /// <summary>
    /// The messages collection from the messaging service.
    /// </summary>
    public ObservableCollection<AppMessage> Messages => _messagingService?.Messages ?? new ObservableCollection<AppMessage>();

    public OptionsPage()
        // Get services from DI
        : this(Application.Current?.Handler?.MauiContext?.Services.GetService<IMessagingService>() 
            ?? throw new InvalidOperationException("MessagingService not found"), new AppSettingsService())
    {
    }

    private OptionsPage(IMessagingService messagingService, AppSettingsService settingsService)
    {
        _messagingService = messagingService;
        _settingsService = settingsService;
        BindingContext = this;
        InitializeComponent();
        
        // Explicitly bind CollectionView to ensure it's not empty
        if (MessagesCollectionView != null)
        {
            MessagesCollectionView.ItemsSource = _messagingService.Messages;
            
            // Add a diagnostic warning if empty
            if (_messagingService.Messages.Count == 0)
            {
                _messagingService.AddWarning("No startup messages were logged. This may indicate an initialization issue.", "Diagnostics");
            }
        }
        
        _messagingService.MessageAdded += OnMessageAdded;
        _messagingService.MessagesCleared += OnMessagesCleared;
        
        UpdateMessageCounts();
        PopulateAboutTab();
        LoadSettingsAsync();
    }
    
    /// <summary>
    /// Populates the About tab with version and licensing information.
    /// </summary>
    private void PopulateAboutTab()
    {
        try
        {
            // Get version from assembly
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Version? version = assembly.GetName().Version;
            string displayVersion = version != null 
                ? $"{version.Major}.{version.Minor}.{version.Build}" 
                : "Unknown";

            // Try to get InformationalVersion which may have more detail
            var infoVersionAttr = assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
            if (infoVersionAttr != null && !string.IsNullOrEmpty(infoVersionAttr.InformationalVersion))
            {
                string infoVersion = infoVersionAttr.InformationalVersion;
                int plusIndex = infoVersion.IndexOf('+');
                if (plusIndex > 0)
                {
                    displayVersion = infoVersion.Substring(0, plusIndex);
                }
                else
                {
                    displayVersion = infoVersion;
                }
            }
            
            if (VersionLabel != null)
            {
                VersionLabel.Text = $"Version {displayVersion}";
            }
            
            // Set edition/license status
            if (EditionLabel != null)
            {
                EditionLabel.Text = ActivationState.IsActivated 
                    ? "Professional Edition" 
                    : "Trial Edition";
            }
            
            // Populate system info
            if (SystemInfoLabel != null)
            {
                SystemInfoLabel.Text = BuildSystemInfoForAbout();
            }
            
            // Populate hardware ID
            if (HardwareIdLabel != null)
            {
                try
                {
                    var licenseClient = Application.Current?.Handler?.MauiContext?.Services.GetService<OOFindReplace.Services.ILicenseClientService>();
                    if (licenseClient != null)
                    {
                        string hwId = licenseClient.GetHardwareId();
                        HardwareIdLabel.Text = $"Hardware ID: {hwId}";
                    }
                }
                catch
                {
                    HardwareIdLabel.Text = "Hardware ID: Unavailable";
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"[OptionsPage] Error populating About tab: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Builds system information string for the About tab.
    /// </summary>
    private static string BuildSystemInfoForAbout()
    {
        StringBuilder sb = new StringBuilder();
        
        try
        {
            // OS build number
            int buildNumber = Environment.OSVersion.Version.Build;
            
            // Determine Windows version name from build (22000+ = Windows 11)
            string winVersionName = buildNumber >= 22000 ? "Windows 11" : "Windows 10";
            
            // Add display version if available from registry
            string displayVersion = "";
            string windowsEdition = "";
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (key != null)
                {
                    displayVersion = key.GetValue("DisplayVersion") as string ?? "";
                    windowsEdition = key.GetValue("EditionID") as string ?? "";
                }
            }
            catch { }
            
            sb.Append($"{winVersionName}");
            if (!string.IsNullOrEmpty(windowsEdition))
                sb.Append($" {windowsEdition}");
            if (!string.IsNullOrEmpty(displayVersion))
                sb.Append($" ({displayVersion})");
            sb.AppendLine($" [Build {buildNumber}]");
        }
        catch
        {
            sb.AppendLine($"{DeviceInfo.Platform} {DeviceInfo.VersionString}");
        }
        
        // Culture info
        System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;
        sb.AppendLine($"Culture: {currentCulture.Name} ({currentCulture.DisplayName})");
        
        // .NET version
        sb.Append($".NET: {Environment.Version}");
        
        return sb.ToString();
    }

    private async Task LoadSettingsAsync()
    {
        Settings = await _settingsService.LoadAsync();
        Settings.IsLibreOfficeInstalled = MainViewModel.FindSoffice(Settings) != null;
        Settings.IsApacheOpenOfficeInstalled = new[] { @"C:\Program Files\OpenOffice 4\program\soffice.exe", @"C:\Program Files (x86)\OpenOffice 4\program\soffice.exe",
            "/opt/openoffice4/program/soffice", "/Applications/OpenOffice.app/Contents/MacOS/soffice" }.Any(File.Exists);
        OnPropertyChanged(nameof(Settings));
    }
    
    private void UpdateMessageCounts()
    {
        if (ErrorCountLabel != null)
            ErrorCountLabel.Text = $"Errors: {_messagingService.ErrorCount}";
        if (WarningCountLabel != null)
            WarningCountLabel.Text = $"Warnings: {_messagingService.WarningCount}";
        if (InfoCountLabel != null)
            InfoCountLabel.Text = $"Info: {_messagingService.InfoCount}";
    }
    
    private void OnMessageAdded(object? sender, AppMessage e)
    {
        MainThread.BeginInvokeOnMainThread(UpdateMessageCounts);
    }
    
    private void OnMessagesCleared(object? sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(UpdateMessageCounts);
    }

    private async void OnBrowseBackupClicked(object? sender, EventArgs e)
    {
        // Use native folder picker
        FolderPickerService folderPicker = new FolderPickerService();
        string? result = await folderPicker.PickFolderAsync();
        
        if (!string.IsNullOrWhiteSpace(result))
        {
            Settings.BackupDirectory = result;
            OnPropertyChanged(nameof(Settings));
            await _settingsService.SaveAsync(Settings);
        }
    }

    private async void OnBrowseSofficeClicked(object? sender, EventArgs e)
    {
        // Use native folder picker
        FolderPickerService folderPicker = new FolderPickerService();
        string? result = await folderPicker.PickFolderAsync();
        
        if (!string.IsNullOrWhiteSpace(result))
        {
            string sofficePath = Path.Combine(result, OperatingSystem.IsWindows() ? "soffice.exe" : "soffice");
            Settings.SofficePathOverride = File.Exists(sofficePath) ? sofficePath : result;
            OnPropertyChanged(nameof(Settings));
            await _settingsService.SaveAsync(Settings);
        }
    }
    
    private async void OnClearMessagesClicked(object? sender, EventArgs e)
    {
        bool confirm = await DisplayAlert("Clear Messages", 
            "Are you sure you want to clear all messages?", 
            "Yes", "No");
            
        if (confirm)
        {
            _messagingService.ClearMessages();
        }
    }
    
    private async void OnMessageSelected(object? sender, SelectionChangedEventArgs e)
    {
        AppMessage? selectedMessage = e.CurrentSelection.FirstOrDefault() as AppMessage;
        if (selectedMessage != null && selectedMessage.IsClickable)
        {
            // Clear selection
            if (sender is CollectionView collectionView)
            {
                collectionView.SelectedItem = null;
            }
            
            // Open the URL
            if (!string.IsNullOrEmpty(selectedMessage.ClickUrl))
            {
                try
                {
                    await Launcher.OpenAsync(new Uri(selectedMessage.ClickUrl));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Error", $"Could not open URL: {ex.Message}", "OK");
                }
            }
        }
        else
        {
            // Clear selection for non-clickable items
            if (sender is CollectionView collectionView)
            {
                collectionView.SelectedItem = null;
            }
        }
    }
    
    private async void OnCopyMessagesClicked(object? sender, EventArgs e)
    {
        if (_messagingService.Messages.Count == 0)
        {
            await DisplayAlert("Copy Messages", "No messages to copy.", "OK");
            return;
        }
        
        // Format all messages as text
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.AppendLine("=== OOFindReplace Messages ===");
        sb.AppendLine($"Exported: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine($"Total: {_messagingService.Messages.Count} messages ({_messagingService.ErrorCount} errors, {_messagingService.WarningCount} warnings, {_messagingService.InfoCount} info)");
        sb.AppendLine();
        
        foreach (var msg in _messagingService.Messages)
        {
            sb.AppendLine($"[{msg.FormattedTimestamp}] [{msg.MessageType}]");
            if (!string.IsNullOrEmpty(msg.Source))
            {
                sb.AppendLine($"  Source: {msg.Source}");
            }
            sb.AppendLine($"  {msg.Message}");
            sb.AppendLine();
        }
        
        try
        {
            await Clipboard.SetTextAsync(sb.ToString());
            await DisplayAlert("Copy Messages", $"Copied {_messagingService.Messages.Count} messages to clipboard.", "OK");
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Failed to copy messages: {ex.Message}", "OK");
        }
    }

    private async void OnBackClicked(object? sender, EventArgs e)
    {
        // Navigate back to the previous page
        try
        {
            await Navigation.PopModalAsync();
        }
        catch
        {
            // If not modal, try shell navigation
            await Shell.Current.GoToAsync("//MainPage");
        }
    }

    private async void OnWebsiteClicked(object? sender, EventArgs e)
    {
        try
        {
            await Launcher.OpenAsync(new Uri("https://www.vendor-site.example"));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Could not open website: {ex.Message}", "OK");
        }
    }

    private async void OnSupportClicked(object? sender, EventArgs e)
    {
        try
        {
            await Launcher.OpenAsync(new Uri("mailto:support@vendor-site.example"));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Could not open email client: {ex.Message}", "OK");
        }
    }

    private async void OnLicenseInfoClicked(object? sender, EventArgs e)
    {
        try
        {
            // Navigate to License page - need to get it from services
            var licensePage = Application.Current?.Handler?.MauiContext?.Services.GetService<ActivationPage>();
            if (licensePage != null)
            {
                await Navigation.PushModalAsync(licensePage);
            }
            else
            {
                // Fallback: show basic license info
                string status = ActivationState.IsActivated ? $"Activated" : "Trial Mode";
                await DisplayAlert("License Information", 
                    $"Status: {status}", 
                    "OK");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", $"Could not open license settings: {ex.Message}", "OK");
        }
    }

    // ==================== SECRET DEBUG MODE (Shift + Plus) ====================

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // OnDisappearing detaches these whenever another page covers this one.
        _messagingService.MessageAdded -= OnMessageAdded;
        _messagingService.MessageAdded += OnMessageAdded;
        _messagingService.MessagesCleared -= OnMessagesCleared;
        _messagingService.MessagesCleared += OnMessagesCleared;
        UpdateMessageCounts();
        
        // Register for keyboard events when page appears
        SetupSecretDebugKeyHandler();
    }

    /// <summary>
    /// Sets up the secret keyboard handler for toggling debug settings (Shift+Plus).
    /// </summary>
    private void SetupSecretDebugKeyHandler()
    {
        try
        {
#if WINDOWS
            var mainWindow = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView;
            if (mainWindow is Microsoft.UI.Xaml.Window xamlWindow)
            {
                xamlWindow.Content.KeyDown -= OnWindowKeyDown;
                xamlWindow.Content.KeyDown += OnWindowKeyDown;
            }
#endif
        }
        catch (Exception)
        {
            // Silently ignore - this is a secret feature
        }
    }

    /// <summary>
    /// Removes the keyboard handler from the main window.
    /// </summary>
    private void CleanupSecretDebugKeyHandler()
    {
        try
        {
#if WINDOWS
            var mainWindow = Application.Current?.Windows.FirstOrDefault()?.Handler?.PlatformView;
            if (mainWindow is Microsoft.UI.Xaml.Window xamlWindow)
            {
                xamlWindow.Content.KeyDown -= OnWindowKeyDown;
            }
#endif
        }
        catch
        {
            // Silently ignore
        }
    }

#if WINDOWS
    /// <summary>
    /// Handles key down events looking for Shift+Plus combination.
    /// </summary>
    private async void OnWindowKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        // Check for Shift+Plus (numeric keypad or main keyboard)
        bool isShiftPressed = (Microsoft.UI.Input.InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift) & Windows.UI.Core.CoreVirtualKeyStates.Down) == Windows.UI.Core.CoreVirtualKeyStates.Down;
        
        if (isShiftPressed && (e.Key == Windows.System.VirtualKey.Add || (int)e.Key == 187))
        {
            await ToggleDebugSettingsAsync();
            e.Handled = true;
        }
    }
#endif

    /// <summary>
    /// Toggles all debug settings between enabled and disabled.
    /// </summary>
    private async Task ToggleDebugSettingsAsync()
    {
        try
        {
            // Toggle based on current state of Text/Formatting Debug
            // (primarily use one as a proxy for the whole 'debug mode')
            bool newState = !Settings.DebugTextAndFormatting;
            
            // Apply to all debug settings
            Settings.DebugTextAndFormatting = newState;
            Settings.DebugImageProcessing = newState;
            Settings.DebugSaveXmlOutput = newState;
            
            // Persist settings
            await _settingsService.SaveAsync(Settings);
            
            // Reload debug settings into OODocumentProcessor
            await OODocumentProcessor.LoadDebugSettingsAsync();
            
            // Show notification
            string status = newState ? "ENABLED" : "DISABLED";
            await DisplayAlert("Developer Mode", 
                $"Debug output is now {status}.\n\n" +
                $"- Text/Formatting Debug: {newState}\n" +
                $"- Image Processing Debug: {newState}\n" +
                $"- Save XML Output: {newState}", 
                "OK");
            
            // Log to messages
            _messagingService.AddInfo($"Developer debug mode {status}", "OptionsPage");
        }
        catch (Exception)
        {
            // Silently fail - this is a secret feature
        }
    }
}
