/*
 * Runs a list of find-and-replace rules over the content.xml and styles.xml of an unzipped
 * OpenDocument package, handling content.xml first. Both files are loaded first. Then, for each
 * file, the style table is rebuilt and every replacement runs over its text:p and text:h
 * paragraphs. A paragraph's text is gathered as runs from text nodes and space, tab and line-break
 * elements, so a regex match can cross span boundaries. Each match is kept only if every run it
 * touches has the find formatting and lies in a searched section. Formatting is resolved from the
 * styles of the run's ancestors, outermost first. Replacement formatting becomes one new automatic
 * text style per rule and file, placed on a span around the new text. A file is saved only when it
 * changed, and ValidateOutput then checks the package.
 */
using System.Text.RegularExpressions;
using System.Xml;
using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Processors;

/// <summary>
/// Text find and replace in an unzipped OpenDocument package, shared by the .odt, .ods and .odp
/// processors. The replacements run in list order over content.xml and styles.xml; matching sees
/// a paragraph's whole text, however it is split across spans.
/// </summary>
public abstract class OOTextProcessor : OODocumentProcessor
{
    protected const string OfficeNs = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
    protected const string TextNs = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
    protected const string StyleNs = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
    protected const string FoNs = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
    protected const string TableNs = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
    protected const string DrawNs = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";
    protected const string PresentationNs = "urn:oasis:names:tc:opendocument:xmlns:presentation:1.0";

    /// <summary>
    /// The files searched, in this order; either may be absent from the package, and
    /// ProcessXmlFiles skips a missing one.
    /// </summary>
    private static readonly string[] XmlFiles = ["content.xml", "styles.xml"];
    /// <summary>
    /// Matches the whole of a given stretch of text, newlines included, so a stretch found by
    /// formatting alone becomes a Match with that stretch's Index and Length.
    /// </summary>
    private static readonly Regex AnyText = new("(?s).+");

    // Which attribute of which element names a style of which family; applied outermost first.
    private static readonly (string Ns, string Element, string AttrNs, string Attr, string Family)[] StyleReferences =
    [
        (TableNs, "table-cell", TableNs, "style-name", "table-cell"),
        (DrawNs, "*", DrawNs, "style-name", "graphic"),
        (DrawNs, "*", PresentationNs, "style-name", "presentation"),
        (TextNs, "p", TextNs, "style-name", "paragraph"),
        (TextNs, "h", TextNs, "style-name", "paragraph"),
        (TextNs, "span", TextNs, "style-name", "text"),
    ];

    /// <summary>
    /// Keyed by local name only, so fo:color and style:text-underline-style are both found by the
    /// part after the prefix; other text properties are ignored when resolving formatting.
    /// </summary>
    private static readonly HashSet<string> TextPropertyNames =
    [
        "font-weight", "font-style", "text-underline-style", "text-line-through-style",
        "color", "use-window-font-color", "background-color", "text-position"
    ];

    protected readonly List<TextReplacement> Replacements;
    // The file's own automatic styles and the common styles of styles.xml, by family and name.
    private readonly Dictionary<(string Family, string Name), XmlElement> _styles = [];
    /// <summary>
    /// The span style made for each replacement in each file, so all of a replacement's matches in
    /// one file share one automatic style.
    /// </summary>
    private readonly Dictionary<(TextReplacement, XmlDocument), string> _replacementStyles = [];
    /// <summary>
    /// Every loaded file, so that a new style name can be chosen apart from the names in both
    /// content.xml and styles.xml.
    /// </summary>
    private List<XmlDocument> _documents = [];

    protected OOTextProcessor(
        string sourcePath,
        string outputPath,
        bool overwriteOriginal,
        IProgress<ProcessingProgress> progress,
        List<TextReplacement> replacements,
        ILoggingService loggingService)
        : base(sourcePath, outputPath, overwriteOriginal, string.Empty, string.Empty, progress, loggingService)
    {
        // A null list counts as no replacements; the files are then changed only by ApplyOptions.
        Replacements = replacements ?? [];
    }

