using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Xml;

namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// Represents a text replacement configuration with support for formatted replacements
    /// </summary>
    public class TextReplacement
    {
        /// <summary>
        /// Built on first use by GetRegex and reused afterwards, so later changes to SearchPattern,
        /// IsRegex, MatchWholeWord or MatchCase have no effect once it is set.
        /// </summary>
        private Regex? _compiledRegex;

        /// <summary>
        /// Original pattern to search for
        /// </summary>
        public string SearchPattern { get; set; }

        /// <summary>
        /// Text to replace matches with
        /// </summary>
        public string ReplacementText { get; set; }

        /// <summary>
        /// Whether the search pattern is a regular expression
        /// </summary>
        public bool IsRegex { get; set; } = false;

        /// <summary>
        /// Whether the search should be case sensitive
        /// </summary>
        public bool MatchCase { get; set; } = false;

        /// <summary>
        /// Whether to match whole words only
        /// </summary>
        public bool MatchWholeWord { get; set; } = false;

        /// <summary>
        /// Whether to search in body text
        /// </summary>
        public bool SearchBody { get; set; } = true;

        /// <summary>
        /// Whether to search in headers
        /// </summary>
        public bool SearchHeader { get; set; } = true;

        /// <summary>
        /// Whether to search in footers
        /// </summary>
        public bool SearchFooter { get; set; } = true;

        /// <summary>
        /// Whether to search in notes
        /// </summary>
        public bool SearchNotes { get; set; } = true;

        /// <summary>
        /// Whether to search in hyperlinks
        /// </summary>
        public bool SearchHyperlinks { get; set; } = true;

        /// <summary>
        /// Whether to search in endnote
        /// </summary>
        public bool SearchEndNote { get; set; } = true;

        /// <summary>
        /// Whether to apply case following to match the original text's case pattern
        /// </summary>
        public bool FollowCase { get; set; } = false;

        /// <summary>
        /// Spreadsheets: a match counts only when it is the whole content of the cell
        /// </summary>
        public bool EntireCell { get; set; } = false;

        /// <summary>
        /// Spreadsheets: search the cells' formulas (table:formula) instead of their shown values
        /// </summary>
        public bool ExcelFormula { get; set; } = false;

        /// <summary>
        /// Text formatting to search for (null means search any formatting)
        /// </summary>
        public TextFormatting? SearchFormatting { get; set; }

        /// <summary>
        /// Text formatting for the replacement text
        /// </summary>
        public TextFormatting? ReplacementFormatting { get; set; }


        public TextReplacement()
        {
            // Both default to an empty formatting object rather than null, so the null check in
            // MatchesFormatting only passes when a caller clears SearchFormatting explicitly.
            SearchFormatting = new TextFormatting();
            ReplacementFormatting = new TextFormatting();
        }

        /// <summary>
        /// Get compiled regex for search pattern
        /// </summary>
        public Regex GetRegex()
        {
            if (_compiledRegex != null)
                return _compiledRegex;

            // A plain pattern is escaped so that characters like "." or "(" match literally. A
            // null SearchPattern makes Regex.Escape throw.
            string pattern = IsRegex ? SearchPattern : Regex.Escape(SearchPattern);

            if (MatchWholeWord)
            {
                // The group makes the \b anchors apply to every branch of an alternation such as
                // "a|b". A pattern that starts or ends with a non-word character never has a word
                // boundary there against a following space.
                pattern = @"\b(?:" + pattern + @")\b";
            }

            // Compiled costs more on first use and pays off because the instance is cached.
            // CultureInvariant keeps IgnoreCase from depending on the current culture.
            RegexOptions options = RegexOptions.Compiled | RegexOptions.CultureInvariant;
            if (!MatchCase)
            {
                options |= RegexOptions.IgnoreCase;
            }

            _compiledRegex = new Regex(pattern, options);
            return _compiledRegex;
        }

        /// <summary>
        /// Check if a text run matches the formatting criteria
        /// </summary>
        public bool MatchesFormatting(TextFormatting formatting)
        {
            // Each check below only filters when the criterion is set. A false flag or an empty
            // colour or style means "any", never "must be off".
            if (SearchFormatting == null)
                return true; // No formatting criteria specified

            // Check each formatting property
            if (SearchFormatting.IsItalic && !formatting.IsItalic) return false;
            if (SearchFormatting.IsBold && !formatting.IsBold) return false;
            if (SearchFormatting.IsUnderline && !formatting.IsUnderline) return false;
            if (SearchFormatting.IsStrikeThrough && !formatting.IsStrikeThrough) return false;

            if (!string.IsNullOrEmpty(SearchFormatting.FontColor) &&
                !AreColorsEqual(SearchFormatting.FontColor, formatting.FontColor))
                return false;

            if (!string.IsNullOrEmpty(SearchFormatting.HighlightColor) &&
               ! AreColorsEqual(SearchFormatting.HighlightColor, formatting.HighlightColor))
                return false;

            if (!string.IsNullOrEmpty(SearchFormatting.Style) &&
                !AreStylesEqual(SearchFormatting.Style, formatting.Style))
                return false;

            // Special handling for vertical align - check if document has any vertical alignment
            if (!string.IsNullOrEmpty(SearchFormatting.VerticalAlign))
            {
                // This sentinel matches any non-empty alignment, for example both "super" and
                // "sub". Any other value must be equal exactly and case-sensitively.
                if (SearchFormatting.VerticalAlign == "*VERTICAL_ALIGNED*")
                {
                    // This is the special wildcard value - just check if document has vertical alignment
                    if (string.IsNullOrEmpty(formatting.VerticalAlign))
                        return false;
                }
                else if (SearchFormatting.VerticalAlign != formatting.VerticalAlign)
                {
                    // Exact match required for specific values like super/sub
                    return false;
                }
            }

            // "Not ..." criteria: a run that has any of the properties set in Not fails.
            var not = SearchFormatting.Not;
            if (not != null)
            {
                if ((not.IsItalic && formatting.IsItalic) || (not.IsBold && formatting.IsBold) ||
                    (not.IsUnderline && formatting.IsUnderline) || (not.IsStrikeThrough && formatting.IsStrikeThrough))
                    return false;
                if (!string.IsNullOrEmpty(not.FontColor) && AreColorsEqual(not.FontColor, formatting.FontColor))
                    return false;
                if (!string.IsNullOrEmpty(not.HighlightColor) && AreColorsEqual(not.HighlightColor, formatting.HighlightColor))
                    return false;
                if (!string.IsNullOrEmpty(not.Style) && AreStylesEqual(not.Style, formatting.Style))
                    return false;
                if (!string.IsNullOrEmpty(not.VerticalAlign) && !string.IsNullOrEmpty(formatting.VerticalAlign) &&
                    (not.VerticalAlign == "*VERTICAL_ALIGNED*" || not.VerticalAlign == formatting.VerticalAlign))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if two style names are equal, accounting for mapping between 
        /// LibreOffice and Word styles that might be encoded differently in the XML.
        /// </summary>
        private bool AreStylesEqual(string searchStyle, string documentStyle)
        {
            // If both are null or empty or if they're exactly equal, return true
            bool searchEmpty = string.IsNullOrEmpty(searchStyle);
            // Two empty styles count as equal, but an empty style never equals a named one.
            bool docEmpty = string.IsNullOrEmpty(documentStyle);

            if (searchEmpty && docEmpty)
                return true;

            if (searchEmpty || docEmpty)
                return false;

            // Direct string comparison (case insensitive)
            if (string.Equals(searchStyle, documentStyle, StringComparison.OrdinalIgnoreCase))
                return true;

            // Check if the search style has a mapping to the document style
            if (StyleMapping.ContainsKey(searchStyle))
            {
                // HashSet uses its default comparer here, so this lookup is case-sensitive even
                // though the direct comparison above ignores case. The same holds for the
                // ContainsKey lookups.
                if (StyleMapping[searchStyle].Contains(documentStyle))
                    return true;
            }

            // Check if the document style has a mapping to the search style (reverse mapping)
            if (StyleMapping.ContainsKey(documentStyle))
            {
                // The reverse lookup lets a document style such as "Heading 1" match a search for
                // "H1", even though only canonical names are keys.
                if (StyleMapping[documentStyle].Contains(searchStyle))
                    return true;
            }

            // Try style name normalization for system-dependent encodings
            if (AreStylePatternsEqual(searchStyle, documentStyle))
            {
                // For example "Heading_20_1" and "heading 1" both normalise to "heading 1".
                return true;
            }

            // Special handling for common style naming conventions
            // This helps with style name encoding issues between LibreOffice and Word
            bool isBodyTextStyleMatch = IsBodyTextStyleMatch(searchStyle, documentStyle);
            // This loose check runs last because it matches on substrings and would otherwise mask
            // the stricter rules above.
            if (isBodyTextStyleMatch)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the style names follow the same pattern, even if encoded differently
        /// </summary>
        private bool AreStylePatternsEqual(string style1, string style2)
        {
            string normalizedStyle1 = NormalizeStyleName(style1);
            string normalizedStyle2 = NormalizeStyleName(style2);

            // Special handling for style name encoding issues
            return string.Equals(normalizedStyle1, normalizedStyle2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normalizes a style name to account for encoding differences
        /// </summary>
        private string NormalizeStyleName(string styleName)
        {
            // The _20_ replacement must run before the plain "_" one. Otherwise "Text_20_body"
            // would become "text 20 body" instead of "text body".
            if (string.IsNullOrEmpty(styleName))
                return string.Empty;

            // Normalize common style separators
            // LibreOffice uses _20_ for spaces in style names, Word uses different patterns
            string normalized = styleName.ToLowerInvariant()
                .Replace("_20_", " ")    // Replace _20_ with space
                .Replace("_", " ")       // Replace underscore with space  
                .Replace("-", " ")       // Replace hyphen with space
                .Trim();

            // Normalize multiple spaces to single space
            while (normalized.Contains("  "))
                normalized = normalized.Replace("  ", " ");

            return normalized;
        }

        /// <summary>
        /// Special handling for common Body Text style naming conventions.
        /// Handles overlap between Word's "Body text" and LibreOffice's "Text body".
        /// </summary>
        private bool IsBodyTextStyleMatch(string searchStyle, string documentStyle)
        {
            if (string.IsNullOrEmpty(searchStyle) || string.IsNullOrEmpty(documentStyle))
                return false;

            // For LibreOffice .odt files: if search style is "body text" and element style is "Text body", match them
            string searchLower = searchStyle.ToLowerInvariant().Trim();
            
            // This uses substring tests, so a search for "Normal Indent" or "Body Heading" also
            // counts as a body search, and "normal" on either side matches.
            bool isBodyTextSearch = new[] { "body text", "text body", "body", "normal" }.Any(term => searchLower.Contains(term));
            if (!isBodyTextSearch) return false;

            string docLower = documentStyle.ToLowerInvariant().Trim();
            bool isBodyTextDoc = new[] { "text body", "body text", "default paragraph", "normal" }.Any(term => docLower.Contains(term));

            if (isBodyTextDoc) return true;

            // LibreOffice often uses "Paragraph Style P2" for Body Text.
            if (searchLower == "body text" && docLower.StartsWith("paragraph style p"))
            {
                // The suffix has to be digits only. For example "paragraph style p2" gives "2",
                // which matches, while "p2a" does not.
                string suffix = docLower.Substring("paragraph style p".Length);
                if (int.TryParse(suffix, out _))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Empty and null are treated the same on both sides. Otherwise comparison goes through
        /// NormalizeColor, so "FFFF00", "#ffff00" and "yellow" are all equal.
        /// </summary>
        private bool AreColorsEqual(string color1, string color2)
        {
            if (string.IsNullOrEmpty(color1) && string.IsNullOrEmpty(color2))
                return true;

            if (string.IsNullOrEmpty(color1) || string.IsNullOrEmpty(color2))
                return false;

            // Normalize colors to compare hex values properly
            string normalizedColor1 = NormalizeColor(color1);
            string normalizedColor2 = NormalizeColor(color2);

            // Case insensitive comparison
            return string.Equals(normalizedColor1, normalizedColor2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normalizes color values to a standard format for comparison
        /// </summary>
        internal string NormalizeColor(string color)
        {
            if (string.IsNullOrEmpty(color))
                return string.Empty;

            // Add # prefix to bare six-digit hex values
            color = color.Trim().ToLowerInvariant();
            // Only bare six-digit hex gets a "#". Three-digit forms such as "fff" stay as they are
            // and do not equal "#ffffff".
            if (color.Length == 6 && !color.StartsWith("#") && color.All(Uri.IsHexDigit))
                color = "#" + color;

            // Handle common color name variations
            switch (color)
            {
                case "yellow": return "#ffff00";
                case "red": return "#ff0000";
                case "blue": return "#0000ff";
                case "green": return "#008000";
                case "black": return "#000000";
                case "white": return "#ffffff";
                case "gray":
                case "grey": return "#808080";
                case "orange": return "#ffa500";
                case "purple": return "#800080";
                case "pink": return "#ffc0cb";
                case "cyan": return "#00ffff";
                case "magenta": return "#ff00ff";
                default: return color;
            }
        }

        private enum CasePattern
        {
            None,
            AllUpperCase,
            AllLowerCase,
            FirstLetterCapitalized,
            Mixed
        }

        /// <summary>
        /// Known style name mappings between LibreOffice and Word
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> StyleMapping = new()
        {
            { "Heading 1", new HashSet<string> { "Heading 1", "heading1", "Heading_20_1", "Überschrift 1", "H1", "h1" } },
            { "Heading 2", new HashSet<string> { "Heading 2", "heading2", "Heading_20_2", "Überschrift 2", "H2", "h2" } },
            { "Heading 3", new HashSet<string> { "Heading 3", "heading3", "Heading_20_3", "Überschrift 3", "H3", "h3" } },
            { "Heading 4", new HashSet<string> { "Heading 4", "heading4", "Heading_20_4", "Überschrift 4", "H4", "h4" } },
            { "Heading 5", new HashSet<string> { "Heading 5", "heading5", "Heading_20_5", "Überschrift 5", "H5", "h5" } },
            { "Heading 6", new HashSet<string> { "Heading 6", "heading6", "Heading_20_6", "Überschrift 6", "H6", "h6" } },
            { "Title", new HashSet<string> { "Title", "title", "Title_20_", "Titel", "Document Title" } },
            { "Subtitle", new HashSet<string> { "Subtitle", "subtitle", "Subtitle_20_", "Untertitel", "Document Subtitle" } },
            { "Body text", new HashSet<string> { "Body text", "Text body", "Text_20_body", "textbody", "Textkörper", "Body", "Normal" } },
            { "Default Paragraph Style", new HashSet<string> { "Default Paragraph Style", "Standard", "Default_20_Paragraph_20_Style", "Normal", "Default" } },
            { "Heading", new HashSet<string> { "Heading", "Überschrift" } },
            { "List", new HashSet<string> { "List", "Liste", "Bullet", "Numbered" } },
            { "Caption", new HashSet<string> { "Caption", "Beschriftung", "Figure", "Table Caption" } },
            { "Index", new HashSet<string> { "Index", "Verzeichnis", "TOC", "Table of Contents" } },
            { "Footnote", new HashSet<string> { "Footnote", "Fußnote", "Footnote Text" } },
            { "Endnote", new HashSet<string> { "Endnote", "Endnote", "Endnote Text" } },
            { "Header", new HashSet<string> { "Header", "Kopfzeile", "Page Header" } },
            { "Footer", new HashSet<string> { "Footer", "Fußzeile", "Page Footer" } }
        };

        /// <summary>
        /// Apply case following to replacement text based on matched text's case pattern
        /// </summary>
        public string ApplyCaseFollowing(string matchedText, string replacementText)
        {
            // Null or empty input on either side passes the replacement through unchanged.
            if (!FollowCase || string.IsNullOrEmpty(matchedText) || string.IsNullOrEmpty(replacementText))
                return replacementText;

            // Analyze the case pattern of the matched text
            var casePattern = AnalyzeCasePattern(matchedText);

            // Apply the same case pattern to the replacement text
            return ApplyCasePattern(replacementText, casePattern);
        }

        /// <summary>
        /// Processes replacement text: applies match group references (if regex) and case following.
        /// </summary>
        public string ProcessReplacementText(Match match, string replacementText)
        {
            // A null replacement becomes an empty string, so callers never get null back.
            if (match == null || string.IsNullOrEmpty(replacementText))
                return replacementText ?? string.Empty;

            string processedText;

            // Handle regex replacement references ($1, $2, etc.) - only if IsRegex is true
            if (IsRegex)
            {
                try
                {
                    // Match.Result expands $1, ${name} and $$ against this match. Literal "$" in a
                    // regex replacement therefore has to be written as "$$".
                    processedText = match.Result(replacementText);
                }
                catch (ArgumentException)
                {
                    // If replacement text contains invalid replacement references, use it as-is
                    processedText = replacementText;
                }
            }
            else
            {
                // For non-regex replacements, use the replacement text as-is
                processedText = replacementText;
            }

            // Apply case following if enabled
            if (FollowCase)
            {
                // Case following runs after group expansion, so the case pattern of the whole
                // match is also forced onto the text taken from the groups.
                processedText = ApplyCaseFollowing(match.Value, processedText);
            }

            return processedText;
        }

        /// <summary>
        /// Enhanced element context analysis to determine if a document element should be processed
        /// </summary>
        public bool ShouldProcessDocumentSection(XmlNode? element, List<XmlNode>? ancestorElements = null)
        {
            if (element == null)
                return false;

            if (ancestorElements == null)
            {
                // The ancestor chain runs from the immediate parent up to the document node.
                // Callers handling many nodes can pass it in to avoid walking the tree again.
                ancestorElements = new List<XmlNode>();
                var current = element.ParentNode;
                while (current != null)
                {
                    ancestorElements.Add(current);
                    current = current.ParentNode;
                }
            }

            // If it's in a header
            if (new[] { "style:header", "style:header-left", "style:header-first" }.Any(s => IsInDocumentSection(element, ancestorElements, s)))
            {
                // Order decides precedence: a hyperlink or note inside a header follows
                // SearchHeader, not SearchHyperlinks or SearchNotes.
                return SearchHeader;
            }

            // If it's in a footer
            if (new[] { "style:footer", "style:footer-left", "style:footer-first" }.Any(s => IsInDocumentSection(element, ancestorElements, s)))
            {
                return SearchFooter;
            }

            // If it's in a footnote
            if (IsInDocumentSection(element, ancestorElements, "text:note") &&
                HasNoteClass(element, ancestorElements, "footnote"))
            {
                // A note whose class is neither footnote nor endnote falls through to the
                // hyperlink check and then to the body check.
                return SearchNotes;
            }

            // If it's in an endnote
            if (IsInDocumentSection(element, ancestorElements, "text:note") &&
                   HasNoteClass(element, ancestorElements, "endnote"))
            {
                return SearchEndNote;
            }

            // If it's in a hyperlink
            if (IsInDocumentSection(element, ancestorElements, "text:a"))
            {
                // Reached only outside headers, footers and classified notes, so this flag covers
                // only links in the body.
                return SearchHyperlinks;

            }

            // Default to main body text
            return SearchBody;
        }

        /// <summary>
        /// Analyzes the case pattern of a given text
        /// </summary>

        private CasePattern AnalyzeCasePattern(string text)
        {
            // The checks run in order. Text with no letters, such as "123", has no case pattern.
            if (string.IsNullOrEmpty(text) || !text.Any(char.IsLetter))
                return CasePattern.None;

            // Check for all uppercase
            if (text.All(c => !char.IsLetter(c) || char.IsUpper(c)))
                return CasePattern.AllUpperCase;

            // Check for all lowercase
            if (text.All(c => !char.IsLetter(c) || char.IsLower(c)))
                return CasePattern.AllLowerCase;

            // Check for first letter capitalized
            if (text.Length > 0 && char.IsUpper(text[0]) &&
                text.Skip(1).All(c => !char.IsLetter(c) || char.IsLower(c)))
                return CasePattern.FirstLetterCapitalized;

            // Mixed case
            return CasePattern.Mixed;
        }

        /// <summary>
        /// Applies a specific case pattern to given text
        /// </summary>
        private string ApplyCasePattern(string text, CasePattern pattern)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            switch (pattern)
            {
                case CasePattern.AllUpperCase:
                    return text.ToUpperInvariant();

                case CasePattern.AllLowerCase:
                    return text.ToLowerInvariant();

                case CasePattern.FirstLetterCapitalized:
                    // A single-character match counts as AllUpperCase before it reaches this case,
                    // so this branch only sees a one-character replacement.
                    if (text.Length == 1)
                        return text.ToUpperInvariant();

                    // Only the first letter is raised, after the whole text has been lowered. For
                    // example "'hELLO world" becomes "'Hello world", not title case.
                    char[] chars = text.ToLowerInvariant().ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (char.IsLetter(chars[i]))
                        {
                            chars[i] = char.ToUpperInvariant(chars[i]);
                            break;
                        }
                    }
                    return new string(chars);

                case CasePattern.None:
                case CasePattern.Mixed:
                default:
                    // For None and Mixed cases, return the replacement text as-is
                    return text;
            }
        }

        /// <summary>
        /// Checks if an element is within a specific document section
        /// </summary>
        private bool IsInDocumentSection(XmlNode? element, List<XmlNode> ancestorElements, string sectionElementName)
        {
            // These are compared by qualified name, so the prefixes "style:" and "text:" must be
            // the same as in the document. A different prefix bound to the same namespace does not
            // match.
            if (element?.Name == sectionElementName)
                return true;

            // Check ancestor elements
            return ancestorElements.Any(ancestor => ancestor?.Name == sectionElementName);
        }

        /// <summary>
        /// Checks if an element or its ancestors have a specific note class
        /// </summary>
        private bool HasNoteClass(XmlNode? element, List<XmlNode> ancestorElements, string noteClass)
        {
            // Check if the element itself is a note with the specified class
            if (element?.Name == "text:note")
            {
                // Only the nearest matching note decides nothing here; any note in the chain with
                // this class returns true.
                var noteClassAttr = element.Attributes?["text:note-class"];
                if (noteClassAttr?.Value == noteClass)
                    return true;
            }

            // Check ancestor elements
            foreach (var ancestor in ancestorElements)
            {
                if (ancestor?.Name == "text:note")
                {
                    var noteClassAttr = ancestor.Attributes?["text:note-class"];
                    if (noteClassAttr?.Value == noteClass)
                        return true;
                }
            }

            return false;
        }

    }
}
