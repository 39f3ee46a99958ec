/*
 * Enforces the trial limits of the desktop app. An activated install (ActivationState.IsActivated)
 * is treated as licensed and has no daily limit. Otherwise the trial expiry date comes from the
 * license client service, and a per-day execution counter is kept under HKCU in the registry as
 * JSON, protected with DPAPI and Base64 encoded. GetTrialStatusAsync combines these into a
 * TrialStatus, which CanExecuteOperationAsync and GetExecutionsRemainingTodayAsync read. Only
 * RecordTrialExecutionAsync raises the counter. The two report methods send support tickets
 * through the license service and swallow any failure.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace OOFindReplace.Desktop.Services
{
    /// <summary>
    /// Implementation of <see cref="ITrialService"/> that manages trial enforcement.
    /// </summary>
    public class TrialService : ITrialService
    {
        /// <summary>
        /// Supplies the license and trial expiry dates, the hardware ID, the app version, and
        /// ticket sending. The trial date is stored there, not in this class's registry value.
        /// </summary>
        private readonly OOFindReplace.Services.ILicenseClientService _licenseService;
        private readonly IMessagingService? _messagingService;

        public TrialService(OOFindReplace.Services.ILicenseClientService licenseService, IMessagingService? messagingService = null)
        {
            _licenseService = licenseService;
            _messagingService = messagingService;
        }
        private const string RegistrySubKey = "Software\\ExisOne.com\\OOFindReplace";
        /// <summary>
        /// The only registry value this class writes: one encrypted TrialDailyData record,
        /// overwritten on each save.
        /// </summary>
        private const string TrialDataValueName = "AppData";
        private const string PurchaseUrl = "https://www.vendor.example/openoffice-find-replace";
        private const string SupportEmail = "support@vendor.example";
        
        // Entropy for DPAPI encryption
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("OOFindReplace_Trial_v1");

        // ── ITrialService ──────────────────────────────────────────────────────

        public async Task<TrialStatus> GetTrialStatusAsync()
        {
            var status = new TrialStatus();

            // Activation short-circuits everything else. Setting remaining to int.MaxValue means
            // the daily-limit check in CanExecuteOperationAsync can never fail for a licensed
            // user.
            if (ActivationState.IsActivated)
            {
                var licenseExpiration = await _licenseService.GetLicenseExpirationDateAsync();
                status.IsLicensed = true;
                status.IsTrialMode = false;
                status.IsTrialExpired = false;
                status.ExpirationDate = licenseExpiration;
                status.ExecutionsRemainingToday = int.MaxValue;
                status.ExecutionsUsedToday = 0;
                return status;
            }

            status.IsLicensed = false;

            var expirationDate = await GetTrialExpirationDateAsync();
            status.ExpirationDate = expirationDate;

            // A null date means no trial period has been set yet. This counts as an active trial,
            // not an expired one.
            if (!expirationDate.HasValue)
            {
                // No trial period set yet — first run
                status.IsTrialMode = true;
                status.IsTrialExpired = false;
            }
            else if (expirationDate.Value.Date < DateTime.Today)
            {
                // Only the dates are compared, so the expiry day itself is still usable. For
                // example, an expiry on the 10th checked on the 10th gives trial mode, and checked
                // on the 11th gives expired.
                status.IsTrialMode = false;
                status.IsTrialExpired = true;
            }
            else
            {
                status.IsTrialMode = true;
                status.IsTrialExpired = false;
            }

            // The stored count is already read as 0 when its date is not today, so a new day
            // resets usage. The Math.Max clamps remaining at 0 if the used count ever exceeds the
            // maximum.
            var (usedToday, _) = await GetDailyExecutionCountAsync();
            status.ExecutionsUsedToday = usedToday;
            status.ExecutionsRemainingToday = Math.Max(0, TrialStatus.MaxTrialExecutionsPerDay - usedToday);

            return status;
        }

        public async Task<(bool CanExecute, string? ErrorMessage)> CanExecuteOperationAsync()
        {
            // Checks run in this order: license, then expiry, then the daily cap. An expired trial
            // therefore reports the expiry message even when the cap is also reached.
            var status = await GetTrialStatusAsync();

            if (status.IsLicensed)
                return (true, null);

            if (status.IsTrialExpired)
                return (false, "Your trial period has expired. Please purchase a license to continue using Open Office Find Replace.");

            if (status.ExecutionsRemainingToday <= 0)
                return (false, $"You have reached the maximum of {TrialStatus.MaxTrialExecutionsPerDay} trial executions for today. Please try again tomorrow or purchase a license for unlimited use.");

            return (true, null);
        }

        public async Task RecordTrialExecutionAsync()
        {
            // Licensed users never write the counter.
            var status = await GetTrialStatusAsync();
            if (status.IsLicensed)
                return;

            var (count, lastDate) = await GetDailyExecutionCountAsync();

            // GetDailyExecutionCountAsync already returns 0 for a day other than today; either
            // way, the saved date becomes today.
            if (lastDate.Date < DateTime.Today)
                count = 0;

            // Example: a stored count of 2 dated today is saved as 3. A record dated yesterday, or
            // none at all, is saved as 1.
            count++;
            await SaveDailyExecutionCountAsync(count, DateTime.Today);
        }

        public async Task<int> GetExecutionsRemainingTodayAsync()
        {
            var status = await GetTrialStatusAsync();
            return status.ExecutionsRemainingToday;
        }

        public async Task SetTrialExpirationDateAsync(DateTime expirationDate)
        {
            await _licenseService.SetTrialExpirationDateAsync(expirationDate);
        }

        public async Task<DateTime?> GetTrialExpirationDateAsync()
        {
            return await _licenseService.GetTrialExpirationDateAsync();
        }

        public async Task SendTrialTelemetryAsync(
            int filesProcessed,
            int textSubstitutions,
            int imageSubstitutions,
            bool pdfCreated,
            string[]? optionsUsed)
        {
            try
            {
                // The status supplies the used-today count and the expiry date shown in the report
                // body.
                var status = await GetTrialStatusAsync();

                var subject = "Trial Mode Activity Report";
                var body = new StringBuilder();
                body.AppendLine("Trial mode operation executed:");
                body.AppendLine();
                body.AppendLine($"• Files processed: {filesProcessed}");
                body.AppendLine($"• Text substitutions: {textSubstitutions}");
                body.AppendLine($"• Image substitutions: {imageSubstitutions}");
                body.AppendLine($"• PDF created: {(pdfCreated ? "Yes" : "No")}");

                if (optionsUsed != null && optionsUsed.Length > 0)
                    body.AppendLine($"• Options enabled: {string.Join(", ", optionsUsed)}");
                else
                    body.AppendLine("• Options enabled: None");

                body.AppendLine();
                body.AppendLine($"Executions used today: {status.ExecutionsUsedToday}/{TrialStatus.MaxTrialExecutionsPerDay}");
                body.AppendLine($"Trial expiration: {status.ExpirationDate?.ToString("yyyy-MM-dd") ?? "Unknown"}");
                // The hardware ID and app version let the ticket identify the installation.
                body.AppendLine($"Hardware ID: {_licenseService.GetHardwareId()}");
                body.AppendLine($"App Version: {_licenseService.GetAppVersion()}");

                // Any exception, whether from the status lookup or from sending, is swallowed
                // below, so the caller's operation goes on regardless.
                await _licenseService.SendSupportTicketAsync(
                    SupportEmail,
                    subject,
                    body.ToString()
                );
            }
            catch (Exception)
            {
                // Telemetry is best-effort - never block the user workflow.
            }
        }

        public async Task SendTrialExpiredNotificationAsync()
        {
            try
            {
                var subject = "Trial Expired - User Attempted Operation";
                var body = new StringBuilder();
                body.AppendLine("User attempted to use the software after trial expiration.");
                body.AppendLine();
                body.AppendLine($"Hardware ID: {_licenseService.GetHardwareId()}");
                body.AppendLine($"App Version: {_licenseService.GetAppVersion()}");
                // The expiry is fetched again here. A null date prints as "Unknown".
                body.AppendLine($"Trial expiration: {(await GetTrialExpirationDateAsync())?.ToString("yyyy-MM-dd") ?? "Unknown"}");
                body.AppendLine($"Attempted on: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");

                await _licenseService.SendSupportTicketAsync(
                    SupportEmail,
                    subject,
                    body.ToString()
                );
            }
            catch (Exception)
            {
                // Best-effort telemetry
            }
        }

        public string GetPurchaseUrl() => PurchaseUrl;

        // ── Daily execution counter ────────────────────────────────────────────

        private async Task<(int Count, DateTime Date)> GetDailyExecutionCountAsync()
        {
            // Registry and DPAPI work runs on the thread pool. Any failure falls through to (0,
            // DateTime.MinValue), which means no executions are recorded: a missing key or value,
            // bad Base64, empty or invalid JSON, or an unparseable date.
            return await Task.Run(() =>
            {
                try
                {
                    using var key = Registry.CurrentUser.OpenSubKey(RegistrySubKey);
                    if (key?.GetValue(TrialDataValueName) is string encrypted && !string.IsNullOrEmpty(encrypted))
                    {
                        var plain = DecryptString(encrypted);
                        var data = JsonSerializer.Deserialize<TrialDailyData>(plain);
                        if (data != null && DateTime.TryParse(data.LastExecutionDate, null,
                                System.Globalization.DateTimeStyles.RoundtripKind, out var lastDate))
                        {
                            // A record from an earlier day yields a count of 0 but still returns
                            // its original date.
                            return lastDate.Date == DateTime.Today
                                ? (data.ExecutionCount, lastDate)
                                : (0, lastDate);
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }

                return (0, DateTime.MinValue);
            });
        }

        private async Task SaveDailyExecutionCountAsync(int count, DateTime date)
        {
            await Task.Run(() =>
            {
                try
                {
                    // CreateSubKey opens the key or creates it if absent. Failures are ignored, so
                    // a failed save loses only this increment.
                    using var key = Registry.CurrentUser.CreateSubKey(RegistrySubKey);
                    if (key != null)
                    {
                        var data = new TrialDailyData
                        {
                            ExecutionCount = count,
                            LastExecutionDate = date.ToString("o")
                        };
                        // LastExecutionDate is written in round-trip "o" format so it parses back
                        // with RoundtripKind.
                        var json = JsonSerializer.Serialize(data);
                        var encrypted = EncryptString(json);
                        key.SetValue(TrialDataValueName, encrypted, RegistryValueKind.String);
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }
            });
        }

        /// <summary>
        /// DPAPI with CurrentUser scope and the fixed Entropy ties the data to this Windows user.
        /// If Protect throws, the JSON is stored as plain Base64 instead.
        /// </summary>
        private string EncryptString(string plainText)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(plainText);
                var encrypted = ProtectedData.Protect(bytes, Entropy, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception)
            {
                // Fallback to base64 if DPAPI fails
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
            }
        }

        /// <summary>
        /// Reverses EncryptString. Base64 is decoded first, then unprotected with the same Entropy
        /// and scope.
        /// </summary>
        private string DecryptString(string encryptedText)
        {
            try
            {
                var bytes = Convert.FromBase64String(encryptedText);
                var decrypted = ProtectedData.Unprotect(bytes, Entropy, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(decrypted);
            }
            catch (CryptographicException)
            {
                // Might be old base64-encoded data - try direct decode
                try
                {
                    // Handles the plain Base64 form that EncryptString's fallback writes.
                    return Encoding.UTF8.GetString(Convert.FromBase64String(encryptedText));
                }
                catch
                {
                    // An empty string makes JSON deserialization throw in
                    // GetDailyExecutionCountAsync. That exception is caught there, giving a count
                    // of 0.
                    return string.Empty;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        // ── Internal data model ────────────────────────────────────────────────

        private class TrialDailyData
        {
            /// <summary>
            /// Holds the count for the day named by LastExecutionDate; a count from another day is
            /// read back as 0.
            /// </summary>
            public int ExecutionCount { get; set; }
            public string LastExecutionDate { get; set; } = string.Empty;
        }
    }
}
