/*
 * Manages the app's licensing through the ExisOne client library. It activates keys online or
 * offline, validates and deactivates them, tracks a trial period, reports newer versions and sends
 * support tickets. License data is serialized to JSON, protected for the current user,
 * Base64-encoded and kept in SecureStorage, while the hardware ID and first-install time live in
 * plain Preferences. Many public methods first read the stored license data and then choose
 * between local offline-code checks and server calls. Activation and validation paths update the
 * shared ActivationState.IsActivated flag. Messages go to an optional messaging service found
 * lazily in the MAUI service container, and the UpdateAvailable event signals a newer server
 * version.
 */
using System.Text.Json;
using ExisOne.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using OOFindReplace.Desktop.Services;
using System.Security.Cryptography;
using System.Text;

namespace OOFindReplace.Services
{
    /// <summary>
    /// Implements ILicenseClientService. The hardware ID persisted during construction is the one
    /// that every later activation, validation and deactivation sends.
    /// </summary>
    public class LicenseClientService : ILicenseClientService
    {
        /// <summary>
        /// Built once in the constructor from the base address, access token and bundled public
        /// key. It is used for online calls, offline-code checks, hardware ID generation,
        /// deactivation and support tickets.
        /// </summary>
        private readonly ExisOneClient _client;
        /// <summary>
        /// Set to Preferences.Default. It holds the hardware ID and the first-install timestamp as
        /// unprotected strings, unlike license and trial data, which go through SecureStorage.
        /// </summary>
        private readonly IPreferences _preferences;
        /// <summary>
        /// Resolved once in the constructor and may stay null when the MAUI application or its
        /// handler is not yet available. GetMessagingService repeats the lookup in that case.
        /// </summary>
        private readonly IMessagingService? _messagingService;

        // Obfuscated storage keys to obscure license system
        private const  string LicenseDataKey   = "oofr_cfg_a7x9";
        /// <summary>
        /// Preferences key for the hardware ID. Once a value is stored, this class never replaces
        /// it, so stored license data stays tied to that ID.
        /// </summary>
        private const  string HardwareIdKey    = "oofr_sys_m3k2";
        /// <summary>
        /// SecureStorage key for the protected trial expiration. SetTrialExpirationDateAsync writes
        /// it, and GetTrialExpirationDateAsync reads it before computing any local value.
        /// </summary>
        private const  string TrialExpirationKey = "oofr_trl_e5y8";
        /// <summary>
        /// Preferences key for the first-launch timestamp, stored in round-trip "o" format. That
        /// timestamp anchors the locally computed trial end.
        /// </summary>
        private const  string FirstInstallDateKey = "oofr_fid_k4p1";
        /// <summary>
        /// Product name passed to every validate, activate, deactivate and support-ticket call.
        /// </summary>
        private const  string ProductName      = "Open Office Find Replace";
        /// <summary>
        /// Trial length in days. It is added to the first-install time, or to today when reading
        /// trial data throws.
        /// </summary>
        private const  int DefaultTrialDays    = 14;
        /// <summary>
        /// Download page used by the clickable update messages and returned by GetUpdateUrl.
        /// </summary>
        private const  string UpdateUrl        = "https://www.downloads.example/openoffice-find-replace";
        /// <summary>
        /// Limits LogLicenseStatusAsync to one status line per instance. Later runs still
        /// revalidate and update ActivationState.
        /// </summary>
        private bool _hasLoggedInitialStatus;

        /// <summary>
        /// Event fired when an update is available from the server.
        /// Subscribers can show a notification to the current user.
        /// </summary>
        public event EventHandler<string>? UpdateAvailable;

        // Configuration split to avoid plain text in binary
        private static string GetApiBaseUrl()
        {
            return "https://" +  "activation-service"  + "-a1b2c3" + ".example/";
        }

        private static string GetAccessToken()
        {
            return "<EXISONE_ACCESS_TOKEN>";
        }

        private static string GetOfflinePublicKey()
        {
            // Static RSA public key used to verify offline activation codes.
            // No URL or username required — the key is bundled in this app.
            return "-----BEGIN PUBLIC KEY-----\n" +
                              "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAs0jM" +
                              "rVmwDO99IvDI8my5cIfAs+a5sgRly5djFeL+l+VX14rkXPgM" +
                              "3qinrkWt4ikHhLjVbXKvITXpVHRO+V9pqMVxr8g/jfIUimJi" +
                              "fdfwv+S2B26jsJrkZj9XyVNs/LMWtKqA1vvat/9SKlrpEHuE" +
                              "lpvnX8fDlA2JbDENYYsK91W/F5JIxsOnPAa7pbetGR/MWeUc" +
                              "gAZb+VR7rPi+5C/6P/J5kzx8yuGXw0Tv/4EiX+JddEO0LfO/" +
                              "5rfapNnk8iOjz0+VwRZPMAFCWrRA2kalxhTvozriSKDXv9Yd" +
                              "G/SCGKEdOD+HzG9k5xod57rZ2aNwuzOq8+TQeUP6FNZCZYmo" +
                              "+QIDAQAB" +
                              "\n-----END PUBLIC KEY-----";
        }

