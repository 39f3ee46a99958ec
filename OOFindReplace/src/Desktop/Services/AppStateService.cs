using System.Text.Json;
using System.Text.Json.Serialization;
using OOFindReplace.Desktop.Models;

namespace OOFindReplace.Desktop.Services;

/// <summary>
/// Keeps the user's AppState between runs in a JSON file in the app data folder.
/// </summary>
public class AppStateService
{
    private const string StateFileName = "appstate.json";
    private static readonly SemaphoreSlim FileLock = new(1, 1);

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        Converters = { new ColorJsonConverter() }
    };

    private static string StatePath => Path.Combine(FileSystem.AppDataDirectory, StateFileName);

    /// <summary>
    /// The saved state, or null when none has been saved yet.
    /// </summary>
    public async Task<AppState?> LoadStateAsync()
    {
        await FileLock.WaitAsync();
        try
        {
            if (!File.Exists(StatePath))
                return null;

            await using var stream = new FileStream(StatePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return await JsonSerializer.DeserializeAsync<AppState>(stream, JsonOptions);
        }
        finally
        {
            FileLock.Release();
        }
    }

    public async Task SaveStateAsync(AppState state)
    {
        await FileLock.WaitAsync();
        try
        {
            state.LastSaved = DateTime.Now;
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            await using var stream = new FileStream(StatePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            await JsonSerializer.SerializeAsync(stream, state, JsonOptions);
        }
        finally
        {
            FileLock.Release();
        }
    }

    /// <summary>
    /// MAUI colours (the parameters' font and highlight colours) as #AARRGGBB strings.
    /// </summary>
    private sealed class ColorJsonConverter : JsonConverter<Color>
    {
        public override Color? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            reader.GetString() is { } hex ? Color.FromArgb(hex) : null;

        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options) =>
            writer.WriteStringValue(value.ToArgbHex(includeAlpha: true));
    }
}
