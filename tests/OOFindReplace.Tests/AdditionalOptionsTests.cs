/*
 * Covers the processors' additional options: removing Writer headers, footers, highlight, font
 * colour and hyperlinks, copying header and footer from a source document, and the text options in
 * Impress. Each case writes the options to the settings file, runs the processor on a small ODF
 * package built from XML strings and inspects the resulting content and styles XML. A last test
 * checks that loading the options view model leaves the stored settings file unchanged.
 */
using System.Xml.Linq;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.DocumentProcessing.Services;
using Xunit;
using static OOFindReplace.Tests.OdfTestDocument;

// The processors read the one settings file, which these tests change: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OOFindReplace.Tests;

public partial class TextProcessingTests
{
    static readonly XNamespace D = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";

    /// <summary>
    /// The options are saved first because the processors read them from the settings file. Default
    /// settings are restored in finally, so a failing run does not leave options switched on for
    /// the next test.
    /// </summary>
    static async Task<Result> RunWithOptions(AppSettings settings, string fileName, string content, string? styles)
    {
        await new AppSettingsService().SaveAsync(settings);
        try { return await Run(fileName, content, styles); }
        finally { await new AppSettingsService().SaveAsync(new AppSettings()); }
    }

    /// <summary>
    /// One paragraph holding plain text, a span styled T1 and a hyperlink; whichever option runs,
    /// its text must still read "plain marked link".
    /// </summary>
    const string MarkedText = "<text:p>plain <text:span text:style-name=\"T1\">marked</text:span> <text:a xlink:href=\"https://x.example/\">link</text:a></text:p>";
    /// <summary>
    /// T1 sets both a text colour and a background colour, so the font colour and highlight options
    /// each strip a different attribute of the same element.
    /// </summary>
    const string MarkedStyle = "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:color=\"#ff0000\" fo:background-color=\"#ffff00\"/></style:style>";

    [Theory]
    [InlineData(nameof(AppSettings.RemoveWriterHeaders))]
    [InlineData(nameof(AppSettings.RemoveWriterFooters))]
    [InlineData(nameof(AppSettings.RemoveHighlightWriterAndImpress))]
    [InlineData(nameof(AppSettings.RemoveFontColorWriterAndImpress))]
    [InlineData(nameof(AppSettings.RemoveHyperlinksKeepText))]
    public async Task EachWriterOptionRemovesOnlyItsPartWithoutReplacements(string option)
    {
        var settings = new AppSettings();
        typeof(AppSettings).GetProperty(option)!.SetValue(settings, true);
        // The master page carries a header and a left-page footer, giving the header and footer
        // options separate elements to remove.
        var r = await RunWithOptions(settings, "o.odt", Content($"<office:text>{MarkedText}</office:text>", MarkedStyle),
            Styles(masterStyles: "<style:master-page style:name=\"Standard\"><style:header><text:p>Head</text:p></style:header>" +
                "<style:footer-left><text:p>Foot</text:p></style:footer-left></style:master-page>"));

        var properties = r.Content.Descendants(S + "text-properties").Single();
        // The flags are in the same order as options. For RemoveWriterFooters the expected
        // sequence is true, false, true, true, true: only its own part is gone.
        bool[] kept = [r.Styles.Descendants(S + "header").Any(), r.Styles.Descendants(S + "footer-left").Any(),
            properties.Attribute(Fo + "background-color") != null, properties.Attribute(Fo + "color") != null, r.Content.Descendants(T + "a").Any()];
        string[] options = [nameof(AppSettings.RemoveWriterHeaders), nameof(AppSettings.RemoveWriterFooters), nameof(AppSettings.RemoveHighlightWriterAndImpress),
            nameof(AppSettings.RemoveFontColorWriterAndImpress), nameof(AppSettings.RemoveHyperlinksKeepText)];
        Assert.Equal(options.Select(o => o != option), kept);
        Assert.Equal(["plain marked link"], r.Paragraphs);
    }

    [Fact]
    public async Task ARemovedFontColourReadsBackThroughLibreOfficeAsNotWhite()
    {
        // LibreOffice makes the document from HTML, so it carries LibreOffice's own styling. The
        // processed file is converted again, and the re-saved content must not have gained a white
        // text colour.
        var html = Path.Combine(TestEnvironment.NewFolder("lo"), "red.html");
        File.WriteAllText(html, "<p>Plain <span style=\"color:#ff0000\">red</span></p>");
        var made = Soffice(html, "odt");
        var r = await RunWithOptions(new AppSettings { RemoveFontColorWriterAndImpress = true }, "red.odt", Read(made, "content.xml"), Read(made, "styles.xml"));

        Assert.DoesNotContain("fo:color=\"#ffffff\"", Read(Soffice(r.Path, "odt"), "content.xml"));
    }

