using System;
using System.Net.Http;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using OOFindReplace.Desktop.Views;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Services;
using Microsoft.Extensions.DependencyInjection;
using ExisOne.Client;
using System.Globalization;

namespace OOFindReplace
{
    public partial class App : Application
    {
        /// <summary>
        /// Set once in the constructor and null until then; code that reads it earlier gets null.
        /// </summary>
        public static IServiceProvider? ServiceProvider { get; private set; }

        // Constructor with DI for SplashPage
        public App(IServiceProvider serviceProvider)
        {
            InitializeComponent();
            ServiceProvider = serviceProvider;

            // Create the splash page with all required dependencies injected
            var splashPage = serviceProvider.GetRequiredService<SplashPage>();
            // The splash page is the first page shown, resolved from the container so its own
            // dependencies are injected too.
            MainPage = splashPage;

            // Log startup information in background
            _ = Task.Run(() => LogStartupInfo(serviceProvider));
        }

        /// <summary>
        /// Runs on a thread-pool thread and must never throw, since nothing observes the task. Each
        /// entry sits in its own try block, so one failure only drops that line and the later
        /// entries are still logged.
        /// </summary>
        private void LogStartupInfo(IServiceProvider services)
        {
            // Get messaging service - return early if not available
            Desktop.Services.IMessagingService? messagingService = null;
            try
            {
                // Without a messaging service there is nowhere to write, so the whole method stops
                // here.
                messagingService = services.GetService<Desktop.Services.IMessagingService>();
                if (messagingService == null)
                    return;
            }
            catch (Exception)
            {
                return;
            }

            // Log version
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var version = assembly.GetName().Version;
                // Falls back to Major.Minor.Build, for example 1.4.2, and the informational
                // version replaces it when that attribute is present and not empty.
                var versionString = version != null
                    ? $"{version.Major}.{version.Minor}.{version.Build}"
                    : "Unknown";
                var infoVersion = assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
                if (infoVersion != null && !string.IsNullOrEmpty(infoVersion.InformationalVersion))
                {
                    versionString = infoVersion.InformationalVersion;
                }
                messagingService.AddInfo($"OOFindReplace version {versionString}", "Startup");
            }
            catch (Exception)
            {
                // Silently ignore errors
            }

            // Log OS version
            try
            {
                var osInfo = BuildOsInfoString();
                if (!string.IsNullOrEmpty(osInfo))
                {
                    messagingService.AddInfo(osInfo, "System");
                }
            }
            catch (Exception)
            {
                // Silently ignore errors
            }

            // Log localization/language info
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
                // Silently ignore errors
            }

            // Log HardwareId early so it's in the log buffer right away
            try
            {
                // The hardware id is logged on its own, before the licence check, so it reaches
                // the log even if the slower licence calls fail or never finish.
                var licenseService = services.GetService<ILicenseClientService>();
                if (licenseService != null)
                {
                    var hardwareId = licenseService.GetHardwareId();
                    messagingService.AddInfo($"Hardware ID: {hardwareId}", "System");
                }
            }
            catch (Exception)
            {
                // Silently ignore errors
            }

