using System.Collections.ObjectModel;
using OOFindReplace.Desktop.Models;

namespace OOFindReplace.Desktop.Services;

/// <summary>
/// The app's message log, shown on the Messages tab. Callable from any thread.
/// </summary>
public interface IMessagingService
{
    ObservableCollection<AppMessage> Messages { get; }

    int ErrorCount { get; }
    int WarningCount { get; }
    int InfoCount { get; }

    event EventHandler<AppMessage>? MessageAdded;
    event EventHandler? MessagesCleared;

    void AddInfo(string message, string source);
    void AddWarning(string message, string source);
    void AddError(string message, string source);

    /// <summary>
    /// Adds a message that opens <paramref name="url"/> when clicked.
    /// </summary>
    void AddClickableInfo(string message, string source, string url);
    void AddClickableError(string message, string source, string url);

    void ClearMessages();
}
