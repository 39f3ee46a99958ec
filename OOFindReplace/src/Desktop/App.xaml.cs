using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Services;

namespace OOFindReplace.Desktop;

public partial class App : Application
{
    public App(IServiceProvider serviceProvider)
    {
        InitializeComponent();

        // Start with splash screen (no services needed)
        var splashPage = serviceProvider.GetRequiredService<Views.SplashPage>();
        MainPage = new NavigationPage(splashPage);

        // Initialize services after splash is shown
        InitializeAppAsync();
    }

    /// <summary>
    /// Runs from the constructor without being awaited, so every exception must be caught here;
    /// anything escaping an async void method would be raised on the synchronization context
    /// instead of reaching a caller.
    /// </summary>
    private async void InitializeAppAsync()
    {
        try
        {
            // Small delay to ensure splash is rendered
            await Task.Delay(100);

            // Services are taken from the running handler rather than the constructor's provider;
            // if the handler is not attached yet this is null and startup stops with an error.
            var services = Current?.Handler?.MauiContext?.Services;
            if (services == null)
            {
                await ShowFatalError("Could not access application services.");
                return;
            }

            // Log startup info first (before license check) so it appears first
            var messagingService = services.GetService<IMessagingService>();
            if (messagingService != null)
            {
                messagingService.AddInfo("Application starting...", "Startup");
            }
            // Runs before the licence check so the version and system lines come ahead of the
            // licence status in the log.
            LogStartupInfo(services);

            // Initialize license and log status
            var licenseService = services.GetService<ILicenseClientService>();

            if (licenseService != null)
            {
                await licenseService.InitializeAsync();
                var isValid = await licenseService.IsLicenseValidAsync();

                // Set activation state - this is checked by TaskRegistry to show locked tasks
                ActivationState.IsActivated = isValid;

                if (!isValid)
                {
                    messagingService = services.GetService<IMessagingService>();

                    // Server-authoritative trial enforcement: try to get expiration date from server first
                    var serverResponse = await licenseService.CheckTrialFromServerAsync();
                    DateTime? trialExpiration;
                    var source = "unknown";

                    // Only a successful response that also carries a date counts as
                    // server-authoritative; success without a date falls through to the local
                    // cache.
                    if (serverResponse.Success && serverResponse.ExpirationDate.HasValue)
                    {
                        trialExpiration = serverResponse.ExpirationDate;
                        source = "from ExisOne server";

                        // Cache server expiration locally for offline grace period
                        await licenseService.SetTrialExpirationDateAsync(serverResponse.ExpirationDate.Value);
                    }
                    else
                    {
                        // Server call failed - fall back to locally cached expiration date
                        // This provides offline grace period if server is temporarily unavailable
                        trialExpiration = await licenseService.GetTrialExpirationDateAsync();
                        source = "calculated locally (server call failed)";
                    }

                    var expirationStr = trialExpiration?.ToString("yyyy-MM-dd") ?? "Unknown";
                    // With no known expiration the count shows 0; a date in the past gives a
                    // negative count, e.g. expiring yesterday shows -1 days remaining.
                    var daysRemaining = trialExpiration.HasValue ? (trialExpiration.Value.Date - DateTime.Today).Days : 0;
                    messagingService?.AddInfo($"License: Trial mode | Expires: {expirationStr} ({daysRemaining} days remaining) [{source}]", "License");
                }
            }

            // Create and push MainPage without animation for faster load
            var mainPage = services.GetService<Views.MainPage>();
            if (mainPage != null)
            {
                // The splash page remains the navigation root, so the main page is pushed on top
                // of it first and the splash is removed afterwards.
                await MainPage!.Navigation.PushAsync(mainPage, false);

                // Remove the splash screen from the stack after MainPage loads
                var navigationStack = MainPage.Navigation.NavigationStack;
                if (navigationStack.Count > 0)
                {
                    // Index 0 is the splash page pushed in the constructor; removing it leaves the
                    // main page as the only page, so back navigation cannot return to the splash.
                    MainPage.Navigation.RemovePage(navigationStack[0]);
                }
            }
            else
            {
                await ShowFatalError("Could not start the application. Please reinstall or contact support.");
            }
        }
        catch (Exception)
        {
            await ShowFatalError("An error occurred while initializing the application. Please try again.");
        }
    }

    private async Task ShowFatalError(string message)
    {
        // Without a page there is nowhere to show the alert, so the error is silently dropped.
        if (MainPage != null)
        {
            await MainPage.DisplayAlert("Fatal Error", message, "OK");
        }
    }

    /// <summary>
    /// Each block is wrapped separately so one failing probe never stops the rest of the startup
    /// log.
    /// </summary>
    private void LogStartupInfo(IServiceProvider services)
    {
        IMessagingService? messagingService = null;

        try
        {
            messagingService = services.GetService<IMessagingService>();
            if (messagingService == null)
            {
                return; // Can't log without messaging service
            }
        }
        catch (Exception)
        {
            return; // Messaging service failed, skip logging
        }

        // Log version info (safe)
        try
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            // Only major, minor and build are shown; the informational version below replaces this
            // whenever it is present and non-empty.
            var versionString = version != null ? $"{version.Major}.{version.Minor}.{version.Build}" : "Unknown";

            // Try to get informational version (includes build number/date)
            var informationalVersion = assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
            if (informationalVersion != null && !string.IsNullOrEmpty(informationalVersion.InformationalVersion))
            {
                versionString = informationalVersion.InformationalVersion;
            }

            messagingService.AddInfo($"OOFindReplace version {versionString}", "Startup");
        }
        catch (Exception)
        {
            // Version info failed, log basic info
            messagingService.AddInfo("OOFindReplace version: Unknown", "Startup");
        }

