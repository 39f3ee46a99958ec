/*
 * Runs the document library's image extraction and image operations directly on packages from
 * Build, with no app host or saved state. Run applies one ImageInfo to a copy written next to the
 * source. It returns that copy's entries from Read, which Content turns into XPath checks,
 * together with the processor so its counters can be read.
 */
using System.Globalization;
using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.Factory;
using OOFindReplace.DocumentProcessing.Models;
using Xunit;
using static OOFindReplace.Tests.ImageTestDocuments;

namespace OOFindReplace.Tests;

public class ImageProcessorTests
{
    /// <summary>
    /// The two pictures have different sizes and colours, so extraction sizes and content matching
    /// can tell them apart.
    /// </summary>
    private static readonly byte[] Red = Png(3, 2, 255, 0, 0), Blue = Png(2, 2, 0, 0, 255);

    private static async Task<(Dictionary<string, string> Entries, IImageProcessor Processor)> Run(string source, ImageInfo operation)
    {
        // For example, x.odt gives x.out.odt, so the source package stays as it was.
        var output = Path.ChangeExtension(source, ".out" + Path.GetExtension(source));
        using var processor = new ImageProcessorFactory(null!).CreateImageProcessor(source, output, false);
        await processor.ProcessImageOperations([operation]);
        return (Read(output), processor);
    }

    [Fact]
    public async Task ExtractionListsEachPictureOnceWithItsSize()
    {
        var source = Build("odt", ("red.png", Red), ("blue.png", Blue));
        // The source is also passed as the output path; the test only extracts, so it just reads
        // the package.
        using var extractor = new DocumentProcessorFactory(null!).CreateProcessor(source, source, false, null!, []);

        var images = await extractor.ExtractImages();

        // The strings are sorted so that the order of extraction does not matter; each picture
        // must appear once, with its pixel size.
        Assert.Equal(["blue.png 2x2", "red.png 3x2"], images.Select(i => $"{i.FileName} {i.Width}x{i.Height}").Order());
    }

    [Fact]
    public async Task ReplaceWithImagePointsFrameAndManifestAtTheNewPictureAndDropsTheOld()
    {
        var (entries, processor) = await Run(Build("odt", ("red.png", Red), ("blue.png", Blue)), new ImageInfo
        {
            FileName = "red.png", OperationType = ImageOperationType.ReplaceWithImage,
            ReplacementImageData = Png(4, 4, 0, 255, 0), RemoveCropping = true,
        });

        var (content, ns) = Content(entries);
        var hrefs = content.SelectNodes("//draw:image/@xlink:href", ns)!.Cast<System.Xml.XmlNode>().Select(a => a.Value!).ToList();
        Assert.Equal(2, hrefs.Count);
        Assert.Contains("Pictures/blue.png", hrefs);
        // The href that is not blue's is the replaced picture under its new name.
        var newPicture = hrefs.Single(h => h != "Pictures/blue.png");
        Assert.True(entries.ContainsKey(newPicture));
        Assert.False(entries.ContainsKey("Pictures/red.png"));
        // The manifest must list the new picture as PNG and no longer mention red.png.
        Assert.Contains($"manifest:full-path=\"{newPicture}\" manifest:media-type=\"image/png\"", entries["META-INF/manifest.xml"]);
        Assert.DoesNotContain("red.png", entries["META-INF/manifest.xml"]);
        Assert.Null(content.SelectSingleNode("//style:graphic-properties/@fo:clip", ns));
        // Only red.png was operated on, so one image was processed and blue.png was left alone.
        Assert.Equal(1, processor.ImagesProcessed);
    }

    [Fact]
    public async Task ReplaceWithTextPutsTextInTheParagraphOrInTheFrame()
    {
        var text = new ImageInfo { FileName = "red.png", OperationType = ImageOperationType.ReplaceWithText, ReplacementText = "LOGO" };

        var (odt, odtNs) = Content((await Run(Build("odt", ("red.png", Red)), text)).Entries);
        var (ods, ns) = Content((await Run(Build("ods", ("red.png", Red)), text)).Entries);

        // In a text document, the picture inside the paragraph becomes inline text and its frame
        // is removed.
        Assert.Equal("Before LOGO after", odt.SelectSingleNode("//text:p", odtNs)!.InnerText);
        Assert.Null(odt.SelectSingleNode("//draw:frame", odtNs));
        // In a spreadsheet, the frame stays at its 2in width and holds the text in a text box,
        // while the image element goes.
        Assert.Equal("LOGO", ods.SelectSingleNode("//draw:frame[@svg:width='2in']/draw:text-box/text:p", ns)!.InnerText);
        Assert.Null(ods.SelectSingleNode("//draw:image", ns));
    }

    [Fact]
    public async Task RemoveMatchesByContentWhenTheNameDiffersAndDropsThePicture()
    {
        var (entries, _) = await Run(Build("odp", ("red.png", Red), ("blue.png", Blue)), new ImageInfo
        {
            FileName = "named-elsewhere.png", OriginalImageData = Red, OperationType = ImageOperationType.Remove,
        });

        var (content, ns) = Content(entries);
        Assert.Equal("Pictures/blue.png", content.SelectSingleNode("//draw:frame/draw:image/@xlink:href", ns)!.Value);
        // Only blue's frame remains, so the removal dropped the whole frame and not just the image
        // inside it.
        Assert.Single(content.SelectNodes("//draw:frame", ns)!);
        Assert.False(entries.ContainsKey("Pictures/red.png"));
        Assert.DoesNotContain("red.png", entries["META-INF/manifest.xml"]);
    }

    [Theory]
    [InlineData(ImageReplacementMode.MaintainOriginalDimensions, 0, false, 2, 1)]
    [InlineData(ImageReplacementMode.MaintainOriginalWidth, 0, false, 2, 4)]
    [InlineData(ImageReplacementMode.MaintainOriginalHeight, 0, false, 0.5, 1)]
    [InlineData(ImageReplacementMode.RecalculateBasedOnDpi, 0, false, 0.2, 0.4)]
    [InlineData(ImageReplacementMode.MaintainOriginalWidth, 50, false, 1, 2)]
    [InlineData(ImageReplacementMode.MaintainOriginalWidth, 50, true, 2, 1)]
    public async Task FrameIsSizedByReplacementMode(ImageReplacementMode mode, int scale, bool fill, double width, double height)
    {
        // The frame is 2in x 1in; the new picture is 20 x 40 pixels at 100 DPI.
        var (entries, _) = await Run(Build("odt", ("red.png", Red)), new ImageInfo
        {
            FileName = "red.png", OperationType = ImageOperationType.ReplaceWithImage, ReplacementImageData = Png(20, 40, 0, 0, 255, dpi: 100),
            ReplacementMode = mode, ScalePercentage = scale, IsFillMode = fill,
        });

        var (content, ns) = Content(entries);
        // Strips the "in" unit and parses with the invariant culture, so a decimal comma in the
        // current culture cannot change the result.
        double Inches(string attribute) => double.Parse(content.SelectSingleNode($"//draw:frame/@svg:{attribute}", ns)!.Value!.TrimEnd('i', 'n'), CultureInfo.InvariantCulture);
        // At 100 DPI, 20 by 40 pixels is 0.2in by 0.4in, so the height is twice the width. Keeping
        // the width of 2 gives a height of 4, keeping the height of 1 gives a width of 0.5, and
        // 50% of 2 by 4 gives 1 by 2. With fill mode on, the frame keeps its 2 by 1 size despite
        // the scale.
        Assert.Equal(width, Inches("width"), 3);
        Assert.Equal(height, Inches("height"), 3);
    }
}