        /// <summary>
        /// Order matters here. The preferences and the client must both exist before
        /// EnsureHardwareIdPersisted runs, because it reads the former and asks the latter to
        /// generate an ID.
        /// </summary>
        public LicenseClientService()
   {
       _preferences     = Preferences.Default;
       _client          = new ExisOneClient(new ExisOneClientOptions
       {
           BaseUrl           = GetApiBaseUrl(),
           AccessToken       = GetAccessToken(),
           OfflinePublicKey  = GetOfflinePublicKey() // static — no URL/auth needed
       });

       // Lookup failures are swallowed so construction never fails for want of a messaging
       // service. Logging then does nothing until GetMessagingService finds one.
       try
       {
           _messagingService = Application.Current?.Handler?.MauiContext?.Services
               .GetService(typeof(IMessagingService)) as IMessagingService;
       }
       catch
       {
           _messagingService = null;
       }

       EnsureHardwareIdPersisted();
   }

   /// <summary>
   /// Generates and stores an ID only when none is stored. The value written on first run is
   /// therefore the one used afterwards, whatever GenerateHardwareId would return later.
   /// </summary>
   private void EnsureHardwareIdPersisted()
   {
       var stored = _preferences.Get(HardwareIdKey, string.Empty);
       if (string.IsNullOrEmpty(stored))
       {
           var id = _client.GenerateHardwareId();
           _preferences.Set(HardwareIdKey, id);
       }
   }

        /// <summary>
        /// Logs the current license status.
        /// Call this once during app startup.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Delegates to LogLicenseStatusAsync, which sets the status, trial expiry and
            // ActivationState. That method catches its own exceptions, so awaiting this does not
            // throw for license failures.
            await LogLicenseStatusAsync();
        }

