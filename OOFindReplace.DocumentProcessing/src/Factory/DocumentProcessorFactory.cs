/*
 * Picks a processor for an OpenDocument file from its path's extension. The paths, overwrite flag,
 * progress reporter, replacement list and the logging service given at construction all go to
 * whichever of the three processor types matches, and any other extension is rejected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OOFindReplace.DocumentProcessing.Base;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Processors;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Factory
{
    public class DocumentProcessorFactory
    {
        private readonly ILoggingService _loggingService;
        
        public DocumentProcessorFactory(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }
        
        public IDocumentProcessor CreateProcessor(
            string sourcePath,
            string outputPath,
            bool overwriteOriginal,
            IProgress<ProcessingProgress> progress,
            List<TextReplacement> replacements)
        {
            // Checked first because Path.GetExtension returns null for a null path, and the
            // ToLowerInvariant call below would then fail.
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentException("Source path cannot be null or empty", nameof(sourcePath));
            
            // Lowercased so that "Report.ODS" yields ".ods" and selects ODSProcessor, while a path
            // with no extension yields an empty string and reaches the throwing arm.
            var extension = Path.GetExtension(sourcePath).ToLowerInvariant();
            
            return extension switch
            {
                ".odt" => new ODTProcessor(sourcePath, outputPath, overwriteOriginal, progress, replacements, _loggingService),
                ".ods" => new ODSProcessor(sourcePath, outputPath, overwriteOriginal, progress, replacements, _loggingService),
                ".odp" => new ODPProcessor(sourcePath, outputPath, overwriteOriginal, progress, replacements, _loggingService),
                _ => throw new NotSupportedException($"File type {extension} is not supported")
            };
        }
    }
}
