using System;
using System.Xml;

namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// Represents a span of text with uniform formatting in an OpenDocument document.
    /// </summary>
    public class TextRun
    {
        #region public properties

        //The unique identifier for this text run
        public string Id { get; set; } = Guid.NewGuid().ToString();

        //The actual text content
        public string Text { get; set; } = string.Empty;

        // The starting position in the document node
        public int StartPosition { get; set; } = 0;

        // The ending position in the document node
        public int EndPosition { get; set; }

        // XPath expression to locate this text within the document
        public string XPath { get; set; } = string.Empty;

        // The formatting applied to this text run
        public TextFormatting Formatting { get; set; } = new TextFormatting();

        // Reference to the XML element containing this text
        public XmlElement? Element { get; set; }

        // Reference to the XML text node for direct manipulation
        public XmlNode? TextNode { get; set; }

        #region XML Reference Tracking
        /// <summary>
        /// Gets or sets the file path within the document package where this text run is located.
        /// </summary>
        public string XmlFilePath { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the XPath expression to locate the parent run element within the file.
        /// </summary>
        public string RunElementXPath { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the original text content (before any modifications).
        /// </summary>
        public string OriginalText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the modified text content (after replacement operations).
        /// </summary>
        public string ModifiedText { get; set; } = string.Empty;
        #endregion
        #endregion

        /// <summary>
        /// Creates a new instance of the TextRun class.
        /// </summary>
        public TextRun()
        {
            // Replaces the instance the property initialiser already made, so every run starts
            // with its own fresh formatting.
            Formatting = new TextFormatting();
        }
    }
}
