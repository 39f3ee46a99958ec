using System.Xml;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Processors;

/// <summary>
/// Find and replace in an Impress presentation: the text of the slides' frames and shapes, and
/// the speaker notes, which follow SearchNotes.
/// </summary>
public class ODPProcessor : OOTextProcessor
{
    public ODPProcessor(
        string sourcePath,
        string outputPath,
        bool overwriteOriginal,
        IProgress<ProcessingProgress> progress,
        List<TextReplacement> replacements,
        ILoggingService loggingService)
        : base(sourcePath, outputPath, overwriteOriginal, progress, replacements, loggingService)
    {
    }

    protected override string MimeType => "application/vnd.oasis.opendocument.presentation";

    // Speaker notes are presentation:notes, not text:note, so the base rules would read them as body.
    protected override bool IsInSearchedSection(TextReplacement replacement, XmlNode node) =>
        Ancestor(node, PresentationNs, "notes") != null ? replacement.SearchNotes : base.IsInSearchedSection(replacement, node);

    protected override bool ApplyOptions(XmlDocument doc, string fileName, AppSettings settings) =>
        RemoveHighlightColorAndLinks(doc, settings);
}
