using System.IO.Compression;
using System.Xml;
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

    protected override bool ApplyOptions(XmlDocument doc, string fileName, AppSettings settings)
    {
        // Headers and footers first, so that the other options reach the styles a source brings in.
        bool changed = false;
        if (fileName == "styles.xml")
        {
            changed |= HeaderOrFooterOption(doc, "header", settings.RemoveWriterHeaders, settings.ReplaceWriterHeaderEnable, settings.ReplaceHeaderSourceFile);
            changed |= HeaderOrFooterOption(doc, "footer", settings.RemoveWriterFooters, settings.ReplaceWriterFooterEnable, settings.ReplaceFooterSourceFile);
        }
        return RemoveHighlightColorAndLinks(doc, settings) | changed;
    }

    private bool HeaderOrFooterOption(XmlDocument doc, string kind, bool remove, bool replace, string? sourceFile) =>
        replace && !string.IsNullOrEmpty(sourceFile) ? ReplaceHeaderOrFooter(doc, kind, SourceHeaderOrFooter(sourceFile, kind, doc))
        : remove && ReplaceHeaderOrFooter(doc, kind, []);

    private static bool IsKind(XmlElement e, string kind) =>
        e.NamespaceURI == StyleNs && (e.LocalName == kind || e.LocalName.StartsWith(kind + "-"));

    /// <summary>
    /// Every master page's header (or footer) and its left and first-page variants give way to
    /// copies of the given elements; headers go first, footers after the headers.
    /// </summary>
    private static bool ReplaceHeaderOrFooter(XmlDocument doc, string kind, List<XmlElement>? replacement)
    {
        if (replacement == null)
            return false;
        bool changed = false;
        foreach (var master in doc.GetElementsByTagName("master-page", StyleNs).OfType<XmlElement>())
        {
            foreach (var old in master.ChildNodes.OfType<XmlElement>().Where(e => IsKind(e, kind)).ToList())
            {
                master.RemoveChild(old);
                changed = true;
            }
            XmlNode? anchor = kind == "footer" ? master.ChildNodes.OfType<XmlElement>().LastOrDefault(e => IsKind(e, "header")) : null;
            foreach (var element in replacement)
            {
                var copy = element.CloneNode(true);
                anchor = anchor == null ? master.PrependChild(copy) : master.InsertAfter(copy, anchor);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// The header (or footer) elements of the source document's first master page, imported into
    /// the target with the automatic styles they use, renamed apart from the target's styles.
    /// Null when the source cannot be read, which leaves the target's own in place.
    /// </summary>
    private List<XmlElement>? SourceHeaderOrFooter(string sourceFile, string kind, XmlDocument target)
    {
        var source = new XmlDocument { PreserveWhitespace = true };
        try
        {
            using var archive = ZipFile.OpenRead(sourceFile);
            using var stream = archive.GetEntry("styles.xml")?.Open() ?? throw new InvalidDataException("no styles.xml");
            source.Load(stream);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or XmlException or UnauthorizedAccessException)
        {
            _ = LogProcessingStatus($"The {kind} source {sourceFile} cannot be read: {ex.Message}");
            return null;
        }

        var master = source.GetElementsByTagName("master-page", StyleNs).OfType<XmlElement>().FirstOrDefault();
        var elements = master?.ChildNodes.OfType<XmlElement>().Where(e => IsKind(e, kind)).Select(e => (XmlElement)target.ImportNode(e, true)).ToList() ?? [];

        var sourceStyles = Child(source.DocumentElement, OfficeNs, "automatic-styles")?.ChildNodes.OfType<XmlElement>().ToList() ?? [];
        var targetRoot = target.DocumentElement!;
        var targetStyles = Child(targetRoot, OfficeNs, "automatic-styles")
            ?? (XmlElement)targetRoot.InsertBefore(target.CreateElement("office:automatic-styles", OfficeNs), Child(targetRoot, OfficeNs, "master-styles"))!;
        var used = target.GetElementsByTagName("*").OfType<XmlElement>().Select(e => e.GetAttribute("name", StyleNs)).ToHashSet();
        var names = new Dictionary<string, string>();

        // Every attribute naming a style (text:style-name, style:parent-style-name, style:data-style-name...)
        // that names an automatic style of the source brings that style along, and the styles it names.
        var pending = new Queue<XmlElement>(elements.SelectMany(e => e.SelectNodes("descendant-or-self::*")!.OfType<XmlElement>()));
        while (pending.Count > 0)
        {
            foreach (var attribute in pending.Dequeue().Attributes.OfType<XmlAttribute>().Where(a => a.LocalName.EndsWith("style-name")))
            {
                if (!names.TryGetValue(attribute.Value, out var name))
                {
                    var styles = sourceStyles.Where(s => s.GetAttribute("name", StyleNs) == attribute.Value).ToList();
                    if (styles.Count == 0)
                        continue;
                    int n = 1;
                    while (used.Contains(attribute.Value + "_" + n))
                        n++;
                    name = names[attribute.Value] = attribute.Value + "_" + n;
                    used.Add(name);
                    foreach (var style in styles.Select(s => (XmlElement)target.ImportNode(s, true)))
                    {
                        style.SetAttribute("name", StyleNs, name);
                        targetStyles.AppendChild(style);
                        foreach (var descendant in style.SelectNodes("descendant-or-self::*")!.OfType<XmlElement>())
                            pending.Enqueue(descendant);
                    }
                }
                attribute.Value = name;
            }
        }
        return elements;
    }
}
