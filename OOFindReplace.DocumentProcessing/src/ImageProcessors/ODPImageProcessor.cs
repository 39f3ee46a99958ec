using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.ImageProcessors
{
    /// <summary>
    /// Image operations on a presentation (.odp); the work is shared in ODFImageProcessor.
    /// </summary>
    public class ODPImageProcessor : ODFImageProcessor
    {
        public ODPImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
            : base(sourcePath, outputPath, overwriteOriginal, loggingService)
        {
        }
    }
}
