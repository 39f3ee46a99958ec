namespace OOFindReplace.Services
{
    /// <summary>
    /// Licence activation and validation, the trial expiry and support tickets, through the
    /// licence server.
    /// </summary>
    public interface ILicenseClientService
    {
        /// <summary>
        /// Raised with the server's version when it is newer than this app.
        /// </summary>
        event EventHandler<string>? UpdateAvailable;

        Task InitializeAsync();
        string GetHardwareId();
        string GetSdkVersion();
        string GetAppVersion();
        string GetUpdateUrl();

        Task<LicenseActivationResult> ActivateLicenseAsync(string activationKey, string email);
        Task<bool> DeactivateLicenseAsync();
        Task<LicenseDetails?> GetLicenseDetailsAsync();
        Task<bool> ValidateLicenseAsync();
        Task<bool> IsLicenseValidAsync();
        Task<LicenseValidationInfo> ValidateWithTrialInfoAsync();
        Task<DateTime?> GetLicenseExpirationDateAsync();
        Task<string> GetLicenseEmailAsync();

        Task<TrialServerResponse> CheckTrialFromServerAsync();
        Task<DateTime?> GetTrialExpirationDateAsync();
        Task SetTrialExpirationDateAsync(DateTime expirationDate);

        Task<bool> SendSupportTicketAsync(string email, string subject, string message);
    }
}
