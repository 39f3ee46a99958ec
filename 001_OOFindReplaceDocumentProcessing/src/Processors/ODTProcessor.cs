using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Processors;

/// <summary>
/// Find and replace in a Writer document: the body in content.xml, headers and footers of the
/// master pages in styles.xml.
/// </summary>
public class ODTProcessor : OOTextProcessor
{
    public ODTProcessor(
        string sourcePath,
        string outputPath,
        bool overwriteOriginal,
        IProgress<ProcessingProgress> progress,
        List<TextReplacement> replacements,
        ILoggingService loggingService)
        : base(sourcePath, outputPath, overwriteOriginal, progress, replacements, loggingService)
    {
    }

    protected override string MimeType => "application/vnd.oasis.opendocument.text";
}