    /// <summary>The package's media type; the written mimetype must start with it.</summary>
    protected abstract string MimeType { get; }

    /// <summary>Whether a paragraph's text is searched at all for this replacement.</summary>
    protected virtual bool IsParagraphSearched(XmlElement paragraph, TextReplacement replacement) => true;

    /// <summary>Whether the document section holding a node is searched (header, footer, notes...).</summary>
    protected virtual bool IsInSearchedSection(TextReplacement replacement, XmlNode node) =>
        replacement.ShouldProcessDocumentSection(node);

    /// <summary>A last say on a match found in a paragraph's text.</summary>
    protected virtual bool IsMatchAccepted(XmlElement paragraph, string paragraphText, Match match, TextReplacement replacement) => true;

    /// <summary>Called once a paragraph's text has changed.</summary>
    protected virtual void OnParagraphChanged(XmlElement paragraph) { }

    /// <summary>The additional options of the settings, applied to a file after the replacements; true when it changed.</summary>
    protected virtual bool ApplyOptions(XmlDocument doc, string fileName, AppSettings settings) => false;

    /// <summary>
    /// The Writer and Impress options: highlight (fo:background-color) and font colour (fo:color)
    /// go from the text properties of every style; hyperlinks give way to their text.
    /// </summary>
    protected static bool RemoveHighlightColorAndLinks(XmlDocument doc, AppSettings settings)
    {
        bool changed = false;
        // Style properties are edited in place, so enumerating the node list directly is fine
        // here. Every text-properties element is covered, common and automatic styles alike.
        foreach (var properties in doc.GetElementsByTagName("text-properties", StyleNs).OfType<XmlElement>())
        {
            foreach (var (remove, name) in new[] { (settings.RemoveHighlightWriterAndImpress, "background-color"), (settings.RemoveFontColorWriterAndImpress, "color") })
            {
                if (remove && properties.HasAttribute(name, FoNs))
                {
                    properties.RemoveAttribute(name, FoNs);
                    // LibreOffice reads a colour's opacity left alone as white text.
                    if (name == "color")
                        properties.RemoveAttribute("opacity", "urn:org:documentfoundation:names:experimental:office:xmlns:loext:1.0");
                    changed = true;
                }
            }
        }
        if (settings.RemoveHyperlinksKeepText)
        {
            // ToList takes a snapshot because the list from GetElementsByTagName is live, and
            // removing links while walking it would disturb the enumeration.
            foreach (var link in doc.GetElementsByTagName("a", TextNs).OfType<XmlElement>().ToList())
            {
                // Each pass moves the current first child just before the link, so children A, B
                // end up as A, B, link, and their order is kept.
                while (link.FirstChild != null)
                    link.ParentNode!.InsertBefore(link.FirstChild, link);
                link.ParentNode!.RemoveChild(link);
                changed = true;
            }
        }
        return changed;
    }

    /// <summary>
    /// Both files are loaded before any is changed. This lets content.xml resolve common styles
    /// from styles.xml and lets new style names avoid every existing name.
    /// </summary>
    protected override async Task ProcessXmlFiles()
    {
        var files = new List<(string Path, XmlDocument Doc)>();
        foreach (var name in XmlFiles)
        {
            var path = Path.Combine(TempDirectory, name);
            if (!File.Exists(path))
                continue;
            // Without PreserveWhitespace, Save indents the output, and under ODF whitespace rules
            // "<span>c</span><span>d</span>" then reads "c d".
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            files.Add((path, doc));
        }
        _documents = files.Select(f => f.Doc).ToList();
        // When styles.xml is missing, FirstOrDefault yields the default tuple and stylesDoc is
        // null; LoadStyles then uses the file's automatic styles alone.
        var stylesDoc = files.FirstOrDefault(f => Path.GetFileName(f.Path) == "styles.xml").Doc;
        // Loaded once for the whole run; a missing or unreadable settings file gives the defaults.
        var settings = await new AppSettingsService().LoadAsync();

        for (int i = 0; i < files.Count; i++)
        {
            var (path, doc) = files[i];
            // The style table is per file: it holds the common styles plus this file's own
            // automatic styles.
            LoadStyles(doc, stylesDoc);
            // Only changes counted for this file decide whether it is written back.
            int before = _changesMade;
            foreach (var replacement in Replacements)
                ReplaceInDocument(doc, replacement, Path.GetFileName(path));
            bool optionsApplied = ApplyOptions(doc, Path.GetFileName(path), settings);

            // An unchanged file is left on disk as it was.
            if (_changesMade > before || optionsApplied)
            {
                _xmlDocument = doc;
                await SaveContentXml(path);
            }
            CurrentProgress.CurrentFile = SourcePath;
            CurrentProgress.Status = $"Processed {Path.GetFileName(path)}";
            CurrentProgress.ChangesMade = _changesMade;
            // The percentage goes up per file, so with two files it reports 50 and then 100. With
            // no files the loop never runs, so nothing is divided by zero.
            CurrentProgress.PercentComplete = (i + 1) * 100 / files.Count;
            Progress?.Report(CurrentProgress);
        }
        await LogProcessingStatus($"{_changesMade} replacement(s) made");
    }

