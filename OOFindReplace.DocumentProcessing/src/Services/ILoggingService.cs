/*
 * Records the start and end of a run, its parameters, and one outcome line per processed file, and
 * exposes the current log path.
 */
namespace OOFindReplace.DocumentProcessing.Services
{
    public interface ILoggingService
    {
        Task LogParametersAsync(IEnumerable<object> parameters);
        Task LogStartProcessingAsync();
        /// <summary>
        /// The overloads differ in detail: a changes count only, then timing and size, then
        /// separate text and image counts.
        /// </summary>
        Task LogProcessedFileAsync(string filePath, int changesMade, string status);
        Task LogProcessedFileAsync(string filePath, string status, int changesMade, long processingTimeMs, long fileSizeBytes);
        Task LogProcessedFileAsync(string filePath, string status, int textChangesMade, int imagesProcessed, long processingTimeMs, long fileSizeBytes);
        Task LogEndProcessingAsync(bool cancelled, string finalMessage);
        string CurrentLogPath { get; }
    }
}
