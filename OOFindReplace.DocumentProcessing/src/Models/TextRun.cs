/*
 * Holds one run of text along with where it came from: its start and end positions, the XML
 * element and text node, the file path and XPaths, and its formatting, plus original and modified
 * copies of the text.
 */
using System;
using System.Xml;

namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// Represents a text run with its location and formatting
    /// </summary>
    public class TextRun
    {
        /// <summary>
        /// Each new run gets a fresh GUID string, so runs with identical text still have distinct
        /// Ids.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Text { get; set; } = string.Empty;
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public string XPath { get; set; } = string.Empty;
        public XmlElement? Element { get; set; }
        public XmlNode? TextNode { get; set; }
        public TextFormatting Formatting { get; set; } = new TextFormatting();

        // File information
        public string XmlFilePath { get; set; } = string.Empty;
        public string RunElementXPath { get; set; } = string.Empty;
        public string OriginalText { get; set; } = string.Empty;
        public string ModifiedText { get; set; } = string.Empty;

        /// <summary>
        /// Both the initializer and this constructor set Formatting to a new TextFormatting, so it
        /// is never null on a new run.
        /// </summary>
        public TextRun()
        {
            Formatting = new TextFormatting();
        }
    }
}
