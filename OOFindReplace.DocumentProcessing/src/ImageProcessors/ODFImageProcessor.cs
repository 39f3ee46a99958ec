/*
 * Applies image operations (remove, replace with text, replace with image) to an OpenDocument
 * package unpacked in TempDirectory. ProcessImages loads content.xml and styles.xml and reads
 * every file under Pictures. It matches each operation to pictures by file name or identical
 * bytes, writes any replacement picture, and hands every draw:image that refers to a matched
 * picture to ApplyOperation. After all operations both XML parts are saved, then
 * DropUnreferencedPictures deletes pictures that were touched or added but are no longer
 * referenced, and brings manifest.xml in step. ReadPictureInfo and ToInches supply the pixel size,
 * resolution and frame lengths that ResizeFrame works with.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.ImageProcessors
{
    /// <summary>
    /// Image operations shared by the ODT, ODS and ODP processors. In all three formats a picture is a
    /// file under Pictures/, listed in the manifest and placed by a draw:frame holding a draw:image
    /// in content.xml or styles.xml.
    /// </summary>
    public abstract class ODFImageProcessor : OOImageProcessor
    {
        /// <summary>
        /// A part missing from the package is skipped, so a package without styles.xml is still
        /// processed.
        /// </summary>
        private static readonly string[] XmlParts = { "content.xml", "styles.xml" };

        protected ODFImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
            : base(sourcePath, outputPath, overwriteOriginal, loggingService)
        {
        }

        protected override async Task ProcessImages(List<ImageInfo> imageOperations)
        {
            // Keyed by full file path, which is where each part is saved back; all operations edit
            // these in-memory copies, so a later operation sees what earlier ones changed.
            var documents = new Dictionary<string, XmlDocument>();
            foreach (var part in XmlParts)
            {
                string path = Path.Combine(TempDirectory, part);
                if (!File.Exists(path))
                    continue;
                // Without PreserveWhitespace the spaces between spans would be lost on save.
                var document = new XmlDocument { PreserveWhitespace = true };
                document.Load(path);
                documents[path] = document;
            }

            string picturesDirectory = Path.Combine(TempDirectory, "Pictures");
            // Read once, before any operation, so a picture written by a replacement never matches
            // a later operation; ToPackagePath turns each file into a package path such as
            // "Pictures/a.png".
            var pictures = Directory.Exists(picturesDirectory)
                ? Directory.GetFiles(picturesDirectory, "*", SearchOption.AllDirectories)
                    .Select(file => (Path: ToPackagePath(file), Data: File.ReadAllBytes(file))).ToList()
                : new List<(string Path, byte[] Data)>();

            // Pictures whose references were changed or added; those left unreferenced are dropped.
            var touched = new HashSet<string>();
            // Package path to MIME type, used for the manifest entries of newly written pictures.
            var added = new Dictionary<string, string>();

            foreach (var operation in imageOperations)
            {
                // By name within this package, or by content when another document named it differently.
                var matched = pictures
                    .Where(p => Path.GetFileName(p.Path) == operation.FileName
                        || (operation.OriginalImageData.Length > 0 && p.Data.AsSpan().SequenceEqual(operation.OriginalImageData)))
                    .Select(p => p.Path).ToHashSet();
                LogImageProcessingDebug($"{operation.OperationType} {operation.FileName}: {matched.Count} matching picture(s)");
                // An operation that matches nothing is only logged, not recorded as an error.
                if (matched.Count == 0)
                    continue;

                string? newPath = null;
                // Zero size means unknown; ResizeFrame then keeps the frame's own size apart from
                // any scaling.
                var picture = (Width: 0, Height: 0, DpiX: 72.0, DpiY: 72.0);
                if (operation.OperationType == ImageOperationType.ReplaceWithImage)
                {
                    // Without data, an error is recorded and no reference to the old picture is
                    // changed.
                    if (operation.ReplacementImageData is not { Length: > 0 } data)
                    {
                        ProcessingErrors.Add($"No replacement picture given for {operation.FileName}");
                        continue;
                    }
                    // The type sniffed from the bytes wins; operation.Extension is used only when
                    // the bytes are not recognised.
                    string extension = DetectExtension(data) ?? operation.Extension.TrimStart('.').ToLowerInvariant();
                    // The name is the first 32 hex digits of the SHA-256 of the data, so the same
                    // replacement bytes always land on the same path and are simply written again.
                    newPath = $"Pictures/{Convert.ToHexString(SHA256.HashData(data))[..32]}.{extension}";
                    Directory.CreateDirectory(picturesDirectory);
                    await File.WriteAllBytesAsync(Path.Combine(TempDirectory, newPath), data);
                    added[newPath] = GetMimeType(extension);
                    picture = ReadPictureInfo(data);
                    // An explicit replacement size overrides the pixel size read from the data but
                    // keeps its DPI.
                    if (operation.ReplacementWidth > 0 && operation.ReplacementHeight > 0)
                        picture = (operation.ReplacementWidth, operation.ReplacementHeight, picture.DpiX, picture.DpiY);
                }

                foreach (var document in documents.Values)
                {
                    // Hrefs are normalised, so "./Pictures/a.png" and "Pictures/a.png" both match.
                    var images = SelectAll(document, "//draw:image[@xlink:href]")
                        .Where(image => matched.Contains(NormalizeHref(image.GetAttribute("href", NamespaceMap["xlink"])))).ToList();
                    foreach (var image in images)
                    {
                        // A draw:image whose parent is not a frame acts as its own frame.
                        var frame = image.ParentNode is XmlElement { LocalName: "frame" } parent ? parent : image;
                        var frameImages = frame == image ? new List<XmlElement> { image } : SelectAll(frame, "draw:image");
                        // Every picture the frame refers to is marked, including alternatives that
                        // ApplyOperation may remove, so their files can be dropped afterwards.
                        foreach (var frameImage in frameImages)
                            touched.Add(NormalizeHref(frameImage.GetAttribute("href", NamespaceMap["xlink"])));
                        ApplyOperation(document, operation, frame, image, frameImages, newPath, picture);
                    }
                }
            }

            foreach (var (path, document) in documents)
                Save(document, path);

            // Runs on the edited in-memory documents, so it sees the references left by all
            // operations.
            DropUnreferencedPictures(documents.Values, touched, added);
        }

        /// <summary>
        /// Edits one matched image; frame equals image when the image has no draw:frame parent, and
        /// newPath is set only for ReplaceWithImage.
        /// </summary>
        private void ApplyOperation(XmlDocument document, ImageInfo operation, XmlElement frame, XmlElement image,
            List<XmlElement> frameImages, string? newPath, (int Width, int Height, double DpiX, double DpiY) picture)
        {
            switch (operation.OperationType)
            {
                case ImageOperationType.Remove:
                    // Takes the frame out with all of its draw:image alternatives.
                    frame.ParentNode?.RemoveChild(frame);
                    break;

                case ImageOperationType.ReplaceWithText:
                    string text = operation.ReplacementText ?? string.Empty;
                    // A parent in the text namespace (a paragraph or span) means the frame sits in
                    // running text.
                    if (frame.ParentNode?.NamespaceURI == NamespaceMap["text"] || frame == image)
                    {
                        // A frame inside a paragraph gives way to the text itself.
                        frame.ParentNode?.ReplaceChild(document.CreateTextNode(text), frame);
                        break;
                    }
                    // A frame on a slide or sheet keeps its place and size and shows the text instead.
                    var textBox = document.CreateElement("draw", "text-box", NamespaceMap["draw"]);
                    var paragraph = document.CreateElement("text", "p", NamespaceMap["text"]);
                    paragraph.InnerText = text;
                    textBox.AppendChild(paragraph);
                    // The text box goes where the first draw:image was, and then every draw:image
                    // is removed, leaving the frame's position and size as they were.
                    frame.InsertBefore(textBox, frameImages[0]);
                    frameImages.ForEach(frameImage => frame.RemoveChild(frameImage));
                    break;

                case ImageOperationType.ReplaceWithImage:
                    // newPath is not null here, because ProcessImages writes the replacement
                    // before calling this.
                    image.SetAttribute("href", NamespaceMap["xlink"], newPath);
                    foreach (XmlAttribute attribute in image.Attributes)
                    {
                        // Any attribute with local name mime-type is updated, whatever its
                        // namespace.
                        if (attribute.LocalName == "mime-type")
                            attribute.Value = GetMimeType(Path.GetExtension(newPath!).TrimStart('.'));
                    }
                    // Other draw:image children are alternative renderings of the old picture.
                    frameImages.Where(frameImage => frameImage != image).ToList().ForEach(frameImage => frame.RemoveChild(frameImage));
                    // A bare draw:image has no frame size to change.
                    if (frame != image)
                        ResizeFrame(frame, operation, picture);
                    if (operation.RemoveCropping)
                        RemoveClip(document, frame.GetAttribute("style-name", NamespaceMap["draw"]));
                    break;
            }
        }

        /// <summary>
        /// Sizes the frame by the replacement mode, then by ScalePercentage (0 means unscaled). In fill
        /// mode the new picture fills the frame as it stands.
        /// </summary>
        private static void ResizeFrame(XmlElement frame, ImageInfo operation, (int Width, int Height, double DpiX, double DpiY) picture)
        {
            // Both 0 and 100 mean unscaled.
            bool scaled = operation.ScalePercentage > 0 && operation.ScalePercentage != 100;
            if (operation.IsFillMode || (operation.ReplacementMode == ImageReplacementMode.MaintainOriginalDimensions && !scaled))
                return;

            string svg = NamespaceMap["svg"];
            double width = ToInches(frame.GetAttribute("width", svg));
            double height = ToInches(frame.GetAttribute("height", svg));
            // A missing length, an unparsable number or an unknown unit leaves the frame
            // unchanged.
            if (double.IsNaN(width) || double.IsNaN(height))
                return;

            if (picture.Width > 0 && picture.Height > 0)
            {
                switch (operation.ReplacementMode)
                {
                    case ImageReplacementMode.MaintainOriginalWidth:
                        // Example: a 4in wide frame with an 800×600 picture becomes 4in × 3in.
                        height = width * picture.Height / picture.Width;
                        break;
                    case ImageReplacementMode.MaintainOriginalHeight:
                        width = height * picture.Width / picture.Height;
                        break;
                    case ImageReplacementMode.RecalculateBasedOnDpi:
                        // Example: 1200 pixels at 300 DPI gives 4in.
                        width = picture.Width / picture.DpiX;
                        height = picture.Height / picture.DpiY;
                        break;
                }
            }
            // Scaling comes after the mode: with 50 a 4in width becomes 2in; with
            // MaintainOriginalDimensions the frame's current size is scaled.
            if (scaled)
            {
                width *= operation.ScalePercentage / 100.0;
                height *= operation.ScalePercentage / 100.0;
            }
            // Always written in inches with up to four decimals and the invariant culture, so a
            // comma-decimal locale cannot change the output; the original unit is not kept.
            frame.SetAttribute("width", svg, width.ToString("0.####", CultureInfo.InvariantCulture) + "in");
            frame.SetAttribute("height", svg, height.ToString("0.####", CultureInfo.InvariantCulture) + "in");
        }

        private static double ToInches(string length)
        {
            // The unit is every letter in the string: "2.5cm" gives unit "cm" and number "2.5",
            // about 0.9843in. An empty string parses to nothing and gives NaN.
            string unit = new string(length.Where(char.IsLetter).ToArray());
            if (!double.TryParse(length[..^unit.Length], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                return double.NaN;
            return unit switch
            {
                "in" or "inch" => value,
                "cm" => value / 2.54,
                "mm" => value / 25.4,
                "pt" => value / 72,
                "pc" => value / 6,
                "px" => value / 96,
                _ => double.NaN
            };
        }

        /// <summary>
        /// Removes fo:clip from the frame's graphic style.
        /// </summary>
        private static void RemoveClip(XmlDocument document, string styleName)
        {
            // Every graphic style with fo:clip is checked, and only the one whose style:name
            // equals styleName loses its clip.
            foreach (var properties in SelectAll(document, "//style:style/style:graphic-properties[@fo:clip]"))
            {
                if (((XmlElement)properties.ParentNode!).GetAttribute("name", NamespaceMap["style"]) == styleName)
                    properties.RemoveAttribute("clip", NamespaceMap["fo"]);
            }
        }

        private void DropUnreferencedPictures(IEnumerable<XmlDocument> documents, HashSet<string> touched, Dictionary<string, string> added)
        {
            // Every xlink:href left in both parts after all edits, normalised the same way as in
            // ProcessImages.
            var referenced = documents
                .SelectMany(document => document.SelectNodes("//@xlink:href", CreateNamespaceManager(document))!.Cast<XmlAttribute>())
                .Select(attribute => NormalizeHref(attribute.Value)).ToHashSet();
            // Only touched or added pictures can be dropped: if another frame still refers to a
            // replaced picture, its file stays, and pictures no operation touched are never
            // deleted.
            var dropped = touched.Union(added.Keys).Where(path => !referenced.Contains(path)).ToHashSet();
            foreach (var path in dropped)
            {
                File.Delete(Path.Combine(TempDirectory, path));
                LogImageProcessingDebug($"Dropped unreferenced picture {path}");
            }

            string manifestPath = Path.Combine(TempDirectory, "META-INF", "manifest.xml");
            // Without a manifest the files are still deleted, but there is no manifest to update.
            if (!File.Exists(manifestPath))
                return;
            var manifest = new XmlDocument { PreserveWhitespace = true };
            manifest.Load(manifestPath);
            string ns = NamespaceMap["manifest"];
            var entries = SelectAll(manifest, "//manifest:file-entry");
            foreach (var entry in entries.Where(e => dropped.Contains(e.GetAttribute("full-path", ns))))
                entry.ParentNode!.RemoveChild(entry);
            foreach (var (path, mediaType) in added)
            {
                // entries was collected before the removals; a path that already has an entry,
                // such as a replacement identical to an existing picture, gets no second one.
                if (dropped.Contains(path) || entries.Any(e => e.GetAttribute("full-path", ns) == path))
                    continue;
                var entry = manifest.CreateElement("manifest", "file-entry", ns);
                entry.SetAttribute("full-path", ns, path);
                entry.SetAttribute("media-type", ns, mediaType);
                manifest.DocumentElement!.AppendChild(entry);
            }
            Save(manifest, manifestPath);
        }

        /// <summary>
        /// Relative path with forward slashes, matching the form of hrefs and manifest full-path
        /// values.
        /// </summary>
        private string ToPackagePath(string file) => Path.GetRelativePath(TempDirectory, file).Replace('\\', '/');

        /// <summary>
        /// Only a single leading "./" is stripped.
        /// </summary>
        private static string NormalizeHref(string href) => href.StartsWith("./") ? href[2..] : href;

        private static XmlNamespaceManager CreateNamespaceManager(XmlDocument document)
        {
            var manager = new XmlNamespaceManager(document.NameTable);
            foreach (var (prefix, uri) in NamespaceMap)
                manager.AddNamespace(prefix, uri);
            return manager;
        }

        /// <summary>
        /// An element node has no NameTable of its own, so its owner document supplies one.
        /// </summary>
        private static List<XmlElement> SelectAll(XmlNode node, string xpath) =>
            node.SelectNodes(xpath, CreateNamespaceManager(node as XmlDocument ?? node.OwnerDocument!))!.Cast<XmlElement>().ToList();

        private static void Save(XmlDocument document, string path)
        {
            // UTF-8 without a byte order mark.
            using var writer = XmlWriter.Create(path, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            document.Save(writer);
        }

        private static string? DetectExtension(byte[] data)
        {
            // Up to 256 bytes read as ASCII. Bytes above 127 do not survive as themselves, so the
            // PNG and JPEG tests read data directly.
            string head = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 256));
            if (head.Length > 4 && data[0] == 0x89 && head[1..4] == "PNG") return "png";
            if (head.Length > 2 && data[0] == 0xFF && data[1] == 0xD8) return "jpg";
            if (head.StartsWith("GIF8")) return "gif";
            if (head.StartsWith("BM")) return "bmp";
            if (head.StartsWith("RIFF") && head.Length >= 12 && head[8..12] == "WEBP") return "webp";
            // "<svg" anywhere in the first 256 bytes counts as SVG.
            if (head.Contains("<svg")) return "svg";
            return null;
        }

        /// <summary>
        /// Pixel size and resolution of a PNG, JPEG, GIF or BMP picture; 0 when unknown, and 72 DPI
        /// when the picture does not say.
        /// </summary>
        private static (int Width, int Height, double DpiX, double DpiY) ReadPictureInfo(byte[] d)
        {
            // Reads n bytes, most significant first; a 4-byte value with the top bit set comes out
            // negative.
            int BigEndian(int i, int n) => Enumerable.Range(i, n).Aggregate(0, (value, k) => (value << 8) | d[k]);
            int LittleEndian(int i, int n) => Enumerable.Range(i, n).Reverse().Aggregate(0, (value, k) => (value << 8) | d[k]);
            double dpiX = 72, dpiY = 72;
            // A PNG's IHDR chunk comes first, holding width at byte 16 and height at byte 20.
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 'P')
            {
                // Chunks follow the 8-byte signature; pHYs gives pixels per metre when its unit is 1.
                for (int i = 8; i + 21 <= d.Length && BigEndian(i, 4) >= 0; i += 12 + BigEndian(i, 4))
                {
                    string type = Encoding.ASCII.GetString(d, i + 4, 4);
                    if (type == "pHYs" && d[i + 16] == 1)
                    {
                        dpiX = BigEndian(i + 8, 4) * 0.0254;
                        dpiY = BigEndian(i + 12, 4) * 0.0254;
                    }
                    // pHYs must come before the first IDAT, so nothing after it is read.
                    if (type == "IDAT")
                        break;
                }
                return (BigEndian(16, 4), BigEndian(20, 4), dpiX, dpiY);
            }
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                // Each segment is FF, a marker byte and a 2-byte length that counts itself, so the
                // next segment is at i + 2 + length; the scan ends at any byte that is not FF.
                for (int i = 2; i + 16 < d.Length && d[i] == 0xFF; i += 2 + BigEndian(i + 2, 2))
                {
                    byte marker = d[i + 1];
                    // JFIF density: unit 1 is dots per inch, 2 dots per centimetre.
                    if (marker == 0xE0 && Encoding.ASCII.GetString(d, i + 4, 4) == "JFIF" && d[i + 11] is 1 or 2)
                    {
                        // Example: 118 dots per centimetre × 2.54 ≈ 299.7 DPI.
                        double factor = d[i + 11] == 2 ? 2.54 : 1;
                        dpiX = BigEndian(i + 12, 2) * factor;
                        dpiY = BigEndian(i + 14, 2) * factor;
                    }
                    // Start-of-frame markers are C0 to CF except C4, C8 and CC; height is at i + 5
                    // and width at i + 7.
                    if (marker is >= 0xC0 and <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return (BigEndian(i + 7, 2), BigEndian(i + 5, 2), dpiX, dpiY);
                }
                // No start-of-frame segment found means the size is unknown, though a density
                // already read is still returned.
                return (0, 0, dpiX, dpiY);
            }
            // The GIF logical screen width and height are little-endian at bytes 6 and 8.
            if (d.Length > 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return (LittleEndian(6, 2), LittleEndian(8, 2), dpiX, dpiY);
            if (d.Length > 26 && d[0] == 'B' && d[1] == 'M')
                return (LittleEndian(18, 4), Math.Abs(LittleEndian(22, 4)), dpiX, dpiY);
            return (0, 0, dpiX, dpiY);
        }
    }
}
