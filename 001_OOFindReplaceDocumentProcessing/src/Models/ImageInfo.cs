namespace OOFindReplace.DocumentProcessing.Models
{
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
