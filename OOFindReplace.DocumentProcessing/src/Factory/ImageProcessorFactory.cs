/*
 * Chooses an image processor the same way documents are matched: the source path's lowercased
 * extension selects one of three image processor types. Each is given the paths, the overwrite
 * flag and the logging service held from construction, but no progress reporter or replacement
 * list.
 */
using System;
using System.IO;
using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.ImageProcessors;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Factory
{
    public class ImageProcessorFactory
    {
        private readonly ILoggingService _loggingService;
        
        public ImageProcessorFactory(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }
        
        public IImageProcessor CreateImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal)
        {
            // Rejecting null here keeps the extension lookup below from returning null.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentException("Source path cannot be null or empty", nameof(sourcePath));
            
            var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
            
            // Only the last extension is compared, so "slides.ODP" picks ODPImageProcessor, while
            // "file.odt.bak" gives ".bak" and throws NotSupportedException.
            return extension switch
            {
                ".odt" => new ODTImageProcessor(sourcePath, outputPath, overwriteOriginal, _loggingService),
                ".ods" => new ODSImageProcessor(sourcePath, outputPath, overwriteOriginal, _loggingService),
                ".odp" => new ODPImageProcessor(sourcePath, outputPath, overwriteOriginal, _loggingService),
                _ => throw new NotSupportedException($"Image processing for file type {extension} is not supported")
            };
        }
    }
}