        // Log OS info with Windows edition - Enhanced for Windows 11 detection
        try
        {
            // Use enhanced detection that works on Windows 11
            var osInfo = BuildOsInfoString();
            if (!string.IsNullOrEmpty(osInfo))
            {
                messagingService.AddInfo(osInfo, "System");
            }
            else
            {
                var platform = Microsoft.Maui.Devices.DeviceInfo.Platform;
                var version = Microsoft.Maui.Devices.DeviceInfo.VersionString;
                messagingService.AddInfo($"{platform} {version}", "System");
            }
        }
        catch (Exception)
        {
            try
            {
                // Fallback to basic DeviceInfo
                var platform = Microsoft.Maui.Devices.DeviceInfo.Platform;
                var version = Microsoft.Maui.Devices.DeviceInfo.VersionString;
                messagingService.AddInfo($"{platform} {version}", "System");
            }
            catch { messagingService.AddInfo("OS info unavailable", "System"); }
        }

        // Log Localization info - Language, Number format, Date format
        try
        {
            var localizationInfo = BuildLocalizationInfoString();
            if (!string.IsNullOrEmpty(localizationInfo))
            {
                messagingService.AddInfo(localizationInfo, "Localization");
            }
        }
        catch (Exception)
        {
            // Localization info failed, log basic culture info
            try
            {
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                messagingService.AddInfo($"Culture: {culture.Name} ({culture.DisplayName})", "Localization");
            }
            catch { messagingService.AddInfo("Localization info unavailable", "Localization"); }
        }

        // Log hardware ID (this shouldn't fail, but wrap just in case)
        try
        {
            var licenseService = services.GetService<ILicenseClientService>();
            if (licenseService != null)
            {
                var hardwareId = licenseService.GetHardwareId();
                messagingService.AddInfo($"Hardware ID: {hardwareId}", "System");
            }
        }
        catch (Exception)
        {
            // Hardware ID not critical, skip silently
        }
    }

    /// <summary>
    /// Starts from the numeric Environment version and, when the registry has a product name,
    /// replaces it with that name, the display version and the build number.
    /// </summary>
    private string BuildOsInfoString()
    {
        var sb = new System.Text.StringBuilder();

        // Try to detect Windows 11 vs Windows 10
        try
        {
            var osVersion = Environment.OSVersion;
            sb.Append($"Windows {osVersion.Version.Major}.{osVersion.Version.Minor}.{osVersion.Version.Build}");

            // Try to get product name (Windows 11 vs 10)
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                if (key != null)
                {
                    var productName = key.GetValue("ProductName") as string;
                    var displayVersion = key.GetValue("DisplayVersion") as string;

                    if (!string.IsNullOrEmpty(productName))
                    {
                        // Clears the numeric text so the product name is not appended after it.
                        sb.Clear();
                        // Windows 11 keeps "Windows 10" as its registry product name; build 22000 is its first.
                        sb.Append(osVersion.Version.Build >= 22000 ? productName.Replace("Windows 10", "Windows 11") : productName);

                        // Add display version if available (e.g., "24H2", "23H2")
                        if (!string.IsNullOrEmpty(displayVersion))
                        {
                            sb.Append($" ({displayVersion})");
                        }

                        // Add build number
                        sb.Append($" [Build {osVersion.Version.Build}]");
                    }
                }
            }
            catch
            {
                // Registry not accessible, use basic version
            }
        }
        catch
        {
            // Use basic DeviceInfo
            sb.Append($"{Microsoft.Maui.Devices.DeviceInfo.Platform} {Microsoft.Maui.Devices.DeviceInfo.VersionString}");
        }

        return sb.ToString();
    }

    private string BuildLocalizationInfoString()
    {
        var currentCulture = System.Globalization.CultureInfo.CurrentCulture;
        var currentUICulture = System.Globalization.CultureInfo.CurrentUICulture;
        var sb = new System.Text.StringBuilder();

        // Language - Try to get from Windows preferred languages
        var languageDisplay = "Unknown";
        // If the WinRT preferred-languages call throws, the UI culture's display name is shown; an
        // empty list leaves "Unknown".
        try
        {
#if WINDOWS
            // Try to use WinRT API for Windows preferred languages
            var preferredLanguages = global::Windows.System.UserProfile.GlobalizationPreferences.Languages;
            if (preferredLanguages != null && preferredLanguages.Count > 0)
            {
                languageDisplay = string.Join(", ", preferredLanguages);
            }
#else
            languageDisplay = currentUICulture.DisplayName;
#endif
        }
        catch
        {
            // Fallback to culture's UI culture display name if WinRT fails
            languageDisplay = currentUICulture.DisplayName;
        }
        sb.Append($"Language: {languageDisplay}");

        // Number format from .NET
        var numberFormat = currentCulture.NumberFormat;
        // A fixed sample shows the grouping and decimal separators in use, e.g. "1,234,567.89" for
        // en-US or "1.234.567,89" for de-DE.
        var sampleNumber = 1234567.89;
        var formattedNumber = sampleNumber.ToString("N2", numberFormat);
        sb.Append($" | Number: {formattedNumber} (decimal: '{numberFormat.NumberDecimalSeparator}', group: '{numberFormat.NumberGroupSeparator}')");

        // Date/time format from .NET
        var now = DateTime.Now;
        // "d" is the culture's short date pattern and "T" its long time pattern, both shown with
        // the current local time.
        var shortDateFormat = now.ToString("d", currentCulture);
        var longTimeFormat = now.ToString("T", currentCulture);
        sb.Append($" | Date: {shortDateFormat} | Time: {longTimeFormat}");

        // Culture name
        sb.Append($" | Culture: {currentCulture.Name}");

        return sb.ToString();
    }
}
