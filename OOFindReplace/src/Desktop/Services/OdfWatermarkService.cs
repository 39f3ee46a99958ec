using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Threading.Tasks;

namespace OOFindReplace.Desktop.Services
{
    /// <summary>
    /// Watermarks ODF files (ODT, ODS, ODP) by adding a background-image watermark to all pages.
    /// </summary>
    public class OdfWatermarkService
    {
        /// <summary>
        /// Fixed name, so a second pass over the same file finds and reuses the existing fill-image
        /// instead of adding another.
        /// </summary>
        private const string WatermarkImageStyleName = "OOFR_TRIAL_WM";

        /// <summary>
        /// Works on a copy in a fresh temp folder and returns the repacked file's path. The source
        /// file is never modified. Nothing here deletes the work folder, so each call leaves one
        /// temp directory behind.
        /// </summary>
        public async Task<string> CreateWatermarkedCopyAsync(string sourcePath, string watermarkText)
        {
            // Create a work directory for the ODF package
            var workRoot = Path.Combine(Path.GetTempPath(), "oofr_pdf_wm_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workRoot);

            // The package is unpacked into a subfolder so the repacked output can sit in the work
            // root without being swept into its own archive.
            var extractDir = Path.Combine(workRoot, "extracted");
            Directory.CreateDirectory(extractDir);

            // Created before extraction so the PNG has a home even when the package ships no
            // Pictures folder. Extraction still works because the folder is empty.
            var picturesDir = Path.Combine(extractDir, "Pictures");
            Directory.CreateDirectory(picturesDir);

            // Extract the original ODF
            ZipFile.ExtractToDirectory(sourcePath, extractDir);

            // Generate the watermark image and save it inside the extracted Pictures/ folder
            var watermarkPngFileName = "_trial_watermark.png";
            var watermarkPngFullPath = Path.Combine(picturesDir, watermarkPngFileName);
            // The PNG must be on disk before repacking, because every file under the extracted
            // folder is zipped.
            GenerateWatermarkPng(watermarkPngFullPath, watermarkText);

            // Modify styles.xml, or content.xml when there is no styles.xml
            var stylesXmlPath = Path.Combine(extractDir, "styles.xml");
            // styles.xml holds the master page layouts, so the background reaches every page from
            // there.
            if (File.Exists(stylesXmlPath))
            {
                // Apply the background image to master styles
                ApplyWatermarkToStylesXml(stylesXmlPath, $"Pictures/{watermarkPngFileName}", Path.GetExtension(sourcePath));
            }
            else
            {
                // For ODT/ODS/ODP, the styles may be in content.xml. Modify the <office:document-content>.
                var contentXmlPath = Path.Combine(extractDir, "content.xml");
                if (File.Exists(contentXmlPath))
                {
                    // Same routine; its XPath falls back to office:automatic-styles when the root
                    // is office:document-content.
                    ApplyWatermarkToStylesXml(contentXmlPath, $"Pictures/{watermarkPngFileName}", Path.GetExtension(sourcePath));
                }
            }

            // Register the image file in META-INF/manifest.xml
            var manifestPath = Path.Combine(extractDir, "META-INF", "manifest.xml");
            // A package without a manifest is repacked without registering the image.
            if (File.Exists(manifestPath))
            {
                AddToManifest(manifestPath, $"Pictures/{watermarkPngFileName}", "image/png");
            }

            // Re-pack the ODF package into a new file
            var watermarkedPath = Path.Combine(workRoot, Path.GetFileName(sourcePath));
            // The extension only matters when the package has no mimetype file.
            CreateOdfZipFromDirectory(extractDir, watermarkedPath, Path.GetExtension(sourcePath));

            return watermarkedPath;
        }

        // ---------------------------------------------------------
        // Generate PNG watermark
        // ---------------------------------------------------------

        private static void GenerateWatermarkPng(string outputPath, string text)
        {
            // Fixed 2000x2000 canvas. The page layout stretches it, so on non-square pages the
            // text is distorted.
            const int width = 2000, height = 2000;
            using var bmp = new Bitmap(width, height);
            using var g = Graphics.FromImage(bmp);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Transparent background so the page content stays visible around the text.
            g.Clear(Color.Transparent); // Transparent for overlay

            // Pixel units keep the text size independent of screen DPI. At 200 px, long text can
            // run past the canvas edges and be clipped.
            using var font = new Font(TrialModeConfig.WatermarkFontFamily, 200, FontStyle.Bold, GraphicsUnit.Pixel);

            // Calculate the text size to center it along the diagonal
            g.TranslateTransform(width / 2f, height / 2f);
            // Rotation is about the canvas centre, set by the translate above, so the text runs
            // diagonally from bottom-left to top-right.
            g.RotateTransform(-45);

            var textSize = g.MeasureString(text, font);
            // The rectangle is centred on the rotated origin, which puts the middle of the string
            // at the middle of the image.
            var drawRect = new RectangleF(-textSize.Width / 2, -textSize.Height / 2, textSize.Width, textSize.Height);

            // Alpha 80 of 255 gives roughly 31% opaque black.
            using var brush = new SolidBrush(Color.FromArgb(80, 0, 0, 0));
            g.DrawString(text, font, brush, drawRect);

            bmp.Save(outputPath, ImageFormat.Png);
        }

        // ---------------------------------------------------------
        // Modify ODF XML
        // ---------------------------------------------------------

        private static void ApplyWatermarkToStylesXml(string xmlPath, string picturesRelative, string extension)
        {
            // Load with preserve whitespace to prevent formatting changes
            var doc = new XmlDocument { PreserveWhitespace = true };
            // Whitespace is preserved because ODF text content can depend on significant spaces.
            doc.Load(xmlPath);

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("office", "urn:oasis:names:tc:opendocument:xmlns:office:1.0");
            ns.AddNamespace("draw", "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0");
            ns.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            ns.AddNamespace("style", "urn:oasis:names:tc:opendocument:xmlns:style:1.0");
            ns.AddNamespace("fo", "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0");

            // Find the <office:styles> or <office:automatic-styles> node, depending on the document
            var stylesNode = doc.SelectSingleNode("/office:document-styles/office:styles", ns)
                           ?? doc.SelectSingleNode("/office:document-content/office:automatic-styles", ns);

            // With neither styles node present, no fill-image is declared, yet the page layouts
            // below are still pointed at it.
            if (stylesNode != null)
            {
                // Check whether the image style already exists, if not, create it
                var bitmapStyle = stylesNode
                    .SelectSingleNode($"draw:fill-image[@draw:name='{WatermarkImageStyleName}']", ns) as XmlElement;

                // Skipping an existing element keeps repeated runs from adding duplicates. The
                // href of an existing element is left unchanged.
                if (bitmapStyle == null)
                {
                    bitmapStyle = doc.CreateElement("draw", "fill-image", ns.LookupNamespace("draw"));
                    bitmapStyle.SetAttribute("name", ns.LookupNamespace("draw"), WatermarkImageStyleName);
                    bitmapStyle.SetAttribute("href", ns.LookupNamespace("xlink"), picturesRelative);
                    bitmapStyle.SetAttribute("type", ns.LookupNamespace("xlink"), "simple");
                    bitmapStyle.SetAttribute("show", ns.LookupNamespace("xlink"), "embed");
                    bitmapStyle.SetAttribute("actuate", ns.LookupNamespace("xlink"), "onLoad");
                    stylesNode.AppendChild(bitmapStyle);
                }
            }

            // Apply default page layout settings; Impress draws a slide's background from its master
            // page's "<name>-background" presentation style, and LibreOffice writes it on the master's
            // drawing-page style too.
            var pageLayouts = doc.SelectNodes("//style:page-layout-properties | //style:drawing-page-properties | //style:style[@style:family='presentation' and " +
                "substring(@style:name, string-length(@style:name) - 10) = '-background']/style:graphic-properties", ns);
            if (pageLayouts != null)
            {
                foreach (XmlElement pl in pageLayouts)
                {
                    // Calc draws a page's background only from a background-image child, and not beside a draw:fill.
                    if (string.Equals(extension, ".ods", StringComparison.OrdinalIgnoreCase))
                    {
                        pl.RemoveAttribute("fill", ns.LookupNamespace("draw"));
                        var image = pl["style:background-image"] ?? (XmlElement)pl.PrependChild(doc.CreateElement("style", "background-image", ns.LookupNamespace("style")))!;
                        image.SetAttribute("href", ns.LookupNamespace("xlink"), picturesRelative);
                        image.SetAttribute("repeat", ns.LookupNamespace("style"), "stretch");
                    }
                    else
                        pl.SetAttribute("fill", ns.LookupNamespace("draw"), "bitmap");
                    pl.SetAttribute("fill-image-name", ns.LookupNamespace("draw"), WatermarkImageStyleName);
                    // Stretch scales the single image to fill the whole page instead of tiling it.
                    pl.SetAttribute("repeat", ns.LookupNamespace("style"), "stretch");
                }
            }

            doc.Save(xmlPath);
        }

        // ---------------------------------------------------------
        // META-INF/manifest.xml - add image entry
        // ---------------------------------------------------------

        private static void AddToManifest(string manifestXmlPath, string fullPath, string mediaType)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(manifestXmlPath);

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("manifest", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0");

            var manifestNode = doc.SelectSingleNode("/manifest:manifest", ns) as XmlElement;
            // A file whose root is not manifest:manifest is left untouched.
            if (manifestNode == null) return;

            // Check that an entry for this image does not already exist
            var existingEntry = manifestNode.SelectSingleNode($"manifest:file-entry[@manifest:full-path='{fullPath}']", ns);
            // The file is rewritten only when a new entry is added.
            if (existingEntry == null)
            {
                var newEntry = doc.CreateElement("manifest", "file-entry", ns.LookupNamespace("manifest"));
                newEntry.SetAttribute("full-path", ns.LookupNamespace("manifest"), fullPath);
                newEntry.SetAttribute("media-type", ns.LookupNamespace("manifest"), mediaType);
                manifestNode.AppendChild(newEntry);
                doc.Save(manifestXmlPath);
            }
        }

        // ---------------------------------------------------------
        // Pack the ODF structure into a file with the correct mimetype placement
        // ---------------------------------------------------------

        private static void CreateOdfZipFromDirectory(string sourceDir, string zipPath, string extension)
        {
            // Delete an existing file if it exists
            if (File.Exists(zipPath))
            {
                // A failed delete is ignored; FileMode.Create then truncates the file, or throws
                // if it is locked.
                try { File.Delete(zipPath); } catch { }
            }

            using var fs = new FileStream(zipPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            using var archive = new ZipArchive(fs, ZipArchiveMode.Create, false);

            // 1. The “mimetype” file must be first in the ODF archive and uncompressed (Store)
            var mimetypePath = Path.Combine(sourceDir, "mimetype");
            string mimetype;
            // The original mimetype text is copied byte for byte when present, so the package type
            // stays as it was.
            if (File.Exists(mimetypePath))
            {
                mimetype = File.ReadAllText(mimetypePath);
            }
            else
            {
                // Backup mimetype by extension
                mimetype = extension?.ToLowerInvariant() switch
                {
                    ".odt" => "application/vnd.oasis.opendocument.text",
                    ".ods" => "application/vnd.oasis.opendocument.spreadsheet",
                    ".odp" => "application/vnd.oasis.opendocument.presentation",
                    _ => "application/vnd.oasis.opendocument.text"
                };
            }

            // ODF readers detect the type from this first, uncompressed entry, so it has to be
            // written before any other entry.
            var mimeEntry = archive.CreateEntry("mimetype", System.IO.Compression.CompressionLevel.NoCompression);
            using (var es = mimeEntry.Open())
            using (var sw = new StreamWriter(es))
            {
                sw.Write(mimetype);
            }

            // 2. All other files
            foreach (var filePath in Directory.EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories))
            {
                var relative = Path.GetRelativePath(sourceDir, filePath);
                // Skip mimetype since we already added it
                if (string.Equals(relative, "mimetype", StringComparison.OrdinalIgnoreCase))
                    continue;

                // ZIP paths always use a forward slash ('/')
                var zipEntryName = relative.Replace('\\', '/');
                archive.CreateEntryFromFile(filePath, zipEntryName, System.IO.Compression.CompressionLevel.Optimal);
            }
        }

    }
}
