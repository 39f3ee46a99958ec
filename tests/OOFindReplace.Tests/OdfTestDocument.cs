/*
 * Writes OpenDocument test packages from XML supplied by the caller, reads single entries back,
 * and converts files through LibreOffice. Content and Styles wrap fragments into complete
 * documents that share Namespaces. Create takes the mimetype from the file extension, collects the
 * entries by name, generates a manifest unless one is given, and writes mimetype first and
 * uncompressed. Soffice runs the external converter and returns the path where its output is
 * expected.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text;

namespace OOFindReplace.Tests;

/// <summary>
/// Builds OpenDocument packages for tests (mimetype first and stored, content.xml, styles.xml,
/// META-INF/manifest.xml, any extra entries such as Pictures/x.png) and reads entries back.
/// </summary>
internal static class OdfTestDocument
{
    /// <summary>
    /// Shared by Content and Styles, and public so that tests can declare the same prefixes in
    /// their own XML. office:version is added by each method rather than here.
    /// </summary>
    public const string Namespaces =
        "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" " +
        "xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" " +
        "xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" " +
        "xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" " +
        "xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" " +
        "xmlns:presentation=\"urn:oasis:names:tc:opendocument:xmlns:presentation:1.0\" " +
        "xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" " +
        "xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" " +
        "xmlns:xlink=\"http://www.w3.org/1999/xlink\" " +
        "xmlns:of=\"urn:oasis:names:tc:opendocument:xmlns:of:1.2\"";

    /// <summary>content.xml around an office:body's content, e.g. "&lt;office:text&gt;…&lt;/office:text&gt;".</summary>
    public static string Content(string body, string automaticStyles = "") =>
        $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document-content {Namespaces} office:version=\"1.3\">" +
        $"<office:automatic-styles>{automaticStyles}</office:automatic-styles><office:body>{body}</office:body></office:document-content>";

    /// <summary>
    /// With every argument left empty, this produces empty styles, automatic-styles and
    /// master-styles sections. Create uses that when no stylesXml is given.
    /// </summary>
    public static string Styles(string styles = "", string masterStyles = "", string automaticStyles = "") =>
        $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document-styles {Namespaces} office:version=\"1.3\">" +
        $"<office:styles>{styles}</office:styles><office:automatic-styles>{automaticStyles}</office:automatic-styles>" +
        $"<office:master-styles>{masterStyles}</office:master-styles></office:document-styles>";

    /// <summary>Writes the package into a new test folder and returns its path. The mimetype follows the extension.</summary>
    public static string Create(string fileName, string contentXml, string? stylesXml = null,
        IDictionary<string, byte[]>? entries = null, string? manifestXml = null)
    {
        // The extension is compared in lowercase. Anything unlisted, including ".odt" or no
        // extension at all, gives "text".
        var kind = Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".ods" => "spreadsheet", ".odp" => "presentation", ".odg" => "graphics", _ => "text"
        };
        var mimetype = "application/vnd.oasis.opendocument." + kind;
        // Entries are keyed by name, so a caller entry named content.xml or styles.xml replaces
        // the XML passed in.
        var files = new Dictionary<string, byte[]> { ["content.xml"] = Encoding.UTF8.GetBytes(contentXml) };
        files["styles.xml"] = Encoding.UTF8.GetBytes(stylesXml ?? Styles());
        foreach (var (name, data) in entries ?? new Dictionary<string, byte[]>())
            files[name] = data;
        // The manifest is built from files.Keys before it is added itself, so it never lists
        // itself. An extension that MediaType does not know gets an empty media-type attribute.
        manifestXml ??= "<?xml version=\"1.0\" encoding=\"UTF-8\"?><manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.3\">" +
            $"<manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"{mimetype}\"/>" +
            string.Concat(files.Keys.Select(n => $"<manifest:file-entry manifest:full-path=\"{n}\" manifest:media-type=\"{MediaType(n)}\"/>")) +
            "</manifest:manifest>";
        // Assigned after the caller's entries, so this replaces any "META-INF/manifest.xml" that
        // was passed in entries.
        files["META-INF/manifest.xml"] = Encoding.UTF8.GetBytes(manifestXml);

        var path = Path.Combine(TestEnvironment.NewFolder("odf"), fileName);
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        // Written before the loop so that mimetype is the first entry, stored uncompressed.
        using (var stream = archive.CreateEntry("mimetype", CompressionLevel.NoCompression).Open())
            stream.Write(Encoding.ASCII.GetBytes(mimetype));
        foreach (var (name, data) in files)
        {
            // The remaining entries use the default compression level.
            using var stream = archive.CreateEntry(name).Open();
            stream.Write(data);
        }
        return path;
    }

    public static string Read(string packagePath, string entryName)
    {
        using var archive = ZipFile.OpenRead(packagePath);
        // For a missing entry, GetEntry returns null and the ! lets Open throw a
        // NullReferenceException.
        using var reader = new StreamReader(archive.GetEntry(entryName)!.Open());
        return reader.ReadToEnd();
    }

    /// <summary>Converts a file with LibreOffice's soffice from the PATH into a new test folder; returns the result's path.</summary>
    public static string Soffice(string path, string format)
    {
        var folder = TestEnvironment.NewFolder("soffice");
        // -env:UserInstallation takes a URL, so the profile folder under the test root is passed
        // as a file URI. This keeps the conversion away from the user's own LibreOffice profile.
        var profile = new Uri(Path.Combine(TestEnvironment.Root, "soffice-profile")).AbsoluteUri;
        // The argument-list overload passes each path as its own argument, so spaces in paths need
        // no quoting.
        using var soffice = Process.Start("soffice", ["-env:UserInstallation=" + profile, "--headless", "--convert-to", format, "--outdir", folder, path]);
        soffice.WaitForExit();
        // The path is derived from the input name and the format. For example, a.odt with "pdf"
        // becomes <folder>/a.pdf.
        return Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + "." + format);
    }

    private static string MediaType(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".xml" => "text/xml", ".png" => "image/png", ".jpg" or ".jpeg" => "image/jpeg", ".gif" => "image/gif", ".svg" => "image/svg+xml", _ => ""
    };
}
