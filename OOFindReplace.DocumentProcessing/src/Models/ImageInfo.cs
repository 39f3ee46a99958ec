namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// One picture and the operation chosen for it, as the image processors read it. The app holds
    /// the user's choices in its own ImageInfo and maps them onto this class.
    /// </summary>
    public class ImageInfo
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string FileName { get; set; } = string.Empty;
        public string Extension { get; set; } = string.Empty;
        public byte[] OriginalImageData { get; set; } = [];
        public int Width { get; set; }
        public int Height { get; set; }
        public int ReplacementWidth { get; set; }
        public int ReplacementHeight { get; set; }
        public int OriginalFrameWidth { get; set; }
        public int OriginalFrameHeight { get; set; }
        public ImageReplacementMode ReplacementMode { get; set; }
        public int ScalePercentage { get; set; }
        public bool RemoveCropping { get; set; }
        public List<string> DocumentPaths { get; set; } = new();
        public ImageOperationType OperationType { get; set; }
        public byte[]? ReplacementImageData { get; set; }
        public string? ReplacementText { get; set; }
        public bool IsFillMode { get; set; }
    }

    public enum ImageReplacementMode
    {
        MaintainOriginalDimensions,
        MaintainOriginalWidth,
        MaintainOriginalHeight,
        RecalculateBasedOnDpi
    }

    public enum ImageOperationType
    {
        /// <summary>
        /// ProcessImageOperations filters these out; a list containing only None does nothing.
        /// </summary>
        None,
        ReplaceWithImage,
        ReplaceWithText,
        Remove
    }
}
