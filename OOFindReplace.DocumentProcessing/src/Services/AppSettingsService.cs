/*
 * Holds the program's options in a plain settings object and stores it as indented JSON at a fixed
 * path under the user's local application data folder. A static semaphore lets only one load or
 * save run at a time in the process. Loading falls back to default settings when the file is
 * missing, empty or unreadable. Saving writes a temporary file and then moves it over the settings
 * file.
 */
using System.Text.Json;

namespace OOFindReplace.DocumentProcessing.Services
{
    /// <summary>
    /// The program's settings, kept between runs.
    /// </summary>
    public class AppSettings
    {
        public bool DebugTextAndFormatting { get; set; }
        public bool DebugImageProcessing { get; set; }
        public bool DebugSaveXmlOutput { get; set; }

        public string BackupDirectory { get; set; } = string.Empty;
        public string SofficePathOverride { get; set; } = string.Empty;
        public bool IsLibreOfficeInstalled { get; set; }
        public bool IsApacheOpenOfficeInstalled { get; set; }

        public bool RemoveWriterHeaders { get; set; }
        public bool RemoveWriterFooters { get; set; }
        public bool RemoveHighlightWriterAndImpress { get; set; }
        public bool RemoveFontColorWriterAndImpress { get; set; }
        public bool RemoveHyperlinksKeepText { get; set; }
        public bool ReplaceWriterHeaderEnable { get; set; }
        public bool ReplaceWriterFooterEnable { get; set; }
        public string? ReplaceHeaderSourceFile { get; set; }
        public string? ReplaceFooterSourceFile { get; set; }
    }

    /// <summary>
    /// Loads and saves AppSettings as a JSON file under the user's local application data folder.
    /// </summary>
    public class AppSettingsService
    {
        /// <summary>
        /// Static, so separately created service instances, such as the one made for each
        /// text-processing run, all share this one lock.
        /// </summary>
        private static readonly SemaphoreSlim FileLock = new(1, 1);
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

        /// <summary>
        /// The Create option makes the application data folder if it does not exist; the program's
        /// own subfolder is created when saving.
        /// </summary>
        public static string SettingsFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "OOFindReplace", "settings.json");

        /// <summary>
        /// The saved settings, or the defaults when none were saved or the file cannot be read.
        /// </summary>
        public async Task<AppSettings> LoadAsync()
        {
            await FileLock.WaitAsync();
            try
            {
                if (!File.Exists(SettingsFilePath))
                    return new AppSettings();
                var json = await File.ReadAllTextAsync(SettingsFilePath);
                // JSON that deserializes to null gives the defaults, and properties missing from
                // the file keep their initial values.
                return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
            }
            catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
            {
                System.Diagnostics.Debug.WriteLine($"Failed to load settings: {ex.Message}");
                return new AppSettings();
            }
            finally
            {
                FileLock.Release();
            }
        }

        public async Task SaveAsync(AppSettings settings)
        {
            await FileLock.WaitAsync();
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
                var tempPath = SettingsFilePath + ".tmp";
                await File.WriteAllTextAsync(tempPath, JsonSerializer.Serialize(settings, JsonOptions));
                // A failed write leaves the earlier settings.json in place, because only a
                // complete temporary file is moved over it, with overwrite allowed.
                File.Move(tempPath, SettingsFilePath, true);
            }
            finally
            {
                FileLock.Release();
            }
        }
    }
}
