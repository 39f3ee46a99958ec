namespace OOFindReplace.Desktop.Models;

/// <summary>
/// Severity of an AppMessage.
/// </summary>
public enum AppMessageType
{
    Information,
    Warning,
    Error
}
