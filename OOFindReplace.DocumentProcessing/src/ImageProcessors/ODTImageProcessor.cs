using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.ImageProcessors
{
    /// <summary>
    /// Image operations on a text document (.odt); the work is shared in ODFImageProcessor.
    /// </summary>
    public class ODTImageProcessor : ODFImageProcessor
    {
        public ODTImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
            : base(sourcePath, outputPath, overwriteOriginal, loggingService)
        {
        }
    }
}
