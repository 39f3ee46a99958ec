using System.Text.RegularExpressions;
using System.Xml;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Processors;

/// <summary>
/// Find and replace in a Calc spreadsheet: the text of string cells (and of headers and footers),
/// or with ExcelFormula the cells' formulas. EntireCell asks for a match of the whole cell.
/// </summary>
public class ODSProcessor : OOTextProcessor
{
    public ODSProcessor(
        string sourcePath,
        string outputPath,
        bool overwriteOriginal,
        IProgress<ProcessingProgress> progress,
        List<TextReplacement> replacements,
        ILoggingService loggingService)
        : base(sourcePath, outputPath, overwriteOriginal, progress, replacements, loggingService)
    {
    }

    protected override string MimeType => "application/vnd.oasis.opendocument.spreadsheet";

    protected override void ReplaceInDocument(XmlDocument doc, TextReplacement replacement, string fileName)
    {
        if (!replacement.ExcelFormula)
        {
            base.ReplaceInDocument(doc, replacement, fileName);
            return;
        }
        var regex = replacement.GetRegex();
        foreach (var cell in doc.GetElementsByTagName("table-cell", TableNs).OfType<XmlElement>())
        {
            var formula = cell.GetAttributeNode("formula", TableNs);
            if (formula == null || !replacement.ShouldProcessDocumentSection(cell))
                continue;
            formula.Value = regex.Replace(formula.Value, match =>
            {
                if (match.Length == 0 || (replacement.EntireCell && match.Value != formula.Value))
                    return match.Value;
                _changesMade++;
                return replacement.ProcessReplacementText(match, replacement.ReplacementText);
            });
        }
    }

    // The shown text of a number, date or formula cell comes from office:value or table:formula,
    // so only string cells are searched.
    protected override bool IsParagraphSearched(XmlElement paragraph, TextReplacement replacement)
    {
        var cell = Ancestor(paragraph, TableNs, "table-cell");
        var type = cell?.GetAttribute("value-type", OfficeNs);
        return cell == null || (type is "" or "string" && !cell.HasAttribute("formula", TableNs));
    }

    protected override bool IsMatchAccepted(XmlElement paragraph, string paragraphText, Match match, TextReplacement replacement) =>
        !replacement.EntireCell ||
        (match.Index == 0 && match.Length == paragraphText.Length && CellParagraphs(paragraph).Count <= 1);

    // A string cell may carry its value as office:string-value (or office:value): keep it in step.
    protected override void OnParagraphChanged(XmlElement paragraph)
    {
        var cell = Ancestor(paragraph, TableNs, "table-cell");
        if (cell == null)
            return;
        var value = string.Join("\n", CellParagraphs(paragraph).Select(p => string.Concat(CollectRuns(p, "content.xml").Select(r => r.Text))));
        foreach (var name in new[] { "string-value", "value" })
        {
            if (cell.HasAttribute(name, OfficeNs))
                cell.SetAttribute(name, OfficeNs, value);
        }
    }

    private static List<XmlElement> CellParagraphs(XmlElement paragraph) =>
        Ancestor(paragraph, TableNs, "table-cell")?.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "p" && e.NamespaceURI == TextNs).ToList()
        ?? [paragraph];
}
