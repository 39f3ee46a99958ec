namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The entry of a parameter row to focus: its find text or its replace text.
/// </summary>
public enum FocusTargetField
{
    Find,
    Replace
}
