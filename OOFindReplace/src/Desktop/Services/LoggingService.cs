/*
 * Writes the processing log as timestamped lines appended to one file per run.
 * LogStartProcessingAsync names the run's file after its start time and writes the header line.
 * The parameter, per-file and end entries all go through WriteAsync, which starts a run itself
 * when none has begun and lets only one append happen at a time. _runStarted is used both for the
 * file name and for the elapsed time in the end entry, so that time is measured from the latest
 * start.
 */
using System.Text;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.Desktop.Services;

/// <summary>
/// Writes the processing log: one file per processing run, under Logs in the app data folder.
/// CurrentLogPath names the file of the current (or last) run, empty before the first one.
/// </summary>
public class LoggingService : ILoggingService
{
    /// <summary>
    /// Every entry goes through WriteAsync, which holds this lock, so two appends from this
    /// instance never write the file at the same moment.
    /// </summary>
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private DateTime _runStarted;

    public string CurrentLogPath { get; private set; } = string.Empty;

    public async Task LogStartProcessingAsync()
    {
        _runStarted = DateTime.Now;
        var logDirectory = Path.Combine(FileSystem.AppDataDirectory, "Logs");
        Directory.CreateDirectory(logDirectory);
        // The name carries the start time down to milliseconds, so two runs started within the
        // same second get different files.
        CurrentLogPath = Path.Combine(logDirectory, $"OOFindReplace_{_runStarted:yyyyMMdd_HHmmss_fff}.log");
        await WriteAsync($"=== Processing started {_runStarted:yyyy-MM-dd HH:mm:ss} ===");
    }

    public async Task LogParametersAsync(IEnumerable<object> parameters)
    {
        var text = new StringBuilder("Parameters:");
        foreach (var parameter in parameters)
            text.Append(Environment.NewLine).Append("  ").Append(parameter);
        await WriteAsync(text.ToString());
    }

    public Task LogProcessedFileAsync(string filePath, int changesMade, string status) =>
        WriteAsync($"{status}: {filePath} | changes: {changesMade}");

    public Task LogProcessedFileAsync(string filePath, string status, int changesMade, long processingTimeMs, long fileSizeBytes) =>
        WriteAsync($"{status}: {filePath} | changes: {changesMade} | {processingTimeMs} ms | {fileSizeBytes} bytes");

    public Task LogProcessedFileAsync(string filePath, string status, int textChangesMade, int imagesProcessed, long processingTimeMs, long fileSizeBytes) =>
        WriteAsync($"{status}: {filePath} | text changes: {textChangesMade} | images: {imagesProcessed} | {processingTimeMs} ms | {fileSizeBytes} bytes");

    public async Task LogEndProcessingAsync(bool cancelled, string finalMessage)
    {
        // Measured from the latest LogStartProcessingAsync; F1 writes a run of 83.26 s as 83.3 s.
        var elapsed = DateTime.Now - _runStarted;
        await WriteAsync($"=== Processing {(cancelled ? "cancelled" : "finished")} after {elapsed.TotalSeconds:F1} s: {finalMessage} ===");
    }

    private async Task WriteAsync(string entry)
    {
        // Entries before a run has started open the run's file themselves.
        if (string.IsNullOrEmpty(CurrentLogPath))
        {
            await LogStartProcessingAsync();
        }

        await _writeLock.WaitAsync();
        try
        {
            // Each entry is stamped with the time it is written and ends with a newline, so a
            // multi-line parameter entry sits under one stamp.
            await File.AppendAllTextAsync(CurrentLogPath, $"[{DateTime.Now:HH:mm:ss}] {entry}{Environment.NewLine}");
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
