using System.Xml.Linq;
using OOFindReplace.DocumentProcessing.Factory;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;
using Xunit;
using static OOFindReplace.Tests.OdfTestDocument;

namespace OOFindReplace.Tests;

public class TextProcessingTests
{
    static readonly XNamespace T = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
    static readonly XNamespace Tb = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
    static readonly XNamespace O = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
    static readonly XNamespace S = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
    static readonly XNamespace Fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";

    sealed class Recorder : IProgress<ProcessingProgress>, ILoggingService
    {
        public List<int> Percent { get; } = [];
        public void Report(ProcessingProgress value) => Percent.Add(value.PercentComplete);
        public Task LogParametersAsync(IEnumerable<object> parameters) => Task.CompletedTask;
        public Task LogStartProcessingAsync() => Task.CompletedTask;
        public Task LogProcessedFileAsync(string filePath, int changesMade, string status) => Task.CompletedTask;
        public Task LogProcessedFileAsync(string filePath, string status, int changesMade, long processingTimeMs, long fileSizeBytes) => Task.CompletedTask;
        public Task LogProcessedFileAsync(string filePath, string status, int textChangesMade, int imagesProcessed, long processingTimeMs, long fileSizeBytes) => Task.CompletedTask;
        public Task LogEndProcessingAsync(bool cancelled, string finalMessage) => Task.CompletedTask;
        public string CurrentLogPath => string.Empty;
    }

    record Result(string Path, XDocument Content, XDocument Styles, int Changes, List<int> Percent)
    {
        public string[] Paragraphs => Content.Descendants().Where(e => e.Name == T + "p" || e.Name == T + "h").Select(e => e.Value).ToArray();
    }

    static async Task<Result> Run(string fileName, string content, string? styles, params TextReplacement[] replacements)
    {
        var source = Create(fileName, content, styles);
        var output = Path.Combine(Path.GetDirectoryName(source)!, "out", fileName);
        var recorder = new Recorder();
        using var processor = new DocumentProcessorFactory(recorder).CreateProcessor(source, output, false, recorder, replacements.ToList());
        await processor.ProcessDocument();
        return new Result(output, XDocument.Parse(Read(output, "content.xml"), LoadOptions.PreserveWhitespace), XDocument.Parse(Read(output, "styles.xml"), LoadOptions.PreserveWhitespace), processor.ChangesMade, recorder.Percent);
    }

    static TextReplacement Rep(string find, string replace) => new() { SearchPattern = find, ReplacementText = replace };

    [Fact]
    public async Task OdtReplacesAcrossSpansInBodyAndHeaderAndPackagesMimetypeFirstStored()
    {
        var r = await Run("a.odt",
            Content("<office:text><text:p>Hello Wor<text:span>ld</text:span>!</text:p><text:p><text:span>c</text:span><text:span>d</text:span> World</text:p></office:text>"),
            Styles(masterStyles: "<style:master-page style:name=\"Standard\"><style:header><text:p>World header</text:p></style:header></style:master-page>"),
            Rep("world", "Earth"));

        Assert.Equal(["Hello Earth!", "cd Earth"], r.Paragraphs);
        Assert.Equal("Earth header", r.Styles.Descendants(T + "p").Single().Value);
        Assert.Equal(3, r.Changes);
        Assert.Equal(100, r.Percent.Last());
        var bytes = File.ReadAllBytes(r.Path);
        Assert.Equal("mimetype", System.Text.Encoding.ASCII.GetString(bytes, 30, 8));
        Assert.Equal(0, bytes[8] | bytes[9]); // compression method: stored
    }

    [Fact]
    public async Task OdsReplacesOnlyStringCellsAndKeepsTheirValueInStep()
    {
        var r = await Run("a.ods", Content("<office:spreadsheet><table:table table:name=\"S\"><table:table-row>" +
            "<table:table-cell office:value-type=\"string\" office:string-value=\"apple 1\"><text:p>apple 1</text:p></table:table-cell>" +
            "<table:table-cell office:value-type=\"float\" office:value=\"1\"><text:p>1</text:p></table:table-cell>" +
            "</table:table-row></table:table></office:spreadsheet>"), null, Rep("apple", "pear"), Rep("1", "2"));

        Assert.Equal(["pear 2", "1"], r.Paragraphs);
        var cells = r.Content.Descendants(Tb + "table-cell").ToList();
        Assert.Equal("pear 2", (string?)cells[0].Attribute(O + "string-value"));
        Assert.Equal("1", (string?)cells[1].Attribute(O + "value"));
    }

    [Fact]
    public async Task OdpReplacesSlideTextAndSpeakerNotesFollowSearchNotes()
    {
        var frame = (string text) => $"<draw:frame><draw:text-box><text:p>{text}</text:p></draw:text-box></draw:frame>";
        var r = await Run("a.odp", Content($"<office:presentation><draw:page draw:name=\"p1\">{frame("Old title")}" +
            $"<presentation:notes>{frame("Old note")}</presentation:notes></draw:page></office:presentation>"), null,
            new TextReplacement { SearchPattern = "Old", ReplacementText = "New", SearchNotes = false },
            new TextReplacement { SearchPattern = "note|title", IsRegex = true, ReplacementText = "remark", SearchBody = false });

        Assert.Equal(["New title", "Old remark"], r.Paragraphs);
    }

