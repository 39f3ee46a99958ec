using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// Class that holds a text replacement.
    /// </summary>
    public class TextReplacement
    {
        #region definitions
        //Constructor to create instance
        public TextReplacement()
        {
            //Init values
            SearchFormatting = new TextFormatting();
            ReplacementFormatting = new TextFormatting();
        }

        //Search pattern
        public string SearchPattern { get; set; }

        //Replacement text
        public string ReplacementText { get; set; }

        //Flag to set if search pattern is regular expression
        public bool IsRegex { get; set; } = false;

        //Flag to set to match text's case
        public bool MatchCase { get; set; } = false;

        //Flag to set to match whole word
        public bool MatchWholeWord { get; set; } = false;

        /// <summary>
        /// Flag to follow case when replacing - when true, the replacement text will
        /// take on the case pattern of the search pattern match
        /// </summary>
        public bool FollowCase { get; set; } = false;

        //Flag to set to do a document body search and replacement
        public bool SearchBody { get; set; } = true;

        //Flag to set to do a document headers search and replacement
        public bool SearchHeader { get; set; } = true;

        //Flag to set to do a document footers search and replacement
        public bool SearchFooter { get; set; } = true;

        //Flag to set to do a document notes search and replacement
        public bool SearchNotes { get; set; } = true;

        //Flag to set to do a document hyperlinks search and replacement
        public bool SearchHyperlinks { get; set; } = true;

        //Flag to set to do endnotes search and replacements
        public bool SearchEndNote { get; set; } = true;


        //Search formatting - null if no formatting for search - but can contain instance where no 
        //properties are set to True to indicate no predominant formatting !!!
        public TextFormatting SearchFormatting { get; set; }

        //Replacement formatting
        public TextFormatting ReplacementFormatting { get; set; }

        /// <summary>
        /// Cache for compiled regex to improve performance.
        /// </summary>
        private Regex CompiledRegex;

        /// <summary>
        /// Case pattern types for case following functionality.
        /// </summary>
        private enum CasePattern
        {
            /// <summary>
            /// Mixed and None leave the replacement unchanged.
            /// </summary>
            None,
            AllUpperCase,
            AllLowerCase,
            FirstLetterCapitalized,
            Mixed
        }

        /// <summary>
        /// Mapping of equivalent style names.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> StyleMapping = new Dictionary<string, HashSet<string>>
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
        #endregion

        #region public methods and properties
        /// <summary>
        /// Gets or caches the compiled regex for this replacement
        /// </summary>
        /// <returns>Compiled regex for better performance</returns>
        public Regex GetRegex()
        {
            // The cached regex is built once from the settings in force at the first call;
            // changing SearchPattern, IsRegex, MatchCase or MatchWholeWord afterwards has no
            // effect on later calls.
            if (CompiledRegex != null)
                return CompiledRegex;

            //Get the search pattern
            string pattern = IsRegex ? SearchPattern : Regex.Escape(SearchPattern);

            // Apply whole word matching if enabled
            if (MatchWholeWord)
            {
                // Add word boundaries to ensure the match is a complete word; the group makes them
                // apply to every branch of an alternation such as "a|b".
                pattern = @"\b(?:" + pattern + @")\b";
            }

            //Prepare options
            RegexOptions options = RegexOptions.Compiled | RegexOptions.CultureInvariant;

            //Don't match case?
            if (!MatchCase)
                options |= RegexOptions.IgnoreCase;

            //Compile and cache
            CompiledRegex = new Regex(pattern, options);
            return CompiledRegex;
        }

        /// <summary>
        /// Checks if the provided formatting matches the search formatting criteria.
        /// </summary>
        /// <param name="formatting">The formatting to check against the criteria.</param>
        /// <returns>True if the formatting matches the search criteria, otherwise false.</returns>
        public bool MatchesFormatting(TextFormatting formatting)
        {
            //Do we have search formatting?
            if (SearchFormatting == null)
                //No, we are done and have a matching document
                return true;

            // Check each formatting property
            if (SearchFormatting.IsItalic && !formatting.IsItalic)
                return false;

            // Only flags set on the search side are tested; a search flag of false accepts text
            // with or without that formatting.
            if (SearchFormatting.IsBold && !formatting.IsBold)
                return false;

            if (SearchFormatting.IsUnderline && !formatting.IsUnderline)
                return false;

            if (SearchFormatting.IsStrikeThrough && !formatting.IsStrikeThrough)
                return false;

            // For color checks, we do loose comparison - if the search specifies a color,
            // the formatting must contain the same color
            if (!string.IsNullOrEmpty(SearchFormatting.FontColor))
            {
                // Only reached when the search colour is set, so an empty document colour never
                // matches a set search colour.
                if (!AreColorsEqual(SearchFormatting.FontColor, formatting.FontColor))
                    return false;
            }

            if (!string.IsNullOrEmpty(SearchFormatting.HighlightColor))
            {
                if (!AreColorsEqual(SearchFormatting.HighlightColor, formatting.HighlightColor))
                    return false;
            }

            // A search with no style accepts any document style, including none.
            if (!string.IsNullOrEmpty(SearchFormatting.Style))
            {
                if (!AreStylesEqual(SearchFormatting.Style, formatting.Style))
                    return false;
            }

            // Check vertical alignment
            // If search has vertical alignment set, formatting must have a matching value
            if (!string.IsNullOrEmpty(SearchFormatting.VerticalAlign))
            {
                // If search value is the special marker "*VERTICAL_ALIGNED*", match any document that has vertical alignment
                if (SearchFormatting.VerticalAlign == "*VERTICAL_ALIGNED*")
                {
                    // Document must have some vertical alignment
                    if (string.IsNullOrEmpty(formatting.VerticalAlign))
                        return false;
                }
                else
                {
                    // Exact match required
                    if (SearchFormatting.VerticalAlign != formatting.VerticalAlign)
                        return false;
                }
            }

            //Default to match - we do not check any other criteria
            return true;
        }

        /// <summary>
        /// Checks if two style names are equal, taking into account style mappings.
        /// </summary>
        /// <param name="searchStyle">The style name from search/replacement criteria.</param>
        /// <param name="documentStyle">The style name from the document.</param>
        /// <returns>True if styles are considered equal, otherwise false.</returns>
        private bool AreStylesEqual(string searchStyle, string documentStyle)
        {
            // Handle empty style cases
            bool searchEmpty = string.IsNullOrEmpty(searchStyle);
            // Both flags are taken first so that the two-empty case can match before the one-empty
            // case rejects.
            bool documentEmpty = string.IsNullOrEmpty(documentStyle);

            // Both empty - no style specified = match
            if (searchEmpty && documentEmpty)
                return true;

            // One empty, one not - no match
            if (searchEmpty || documentEmpty)
                return false;

            // Direct comparison (case insensitive)
            if (string.Equals(searchStyle, documentStyle, StringComparison.OrdinalIgnoreCase))
                return true;

            // Check if they're equivalent using the mapping
            if (StyleMapping.ContainsKey(searchStyle) &&
                StyleMapping[searchStyle].Contains(documentStyle))
                return true;

            // Check the reverse mapping as well
            if (StyleMapping.ContainsKey(documentStyle) &&
                StyleMapping[documentStyle].Contains(searchStyle))
                return true;

            // Check for partial style name matches (e.g., "Heading 1" matches "Heading_20_1")
            if (AreStylePatternsEqual(searchStyle, documentStyle))
                return true;

            // Check for "Body text" vs "Text body" special case and numbered variants
            if (IsBodyTextStyleMatch(searchStyle, documentStyle))
                return true;

            // Every check above is symmetric except IsBodyTextStyleMatch, which only looks for
            // body text terms in the search style.
            return false;
        }

        /// <summary>
        /// Checks if two style names match using common patterns.
        /// </summary>
        /// <param name="style1">First style name</param>
        /// <param name="style2">Second style name</param>
        /// <returns>True if styles match by pattern</returns>
        private bool AreStylePatternsEqual(string style1, string style2)
        {
            // Normalize styles by removing common separators and extra text
            string normalized1 = NormalizeStyleName(style1);
            // Both sides go through the same normalisation, so "Heading_20_1" and "heading-1" both
            // become "heading 1" and compare equal.
            string normalized2 = NormalizeStyleName(style2);

            return string.Equals(normalized1, normalized2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normalizes a style name for comparison by removing installation-specific variations.
        /// </summary>
        /// <param name="styleName">Style name to normalize</param>
        /// <returns>Normalized style name</returns>
        private string NormalizeStyleName(string styleName)
        {
            // Empty and null both normalise to the empty string, so two empty names would compare
            // equal here.
            if (string.IsNullOrEmpty(styleName))
                return string.Empty;

            // Remove common separator patterns and normalize
            string normalized = styleName.ToLowerInvariant()
                .Replace("_20_", " ")
                .Replace("_", " ")
                .Replace("-", " ")
                .Trim();

            // Remove multiple spaces
            while (normalized.Contains("  "))
                normalized = normalized.Replace("  ", " ");

            return normalized;
        }

        /// <summary>
        /// Checks if two styles match the "Body text" pattern (handles numbered variants).
        /// </summary>
        /// <param name="searchStyle">Style being searched for</param>
        /// <param name="documentStyle">Style in the document</param>
        /// <returns>True if they match body text patterns</returns>
        private bool IsBodyTextStyleMatch(string searchStyle, string documentStyle)
        {
            if (string.IsNullOrEmpty(searchStyle) || string.IsNullOrEmpty(documentStyle))
                return false;

            string searchLower = searchStyle.ToLowerInvariant().Trim();
            string docLower = documentStyle.ToLowerInvariant().Trim();

            // Common "body text" search terms
            string[] bodyTextSearchTerms = { "body text", "text body", "body", "normal" };

            // Check if search style is looking for body text
            bool isSearchingBodyText = bodyTextSearchTerms.Any(term => searchLower.Contains(term));

            // Because Contains is used, a search style such as "Normal Indent" or "Body" also
            // counts as a body text search here.
            if (!isSearchingBodyText)
                return false;

            // Direct pattern matches
            string[] bodyTextDocPatterns = { "text body", "body text", "default paragraph", "normal" };
            // A document style only has to contain one of these terms, so "Default Paragraph
            // Style" and "Text body 2" both match a body text search.
            if (bodyTextDocPatterns.Any(term => docLower.Contains(term)))
                return true;

            // Handle numbered variants like "Paragraph Style P2", "P3", etc.
            // Only treat these as "Body text" if the search specifically looks for "Body text"
            // not if it's looking for numbered variants or default paragraph style
            bool searchingSpecificallyForBodyText = searchLower == "body text";
            // This prefix check runs on the lowered, trimmed name, so "Paragraph Style P3" and
            // "paragraph style p3" behave alike.
            bool docIsNumberedParagraphStyle = docLower.StartsWith("paragraph style p");

            if (searchingSpecificallyForBodyText && docIsNumberedParagraphStyle)
            {
                // Check if it's a numbered paragraph style (P1, P2, P3, etc.)
                string afterP = docLower.Substring("paragraph style p".Length);
                // Only a purely numeric tail counts, so "Paragraph Style P2" matches but
                // "Paragraph Style P2a" does not.
                if (int.TryParse(afterP, out _))
                {
                    // It's a numbered paragraph style - these are commonly used for body text
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if two color strings are equal, handling various color formats.
        /// </summary>
        /// <param name="color1">First color to compare.</param>
        /// <param name="color2">Second color to compare.</param>
        /// <returns>True if colors are equal, otherwise false.</returns>
        private bool AreColorsEqual(string color1, string color2)
        {
            // If both colors are empty, they're considered equal
            if (string.IsNullOrEmpty(color1) && string.IsNullOrEmpty(color2))
                return true;

            // If one is empty and the other isn't, they're not equal
            if (string.IsNullOrEmpty(color1) || string.IsNullOrEmpty(color2))
                return false;

            // Normalize both colors to a comparable format
            string normalizedColor1 = NormalizeColor(color1);
            string normalizedColor2 = NormalizeColor(color2);

            return string.Equals(normalizedColor1, normalizedColor2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Normalizes a color string to a standard format for comparison.
        /// </summary>
        /// <param name="color">Color to normalize.</param>
        /// <returns>Normalized color string.</returns>
        private string NormalizeColor(string color)
        {
            if (string.IsNullOrEmpty(color))
                return string.Empty;

            // Convert to lowercase
            color = color.Trim().ToLowerInvariant();

            // Add a leading # to six-digit values without one for consistent comparison
            if (color.Length == 6 && !color.StartsWith("#"))
                color = "#" + color;

            // Convert named colors to hex values
            switch (color)
            {
                // Names are mapped after lowering, so "Red" and "#FF0000" compare equal.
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
            }

            // Return the normalized hex color
            return color;
        }

        /// <summary>
        /// Applies a replacement text with the appropriate case following based on the search pattern.
        /// </summary>
        /// <param name="matchedText">The text that matched the search pattern.</param>
        /// <param name="replacementText">The replacement text to adjust.</param>
        /// <returns>The replacement text with adjusted case if FollowCase is true; otherwise, the original replacement text.</returns>
        public string ApplyCaseFollowing(string matchedText, string replacementText)
        {
            // If case following is not enabled or either string is empty, return the original replacement
            if (!FollowCase || string.IsNullOrEmpty(matchedText) || string.IsNullOrEmpty(replacementText))
                return replacementText;

            // Analyze the case pattern of the matched text
            CasePattern pattern = AnalyzeCasePattern(matchedText);

            // Apply the same case pattern to the replacement text
            return ApplyCasePattern(replacementText, pattern);
        }

        /// <summary>
        /// Processes the replacement text considering regex capture groups and case following.
        /// </summary>
        /// <param name="match">The regex match containing capture group values.</param>
        /// <param name="replacementText">The replacement text to process.</param>
        /// <returns>The fully processed replacement text.</returns>
        public string ProcessReplacementText(Match match, string replacementText)
        {
            // If match is null or replacement text is empty, return as-is
            if (match == null || string.IsNullOrEmpty(replacementText))
                return replacementText ?? string.Empty;

            // Assigned on every branch below before use.
            string processedText;

            // Handle regex capture group references if this is a regex replacement
            if (IsRegex)
            {
                // match.Result expands $1, ${name} and $$ in the replacement; a malformed
                // reference makes it throw, and the literal text is then kept.
                try
                {
                    // Use .NET's built-in regex result processing to handle $1, $2, etc.
                    processedText = match.Result(replacementText);
                }
                catch (ArgumentException)
                {
                    // If result processing fails (e.g., invalid group reference),
                    // fall back to original replacement text
                    processedText = replacementText;
                }
            }
            else
            {
                // For non-regex searches, use the replacement text as-is
                processedText = replacementText;
            }

            // Apply case following if enabled
            if (FollowCase)
            {
                // Case is taken from the whole matched text, after group expansion, so expanded
                // text is recased too.
                processedText = ApplyCaseFollowing(match.Value, processedText);
            }

            return processedText;
        }

        /// <summary>
        /// Determines if a document section should be processed based on settings.
        /// </summary>
        /// <param name="element">The XML element to check.</param>
        /// <param name="ancestorElements">Optional list of ancestor elements for efficient checking.</param>
        /// <returns>True if the element should be processed; otherwise, false.</returns>
        public bool ShouldProcessDocumentSection(XmlNode element, List<XmlNode> ancestorElements = null)
        {
            // A null element is never processed, whatever the section flags say.
            if (element == null)
                return false;

            // Build ancestor list if not provided
            if (ancestorElements == null)
            {
                // The list runs from the nearest parent up to the document node.
                ancestorElements = new List<XmlNode>();
                XmlNode current = element.ParentNode;
                while (current != null)
                {
                    ancestorElements.Add(current);
                    current = current.ParentNode;
                }
            }

            // Check if the element is part of a header
            if (IsInDocumentSection(element, ancestorElements, "style:header"))
                return SearchHeader;

            // Check if the element is part of a footer
            if (IsInDocumentSection(element, ancestorElements, "style:footer"))
                return SearchFooter;

            // Check if the element is part of a footnote
            if (IsInDocumentSection(element, ancestorElements, "text:note") &&
                HasNoteClass(element, ancestorElements, "footnote"))
                return SearchNotes;

            // Check if the element is part of an endnote
            if (IsInDocumentSection(element, ancestorElements, "text:note") &&
                HasNoteClass(element, ancestorElements, "endnote"))
                return SearchEndNote;

            // Check if the element is part of a hyperlink
            if (IsInDocumentSection(element, ancestorElements, "text:a"))
                return SearchHyperlinks;

            // Default is to process as body
            return SearchBody;
        }

        /// <summary>
        /// Analyzes the case pattern of a text string.
        /// </summary>
        /// <param name="text">The text to analyze</param>
        /// <returns>The detected case pattern</returns>
        private CasePattern AnalyzeCasePattern(string text)
        {
            if (string.IsNullOrEmpty(text))
                return CasePattern.None;

            // Check if all letters are uppercase
            if (text.All(c => !char.IsLetter(c) || char.IsUpper(c)))
                return CasePattern.AllUpperCase;

            // Check if all letters are lowercase
            if (text.All(c => !char.IsLetter(c) || char.IsLower(c)))
                return CasePattern.AllLowerCase;

            // Check if first letter is uppercase and rest are lowercase (typical "Example" case)
            if (text.Length > 0 && char.IsUpper(text[0]) && text.Skip(1).All(c => !char.IsLetter(c) || char.IsLower(c)))
                return CasePattern.FirstLetterCapitalized;

            // Default fallback: mixed case doesn't follow a consistent pattern
            return CasePattern.Mixed;
        }

        /// <summary>
        /// Applies a specific case pattern to a text string.
        /// </summary>
        /// <param name="text">The text to transform</param>
        /// <param name="pattern">The case pattern to apply</param>
        /// <returns>The transformed text</returns>
        private string ApplyCasePattern(string text, CasePattern pattern)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            switch (pattern)
            {
                case CasePattern.AllUpperCase:
                    // Example: matched "HELLO" with replacement "world" gives "WORLD".
                    return text.ToUpperInvariant();

                case CasePattern.AllLowerCase:
                    return text.ToLowerInvariant();

                // Example: matched "Hello" with replacement "new york" gives "New york"; only the
                // first letter is raised.
                case CasePattern.FirstLetterCapitalized:
                    // Handle single-character text separately
                    if (text.Length == 1)
                        return text.ToUpperInvariant();

                    // Make first letter uppercase and the rest lowercase
                    char[] chars = text.ToLowerInvariant().ToCharArray();
                    // Leading non-letters are skipped, so "'tis" becomes "'Tis".
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (char.IsLetter(chars[i]))
                        {
                            chars[i] = char.ToUpperInvariant(chars[i]);
                            break;
                        }
                    }
                    return new string(chars);

                default:
                    // For unsupported patterns, return the original text
                    return text;
            }
        }

        /// <summary>
        /// Checks if the element is within a specific document section.
        /// </summary>
        private bool IsInDocumentSection(XmlNode element, List<XmlNode> ancestorElements, string sectionElementName)
        {
            // Check if element itself is the section
            if (element?.Name == sectionElementName)
                return true;

            // Check ancestors
            foreach (var ancestor in ancestorElements)
            {
                // Matching is by the qualified name with its "style:" or "text:" prefix, so a
                // different prefix for the same namespace is not recognised.
                if (ancestor?.Name == sectionElementName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the note has the specified note-class.
        /// </summary>
        private bool HasNoteClass(XmlNode element, List<XmlNode> ancestorElements, string noteClass)
        {
            // Check if element itself has the note class
            if (element?.Name == "text:note")
            {
                // The note's class is read from its text:note-class attribute; a note whose class
                // is neither footnote nor endnote falls through to the later checks.
                XmlAttribute noteClassAttr = element.Attributes?["text:note-class"];
                if (noteClassAttr?.Value == noteClass)
                    return true;
            }

            // Check ancestors for note class
            foreach (var ancestor in ancestorElements)
            {
                if (ancestor?.Name == "text:note")
                {
                    XmlAttribute noteClassAttr = ancestor.Attributes?["text:note-class"];
                    if (noteClassAttr?.Value == noteClass)
                        return true;
                }
            }

            return false;
        }
        #endregion
    }
}