    /// <summary>
    /// Any failed check throws. Each present XML file must parse, content.xml and
    /// META-INF/manifest.xml must exist, and the mimetype file's trimmed text must start with
    /// MimeType.
    /// </summary>
    protected override Task ValidateOutput()
    {
        foreach (var name in XmlFiles)
        {
            var path = Path.Combine(TempDirectory, name);
            if (File.Exists(path))
                new XmlDocument().Load(path); // throws XmlException when broken
        }
        foreach (var required in new[] { "content.xml", "META-INF/manifest.xml" })
        {
            if (!File.Exists(Path.Combine(TempDirectory, required)))
                throw new InvalidDataException($"The package has no {required}");
        }
        var mimetypePath = Path.Combine(TempDirectory, "mimetype");
        if (!File.Exists(mimetypePath) || !File.ReadAllText(mimetypePath).Trim().StartsWith(MimeType))
            throw new InvalidDataException($"The package's mimetype is not {MimeType}");
        return Task.CompletedTask;
    }

    /// <summary>Applies one replacement to every searched paragraph of a file.</summary>
    protected virtual void ReplaceInDocument(XmlDocument doc, TextReplacement replacement, string fileName)
    {
        // Every text-namespace element in document order, filtered to paragraphs and headings,
        // which includes those nested in notes or frames. The list is a snapshot, so rewriting
        // text does not disturb it.
        var paragraphs = doc.GetElementsByTagName("*", TextNs).OfType<XmlElement>()
            .Where(e => e.LocalName is "p" or "h").ToList();
        foreach (var paragraph in paragraphs)
        {
            if (!IsParagraphSearched(paragraph, replacement))
                continue;
            // The run positions are offsets into text, so a match's Index maps straight to the
            // runs it covers.
            var runs = CollectRuns(paragraph, fileName);
            var text = string.Concat(runs.Select(r => r.Text));
            bool changed = false;
            // With nothing to find, each stretch of text whose runs all have the find formatting is one match.
            IEnumerable<Match> matches = string.IsNullOrEmpty(replacement.SearchPattern)
                ? Regex.Matches(string.Concat(runs.Select(r => new string(RunQualifies(r, replacement) ? '+' : '-', r.Text.Length))), @"\++")
                    .Select(m => AnyText.Match(text, m.Index, m.Length))
                : replacement.GetRegex().Matches(text);
            // Last to first, so the positions of earlier matches stay valid.
            foreach (var match in matches.Where(m => m.Length > 0).Reverse())
            {
                // A run is hit when it starts before the match ends and ends after it starts. With
                // runs [0,3) and [3,6), a match at 2 of length 2 hits both.
                var hit = runs.Where(r => r.StartPosition < match.Index + match.Length && r.EndPosition > match.Index).ToList();
                // A match is skipped entirely, never partly replaced, when any run it touches
                // lacks the find formatting or lies outside the searched sections.
                if (!IsMatchAccepted(paragraph, text, match, replacement) || !hit.All(r => RunQualifies(r, replacement)))
                    continue;
                Replace(doc, paragraph, hit, match, replacement.ProcessReplacementText(match, replacement.ReplacementText), replacement);
                _changesMade++;
                changed = true;
            }
            if (changed)
                OnParagraphChanged(paragraph);
        }
    }