        /// <summary>
        /// Gets the messaging service, attempting to get it from services if not initially available
        /// </summary>
        private IMessagingService? GetMessagingService()
        {
            // Returns the instance found by the constructor when there is one. Otherwise it
            // repeats the lookup on every call without caching, so a service registered after
            // construction is still found.
            if (_messagingService != null)
            {
                return _messagingService;
            }

            // Try to get service from MAUI services if not cached
            try
            {
                // Null at any step of the chain yields null, and container exceptions also map to
                // null. Callers therefore use ?. on the result.
                return Application.Current?.Handler?.MauiContext?.Services
                    .GetService(typeof(IMessagingService)) as IMessagingService;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Logs the current license status to Messages tab
        /// </summary>
        private async Task LogLicenseStatusAsync()
        {
            // Has two branches. With stored license data, it revalidates and reports validity and
            // expiry. Without it, it clears ActivationState and asks the server for trial status
            // before falling back to the local trial date.
            try
            {
                var messagingService = GetMessagingService();
                var licenseData      = await GetLicenseDataAsync();
                var hardwareId       = GetHardwareId();

                if (licenseData != null)
                {
                    // Validate in background without polluting the Messages tab on every startup.
                    var isValid = await ValidateLicenseInternalAsync(logResult: false);
                    // Mirrors the validation result into the shared flag, so UI that reads
                    // ActivationState reflects it after startup.
                    ActivationState.IsActivated = isValid;
                    if (!_hasLoggedInitialStatus)
                    {
                        _hasLoggedInitialStatus = true;
                        // The date shown comes from the data read before validation. An expiration
                        // refreshed by that validation therefore appears in the next startup's
                        // line.
                        var expiry = licenseData.ExpirationDate.ToString("yyyy-MM-dd");
                        messagingService?.AddInfo($"License: {(isValid ? "Valid" : "Invalid")} | Email: {licenseData.Email} | Expires: {expiry}", "License");
                    }
                }
                else
                {
                    ActivationState.IsActivated = false;

                    // Stays null if the server call throws or returns no expiration, which selects
                    // the locally known trial date below.
                    DateTime? serverTrialExpiration = null;
                    
                    // Always validate SDK on startup to get the trial expiration from the server
                    try
                    {
                        var version = GetAppVersion();
                        // A null activation key asks the server about this hardware ID without a
                        // license. Only the expiration element of the returned tuple is used here.
                        var (_, _, expirationDate, _, _, _) = await _client.ValidateAsync(hardwareId, ProductName, null, version);
                        
                        // Store SDK expiration date for Status tab display
                        if (expirationDate.HasValue)
                        {
                            serverTrialExpiration = expirationDate.Value;
                            // Persisting the server date makes later GetTrialExpirationDateAsync
                            // calls prefer it over the first-install calculation, including when
                            // offline.
                            await SetTrialExpirationDateAsync(expirationDate.Value);
                            messagingService?.AddInfo($"ExisOne SDK Trial Expiration: {expirationDate.Value:yyyy-MM-dd}", "License");
                        }
                    }
                    catch (Exception)
                    {
                        // Fall through to local trial check
                    }

                    // The server value wins. Otherwise the stored protected date is used, or
                    // first-install time plus DefaultTrialDays.
                    var trialExpiration = serverTrialExpiration ?? await GetTrialExpirationDateAsync();

                    if (!_hasLoggedInitialStatus)
                    {
                        _hasLoggedInitialStatus = true;
                        var expiryStr = trialExpiration?.ToString("yyyy-MM-dd") ?? "Unknown";
                        // Counts whole calendar days. An expiry at any hour three days after today
                        // gives 3, the expiry day itself gives 0, and past dates go negative. With
                        // no date, 0 is shown.
                        var daysRemaining = trialExpiration.HasValue ? (trialExpiration.Value.Date - DateTime.Today).Days : 0;
                        var source = serverTrialExpiration != null ? "from server" : "calculated locally";
                        messagingService?.AddInfo($"License: Trial mode | Expires: {expiryStr} ({daysRemaining} days remaining) [{source}]", "License");
                    }
                }
            }
            catch (Exception ex)
            {
                // Unexpected failures are reported instead of thrown, so startup continues.
                // ActivationState keeps whatever value was set before the failure.
                GetMessagingService()?.AddError($"Error checking license status: {ex.Message}", "License");
            }
        }

        /// <summary>
        /// Reads the persisted ID and regenerates it only if the preference was cleared after
        /// construction. The second read returns what EnsureHardwareIdPersisted just stored.
        /// </summary>
        public string GetHardwareId()
        {
            var stored = _preferences.Get(HardwareIdKey, string.Empty);
            if (string.IsNullOrEmpty(stored))
            {
                EnsureHardwareIdPersisted();
                stored = _preferences.Get(HardwareIdKey, string.Empty);
            }
            return stored;
        }

        /// <summary>
        /// Gets the version of the ExisOne SDK being used.
        /// </summary>
        /// <returns>The SDK version string.</returns>
        public string GetSdkVersion()
        {
            try
            {
                // Any failure while reading the client version is reported as the text Unknown
                // instead of propagating.
                return _client.GetVersion();
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Chooses the route by the key's shape. Offline codes are checked locally with
        /// ValidateOffline; other keys are activated and then validated online. Success saves
        /// license data and sets ActivationState. Each failure fills ErrorMessage and logs it, and
        /// exceptions become a failed result instead of propagating.
        /// </summary>
        public async Task<LicenseActivationResult> ActivateLicenseAsync(string activationKey, string email)
        {
            var result = new LicenseActivationResult();

            try
            {
                var hardwareId = GetHardwareId();
                GetMessagingService()?.AddInfo($"Attempting license activation for {email}", "License");

                // Offline (key-block) activation: 52+ chars contain dashes
                if (IsOfflineCode(activationKey))
                {
                    // The offline check is synchronous and matches the code against this machine's
                    // hardware ID.
                    var offlineResult = _client.ValidateOffline(activationKey, hardwareId);
                    if (offlineResult.IsValid)
                    {
                        // When the code carries no expiration, the license gets one year from now.
                        // IsOfflineCode = true keeps later validation local.
                        var licenseData = new LicenseData
                        {
                            ActivationKey = activationKey,
                            Email = email,
                            HardwareId = hardwareId,
                            ActivationDate = DateTime.UtcNow,
                            ExpirationDate = offlineResult.ExpirationDate ?? DateTime.UtcNow.AddYears(1),
                            Features = offlineResult.Features,
                            IsOfflineCode = true
                        };
                        await SaveLicenseDataAsync(licenseData);
                        ActivationState.IsActivated = true;
                        result.IsSuccess = true;
                        result.ExpirationDate = licenseData.ExpirationDate;
                        GetMessagingService()?.AddInfo($"Offline license activated successfully. Expires: {licenseData.ExpirationDate:yyyy-MM-dd}", "License");
                    }
                    else
                    {
                        result.IsSuccess = false;
                        // Reasons are checked in order, so a code that is both expired and issued
                        // for another machine reports expiry.
                        if (offlineResult.IsExpired)
                            result.ErrorMessage = "Offline license code has expired.";
                        else if (offlineResult.HardwareMismatch)
                            result.ErrorMessage = "Offline license code was generated for a different hardware ID.";
                        else
                            result.ErrorMessage = "Invalid offline license code.";
                        GetMessagingService()?.AddError(result.ErrorMessage, "License");
                    }
                    // Returning here means an offline code never reaches the online activation
                    // call.
                    return result;
                }

                var appVersion = GetAppVersion();
                // Online activation sends the key, email, hardware ID and app version. Its result
                // alone creates no local data; a follow-up validation decides that.
                var response = await _client.ActivateAsync(activationKey, email, hardwareId, ProductName, appVersion);

                if (response.Success)
                {
                    // Activate succeeded — now validate to confirm and get expiration
                    var (isValid, validationStatus, expirationDate, features, serverVersion, minimumRequiredVersion) =
                        await _client.ValidateAsync(hardwareId, ProductName, activationKey, appVersion);

                    // Only a positive follow-up validation saves data. As in the offline branch, a
                    // missing expiration defaults to one year from now.
                    if (isValid)
                    {
                        var licenseData = new LicenseData
                        {
                            ActivationKey = activationKey,
                            Email = email,
                            HardwareId = hardwareId,
                            ActivationDate = DateTime.UtcNow,
                            ExpirationDate = expirationDate ?? DateTime.UtcNow.AddYears(1),
                            Features = features,
                            IsOfflineCode = false
                        };

                        await SaveLicenseDataAsync(licenseData);
                        ActivationState.IsActivated = true;

                        result.IsSuccess = true;
                        result.ExpirationDate = licenseData.ExpirationDate;

                        GetMessagingService()?.AddInfo($"License activated successfully. Expires: {licenseData.ExpirationDate:yyyy-MM-dd}", "License");

                        // Check if update is available
                        CheckForUpdate(serverVersion);
                    }
                    else if (validationStatus == "version_outdated")
                    {
                        // An outdated version is reported separately. It also posts a clickable
                        // update-required message naming the minimum version, or "latest" when the
                        // server gave none.
                        result.IsSuccess = false;
                        result.ErrorMessage = $"Your version is outdated. Please upgrade to version {minimumRequiredVersion} or later.";
                        GetMessagingService()?.AddError(result.ErrorMessage, "License");
                        NotifyUpdateAvailable(minimumRequiredVersion ?? "latest");
                    }
                    else
                    {
                        // The server accepted activation but validation failed. Nothing is stored,
                        // and the raw status is shown.
                        result.IsSuccess = false;
                        result.ErrorMessage = $"Validation failed after activation: {validationStatus}";
                        GetMessagingService()?.AddError(result.ErrorMessage, "License");
                    }
                }
                else if (response.ErrorCode == "version_outdated")
                {
                    // The server can reject activation itself because of an old app version. The
                    // same update-required notice is posted.
                    result.IsSuccess = false;
                    result.ErrorMessage = $"Your version is outdated. Please upgrade to version {response.MinimumRequiredVersion} or later.";
                    GetMessagingService()?.AddError(result.ErrorMessage, "License");
                    NotifyUpdateAvailable(response.MinimumRequiredVersion ?? "latest");
                }
                else
                {
                    result.IsSuccess = false;
                    // Falls back to a generic text when the server supplies no message.
                    result.ErrorMessage = response.ErrorMessage ?? "Activation failed";
                    GetMessagingService()?.AddError($"Activation failed: {result.ErrorMessage}", "License");
                }
            }
            catch (HttpRequestException httpEx)
            {
                // HTTP failures carry the exception message into the result, so the caller can
                // display it.
                var serverError = httpEx.Message;
                result.IsSuccess = false;
                result.ErrorMessage = serverError;
                GetMessagingService()?.AddError($"Activation failed: {serverError}", "License");
            }
            catch (Exception ex)
            {
                result.IsSuccess = false;
                result.ErrorMessage = ex.Message;
                GetMessagingService()?.AddError($"Activation error: {ex.Message}", "License");
            }

            return result;
        }

        /// <summary>
        /// A key counts as offline only if it is longer than 50 characters and contains a dash. For
        /// example, a 51-character dashed key qualifies, while a 40-character dashed key goes
        /// online.
        /// </summary>
        private static bool IsOfflineCode(string key) =>
            key.Length > 50 && key.Contains('-');

        /// <summary>
        /// Needs stored license data and sends the stored key with this machine's hardware ID. Only
        /// a successful result removes local data and clears ActivationState. A failed result or an
        /// exception leaves the stored license in place and returns false.
        /// </summary>
        public async Task<bool> DeactivateLicenseAsync()
        {
            try
            {
                var licenseData = await GetLicenseDataAsync();
                if (licenseData == null)
                {
                    GetMessagingService()?.AddWarning("Cannot deactivate: No license data found", "License");
                    return false;
                }

                var hardwareId = GetHardwareId();
                // Logs only the first eight characters of the hardware ID.
                GetMessagingService()?.AddInfo($"Deactivating license for hardware: {hardwareId.Substring(0, 8)}...", "License");

                var result = await _client.DeactivateSmartAsync(licenseData.ActivationKey, hardwareId, ProductName);

                if (result.Success)
                {
                    // ServerNotified false still counts as success. The message says the server
                    // will be told later, and local data is removed anyway.
                    if (result.ServerNotified)
                    {
                        GetMessagingService()?.AddInfo("Server deactivation successful", "License");
                    }
                    else
                    {
                        GetMessagingService()?.AddInfo("Local deactivation successful (server will be notified when online)", "License");
                    }

                    await RemoveLicenseDataAsync();
                    ActivationState.IsActivated = false;
                    GetMessagingService()?.AddInfo("License deactivated and local data removed", "License");
                    return true;
                }

                GetMessagingService()?.AddError("Deactivation failed", "License");
                return false;
            }
            catch (HttpRequestException httpEx)
            {
                var serverError = httpEx.Message;
                GetMessagingService()?.AddError($"Server deactivation failed: {serverError}", "License");
                return false;
            }
            catch (Exception ex)
            {
                GetMessagingService()?.AddError($"Error deactivating license: {ex.Message}", "License");
                return false;
            }
        }

        /// <summary>
        /// Copies stored fields into a LicenseDetails without contacting the server; Features and
        /// the offline flag are not included. Null means there is no readable license data.
        /// </summary>
        public async Task<LicenseDetails?> GetLicenseDetailsAsync()
        {
            var licenseData = await GetLicenseDataAsync();
            if (licenseData == null) return null;

            return new LicenseDetails
            {
                ActivationKey  = licenseData.ActivationKey,
                Email          = licenseData.Email,
                HardwareId     = licenseData.HardwareId,
                ActivationDate = licenseData.ActivationDate,
                ExpirationDate = licenseData.ExpirationDate
            };
        }

        /// <summary>
        /// Public entry point that passes logResult false. Errors and fallbacks are handled inside
        /// ValidateLicenseInternalAsync.
        /// </summary>
        public async Task<bool> ValidateLicenseAsync()
        {
            return await ValidateLicenseInternalAsync(logResult: false);
        }

        /// <summary>
        /// Validates stored data: offline codes locally, other keys through the server, refreshing
        /// the stored expiration and features when they change. A 403 response counts as invalid
        /// without fallback. Any other exception falls back to the stored expiration date, so an
        /// unexpired online license still validates when the server cannot be reached.
        /// </summary>
        private async Task<bool> ValidateLicenseInternalAsync(bool logResult)
        {
            try
            {
                var licenseData = await GetLicenseDataAsync();
                if (licenseData == null) return false;

                var hardwareId = GetHardwareId();

                // The route is fixed by the IsOfflineCode value recorded at activation.
                if (licenseData.IsOfflineCode)
                {
                    // Offline activation — validate locally against the stored signed payload, no HTTP needed
                    var offlineResult = _client.ValidateOffline(licenseData.ActivationKey, hardwareId);
                    var isValid = offlineResult.IsValid;
                    var expiration = offlineResult.ExpirationDate;
                    var features = offlineResult.Features;

                    if (isValid)
                    {
                        ActivationState.IsActivated = true;
                        // Refresh stored expiration in case it changed
                        if (expiration.HasValue && expiration.Value != licenseData.ExpirationDate)
                        {
                            // Saves only when the code reports a different expiration, and updates
                            // features together with it.
                            licenseData.ExpirationDate = expiration.Value;
                            licenseData.Features = features;
                            await SaveLicenseDataAsync(licenseData);
                        }
                        return true;
                    }

                    // An expired, mismatched or otherwise invalid code clears the flag but keeps
                    // the stored data.
                    ActivationState.IsActivated = false;
                    return false;
                }
                else
                {
                    var appVersion = GetAppVersion();
                    var (isValid, status, expiration, features, serverVersion, minimumRequiredVersion) =
                        await _client.ValidateAsync(hardwareId, ProductName, licenseData.ActivationKey, appVersion);

                    // Checked before isValid, so an outdated version counts as invalid whatever
                    // isValid says.
                    if (status == "version_outdated")
                    {
                        ActivationState.IsActivated = false;
                        GetMessagingService()?.AddError($"Your version is outdated. Please upgrade to version {minimumRequiredVersion} or later.", "License");
                        NotifyUpdateAvailable(minimumRequiredVersion ?? "latest");
                        return false;
                    }

                    if (isValid)
                    {
                        // A valid result also compares the server version with the running one,
                        // which may post a message and raise UpdateAvailable.
                        ActivationState.IsActivated = true;
                        // Handle update badge if server is newer
                        CheckForUpdate(serverVersion);
                        // Refresh stored expiration in case it changed
                        if (expiration.HasValue && expiration.Value != licenseData.ExpirationDate)
                        {
                            // Same refresh rule as the offline branch: save only when the
                            // expiration differs.
                            licenseData.ExpirationDate = expiration.Value;
                            licenseData.Features = features;
                            await SaveLicenseDataAsync(licenseData);
                        }
                        return true;
                    }

                    ActivationState.IsActivated = false;
                    // The status text is matched case-insensitively against a permission message.
                    // Other invalid statuses return false without any message.
                    if (status?.Contains("verify permission required", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        GetMessagingService()?.AddError($"License validation failed: verify permission required. Please update token permissions in dashboard.", "License");
                    }
                    return false;
                }
            }
            catch (HttpRequestException httpEx) when (httpEx.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                // The exception filter routes 403 here ahead of the general catch. Unlike that
                // catch, this path does not fall back to local data.
                GetMessagingService()?.AddError("License validation: verify permission required. Update token permissions in dashboard.", "License");
                ActivationState.IsActivated = false;
                return false;
            }
            catch (Exception ex)
            {
                // Network errors, exceptions from offline checks and any other failures defer to
                // the stored expiration date.
                GetMessagingService()?.AddWarning($"Online validation failed, using local data: {ex.Message}", "License");
                return await FallbackLocalValidationAsync();
            }
        }

        /// <summary>
        /// Validates offline: the license is valid when stored data exists and its expiration is
        /// not before the current UTC time. For example, data expiring tomorrow passes, while data
        /// that expired an hour ago fails. Unreadable data counts as none.
        /// </summary>
        private async Task<bool> FallbackLocalValidationAsync()
        {
            var licenseData = await GetLicenseDataAsync();
            if (licenseData == null)
            {
                ActivationState.IsActivated = false;
                return false;
            }

            if (licenseData.ExpirationDate < DateTime.UtcNow)
            {
                ActivationState.IsActivated = false;
                return false;
            }

            ActivationState.IsActivated = true;
            return true;
        }

        /// <summary>
        /// Returns false without any call when no data is stored. Otherwise it runs the normal
        /// validation, with the local expiration check as the fallback if that throws.
        /// </summary>
        public async Task<bool> IsLicenseValidAsync()
        {
            var licenseData = await GetLicenseDataAsync();
            if (licenseData == null)
                return false;

            try
            {
                return await ValidateLicenseAsync();
            }
            catch (Exception ex)
            {
                _ = ex;
                return await FallbackLocalValidationAsync();
            }
        }

        public async Task<DateTime?> GetLicenseExpirationDateAsync()
        {
            var licenseData = await GetLicenseDataAsync();
            // Reads stored data only. Returns null when nothing is stored or the data cannot be
            // decrypted or parsed.
            return licenseData?.ExpirationDate;
        }

        public async Task<string> GetLicenseEmailAsync()
        {
            var licenseData = await GetLicenseDataAsync();
            // Returns an empty string rather than null when no license is stored.
            return licenseData?.Email ?? string.Empty;
        }

        /// <summary>
        /// Posts the ticket through the client under this product's name. Any exception is logged
        /// and reported as false.
        /// </summary>
        public async Task<bool> SendSupportTicketAsync(string email, string subject, string message)
        {
            try
            {
                GetMessagingService()?.AddInfo($"Sending support ticket: {subject}", "Support");

                await _client.SendSupportTicketAsync(ProductName, email, subject, message);

                GetMessagingService()?.AddInfo("Support ticket sent successfully", "Support");
                return true;
            }
            catch (Exception ex)
            {
                GetMessagingService()?.AddError($"Failed to send support ticket: {ex.Message}", "Support");
                return false;
            }
        }

        public string GetAppVersion()
        {
            // Gives the installed app's version string, which is sent to the server and parsed
            // with Version in CheckForUpdate.
            return AppInfo.Current.VersionString;
        }

        public string GetUpdateUrl()
        {
            return UpdateUrl;
        }

        /// <summary>
        /// Priority order: the stored protected date, then first-install time plus
        /// DefaultTrialDays, then today plus DefaultTrialDays if anything throws. Every path
        /// returns a value. Through GetFirstInstallDate, a read can also record the first-install
        /// time.
        /// </summary>
        public async Task<DateTime?> GetTrialExpirationDateAsync()
        {
            try
            {
                var encryptedDate = await SecureStorage.Default.GetAsync(TrialExpirationKey);
                if (!string.IsNullOrEmpty(encryptedDate))
                {
                    var dateStr = DecryptData(encryptedDate);
                    // RoundtripKind keeps the DateTimeKind written by the "o" format. An
                    // unparsable string falls through to the install-date calculation.
                    if (DateTime.TryParse(dateStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expirationDate))
                        return expirationDate;
                }

                // Calculate expiration based on first install date + 14 days
                var firstInstallDate = GetFirstInstallDate();
                // For example, a first launch recorded at some UTC time gives an expiry fourteen
                // days later at the same time of day.
                var calculatedExpiration = firstInstallDate.AddDays(DefaultTrialDays);
                return calculatedExpiration;
            }
            catch (Exception)
            {
                // On error, return a date that's 14 days from now as fallback
                return DateTime.Today.AddDays(DefaultTrialDays);
            }
        }

        /// <summary>
        /// Stores the date in round-trip "o" format, protected and Base64-encoded like license
        /// data. Storage errors are ignored, leaving the local calculation in effect.
        /// </summary>
        public async Task SetTrialExpirationDateAsync(DateTime expirationDate)
        {
            try
            {
                var dateStr = expirationDate.ToString("o");
                var encryptedDate = EncryptData(dateStr);
                await SecureStorage.Default.SetAsync(TrialExpirationKey, encryptedDate);
            }
            catch (Exception)
            {
                // Ignore storage errors
            }
        }

        /// <summary>
        /// Combines license and trial state. A valid license returns status "licensed". Otherwise
        /// the result describes the trial, even when a license exists but failed validation. Only
        /// dates are compared, so expiry today gives "trial" and expiry yesterday gives
        /// "trial_expired". Any exception gives status "error" with the trial marked expired.
        /// </summary>
        public async Task<LicenseValidationInfo> ValidateWithTrialInfoAsync()
        {
            var result = new LicenseValidationInfo();

            try
            {
                var licenseData = await GetLicenseDataAsync();

                if (licenseData != null)
                {
                    var isValid = await ValidateLicenseInternalAsync(logResult: false);
                    result.IsValid = isValid;
                    // Read after validation, so it reflects any expiration refresh that validation
                    // saved.
                    result.ExpirationDate = await GetLicenseExpirationDateAsync();
                    if (isValid)
                    {
                        result.IsTrialMode = false;
                        result.IsTrialExpired = false;
                        result.Status = "licensed";
                        return result;
                    }
                }

                result.IsValid = false;
                result.IsTrialMode = false;

                // For an invalid license, this replaces the license expiration set above with the
                // trial expiration.
                var trialExpiration = await GetTrialExpirationDateAsync();
                result.ExpirationDate = trialExpiration;
                if (trialExpiration.HasValue && trialExpiration.Value.Date >= DateTime.Today)
                {
                    result.IsTrialMode = true;
                    result.IsTrialExpired = false;
                    result.Status = "trial";
                }
                else
                {
                    result.IsTrialMode = false;
                    result.IsTrialExpired = true;
                    result.Status = "trial_expired";
                }

                return result;
            }
            catch (Exception)
            {
                result.IsValid = false;
                result.IsTrialMode = false;
                result.IsTrialExpired = true;
                result.Status = "error";
                return result;
            }
        }

        /// <summary>
        /// Asks the server about this hardware ID without a license key and copies every element of
        /// the returned tuple into the response. Success only means the call completed; IsValid and
        /// Status carry the server's verdict. The raw answer goes to the console and to Messages,
        /// and the expiration is not stored.
        /// </summary>
        public async Task<TrialServerResponse> CheckTrialFromServerAsync()
        {
            var response = new TrialServerResponse();

            try
            {
                var hardwareId = GetHardwareId();
                var version = GetAppVersion();

                System.Console.WriteLine($"*** EXISONE SDK: Calling ValidateAsync... ***");

                // Always call validate - don't cache result!
                var (isValid, status, expirationDate, features, serverVersion, minimumRequiredVersion) =
                    await _client.ValidateAsync(hardwareId, ProductName, null, version);

                // Once we reach here, network and validation request succeeded.
                response.Success              = true;
                response.IsValid              = isValid;
                response.Status               = status;
                response.ExpirationDate       = expirationDate;
                response.ServerVersion        = serverVersion;
                response.MinVersion           = minimumRequiredVersion;
                response.Features             = features;

                // Show response directly on the console
                var lines = new[]
                {
                    "************************************************************",
                    "*** EXISONE SDK RAW RESPONSE ***",
                    $"*** Success: {response.Success}",
                    $"*** IsValid: {response.IsValid}",
                    $"*** Status: {response.Status}",
                    $"*** ExpirationDate: {response.ExpirationDate:yyyy-MM-dd HH:mm:ss}",
                    $"*** ServerVersion: {response.ServerVersion}",
                    $"*** MinVersion: {response.MinVersion}",
                    $"*** Features: {(response.Features != null ? string.Join(",", response.Features) : "null")}",
                    "************************************************************"
                };
                foreach (var line in lines)
                {
                    System.Console.WriteLine(line);
                }

                GetMessagingService()?.AddInfo($"ExisOne SDK: Status={response.Status}, Expiration={response.ExpirationDate:yyyy-MM-dd}, ServerVer={response.ServerVersion}", "License");
                return response;
            }
            catch (Exception ex)
            {
                // Show exception directly on the console
                var debugLines = new[]
                {
                    "************************************************************",
                    "*** EXISONE SDK CALL FAILED ***",
                    $"*** Error Type: {ex.GetType().Name}",
                    $"*** Error: {ex.Message}",
                    $"*** StackTrace: {ex.StackTrace}",
                    "************************************************************"
                };
                foreach (var line in debugLines)
                {
                    System.Console.WriteLine(line);
                }
                
                // On failure, Success is false and only ErrorMessage is set; the other fields keep
                // their defaults.
                response.Success = false;
                response.ErrorMessage = ex.Message;
                GetMessagingService()?.AddError($"ExisOne SDK call failed: {ex.Message}", "License");
                return response;
            }
        }

        /// <summary>
        /// Returns the stored first-launch time, or records the current UTC time on the first call.
        /// A stored value that fails to parse is replaced with the current time, which restarts the
        /// local trial window.
        /// </summary>
        private DateTime GetFirstInstallDate()
        {
            // Check if we have a stored first install date
            var storedDate = _preferences.Get(FirstInstallDateKey, string.Empty);
            if (!string.IsNullOrEmpty(storedDate))
            {
                if (DateTime.TryParse(storedDate, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsedDate))
                {
                    return parsedDate;
                }
            }

            // First install - capture and store current date
            var firstInstallDate = DateTime.UtcNow;
            // Written in round-trip "o" format, so the parse above restores the exact instant and
            // its UTC kind.
            _preferences.Set(FirstInstallDateKey, firstInstallDate.ToString("o"));
            return firstInstallDate;
        }

        /// <summary>
        /// Compares with System.Version, so components compare numerically: a server 1.10 is newer
        /// than a current 1.9. An empty server version does nothing. A string that Version cannot
        /// parse throws, the exception is ignored, and no update is signaled.
        /// </summary>
        private void CheckForUpdate(string? serverVersion)
        {
            if (string.IsNullOrEmpty(serverVersion)) return;
            try
            {
                var current = new Version(GetAppVersion());
                var server = new Version(serverVersion);
                if (server > current)
                {
                    // A newer server version posts a clickable message linking to UpdateUrl and
                    // raises UpdateAvailable with the server's version string.
                    GetMessagingService()?.AddClickableInfo(
                        $"🔄 Update available: v{serverVersion} - Click here to download",
                        "Update",
                        UpdateUrl);
                    // Show update badge in UI
                    UpdateAvailable?.Invoke(this, serverVersion);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Used when the server requires a newer version. It only posts the clickable error and
        /// does not raise UpdateAvailable.
        /// </summary>
        private void NotifyUpdateAvailable(string requiredVersion)
        {
            GetMessagingService()?.AddClickableError(
                $"⚠\uFE0F Update required: Please upgrade to v{requiredVersion} or later - Click here to download",
                "Update",
                UpdateUrl);
        }

        #region Private Methods

        /// <summary>
        /// Serializes, protects and then stores the data. Failures are reported to Messages and not
        /// rethrown.
        /// </summary>
        private async Task SaveLicenseDataAsync(LicenseData licenseData)
        {
            try
            {
                var json = JsonSerializer.Serialize(licenseData, _jsonOptions);
                var encrypted = EncryptData(json);
                await SecureStorage.Default.SetAsync(LicenseDataKey, encrypted);
            }
            catch (Exception ex)
            {
                GetMessagingService()?.AddError($"Error saving license data: {ex.Message}", "License");
            }
        }

        /// <summary>
        /// Reverses SaveLicenseDataAsync. Missing data gives null, and so does any read, Base64,
        /// unprotect or JSON failure, including data protected under another user account.
        /// </summary>
        private async Task<LicenseData?> GetLicenseDataAsync()
        {
            try
            {
                var encrypted = await SecureStorage.Default.GetAsync(LicenseDataKey);
                if (!string.IsNullOrEmpty(encrypted))
                {
                    var decrypted = DecryptData(encrypted);
                    return JsonSerializer.Deserialize<LicenseData>(decrypted, _jsonOptions);
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Task RemoveLicenseDataAsync()
        {
            // Wraps a synchronous removal in a completed task, so callers can await it like the
            // other storage helpers.
            SecureStorage.Default.Remove(LicenseDataKey);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Uses ProtectedData with CurrentUser scope and no extra entropy, so only the same user
        /// account can unprotect it. Base64 turns the protected bytes into a string SecureStorage
        /// can hold.
        /// </summary>
        private string EncryptData(string plainText)
        {
            var dataBytes = Encoding.UTF8.GetBytes(plainText);
            var protectedBytes = ProtectedData.Protect(dataBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        private string DecryptData(string encryptedText)
        {
            // Throws on text that is not Base64 or cannot be unprotected. Both callers that read
            // stored data catch this.
            var protectedBytes = Convert.FromBase64String(encryptedText);
            var dataBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(dataBytes);
        }

        /// <summary>
        /// Shared by save and load, so data round-trips the same way. Case-insensitive names also
        /// accept stored JSON with different casing.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            // Allow the JSON reader to accept numeric values written as strings.
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
        };

        #endregion
    }

    /// <summary>
    /// The stored license record. The required members must be set when an instance is built in
    /// code. A stored record lacking one fails deserialization, which GetLicenseDataAsync turns
    /// into null.
    /// </summary>
    public class LicenseData
    {
        public required string ActivationKey { get; set; }
        public required string Email { get; set; }
        public required string HardwareId { get; set; }
        public DateTime ActivationDate { get; set; }
        /// <summary>
        /// Compared with the current UTC time in the local fallback, and replaced when validation
        /// reports a different date.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public string[]? Features { get; set; }
        /// <summary>
        /// Routes later validation: true keeps it local through ValidateOffline, false sends it to
        /// the server.
        /// </summary>
        public bool IsOfflineCode { get; set; }
    }
}
