using OOFindReplace.Desktop.Enums;
using OOFindReplace.DocumentProcessing.Models;

namespace OOFindReplace.Desktop.Models;

// Interim: the rows' and images' library forms, until the find/replace and image issues bring theirs.
public static class ExecuteMappings
{
    public static TextReplacement ToTextReplacement(this FindReplaceParameter p) => new()
    {
        SearchPattern = p.TextToFind,
        ReplacementText = p.TextToReplace,
        IsRegex = p.IsFindRegexMode,
        MatchCase = !p.IgnoreCase,
        MatchWholeWord = p.WholeWord,
        FollowCase = p.FollowCase,
        ReplacementFormatting = new TextFormatting
        {
            IsBold = p.ReplaceBold == FormattingTriState.Is,
            IsItalic = p.ReplaceItalics == FormattingTriState.Is,
        },
    };

    public static DocumentProcessing.Models.ImageInfo ToLibraryImageInfo(this ImageInfo i) => new()
    {
        Id = i.Id, FileName = i.FileName, Extension = i.Extension, OriginalImageData = i.OriginalImageData,
        Width = i.Width, Height = i.Height, OperationType = i.OperationType, ReplacementImageData = i.ReplacementImageData,
        ReplacementText = i.ReplacementText, DocumentPaths = i.DocumentPaths, ReplacementMode = i.ReplacementMode,
        ScalePercentage = i.ScalePercentage, RemoveCropping = i.RemoveCropping, IsFillMode = i.IsFillMode,
    };
}