    /// <summary>
    /// Resolves the run's formatting afresh on each call and stores it on the run before testing
    /// it.
    /// </summary>
    private bool RunQualifies(TextRun run, TextReplacement replacement)
    {
        run.Formatting = ResolveFormatting(run.TextNode!, run.Element!);
        return replacement.MatchesFormatting(run.Formatting) && IsInSearchedSection(replacement, run.TextNode!.ParentNode!);
    }

    /// <summary>
    /// One run per text node of the paragraph (and per text:s, text:tab, text:line-break, which stand
    /// for spaces, a tab and a line break). Nested paragraphs (notes, text boxes) are their own.
    /// </summary>
    protected List<TextRun> CollectRuns(XmlElement paragraph, string fileName)
    {
        var runs = new List<TextRun>();
        int position = 0;
        // Descends only into text-namespace elements other than nested p/h and note-citation.
        // Spans and links are read through, but a note's own paragraphs and its citation number
        // stay out of this paragraph's text, and non-text elements such as frames are not entered.
        void Walk(XmlNode parent)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                string? text = child switch
                {
                    XmlText or XmlWhitespace or XmlSignificantWhitespace => child.Value,
                    XmlElement { NamespaceURI: TextNs, LocalName: "s" } e =>
                        new string(' ', int.TryParse(e.GetAttribute("c", TextNs), out var c) ? c : 1),
                    XmlElement { NamespaceURI: TextNs, LocalName: "tab" } => "\t",
                    XmlElement { NamespaceURI: TextNs, LocalName: "line-break" } => "\n",
                    _ => null
                };
                if (text != null)
                {
                    runs.Add(new TextRun
                    {
                        Id = GetNextRunId(fileName).ToString(),
                        Text = text,
                        OriginalText = text,
                        StartPosition = position,
                        EndPosition = position + text.Length,
                        TextNode = child,
                        Element = paragraph,
                        XmlFilePath = fileName,
                    });
                    // Positions accumulate. For example, "ab", then text:s c="2", then "c" give
                    // runs [0,2), [2,4) and [4,5).
                    position += text.Length;
                }
                else if (child is XmlElement { NamespaceURI: TextNs } element &&
                         element.LocalName is not ("p" or "h" or "note-citation"))
                {
                    Walk(element);
                }
            }
        }
        Walk(paragraph);
        return runs;
    }

    /// <summary>
    /// Runs "Hello " [0,6) and "world" [6,11) with a match at 3 of length 5 give prefix "Hel" and
    /// suffix "rld". Without a span, the first run becomes "Hel" plus the new text, the last
    /// becomes "rld", and any runs between are emptied.
    /// </summary>
    private void Replace(XmlDocument doc, XmlElement paragraph, List<TextRun> hit, Match match, string newText, TextReplacement replacement)
    {
        var first = hit[0];
        var last = hit[^1];
        string prefix = first.Text[..(match.Index - first.StartPosition)];
        string suffix = last.Text[(match.Index + match.Length - last.StartPosition)..];
        var properties = SpanProperties(replacement);
        bool span = properties.Count > 0;

        foreach (var run in hit)
        {
            string keep = run == first ? prefix + (span ? "" : newText) : "";
            // When a span is added and the match lies in one run, the suffix is left out here and
            // put after the span instead, so the order reads prefix, new text, suffix.
            if (run == last && !(span && run == first))
                keep += suffix;
            SetText(doc, run, keep);
        }

        if (span)
        {
            var element = doc.CreateElement("text:span", TextNs);
            SetAttribute(element, "text:style-name", TextNs, ReplacementStyleName(doc, replacement, properties));
            element.AppendChild(doc.CreateTextNode(newText));
            // The span goes right after the first run's current node and inside the same parent.
            // The new text therefore keeps the enclosing spans' styles, with the new style laid
            // over them.
            first.TextNode!.ParentNode!.InsertAfter(element, first.TextNode);
            if (hit.Count == 1 && suffix.Length > 0)
                element.ParentNode!.InsertAfter(doc.CreateTextNode(suffix), element);
        }

        // The paragraph style is changed for the whole paragraph on each accepted match. An Apply
        // style wins over a Remove style.
        var formatting = replacement.ReplacementFormatting;
        if (!string.IsNullOrEmpty(formatting?.Style))
            SetAttribute(paragraph, "text:style-name", TextNs, ParagraphStyleName(formatting.Style));
        else if (!string.IsNullOrEmpty(formatting?.Not?.Style))
            paragraph.RemoveAttribute("style-name", TextNs);
    }

    // Text and whitespace nodes take the new text; a text:s, text:tab or text:line-break gives way
    // to a text node. The run keeps the node's text for earlier matches in it.
    private static void SetText(XmlDocument doc, TextRun run, string text)
    {
        run.Text = run.ModifiedText = text;
        if (run.TextNode is XmlText textNode)
        {
            textNode.Value = text;
            return;
        }
        // Any node other than XmlText, including whitespace nodes and the space, tab and break
        // elements, is swapped for a new text node. The run is pointed at it so later edits and
        // span insertion use it.
        var replacement = doc.CreateTextNode(text);
        run.TextNode!.ParentNode!.ReplaceChild(replacement, run.TextNode);
        run.TextNode = replacement;
    }

    /// <summary>Text properties for the replacement's span: "Is" values, and "off" values for Remove.</summary>
    private static List<(string Name, string Ns, string Value)> SpanProperties(TextReplacement replacement)
    {
        // An empty list means Replace writes the new text in place with no span.
        var list = new List<(string, string, string)>();
        var f = replacement.ReplacementFormatting;
        if (f == null)
            return list;
        var not = f.Not ?? new TextFormatting();
        // When a property is both applied and removed, the applied value wins.
        void Add(bool on, bool off, string name, string ns, string onValue, string offValue)
        {
            if (on)
                list.Add((name, ns, onValue));
            else if (off)
                list.Add((name, ns, offValue));
        }
        Add(f.IsBold, not.IsBold, "fo:font-weight", FoNs, "bold", "normal");
        Add(f.IsItalic, not.IsItalic, "fo:font-style", FoNs, "italic", "normal");
        Add(f.IsUnderline, not.IsUnderline, "style:text-underline-style", StyleNs, "solid", "none");
        Add(f.IsStrikeThrough, not.IsStrikeThrough, "style:text-line-through-style", StyleNs, "solid", "none");
        // Removing a font colour sets use-window-font-color rather than writing a colour value.
        if (!string.IsNullOrEmpty(f.FontColor))
            list.Add(("fo:color", FoNs, replacement.NormalizeColor(f.FontColor)));
        else if (!string.IsNullOrEmpty(not.FontColor))
            list.Add(("style:use-window-font-color", StyleNs, "true"));
        Add(!string.IsNullOrEmpty(f.HighlightColor), !string.IsNullOrEmpty(not.HighlightColor),
            "fo:background-color", FoNs, replacement.NormalizeColor(f.HighlightColor), "transparent");
        // A VerticalAlign of "sub" gives a subscript; any other set value gives a superscript.
        Add(!string.IsNullOrEmpty(f.VerticalAlign), !string.IsNullOrEmpty(not.VerticalAlign),
            "style:text-position", StyleNs, f.VerticalAlign == "sub" ? "sub 58%" : "super 58%", "0% 100%");
        return list;
    }

    /// <summary>A new automatic text style, one per replacement and file, named apart from every style of the package.</summary>
    private string ReplacementStyleName(XmlDocument doc, TextReplacement replacement, List<(string Name, string Ns, string Value)> properties)
    {
        if (_replacementStyles.TryGetValue((replacement, doc), out var existing))
            return existing;

        // Names come from style:name on every element of both files. Elements without one add "",
        // which never clashes. If T1 and T2 are taken, the result is T3.
        var used = _documents.SelectMany(d => d.GetElementsByTagName("*").OfType<XmlElement>())
            .Select(e => e.GetAttribute("name", StyleNs)).ToHashSet();
        int n = 1;
        while (used.Contains("T" + n))
            n++;
        var name = "T" + n;

        var style = doc.CreateElement("style:style", StyleNs);
        SetAttribute(style, "style:name", StyleNs, name);
        SetAttribute(style, "style:family", StyleNs, "text");
        var textProperties = doc.CreateElement("style:text-properties", StyleNs);
        foreach (var (qualifiedName, ns, value) in properties)
            SetAttribute(textProperties, qualifiedName, ns, value);
        style.AppendChild(textProperties);

        var root = doc.DocumentElement!;
        var container = Child(root, OfficeNs, "automatic-styles");
        // When the file has no automatic-styles container, one is placed before master-styles or,
        // failing that, before body. If neither exists, InsertBefore with null appends it at the
        // end.
        if (container == null)
        {
            container = doc.CreateElement("office:automatic-styles", OfficeNs);
            var next = Child(root, OfficeNs, "master-styles") ?? Child(root, OfficeNs, "body");
            root.InsertBefore(container, next);
        }
        container.AppendChild(style);

        // Registering the style lets later replacements in the same file resolve text inside the
        // new span.
        _styles[("text", name)] = style;
        _replacementStyles[(replacement, doc)] = name;
        return name;
    }

    /// <summary>
    /// Finds a common paragraph style whose display name or name equals the given name, ignoring
    /// case, and returns its internal name. Otherwise spaces are encoded, so "My Heading" becomes
    /// "My_20_Heading".
    /// </summary>
    private string ParagraphStyleName(string displayName) =>
        _styles.Values.FirstOrDefault(s => s.GetAttribute("family", StyleNs) == "paragraph" && s.ParentNode?.LocalName == "styles" &&
            (string.Equals(s.GetAttribute("display-name", StyleNs), displayName, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(s.GetAttribute("name", StyleNs), displayName, StringComparison.OrdinalIgnoreCase)))
            ?.GetAttribute("name", StyleNs) ?? displayName.Replace(" ", "_20_");

    private void LoadStyles(XmlDocument doc, XmlDocument? stylesDoc)
    {
        // Automatic styles are added after common ones, so one with the same family and name
        // replaces the common entry. Only style:style children directly under each container are
        // read.
        _styles.Clear();
        var containers = new[] { Child(stylesDoc?.DocumentElement, OfficeNs, "styles"), Child(doc.DocumentElement, OfficeNs, "automatic-styles") };
        foreach (var container in containers.OfType<XmlElement>())
        {
            foreach (var style in container.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "style" && e.NamespaceURI == StyleNs))
                _styles[(style.GetAttribute("family", StyleNs), style.GetAttribute("name", StyleNs))] = style;
        }
    }

    /// <summary>
    /// The formatting of a node: the styles of its enclosing cell, frame, paragraph and spans,
    /// outermost first, each after its parent styles. Style is the paragraph style's display name;
    /// for an automatic paragraph style, that of its parent.
    /// </summary>
    protected TextFormatting ResolveFormatting(XmlNode node, XmlElement paragraph)
    {
        var ancestors = new List<XmlElement>();
        // Ancestors are inserted at the front, so the list runs from the root down to the node's
        // parent and inner styles overwrite outer ones.
        for (var n = node.ParentNode; n is XmlElement e; n = n.ParentNode)
            ancestors.Insert(0, e);

        var properties = new Dictionary<string, string>();
        foreach (var element in ancestors)
        {
            // One element can match several references. A draw element, for example, applies both
            // its graphic and its presentation style.
            foreach (var reference in StyleReferences.Where(r => r.Ns == element.NamespaceURI && (r.Element == "*" || r.Element == element.LocalName)))
                ApplyStyle(reference.Family, element.GetAttribute(reference.Attr, reference.AttrNs), properties, 0);
        }

        string Get(string name) => properties.TryGetValue(name, out var value) ? value : string.Empty;
        var weight = Get("font-weight");
        // Only the first token is used: "super 58%" gives "super", "-33% 100%" gives -33 and so a
        // subscript, and "0% 100%" gives no vertical alignment.
        var position = Get("text-position").Split(' ')[0];
        return new TextFormatting
        {
            IsBold = weight == "bold" || (int.TryParse(weight, out var w) && w >= 600),
            IsItalic = Get("font-style") is "italic" or "oblique",
            IsUnderline = Get("text-underline-style") is not ("" or "none"),
            IsStrikeThrough = Get("text-line-through-style") is not ("" or "none"),
            FontColor = Get("use-window-font-color") == "true" ? string.Empty : Get("color"),
            HighlightColor = Get("background-color") is "transparent" ? string.Empty : Get("background-color"),
            VerticalAlign = position is "super" or "sub" ? position
                : double.TryParse(position.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture, out var p) && p != 0 ? (p > 0 ? "super" : "sub")
                : string.Empty,
            Style = ParagraphStyleDisplayName(paragraph),
        };
    }

    private void ApplyStyle(string family, string name, Dictionary<string, string> properties, int depth)
    {
        // A missing name or unknown style applies nothing. The depth cap ends the recursion after
        // 21 levels, so a loop of parent names cannot recurse forever.
        if (string.IsNullOrEmpty(name) || depth > 20 || !_styles.TryGetValue((family, name), out var style))
            return;
        // Parents are applied first, so the style's own properties overwrite those it inherits.
        ApplyStyle(family, style.GetAttribute("parent-style-name", StyleNs), properties, depth + 1);
        var textProperties = Child(style, StyleNs, "text-properties");
        foreach (var attribute in textProperties?.Attributes.OfType<XmlAttribute>() ?? [])
        {
            if (TextPropertyNames.Contains(attribute.LocalName))
                properties[attribute.LocalName] = attribute.Value;
            // An explicit colour cancels a window font colour set by an outer or parent style.
            if (attribute.LocalName == "color")
                properties.Remove("use-window-font-color");
        }
    }

    private string ParagraphStyleDisplayName(XmlElement paragraph)
    {
        var name = paragraph.GetAttribute("style-name", TextNs);
        // An unknown name, including "" when the paragraph has no style attribute, is returned
        // unchanged.
        if (!_styles.TryGetValue(("paragraph", name), out var style))
            return name;
        var parent = style.GetAttribute("parent-style-name", StyleNs);
        // Only one level is followed: an automatic style reports its direct parent, and a common
        // style reports itself.
        if (style.ParentNode?.LocalName == "automatic-styles" && _styles.TryGetValue(("paragraph", parent), out var parentStyle))
            style = parentStyle;
        var displayName = style.GetAttribute("display-name", StyleNs);
        return displayName.Length > 0 ? displayName : style.GetAttribute("name", StyleNs);
    }

    /// <summary>
    /// Direct children only; a null parent gives null.
    /// </summary>
    protected static XmlElement? Child(XmlNode? parent, string ns, string localName) =>
        parent?.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == localName && e.NamespaceURI == ns);

    /// <summary>The nearest enclosing element with this name, or null.</summary>
    protected static XmlElement? Ancestor(XmlNode node, string ns, string localName)
    {
        for (var n = node.ParentNode; n != null; n = n.ParentNode)
        {
            if (n is XmlElement e && e.LocalName == localName && e.NamespaceURI == ns)
                return e;
        }
        return null;
    }

    private static void SetAttribute(XmlElement element, string qualifiedName, string ns, string value)
    {
        var attribute = element.OwnerDocument.CreateAttribute(qualifiedName, ns);
        attribute.Value = value;
        // SetNamedItem replaces an existing attribute of the same name, so setting a value twice
        // overwrites it instead of adding a second one.
        element.Attributes.SetNamedItem(attribute);
    }
}
