namespace OOFindReplace.Desktop.Enums;

/// <summary>
/// A formatting condition: not looked at (Any, the default), present (Is) or absent (IsNot).
/// </summary>
public enum FormattingTriState
{
    Any = 0,
    Is,
    IsNot
}
