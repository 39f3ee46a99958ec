namespace OOFindReplace.DocumentProcessing.Services
{
    /// <summary>
    /// Interface for watermark operations
    /// </summary>
    public interface IWatermarkService
    {
        /// <summary>
        /// Adds a trial watermark to the given image data
        /// </summary>
        /// <param name="imageData">Original image data</param>
        /// <param name="fileName">Name of the image file</param>
        /// <returns>Watermarked image data</returns>
        byte[] AddTrialWatermark(byte[] imageData, string fileName);
    }
}
