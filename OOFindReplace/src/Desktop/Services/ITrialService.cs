namespace OOFindReplace.Desktop.Services
{
    /// <summary>
    /// Trial enforcement: expiry, the daily run cap and trial reports.
    /// </summary>
    public interface ITrialService
    {
        Task<TrialStatus> GetTrialStatusAsync();

        /// <summary>
        /// False with a message when the trial has expired or today's runs are used up.
        /// </summary>
        Task<(bool CanExecute, string? ErrorMessage)> CanExecuteOperationAsync();

        /// <summary>
        /// Counts one run against today's cap.
        /// </summary>
        Task RecordTrialExecutionAsync();

        Task<int> GetExecutionsRemainingTodayAsync();
        Task SetTrialExpirationDateAsync(DateTime expirationDate);
        Task<DateTime?> GetTrialExpirationDateAsync();

        Task SendTrialTelemetryAsync(
            int filesProcessed,
            int textSubstitutions,
            int imageSubstitutions,
            bool pdfCreated,
            string[]? optionsUsed);

        Task SendTrialExpiredNotificationAsync();
        string GetPurchaseUrl();
    }

    /// <summary>
    /// Licence and trial state at one moment.
    /// </summary>
    public class TrialStatus
    {
        public const int MaxTrialExecutionsPerDay = 5;

        public bool IsLicensed { get; set; }
        public bool IsTrialMode { get; set; }
        public bool IsTrialExpired { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int ExecutionsUsedToday { get; set; }
        public int ExecutionsRemainingToday { get; set; }
    }
}
