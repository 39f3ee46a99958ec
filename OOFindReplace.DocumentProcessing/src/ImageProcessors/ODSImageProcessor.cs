using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.ImageProcessors
{
    /// <summary>
    /// Image operations on a spreadsheet (.ods); the work is shared in ODFImageProcessor.
    /// </summary>
    public class ODSImageProcessor : ODFImageProcessor
    {
        public ODSImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
            : base(sourcePath, outputPath, overwriteOriginal, loggingService)
        {
        }
    }
}