    [Fact]
    public async Task SearchFormattingComesFromSpansAndParentStylesAndHonoursNot()
    {
        var r = await Run("f.odt", Content("<office:text><text:p>a <text:span text:style-name=\"T1\">cat</text:span></text:p>" +
                "<text:p text:style-name=\"P1\">a cat</text:p><text:p>a cat</text:p><text:p>a c<text:span text:style-name=\"T1\">at</text:span></text:p></office:text>",
                "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:font-weight=\"bold\"/></style:style>" +
                "<style:style style:name=\"P1\" style:family=\"paragraph\" style:parent-style-name=\"Strong\"/>"),
            Styles("<style:style style:name=\"Strong\" style:family=\"paragraph\"><style:text-properties fo:font-weight=\"700\"/></style:style>"),
            new TextReplacement { SearchPattern = "cat", ReplacementText = "dog", SearchFormatting = new() { IsBold = true } },
            new TextReplacement { SearchPattern = "cat", ReplacementText = "cow", SearchFormatting = new() { Not = new() { IsBold = true } } });

        Assert.Equal(["a dog", "a dog", "a cow", "a cat"], r.Paragraphs);
    }

    [Fact]
    public async Task SectionFlagsCoverHeaderAndFooterVariantsNotesAndLinks()
    {
        var r = await Run("s.odt", Content("<office:text><text:p>x<text:note text:note-class=\"footnote\"><text:note-citation>1</text:note-citation>" +
                "<text:note-body><text:p>x</text:p></text:note-body></text:note> <text:a xlink:href=\"#x\">x</text:a></text:p></office:text>"),
            Styles(masterStyles: "<style:master-page style:name=\"Standard\"><style:header-left><text:p>x</text:p></style:header-left>" +
                "<style:footer-first><text:p>x</text:p></style:footer-first></style:master-page>"),
            new TextReplacement { SearchPattern = "x", ReplacementText = "y", SearchHeader = false, SearchFooter = false, SearchNotes = false, SearchHyperlinks = false });

        Assert.Equal(1, r.Changes);
        Assert.Equal("y1x x", r.Paragraphs[0]);
        Assert.All(r.Styles.Descendants(T + "p"), p => Assert.Equal("x", p.Value));
    }

    [Fact]
    public void RegexGroupsWholeWordAndFollowCase()
    {
        static string Apply(TextReplacement r, string text) => r.GetRegex().Replace(text, m => r.ProcessReplacementText(m, r.ReplacementText));

        Assert.Equal("b@a", Apply(new() { SearchPattern = @"(\w)@(\w)", IsRegex = true, ReplacementText = "$2@$1" }, "a@b"));
        Assert.Equal("catalog cow", Apply(new() { SearchPattern = "cat|dog", IsRegex = true, MatchWholeWord = true, ReplacementText = "cow" }, "catalog dog"));
        Assert.Equal("NEXT Next next next", Apply(new() { SearchPattern = "hello|2024", IsRegex = true, FollowCase = true, ReplacementText = "next" }, "HELLO Hello hello 2024"));
    }

    [Fact]
    public async Task ReplacementFormattingGoesThroughANewStyleAndRemoves()
    {
        var r = await Run("r.odt", Content("<office:text><text:p>an <text:span text:style-name=\"T1\">old, old</text:span> word</text:p></office:text>",
                "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:font-style=\"italic\"/></style:style>"),
            Styles("<style:style style:name=\"T2\" style:family=\"text\"/><style:style style:name=\"Heading\" style:display-name=\"Heading\" style:family=\"paragraph\"/>"),
            new TextReplacement { SearchPattern = "old", ReplacementText = "new", ReplacementFormatting = new() { IsBold = true, Not = new() { IsItalic = true } } },
            new TextReplacement { SearchPattern = "word", ReplacementText = "term", ReplacementFormatting = new() { Style = "Heading" } });

        var paragraph = r.Content.Descendants(T + "p").Single();
        Assert.Equal("an new, new term", paragraph.Value);
        Assert.Equal("Heading", (string?)paragraph.Attribute(T + "style-name"));
        // Inside the italic span, which they override.
        Assert.Equal(["new", "new"], paragraph.Descendants(T + "span").Where(s => (string?)s.Attribute(T + "style-name") == "T3").Select(s => s.Value));
        var properties = r.Content.Descendants(S + "style").Single(s => (string?)s.Attribute(S + "name") == "T3").Element(S + "text-properties")!;
        Assert.Equal("bold", (string?)properties.Attribute(Fo + "font-weight"));
        Assert.Equal("normal", (string?)properties.Attribute(Fo + "font-style"));
    }

    const string Sheet = "<office:spreadsheet><table:table table:name=\"S\"><table:table-row>" +
        "<table:table-cell office:value-type=\"string\"><text:p>SUM</text:p></table:table-cell>" +
        "<table:table-cell office:value-type=\"string\"><text:p>SUM pie</text:p></table:table-cell>" +
        "<table:table-cell table:formula=\"of:=SUM([.A2:.B2])\" office:value-type=\"float\" office:value=\"0\"><text:p>0</text:p></table:table-cell>" +
        "</table:table-row></table:table></office:spreadsheet>";

    [Fact]
    public async Task EntireCellNeedsTheWholeCell()
    {
        var r = await Run("e.ods", Content(Sheet), null, new TextReplacement { SearchPattern = "SUM", ReplacementText = "MAX", EntireCell = true });

        Assert.Equal(["MAX", "SUM pie", "0"], r.Paragraphs);
    }

    [Fact]
    public async Task ExcelFormulaSearchesFormulasInsteadOfShownText()
    {
        var r = await Run("x.ods", Content(Sheet), null, new TextReplacement { SearchPattern = "SUM", ReplacementText = "MAX", ExcelFormula = true });

        Assert.Equal(["SUM", "SUM pie", "0"], r.Paragraphs);
        Assert.Equal("of:=MAX([.A2:.B2])", (string?)r.Content.Descendants(Tb + "table-cell").Last().Attribute(Tb + "formula"));
    }
}