    [Fact]
    public async Task WriterHeaderAndFooterComeFromTheSourcesFirstMasterPageWithTheirStyles()
    {
        // The source's first master page, Standard, holds the wanted header and footer. A second
        // master page, and a target style with the same name MP1 but in italic, are there to catch
        // a wrong pick.
        var source = Create("source.odt", Content("<office:text><text:p/></office:text>"), Styles(
            automaticStyles: "<style:style style:name=\"MP1\" style:family=\"paragraph\"><style:text-properties fo:font-weight=\"bold\"/></style:style>",
            masterStyles: "<style:master-page style:name=\"Standard\"><style:header><text:p text:style-name=\"MP1\">New head</text:p></style:header>" +
                "<style:footer><text:p>New foot</text:p></style:footer></style:master-page>" +
                "<style:master-page style:name=\"Other\"><style:header><text:p>Other head</text:p></style:header></style:master-page>"));
        var r = await RunWithOptions(new AppSettings { ReplaceWriterHeaderEnable = true, ReplaceHeaderSourceFile = source, ReplaceWriterFooterEnable = true, ReplaceFooterSourceFile = source },
            "t.odt", Content("<office:text><text:p>Body</text:p></office:text>"), Styles(
                automaticStyles: "<style:style style:name=\"MP1\" style:family=\"paragraph\"><style:text-properties fo:font-style=\"italic\"/></style:style>",
                masterStyles: "<style:master-page style:name=\"Standard\"><style:header-left><text:p text:style-name=\"MP1\">Old head</text:p></style:header-left>" +
                    "<style:footer><text:p>Old foot</text:p></style:footer></style:master-page>"));

        var master = r.Styles.Descendants(S + "master-page").Single();
        Assert.Equal([S + "header", S + "footer"], master.Elements().Select(e => e.Name));
        Assert.Equal(["New head", "New foot"], master.Elements().Select(e => e.Value));
        // The style that the new header paragraph names must be the source's bold one, so the name
        // shared with the target's italic MP1 did not make it resolve to the target's style. Two
        // styles remain in all.
        var copied = r.Styles.Descendants(S + "style").Single(s => (string?)s.Attribute(S + "name") == (string?)master.Descendants(T + "p").First().Attribute(T + "style-name"));
        Assert.Equal("bold", (string?)copied.Element(S + "text-properties")!.Attribute(Fo + "font-weight"));
        Assert.Equal(2, r.Styles.Descendants(S + "style").Count());
    }

    [Fact]
    public async Task ImpressTakesTheWriterAndImpressOptions()
    {
        // RemoveWriterHeaders is set too, and the package has no styles part, so a Writer-only
        // option must not break a presentation.
        var r = await RunWithOptions(new AppSettings { RemoveHighlightWriterAndImpress = true, RemoveFontColorWriterAndImpress = true, RemoveHyperlinksKeepText = true, RemoveWriterHeaders = true },
            "o.odp", Content($"<office:presentation><draw:page draw:name=\"p1\"><draw:frame><draw:text-box>{MarkedText}</draw:text-box></draw:frame></draw:page></office:presentation>", MarkedStyle), null);

        Assert.Empty(r.Content.Descendants(S + "text-properties").Single().Attributes());
        Assert.Empty(r.Content.Descendants(T + "a"));
        Assert.Equal(["plain marked link"], r.Paragraphs);
    }
}

public class AdditionalOptionsViewModelTests
{
    [Fact]
    public async Task LoadingSavesNothingBack()
    {
        await new AppSettingsService().SaveAsync(new AppSettings { RemoveWriterHeaders = true, ReplaceWriterFooterEnable = true, ReplaceFooterSourceFile = "/f.odt" });
        var stored = File.ReadAllText(AppSettingsService.SettingsFilePath);
        try
        {
            var vm = new AdditionalOptionsViewModel(new AppSettingsService());
            await vm.Loading;
            // The pause gives any save triggered by the loaded values time to reach the file
            // before it is compared.
            await Task.Delay(300);

            Assert.Equal((true, true, "/f.odt", ""), (vm.RemoveWriterHeaders, vm.ReplaceWriterFooterEnable, vm.ReplaceFooterSourceFile, vm.ReplaceHeaderSourceFile));
            Assert.Equal(stored, File.ReadAllText(AppSettingsService.SettingsFilePath));
        }
        finally { await new AppSettingsService().SaveAsync(new AppSettings()); }
    }
}
