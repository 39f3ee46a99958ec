namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// One picture found in a document package by ExtractImages().
    /// </summary>
    public class ExtractedImage
    {
        public string FileName { get; set; } = string.Empty;
        /// <summary>Lower case, without the dot.</summary>
        public string Extension { get; set; } = string.Empty;
        public byte[] ImageData { get; set; } = [];
        /// <summary>Pixels; 0 when unknown.</summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public string? MimeType { get; set; }
        /// <summary>The picture's path inside the package, or the raw xlink:href.</summary>
        public string XPath { get; set; } = string.Empty;
    }
}
