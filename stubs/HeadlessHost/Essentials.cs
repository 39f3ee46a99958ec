// Stands in for the MAUI Essentials platform services of Windows (Preferences, SecureStorage,
// FileSystem, AppInfo, DeviceInfo, Clipboard, Launcher), which plain net10.0 leaves unimplemented
// (NotImplementedInReferenceAssemblyException). Storage is kept in files under the host's data folder.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

/// <summary>Named string values in a JSON file, grouped by section; written on every change.</summary>
internal sealed class JsonStore
{
    private readonly string _path;
    private readonly Dictionary<string, Dictionary<string, string>> _sections;

    public JsonStore(string path)
    {
        _path = path;
        _sections = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    public string? Get(string section, string key)
    {
        lock (_sections)
            return _sections.TryGetValue(section, out var values) && values.TryGetValue(key, out var value) ? value : null;
    }

    public void Set(string section, string key, string value)
    {
        lock (_sections)
        {
            if (!_sections.TryGetValue(section, out var values))
                _sections[section] = values = new();
            values[key] = value;
            Save();
        }
    }

    public bool Remove(string section, string key)
    {
        lock (_sections)
        {
            var removed = _sections.TryGetValue(section, out var values) && values.Remove(key);
            Save();
            return removed;
        }
    }

    public void Clear(string section)
    {
        lock (_sections)
        {
            _sections.Remove(section);
            Save();
        }
    }

    private void Save()
    {
        File.WriteAllText(_path, JsonSerializer.Serialize(_sections));
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(_path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
    }
}

internal sealed class FilePreferences(string path) : IPreferences
{
    private readonly JsonStore _store = new(path);

    public bool ContainsKey(string key, string? sharedName) => _store.Get(sharedName ?? "", key) != null;

    public void Remove(string key, string? sharedName) => _store.Remove(sharedName ?? "", key);

    public void Clear(string? sharedName) => _store.Clear(sharedName ?? "");

    /// <summary>
    /// MAUI's Preferences accept only bool, int, long, float, double, string, DateTime and
    /// DateTimeOffset and throw NotSupportedException for other types. This stub stores any value
    /// that Convert.ToString can write and reads it back with Convert.ChangeType.
    /// </summary>
    public void Set<T>(string key, T value, string? sharedName)
    {
        string? text = value switch
        {
            null => null,
            DateTime date => date.ToBinary().ToString(CultureInfo.InvariantCulture),
            DateTimeOffset date => date.ToString("O", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
        if (text == null)
            Remove(key, sharedName);
        else
            _store.Set(sharedName ?? "", key, text);
    }

    public T Get<T>(string key, T defaultValue, string? sharedName)
    {
        var text = _store.Get(sharedName ?? "", key);
        if (text == null)
            return defaultValue;
        object value = typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(text, CultureInfo.InvariantCulture))
            : typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
            : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        return (T)value;
    }
}

/// <summary>A file readable by this user only (Windows keeps these values under DPAPI).</summary>
internal sealed class FileSecureStorage(string path) : ISecureStorage
{
    private readonly JsonStore _store = new(path);

    /// <summary>
    /// MAUI's SecureStorage throws ArgumentNullException for a null or blank key; this stub does
    /// not check the key, and a blank key is stored like any other.
    /// </summary>
    public Task<string?> GetAsync(string key) => Task.FromResult(_store.Get("", key));

    public Task SetAsync(string key, string value)
    {
        ArgumentNullException.ThrowIfNull(value);
        _store.Set("", key, value);
        return Task.CompletedTask;
    }

    public bool Remove(string key) => _store.Remove("", key);

    public void RemoveAll() => _store.Clear("");
}

internal sealed class FolderFileSystem(string dataFolder) : IFileSystem
{
    public string CacheDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;

    public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;

    // The app's package is its output folder.
    public Task<Stream> OpenAppPackageFileAsync(string filename) =>
        Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

    public Task<bool> AppPackageFileExistsAsync(string filename) =>
        Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
}

/// <summary>The running app's name and version, read from the assembly of its Application class.</summary>
internal sealed class AssemblyAppInfo : IAppInfo
{
    private static Assembly AppAssembly =>
        Microsoft.Maui.Controls.Application.Current?.GetType().Assembly ?? Assembly.GetEntryAssembly() ?? typeof(Host).Assembly;

    public string PackageName => AppAssembly.GetName().Name ?? "";
    public string Name => AppAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? PackageName;
    public Version Version => AppAssembly.GetName().Version ?? new Version(1, 0);
    public string VersionString => Version.ToString(3);
    public string BuildString => Version.Revision.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Always Light here, whereas MAUI reports the system's current theme.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection =>
        CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? LayoutDirection.RightToLeft : LayoutDirection.LeftToRight;

    // There is no settings screen to show.
    public void ShowSettingsUI() { }
}

internal sealed class HostDeviceInfo : IDeviceInfo
{
    /// <summary>
    /// Empty here; on Windows MAUI reports the system's product name and manufacturer.
    /// </summary>
    public string Model => "";
    public string Manufacturer => "";
    public string Name => Environment.MachineName;
    public string VersionString => Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform => OperatingSystem.IsWindows() ? DevicePlatform.WinUI
        : DevicePlatform.Create(OperatingSystem.IsMacOS() ? "macOS" : "Linux");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>
/// The text is held in this object only; the system clipboard is never read or written.
/// </summary>
internal sealed class MemoryClipboard : IClipboard
{
    private string? _text;

    public bool HasText => !string.IsNullOrEmpty(_text);

    public event EventHandler<EventArgs>? ClipboardContentChanged;

    public Task SetTextAsync(string? text)
    {
        _text = text;
        ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
        return Task.CompletedTask;
    }

    public Task<string?> GetTextAsync() => Task.FromResult(_text);
}

/// <summary>Opens nothing: records each address it is asked to open, in order.</summary>
public sealed class RecordingLauncher : ILauncher
{
    private readonly List<Uri> _opened = new();

    public IReadOnlyList<Uri> Opened
    {
        get { lock (_opened) return _opened.ToArray(); }
    }

    /// <summary>
    /// Any absolute address counts as openable here, whether or not anything can handle its scheme.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

    public Task<bool> OpenAsync(Uri uri)
    {
        lock (_opened) _opened.Add(uri);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request) => OpenAsync(new Uri(request.File!.FullPath));

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}
