// Stands in for the Windows file, folder and save dialogs and the app's alerts, confirmations and
// prompts: each one is printed to the console and answered from a queue that the caller fills (a
// test, as a user clicking in the dialog would). An empty queue reads as Cancel (the only button
// of a plain alert; a prompt answers null).
using System.Collections.Concurrent;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Storage;

namespace HeadlessHost;

/// <summary>The answers the next dialogs give, in order, one queue per kind of dialog.</summary>
public sealed class DialogAnswers
{
    private readonly ConcurrentQueue<string[]> _files = new();
    private readonly ConcurrentQueue<string?> _folders = new();
    private readonly ConcurrentQueue<string?> _saves = new();
    private readonly ConcurrentQueue<string> _alerts = new();
    private readonly ConcurrentQueue<string?> _prompts = new();

    /// <summary>The next file dialog picks these files; none means Cancel.</summary>
    public void File(params string[] paths) => _files.Enqueue(paths);

    /// <summary>The next folder dialog picks this folder; null means Cancel.</summary>
    public void Folder(string? path) => _folders.Enqueue(path);

    /// <summary>The next save dialog saves to this file (or into this folder); null means Cancel.</summary>
    public void Save(string? path) => _saves.Enqueue(path);

    /// <summary>The next alert or confirmation is answered with the button that has this text.</summary>
    public void Alert(string button) => _alerts.Enqueue(button);

    /// <summary>The next prompt is answered with this text; null means Cancel.</summary>
    public void Prompt(string? text) => _prompts.Enqueue(text);

    /// <summary>Forgets every answer not yet taken.</summary>
    public void Clear()
    {
        _files.Clear();
        _folders.Clear();
        _saves.Clear();
        _alerts.Clear();
        _prompts.Clear();
    }

    /// <summary>Shows an alert (accept is null for a plain one): true when its accept button was clicked.</summary>
    internal Task<bool> AnswerAlert(Page page, AlertArguments alert)
    {
        var button = _alerts.TryDequeue(out var queued) ? queued : alert.Cancel;
        Console.WriteLine($"[alert] {alert.Title}: {alert.Message} [{string.Join(" | ", new[] { alert.Accept, alert.Cancel }.OfType<string>())}] -> {button}");
        return Task.FromResult(alert.Accept != null && button == alert.Accept);
    }

    /// <summary>Shows a prompt: the text typed in it, or null when it was cancelled.</summary>
    internal Task<string> AnswerPrompt(Page page, PromptArguments prompt)
    {
        var text = _prompts.TryDequeue(out var queued) ? queued : null;
        Console.WriteLine($"[prompt] {prompt.Title}: {prompt.Message} [{prompt.Accept} | {prompt.Cancel}] -> {text ?? prompt.Cancel}");
        return Task.FromResult(text!);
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
