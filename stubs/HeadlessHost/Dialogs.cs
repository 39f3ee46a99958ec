// Stands in for the Windows file, folder and save dialogs: each answer is taken from a queue that
// the caller fills (a test, as a user choosing in the dialog would). An empty queue reads as Cancel.
using System.Collections.Concurrent;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

/// <summary>The answers the next dialogs give, in order, one queue per kind of dialog.</summary>
public sealed class DialogAnswers
{
    private readonly ConcurrentQueue<string[]> _files = new();
    private readonly ConcurrentQueue<string?> _folders = new();
    private readonly ConcurrentQueue<string?> _saves = new();

    /// <summary>The next file dialog picks these files; none means Cancel.</summary>
    public void File(params string[] paths) => _files.Enqueue(paths);

    /// <summary>The next folder dialog picks this folder; null means Cancel.</summary>
    public void Folder(string? path) => _folders.Enqueue(path);

    /// <summary>The next save dialog saves to this file (or into this folder); null means Cancel.</summary>
    public void Save(string? path) => _saves.Enqueue(path);

    /// <summary>Forgets every answer not yet taken.</summary>
    public void Clear()
    {
        _files.Clear();
        _folders.Clear();
        _saves.Clear();
    }

    internal string[] NextFiles() => _files.TryDequeue(out var paths) ? paths : [];

    internal string? NextFolder() => _folders.TryDequeue(out var path) ? path : null;

    internal string? NextSave() => _saves.TryDequeue(out var path) ? path : null;
}

internal sealed class QueuedFilePicker(DialogAnswers answers) : IFilePicker
{
    // Cancel gives null, as the platform picker does.
    public Task<FileResult?> PickAsync(PickOptions? options = null) =>
        Task.FromResult(answers.NextFiles() is [var path, ..] ? new FileResult(path) : null);

    public Task<IEnumerable<FileResult>?> PickMultipleAsync(PickOptions? options = null) =>
        Task.FromResult<IEnumerable<FileResult>?>(answers.NextFiles().Select(path => new FileResult(path)).ToArray());
}

internal sealed class QueuedFolderPicker(DialogAnswers answers) : IFolderPicker
{
    public Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(answers.NextFolder() is { } path
            ? new FolderPickerResult(new Folder(path, Path.GetFileName(Path.TrimEndingDirectorySeparator(path))), null)
            : new FolderPickerResult(null, new OperationCanceledException("Folder was not selected")));
}

/// <summary>Writes the stream to the answered path for real, as the platform saver does.</summary>
internal sealed class QueuedFileSaver(DialogAnswers answers) : IFileSaver
{
    public async Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
    {
        if (answers.NextSave() is not { } path)
            return new FileSaverResult(null, new OperationCanceledException("File was not saved"));
        if (Directory.Exists(path))
            path = Path.Combine(path, fileName);
        try
        {
            await using var file = File.Create(path);
            await stream.CopyToAsync(file, cancellationToken);
            return new FileSaverResult(path, null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new FileSaverResult(null, ex);
        }
    }
}
