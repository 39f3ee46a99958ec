using System.Collections.ObjectModel;
using OOFindReplace.Desktop.Models;

namespace OOFindReplace.Desktop.Services;

/// <summary>
/// Keeps the messages of the whole run in memory (registered as a singleton). Callers may be on any
/// thread: the bound collection is changed, and the events raised, on the UI thread; with no UI
/// dispatcher at all the change is made directly.
/// </summary>
public class MessagingService : IMessagingService
{
    private readonly object _lock = new();

    public ObservableCollection<AppMessage> Messages { get; } = new();

    public int ErrorCount => CountOf(AppMessageType.Error);
    public int WarningCount => CountOf(AppMessageType.Warning);
    public int InfoCount => CountOf(AppMessageType.Information);

    public event EventHandler<AppMessage>? MessageAdded;
    public event EventHandler? MessagesCleared;

    public void AddInfo(string message, string source) =>
        Add(new AppMessage(AppMessageType.Information, message, source));

    public void AddWarning(string message, string source) =>
        Add(new AppMessage(AppMessageType.Warning, message, source));

    public void AddError(string message, string source) =>
        Add(new AppMessage(AppMessageType.Error, message, source));

    public void AddClickableInfo(string message, string source, string url) =>
        Add(new AppMessage(AppMessageType.Information, message, source, url));

    public void AddClickableError(string message, string source, string url) =>
        Add(new AppMessage(AppMessageType.Error, message, source, url));

    public void ClearMessages()
    {
        OnUiThread(() =>
        {
            lock (_lock)
                Messages.Clear();
            MessagesCleared?.Invoke(this, EventArgs.Empty);
        });
    }

    private void Add(AppMessage message)
    {
        OnUiThread(() =>
        {
            lock (_lock)
                Messages.Add(message);
            MessageAdded?.Invoke(this, message);
        });
    }

    private int CountOf(AppMessageType type)
    {
        lock (_lock)
            return Messages.Count(m => m.MessageType == type);
    }

    private static void OnUiThread(Action action)
    {
        var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.GetForCurrentThread();
        if (dispatcher is { IsDispatchRequired: true })
            dispatcher.Dispatch(action);
        else
            action();
    }
}
