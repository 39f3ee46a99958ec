/*
 * Builds small OpenDocument zip packages that embed generated PNG pictures, and reads finished
 * packages back for assertions. Build turns each picture into a frame through Frame and places the
 * frames in a text paragraph, a sheet's shapes or a slide, chosen by the extension. It then writes
 * the mimetype entry first and uncompressed, followed by content.xml, styles.xml, the pictures and
 * the manifest. Read checks that zip layout and maps each entry to comparable text, and Content
 * parses content.xml for XPath queries. Png creates the picture bytes, with a CRC written after
 * each chunk.
 */
using System.IO.Compression;
using System.Text;
using System.Xml;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>
/// Builds small .odt/.ods/.odp packages with pictures for the image tests, and reads results back.
/// </summary>
internal static class ImageTestDocuments
{
    /// <summary>
    /// Both content.xml and styles.xml put this on their root element, so every prefix used in
    /// either document is declared there, along with office:version.
    /// </summary>
    private const string Namespaces =
        "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" " +
        "xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" " +
        "xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" " +
        "xmlns:xlink=\"http://www.w3.org/1999/xlink\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" " +
        "xmlns:presentation=\"urn:oasis:names:tc:opendocument:xmlns:presentation:1.0\" office:version=\"1.3\"";

    /// <summary>A 2in x 1in frame showing the picture, with a cropping graphic style "fr1".</summary>
    public static string Frame(string picture, int index) =>
        $"<draw:frame draw:style-name=\"fr1\" draw:name=\"{picture}\" text:anchor-type=\"as-char\" svg:x=\"{1 + 3 * index}in\" svg:y=\"1in\" svg:width=\"2in\" svg:height=\"1in\">" +
        "<draw:image xlink:href=\"Pictures/" + picture + "\" xlink:type=\"simple\" xlink:show=\"embed\" xlink:actuate=\"onLoad\"/></draw:frame>";