            // Log license/trial status early so it's in the log buffer right away
            try
            {
                // Not awaited, so the licence calls never hold up this method. Their exceptions
                // are caught inside the async method, not by this catch.
                var licenseService = services.GetService<ILicenseClientService>();
                if (licenseService != null)
                {
                    // Fire-and-forget - don't block startup
                    _ = LogLicenseStatusAsync(licenseService, messagingService);
                }
            }
            catch (Exception)
            {
                // Silently fail - trial status is non-critical
            }
        }

        /// <summary>
        /// Log license/trial status asynchronously (fire-and-forget).
        /// </summary>
        private async Task LogLicenseStatusAsync(ILicenseClientService licenseService, Desktop.Services.IMessagingService messagingService)
        {
            try
            {
                var isValid = await licenseService.IsLicenseValidAsync();
                var email = await licenseService.GetLicenseEmailAsync();
                var licenseExpiration = await licenseService.GetLicenseExpirationDateAsync();

                // Licensed mode needs both an email and an expiry date; if either is missing, the
                // status is treated as a trial.
                if (!string.IsNullOrEmpty(email) && licenseExpiration.HasValue)
                {
                    // Licensed mode
                    messagingService.AddInfo($"License: {(isValid ? "Valid" : "Invalid")} | Email: {email} | Expires: {licenseExpiration.Value:yyyy-MM-dd}", "License");
                }
                else
                {
                    // Call server for authoritative trial expiration
                    var serverResponse = await licenseService.CheckTrialFromServerAsync();

                    DateTime? trialExpiration;
                    string source;

                    // The server answer counts only when it reports success and carries a date; it
                    // is then written to the local store so later local reads match it.
                    if (serverResponse.Success && serverResponse.ExpirationDate != null)
                    {
                        trialExpiration = serverResponse.ExpirationDate;
                        source = "from ExisOne server";
                        // Update local cache
                        await licenseService.SetTrialExpirationDateAsync(serverResponse.ExpirationDate.Value);
                    }
                    else
                    {
                        // Server call failed, use local fallback
                        trialExpiration = await licenseService.GetTrialExpirationDateAsync();
                        // Reached when the server fails or returns no date; the local value may
                        // also be null, which shows as "Unknown".
                        source = "calculated locally (server call failed)";
                    }

                    var expirationStr = trialExpiration?.ToString("yyyy-MM-dd") ?? "Unknown";
                    // Counts whole calendar days by comparing dates with the time dropped, so an
                    // expiry of tomorrow gives 1 and one from last week gives a negative number.
                    // An unknown expiry shows 0.
                    var daysRemaining = trialExpiration.HasValue
                        ? (int)(trialExpiration.Value.Date - DateTime.Today).TotalDays
                        : 0;
                    messagingService.AddInfo($"License: Trial mode | Expires: {expirationStr} ({daysRemaining} days remaining) [{source}]", "License");
                }
            }
            catch (Exception)
            {
                // Silently fail
            }
        }

        /// <summary>
        /// Build OS info string with Windows version details.
        /// </summary>
        private string BuildOsInfoString()
        {
            var sb = new StringBuilder();
            try
            {
                // Get build number to determine Windows 11 (build >= 22000)
                var version = Environment.OSVersion.Version;
                var buildNumber = version.Build;
                // The build number decides the label: 22000 and above reads as Windows 11,
                // anything lower as Windows 10.
                var windowsVersion = buildNumber >= 22000 ? "Windows 11" : "Windows 10";

                // Try to get display version and edition from registry
                var displayVersion = "";
                var editionId = "";
                try
                {
                    // Edition and display version are optional extras; if the registry cannot be
                    // read, both stay empty and are left out of the text.
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    {
                        if (key != null)
                        {
                            displayVersion = key.GetValue("DisplayVersion") as string ?? "";
                            editionId = key.GetValue("EditionID") as string ?? "";
                        }
                    }
                }
                catch
                {
                    // Registry access may fail, that's OK
                }

                sb.Append(windowsVersion);
                if (!string.IsNullOrEmpty(editionId))
                {
                    sb.Append($" {editionId}");
                }
                if (!string.IsNullOrEmpty(displayVersion))
                {
                    sb.Append($" ({displayVersion})");
                }
                // Example result: "Windows 11 Professional (23H2) [Build 22631]", with the edition
                // and parentheses dropped when empty.
                sb.Append($" [Build {buildNumber}]");
            }
            catch
            {
                // Fallback to basic info
                sb.Append($"{DeviceInfo.Platform} {DeviceInfo.VersionString}");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Build localization info string with all language/culture details.
        /// </summary>
        private string BuildLocalizationInfoString()
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            var sb = new StringBuilder();

            // Windows display language (comma-separated since Windows allows multiple languages)
            var windowsLanguage = uiCulture.DisplayName;
#if WINDOWS
            try
            {
                var userLanguages = global::Windows.System.UserProfile.GlobalizationPreferences.Languages;
                if (userLanguages != null && userLanguages.Count > 0)
                {
                    windowsLanguage = string.Join(", ", userLanguages);
                }
            }
            catch { } // Use fallback
#endif

            sb.Append($"Language: {windowsLanguage}");

            // Number format example
            var nf = culture.NumberFormat;
            // A fixed sample value, so the log shows how this culture groups digits and places the
            // decimal separator.
            var exampleNumber = 1234567.89;
            sb.Append($" | Number: {exampleNumber.ToString("N2", nf)}");
            sb.Append($" (decimal: '{nf.NumberDecimalSeparator}', group: '{nf.NumberGroupSeparator}')");

            // Date/time format example
            var now = DateTime.Now;
            // Uses the current culture's short date and long time patterns, so the log shows the
            // user's own formats.
            sb.Append($" | Date: {now.ToString("d", culture)}");
            sb.Append($" | Time: {now.ToString("T", culture)}");

            // Culture info
            sb.Append($" | Culture: {culture.Name}");

            return sb.ToString();
        }

    }
}
