namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// Character formatting of a text run, or the formatting a replacement searches for or applies.
    /// In a search, true or a non-empty value means "required"; false or empty means "any".
    /// </summary>
    public class TextFormatting
    {
        public bool IsItalic { get; set; }
        public bool IsBold { get; set; }
        public bool IsUnderline { get; set; }
        public bool IsStrikeThrough { get; set; }
        /// <summary>#rrggbb, six hex digits or a colour name.</summary>
        public string FontColor { get; set; } = string.Empty;
        public string HighlightColor { get; set; } = string.Empty;
        public string Style { get; set; } = string.Empty;
        /// <summary>"super", "sub" or empty.</summary>
        public string VerticalAlign { get; set; } = string.Empty;
        /// <summary>
        /// The properties in the negative state. In a search ("Not …") a run must not have them: a
        /// flag must be off, a colour or style must differ. In a replacement ("Remove …") they are
        /// taken off the replaced text; there any non-empty colour, style or alignment counts.
        /// </summary>
        public TextFormatting? Not { get; set; }
    }
}