    /// <summary>Writes a package with each picture in its own frame, as a paragraph, sheet shape or slide.</summary>
    public static string Build(string extension, params (string Name, byte[] Data)[] pictures)
    {
        // Frames are indexed from 0, so their x positions step by 3in: index 0 is at 1in and index
        // 1 at 4in. Each frame is 2in wide, so neighbouring frames never overlap.
        var frames = string.Concat(pictures.Select((p, i) => Frame(p.Name, i)));
        // Any extension other than "odt" or "ods" falls through to a presentation body. Its
        // draw:page names the master page "M", which styles.xml defines below.
        var (kind, body) = extension switch
        {
            "odt" => ("text", $"<office:text><text:p>Before {frames} after</text:p></office:text>"),
            "ods" => ("spreadsheet", $"<office:spreadsheet><table:table table:name=\"S\"><table:shapes>{frames}</table:shapes><table:table-row><table:table-cell/></table:table-row></table:table></office:spreadsheet>"),
            _ => ("presentation", $"<office:presentation><draw:page draw:name=\"P1\" draw:master-page-name=\"M\">{frames}</draw:page></office:presentation>"),
        };
        var path = Path.Combine(TestEnvironment.NewFolder("img"), "doc." + extension);
        // The archive is disposed when Build returns, which writes the zip's central directory, so
        // the file at the returned path is complete.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each entry's stream is disposed before the next CreateEntry, because an archive in
        // Create mode allows only one entry stream to be open at a time.
        void Add(string name, byte[] data, CompressionLevel level = CompressionLevel.Optimal)
        {
            using var stream = zip.CreateEntry(name, level).Open();
            stream.Write(data);
        }
        // The mimetype entry must come first and be stored without compression. Read checks both
        // properties.
        Add("mimetype", Encoding.ASCII.GetBytes("application/vnd.oasis.opendocument." + kind), CompressionLevel.NoCompression);
        // The fr1 style clips the picture with rect(top, right, bottom, left), so 0.1in is trimmed
        // from the left and right edges and nothing from the top or bottom.
        Add("content.xml", Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document-content {Namespaces}>" +
            "<office:automatic-styles><style:style style:name=\"fr1\" style:family=\"graphic\"><style:graphic-properties fo:clip=\"rect(0in, 0.1in, 0in, 0.1in)\"/></style:style></office:automatic-styles>" +
            $"<office:body>{body}</office:body></office:document-content>"));
        // Defines an 8in x 6in page layout "PM" and the master page "M" that uses it. Only the
        // presentation body refers to "M".
        Add("styles.xml", Encoding.UTF8.GetBytes($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document-styles {Namespaces}>" +
            "<office:automatic-styles><style:page-layout style:name=\"PM\"><style:page-layout-properties fo:page-width=\"8in\" fo:page-height=\"6in\"/></style:page-layout></office:automatic-styles>" +
            "<office:master-styles><style:master-page style:name=\"M\" style:page-layout-name=\"PM\"/></office:master-styles></office:document-styles>"));
        foreach (var (name, data) in pictures)
            Add("Pictures/" + name, data);
        // Every picture is declared as image/png, whatever bytes the caller passed.
        Add("META-INF/manifest.xml", Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?><manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.3\">" +
            $"<manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.oasis.opendocument.{kind}\"/>" +
            "<manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/><manifest:file-entry manifest:full-path=\"styles.xml\" manifest:media-type=\"text/xml\"/>" +
            string.Concat(pictures.Select(p => $"<manifest:file-entry manifest:full-path=\"Pictures/{p.Name}\" manifest:media-type=\"image/png\"/>")) +
            "</manifest:manifest>"));
        return path;
    }

    /// <summary>Entry name to text (pictures as their length), after checking "mimetype" comes first and stored.</summary>
    public static Dictionary<string, string> Read(string path)
    {
        var bytes = File.ReadAllBytes(path);
        // A zip local file header is 30 bytes long before the file name, so bytes 30–37 are the
        // first entry's name when that name is the 8-character "mimetype".
        Assert.Equal("mimetype", Encoding.ASCII.GetString(bytes, 30, 8));
        // Bytes 8–9 of the local header hold the compression method, and 0 means stored. Only the
        // first entry is checked.
        Assert.Equal(0, bytes[8] | bytes[9]);
        using var zip = ZipFile.OpenRead(path);
        // ToDictionary throws if two entries share a name. A picture maps to its uncompressed
        // length as a string, so a changed image can be detected without comparing bytes.
        return zip.Entries.ToDictionary(e => e.FullName, e =>
        {
            using var reader = new StreamReader(e.Open());
            return e.FullName.StartsWith("Pictures/") ? e.Length.ToString() : reader.ReadToEnd();
        });
    }

    /// <summary>The content.xml of a result, for XPath checks with the usual prefixes.</summary>
    public static (XmlDocument Document, XmlNamespaceManager Ns) Content(Dictionary<string, string> entries)
    {
        var document = new XmlDocument();
        document.LoadXml(entries["content.xml"]);
        var ns = new XmlNamespaceManager(document.NameTable);
        foreach (var prefix in new[] { "draw", "text", "xlink", "svg", "style", "fo" })
            ns.AddNamespace(prefix, document.DocumentElement!.GetNamespaceOfPrefix(prefix));
        return (document, ns);
    }

    /// <summary>An RGB PNG of one colour; dpi &gt; 0 adds a pHYs chunk.</summary>
    public static byte[] Png(int width, int height, byte r, byte g, byte b, int dpi = 0)
    {
        var output = new MemoryStream();
        // The fixed 8-byte PNG signature.
        output.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10]);
        // Writes one chunk as a big-endian length, the type and data, then a CRC computed over the
        // type and data but not the length.
        void Chunk(string type, byte[] data)
        {
            output.Write(BigEndian(data.Length));
            byte[] typed = [.. Encoding.ASCII.GetBytes(type), .. data];
            output.Write(typed);
            // CRC-32 with the reflected polynomial 0xEDB88320, starting from all ones and inverted
            // at the end.
            uint crc = ~0u;
            foreach (var x in typed)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++)
                    crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
            }
            output.Write(BigEndian((int)~crc));
        }
        // Bit depth 8 and colour type 2 (truecolour RGB), with compression, filter and interlace
        // all 0.
        Chunk("IHDR", [.. BigEndian(width), .. BigEndian(height), 8, 2, 0, 0, 0]);
        if (dpi > 0)
        {
            // pHYs stores pixels per metre. For example, 96 dpi is 96 / 0.0254 ≈ 3779.5, which
            // rounds to 3780. The trailing 1 marks the unit as the metre.
            var perMetre = BigEndian((int)Math.Round(dpi / 0.0254));
            Chunk("pHYs", [.. perMetre, .. perMetre, 1]);
        }
        var pixels = new MemoryStream();
        // The zlib stream is disposed before pixels.ToArray so that all compressed data is flushed
        // into pixels. leaveOpen keeps the MemoryStream readable afterwards.
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
            for (int y = 0; y < height; y++)
                zlib.Write([0, .. Enumerable.Range(0, width).SelectMany(_ => new[] { r, g, b })]);
        Chunk("IDAT", pixels.ToArray());
        Chunk("IEND", []);
        return output.ToArray();
    }

    /// <summary>
    /// Most significant byte first, as PNG requires. Each cast keeps only the low 8 bits of the
    /// shifted value.
    /// </summary>
    private static byte[] BigEndian(int value) => [(byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value];
}
