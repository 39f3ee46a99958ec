using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Enums;
using OOFindReplace.DocumentProcessing.Models;

namespace OOFindReplace.Desktop.Models;

/// <summary>
/// Turns the rows of the parameter entry page into the library's TextReplacements. The File Name
/// option is not part of a TextReplacement: the Execute step applies it to the output names.
/// </summary>
public static class FindReplaceParameterMapping
{
    /// <summary>Matches any super- or subscript in a search.</summary>
    private const string AnyVerticalAlign = "*VERTICAL_ALIGNED*";

    /// <summary>The rows in order, leaving out those with nothing to find.</summary>
    public static List<TextReplacement> ToTextReplacements(this IEnumerable<FindReplaceParameter> parameters) =>
        parameters.Where(p => p.FindsSomething()).Select(p => p.ToTextReplacement()).ToList();

    /// <summary>Whether a row finds text, or formatting alone (a find formatting choice set, Is or Not).</summary>
    public static bool FindsSomething(this FindReplaceParameter p) =>
        !string.IsNullOrEmpty(p.TextToFind) || new[] { p.FindItalics, p.FindBold, p.FindUnderline, p.FindStrikeThru,
            p.FindFontColor, p.FindHighlightColor, p.FindStyle, p.FindSuperOrSubscript }.Any(s => s != FormattingTriState.Any);

    public static TextReplacement ToTextReplacement(this FindReplaceParameter p)
    {
        var search = FindFormatting(p, FormattingTriState.Is);
        search.Not = FindFormatting(p, FormattingTriState.IsNot);
        var replacement = ReplaceFormatting(p, FormattingTriState.Is);
        replacement.Not = ReplaceFormatting(p, FormattingTriState.IsNot);
        return new TextReplacement
        {
            SearchPattern = p.TextToFind,
            ReplacementText = p.TextToReplace ?? string.Empty,
            IsRegex = p.IsFindRegexMode,
            MatchCase = !p.IgnoreCase,
            MatchWholeWord = p.WholeWord,
            FollowCase = p.FollowCase,
            SearchBody = p.SearchBody,
            SearchHeader = p.SearchHeader,
            SearchFooter = p.SearchFooter,
            SearchNotes = p.SearchNotes,
            SearchHyperlinks = p.SearchHyperlinks,
            SearchEndNote = p.SearchEndNote,
            EntireCell = p.EntireCell,
            ExcelFormula = p.ExcelFormula,
            SearchFormatting = search,
            ReplacementFormatting = replacement,
        };
    }

    /// <summary>The find side's properties in <paramref name="state"/> (Is: "In …", IsNot: "Not In …").</summary>
    private static TextFormatting FindFormatting(FindReplaceParameter p, FormattingTriState state) => new()
    {
        IsItalic = p.FindItalics == state,
        IsBold = p.FindBold == state,
        IsUnderline = p.FindUnderline == state,
        IsStrikeThrough = p.FindStrikeThru == state,
        FontColor = p.FindFontColor == state ? Hex(p.ActualFindFontColor) : string.Empty,
        HighlightColor = p.FindHighlightColor == state ? Hex(p.ActualFindHighlightColor) : string.Empty,
        Style = p.FindStyle == state ? StyleName(p.ActualFindStyleName) : string.Empty,
        VerticalAlign = p.FindSuperOrSubscript == state ? AnyVerticalAlign : string.Empty,
    };

    /// <summary>
    /// The replace side's properties in <paramref name="state"/> (Is: "Apply …", IsNot: "Remove …").
    /// Removing needs no particular style: the style state clears the chosen name.
    /// </summary>
    private static TextFormatting ReplaceFormatting(FindReplaceParameter p, FormattingTriState state) => new()
    {
        IsItalic = p.ReplaceItalics == state,
        IsBold = p.ReplaceBold == state,
        IsUnderline = p.ReplaceUnderline == state,
        IsStrikeThrough = p.ReplaceStrikeThru == state,
        FontColor = p.ReplaceFontColor == state ? Hex(p.ActualReplaceFontColor) : string.Empty,
        HighlightColor = p.ReplaceHighlightColor == state ? Hex(p.ActualReplaceHighlightColor) : string.Empty,
        Style = p.ReplaceStyle != state ? string.Empty
            : state == FormattingTriState.IsNot ? p.ActualReplaceStyleName : StyleName(p.ActualReplaceStyleName),
        VerticalAlign = p.ReplaceSuperOrSubscript == state ? "super" : string.Empty,
    };

    /// <summary>#rrggbb, as ODF writes fo:color and fo:background-color.</summary>
    private static string Hex(Color color) => color.ToRgbaHex(includeAlpha: false).ToLowerInvariant();

    private static string StyleName(string name) =>
        name == FindReplaceParameter.DefaultStylePlaceholder ? string.Empty : name;
}
