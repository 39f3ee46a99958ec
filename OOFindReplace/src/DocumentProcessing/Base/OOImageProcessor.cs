/*
 * Backs up an OpenDocument file, extracts its zip entries into a per-instance temp folder, lets a
 * derived class change the extracted files, and then rezips the folder either to the output path
 * or over the source. ProcessImageOperations runs these steps in a fixed order: CreateBackup,
 * UnzipDocument, the abstract ProcessImages, then CreateFinalPackage. Each step records a message
 * in ProcessingErrors and rethrows on failure. The constructor creates the temp and backup
 * folders, and CleanupTempFiles deletes them; it runs in the finally block of
 * ProcessImageOperations and again on Dispose. Repackaging writes to a randomly named zip beside
 * the destination, then copies it into place with retries.
 */
using ICSharpCode.SharpZipLib.Zip;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Base
{
    /// <summary>
    /// Base class for processing image operations in OpenDocument files
    /// </summary>
    public abstract class OOImageProcessor : IImageProcessor, IDisposable
    {
        /// <summary>
        /// The document that is read and backed up; it is also the file replaced when
        /// OverwriteOriginal is true.
        /// </summary>
        protected readonly string SourcePath;
        protected readonly string OutputPath;
        protected readonly bool OverwriteOriginal;
        protected readonly ILoggingService LoggingService;
        /// <summary>
        /// Both folders share the same timestamp-and-random suffix, so one instance's temp and
        /// backup folders pair up, and concurrent instances do not collide.
        /// </summary>
        protected readonly string TempDirectory;
        protected readonly string BackupDirectory;
        /// <summary>
        /// A failing step adds its own message and rethrows, and ProcessImageOperations then adds a
        /// second message, so one failure usually produces two entries.
        /// </summary>
        protected readonly List<string> ProcessingErrors;
        /// <summary>
        /// Stays 0 unless all four steps succeed; it is then the count of operations whose type is
        /// not None.
        /// </summary>
        protected int _imagesProcessed;

        // Static flag to enable/disable debug output for image processing
        protected static bool ImageProcessingDebug = false;

        /// <summary>
        /// When true, CreateFinalPackage also copies the extracted content.xml and styles.xml next
        /// to the output file after the package is written.
        /// </summary>
        static protected bool SaveDebugXmlOutput = false;

        /// <summary>
        /// Load image processing debug setting from AppSettings
        /// </summary>
        public static void LoadDebugSettings()
        {
            try
            {
                // Task.Run runs the async load on a thread-pool thread, and
                // GetAwaiter().GetResult() blocks the caller until it finishes, so this static
                // method can be called from the constructor.
                var settings = Task.Run(async () =>
                {
                    var service = new AppSettingsService();
                    return await service.LoadAsync();
                }).GetAwaiter().GetResult();
                // The flags are static and are assigned only after a successful load, so if a
                // later load fails, values from an earlier successful load stay in effect for
                // every instance.
                ImageProcessingDebug = settings.DebugImageProcessing;
                SaveDebugXmlOutput = settings.DebugSaveXmlOutput;
            }
            catch (Exception ex)
            {
                // If loading fails, keep the default value (false)
                System.Diagnostics.Debug.WriteLine($"Failed to load image processing debug setting: {ex.Message}");
            }
        }

        /// <summary>
        /// Static read-only map from ODF XML prefixes to their namespace URIs, shared by all
        /// instances and derived classes.
        /// </summary>
        protected static readonly Dictionary<string, string> NamespaceMap = new()
        {
            { "office", "urn:oasis:names:tc:opendocument:xmlns:office:1.0" },
            { "style", "urn:oasis:names:tc:opendocument:xmlns:style:1.0" },
            { "text", "urn:oasis:names:tc:opendocument:xmlns:text:1.0" },
            { "table", "urn:oasis:names:tc:opendocument:xmlns:table:1.0" },
            { "draw", "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0" },
            { "fo", "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0" },
            { "xlink", "http://www.w3.org/1999/xlink" },
            { "dc", "http://purl.org/dc/elements/1.1/" },
            { "meta", "urn:oasis:names:tc:opendocument:xmlns:meta:1.0" },
            { "number", "urn:oasis:names:tc:opendocument:xmlns:datastyle:1.0" },
            { "svg", "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0" },
            { "chart", "urn:oasis:names:tc:opendocument:xmlns:chart:1.0" },
            { "dr3d", "urn:oasis:names:tc:opendocument:xmlns:dr3d:1.0" },
            { "math", "http://www.w3.org/1998/Math/MathML" },
            { "form", "urn:oasis:names:tc:opendocument:xmlns:form:1.0" },
            { "script", "urn:oasis:names:tc:opendocument:xmlns:script:1.0" },
            { "ooo", "http://openoffice.org/2004/office" },
            { "ooow", "http://openoffice.org/2004/writer" },
            { "oooc", "http://openoffice.org/2004/calc" },
            { "dom", "http://www.w3.org/2001/xml-events" },
            { "xforms", "http://www.w3.org/2002/xforms" },
            { "xsd", "http://www.w3.org/2001/XMLSchema" },
            { "xsi", "http://www.w3.org/2001/XMLSchema-instance" },
            { "rpt", "http://openoffice.org/2005/report" },
            { "of", "urn:oasis:names:tc:opendocument:xmlns:of:1.2" },
            { "xhtml", "http://www.w3.org/1999/xhtml" },
            { "grddl", "http://www.w3.org/2003/g/data-view#" },
            { "officeooo", "http://openoffice.org/2009/office" },
            { "tableooo", "http://openoffice.org/2009/table" },
            { "drawooo", "http://openoffice.org/2010/draw" },
            { "calcext", "urn:org:documentfoundation:names:experimental:calc:xmlns:calcext:1.0" },
            { "loext", "urn:org:documentfoundation:names:experimental:office:xmlns:loext:1.0" },
            { "field", "urn:openoffice:names:experimental:ooo-ms-interop:xmlns:field:1.0" },
            { "formx", "urn:openoffice:names:experimental:ooxml-odf-interop:xmlns:form:1.0" },
            { "css3t", "http://www.w3.org/TR/css3-text/" },
            { "manifest", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0" }
        };

        protected OOImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
        {
            SourcePath = sourcePath;
            OutputPath = outputPath;
            OverwriteOriginal = overwriteOriginal;
            LoggingService = loggingService;
            // The millisecond timestamp plus GetRandomFileName with its dot removed (an 8.3 name,
            // giving 11 characters) makes the folder name unique per instance.
            string nowString = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_fff");
            string random = System.IO.Path.GetRandomFileName().Replace(".", "");
            TempDirectory = Path.Combine(Path.GetTempPath(), "OOFindReplace", "imageTemp", nowString + "_" + random);
            BackupDirectory = Path.Combine(Path.GetTempPath(), "OOFindReplace", "imageBackup", nowString + "_" + random);

            // Clears any folder that already exists with the same name, so each run starts from
            // empty folders.
            if (Directory.Exists(TempDirectory))
            {
                Directory.Delete(TempDirectory, true);
            }
            if (Directory.Exists(BackupDirectory))
            {
                Directory.Delete(BackupDirectory, true);
            }

            Directory.CreateDirectory(TempDirectory);
            Directory.CreateDirectory(BackupDirectory);
            // A fresh error list per instance; GetProcessingErrors returns copies of it.
            ProcessingErrors = new List<string>();
            _imagesProcessed = 0;

            // Load debug settings from AppSettings
            LoadDebugSettings();
        }

        /// <summary>
        /// Number of images processed
        /// </summary>
        public int ImagesProcessed => _imagesProcessed;

        /// <summary>
        /// Main method to process image operations
        /// </summary>
        public async Task ProcessImageOperations(List<ImageInfo> imageOperations)
        {
            try
            {
                // Filter out operations that don't require file changes
                var validOperations = imageOperations.Where(img => img.OperationType != ImageOperationType.None).ToList();
                // An empty list, or one where every operation is None, returns before any backup
                // or file work; the finally block still deletes the temp folders.
                if (!validOperations.Any())
                {
                    return;
                }

                // Step 1: Create backup
                await CreateBackup();

                // Step 2: Unzip the document
                await UnzipDocument();

                // Step 3: Process the images based on operation type
                await ProcessImages(validOperations);

                // Step 4: Repackage the document
                await CreateFinalPackage();

                // Counts the filtered operations, not the ones ProcessImages actually changed.
                _imagesProcessed = validOperations.Count;
            }
            catch (Exception ex)
            {
                // A null list also ends up here, because Where throws before any step runs.
                ProcessingErrors.Add($"Image processing failed: {ex.Message}");
                throw;
            }
            finally
            {
                // Clean up temporary files
                CleanupTempFiles();
            }
        }


        /// <summary>
        /// Abstract method for processing images - must be implemented by derived classes
        /// </summary>
        protected abstract Task ProcessImages(List<ImageInfo> imageOperations);

        /// <summary>
        /// There is no await, so this runs synchronously; it copies the source into the backup
        /// folder under the same file name and overwrites any earlier copy.
        /// </summary>
        protected async Task CreateBackup()
        {
            try
            {
                string backupPath = Path.Combine(BackupDirectory, Path.GetFileName(SourcePath));
                File.Copy(SourcePath, backupPath, true);
            }
            catch (Exception ex)
            {
                ProcessingErrors.Add($"Failed to create backup: {ex.Message}");
                throw;
            }
        }

        protected async Task UnzipDocument()
        {
            try
            {
                // The trailing separator makes the prefix check exact: with base "C:\t\abc\", a
                // resolved path such as "C:\t\abc2\x" fails, which it would pass without the
                // separator.
                string baseDirectory = Path.GetFullPath(TempDirectory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar))
                {
                    baseDirectory += Path.DirectorySeparatorChar;
                }

                using (var sourceStream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipStream = new ZipInputStream(sourceStream))
                    {
                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            // GetFullPath collapses ".." segments, so an entry named "../x"
                            // resolves above the base folder, fails the check, and aborts the
                            // whole extraction with InvalidDataException.
                            string filePath = Path.GetFullPath(Path.Combine(baseDirectory, entry.Name));
                            if (!filePath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            {
                                throw new InvalidDataException($"Archive entry '{entry.Name}' lies outside the extraction folder.");
                            }
                            
                            // Ensure directory exists
                            string directoryPath = Path.GetDirectoryName(filePath);
                            // Directory entries end with "/", so GetDirectoryName returns the
                            // directory itself and creates it; file entries get their parent
                            // folders.
                            if (!string.IsNullOrEmpty(directoryPath))
                            {
                                Directory.CreateDirectory(directoryPath);
                            }

                            if (!entry.IsDirectory)
                            {
                                using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                {
                                    // ZipInputStream yields only the current entry's decompressed
                                    // bytes, so this copies exactly one file.
                                    await zipStream.CopyToAsync(outputStream);
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                ProcessingErrors.Add($"Failed to unzip document: {ex.Message}");
                throw;
            }
        }

        protected async Task CreateFinalPackage()
        {
            try
            {
                // With overwrite on, the new package replaces the source, which is why the backup
                // made in step 1 matters.
                string finalPath = OverwriteOriginal ? SourcePath : OutputPath;
                
                // Ensure output directory exists
                string outputDirectory = Path.GetDirectoryName(finalPath);
                if (!string.IsNullOrEmpty(outputDirectory) && !Directory.Exists(outputDirectory))
                {
                    Directory.CreateDirectory(outputDirectory);
                }
                
                // Create the zip file using SharpZipLib
                // Use a unique temp name to avoid conflicts when multiple wizard instances are running
                string tempZipPath = Path.Combine(
                    Path.GetDirectoryName(finalPath) ?? Path.GetTempPath(),
                    $"temp_image_{Path.GetRandomFileName()}_{Path.GetFileName(finalPath)}"
                );
                
                // The inner finally removes the temp zip whether or not the copy succeeds, while
                // the outer catch handles restore and error recording.
                try
                {
                    using (var outputStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (var zipStream = new ZipOutputStream(outputStream))
                        {
                            // Level 6 applies to the deflated entries that AddDirectoryToZip
                            // writes; mimetype is stored uncompressed.
                            zipStream.SetLevel(6);
                            // ODF readers need "mimetype" as the first entry, stored uncompressed.
                            string mimetypePath = Path.Combine(TempDirectory, "mimetype");
                            // If the extracted folder has no mimetype file, the package is written
                            // with no leading mimetype entry.
                            if (File.Exists(mimetypePath))
                            {
                                byte[] mimetype = await File.ReadAllBytesAsync(mimetypePath);
                                // A stored entry carries no compressor to compute its checksum, so
                                // the size and CRC are set on the entry before its data is
                                // written.
                                var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                                crc.Update(mimetype);
                                zipStream.PutNextEntry(new ZipEntry("mimetype")
                                {
                                    CompressionMethod = CompressionMethod.Stored,
                                    Size = mimetype.Length,
                                    Crc = crc.Value
                                });
                                await zipStream.WriteAsync(mimetype);
                                zipStream.CloseEntry();
                            }
                            // An empty relative path makes top-level files use bare names such as
                            // "content.xml".
                            await AddDirectoryToZip(zipStream, TempDirectory, "");
                        }
                    }
                    
                    // Copy from temp location to final destination with retry logic
                    // This is especially important for the network drive scenario
                    await CopyToFinalLocationWithRetry(tempZipPath, finalPath);

                    // Runs only after the main copy succeeds; any error here is written to debug
                    // output and does not fail the package.
                    if (SaveDebugXmlOutput)
                    {
                        // Copy content.xml and styles.xml for comparison after the main file is successfully written.
                        try
                        {
                            string baseDir = Path.GetDirectoryName(finalPath);
                            if (!string.IsNullOrEmpty(baseDir))
                            {
                                string fileBase = Path.GetFileNameWithoutExtension(finalPath);
                                string contentXmlPath = Path.Combine(TempDirectory, "content.xml");
                                string stylesXmlPath = Path.Combine(TempDirectory, "styles.xml");

                                // For a destination "report.odt" the copies become "report.xml"
                                // and "report.styles.xml" in the same folder.
                                string destContent = Path.Combine(baseDir, fileBase + ".xml");
                                string destStyles = Path.Combine(baseDir, fileBase + ".styles.xml");

                                if (File.Exists(contentXmlPath))
                                    File.Copy(contentXmlPath, destContent, true);
                                if (File.Exists(stylesXmlPath))
                                    File.Copy(stylesXmlPath, destStyles, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Fail silently for debug outputs
                            System.Diagnostics.Debug.WriteLine($"Failed to write image debug xml output: {ex.Message}");
                        }
                    }
                }
                finally
                {
                    // Clean up temp zip file
                    if (File.Exists(tempZipPath))
                    {
                        try
                        {
                            // A failed delete only leaves a stray temp file beside the
                            // destination; it is logged and does not fail the run.
                            File.Delete(tempZipPath);
                        }
                        catch (Exception ex)
                        {
                            // Ignore cleanup errors, but log for diagnostics
                            System.Diagnostics.Debug.WriteLine($"Cleanup failed for temp zip '{tempZipPath}': {ex}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch also covers failures that happen before the destination was touched,
                // such as building the temp zip; in those cases the restore rewrites identical
                // content.
                ProcessingErrors.Add($"Failed to create final package: {ex.Message}");
                // A failed overwrite may leave the source half written: the backup puts it back
                // before cleanup deletes the backup folder.
                if (OverwriteOriginal)
                {
                    // Copies from the backup folder created by CreateBackup; if that copy is
                    // missing, the restore failure is only written to debug output.
                    try { File.Copy(Path.Combine(BackupDirectory, Path.GetFileName(SourcePath)), SourcePath, true); }
                    catch (Exception restoreEx) { System.Diagnostics.Debug.WriteLine($"Failed to restore backup: {restoreEx.Message}"); }
                }
                // After this rethrow, ProcessImageOperations adds its own message and its finally
                // block deletes the backup folder.
                throw;
            }
        }

        /// <summary>
        /// Copies the temporary zip file to the final destination with retry logic for network drives.
        /// </summary>
        private async Task CopyToFinalLocationWithRetry(string tempZipPath, string finalPath)
        {
            // Delays grow linearly with the attempt number: 200, 400, 600 and 800 ms between the
            // five attempts, which is 2000 ms of waiting at most.
            int maxRetries = 5;
            int retryDelayMs = 200;
            
            // Only IOException is retried; other exceptions, such as UnauthorizedAccessException,
            // propagate on the first attempt.
            for (int attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    File.Copy(tempZipPath, finalPath, true);
                    return; // Success
                }
                catch (IOException) when (attempt < maxRetries)
                {
                    // Wait before retrying (network drives may need time to release locks)
                    await Task.Delay(retryDelayMs * attempt);
                }
                catch (IOException ioEx) when (attempt == maxRetries)
                {
                    // The last failure is wrapped in a new IOException whose message names the
                    // destination; the original is included only as text.
                    throw new IOException($"Failed to write output file after {maxRetries} attempts. " +
                        $"The file '{finalPath}' may be open in another application. Error: {ioEx.Message}");
                }
            }
        }

        /// <summary>
        /// Walks the folder depth-first, writing a folder's files before its subfolders. Entry
        /// names always use "/" whatever the OS separator, and folders get no entries of their own,
        /// so empty folders are left out of the package.
        /// </summary>
        private async Task AddDirectoryToZip(ZipOutputStream zipStream, string directoryPath, string relativePath)
        {
            string[] files = Directory.GetFiles(directoryPath);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string entryName = string.IsNullOrEmpty(relativePath) ? fileName : $"{relativePath}/{fileName}";
                // Only the top-level mimetype matches, because nested files carry their relative
                // path in the entry name.
                if (entryName == "mimetype")
                    continue; // already written first by CreateFinalPackage

                ZipEntry entry = new ZipEntry(entryName);
                // Keeps each extracted file's last write time, including files the derived class
                // rewrote.
                entry.DateTime = File.GetLastWriteTime(file);
                // A known size keeps Zip64 headers out of the entry; LibreOffice rejects them.
                entry.Size = new FileInfo(file).Length;
                zipStream.PutNextEntry(entry);

                using (var fileStream = File.OpenRead(file))
                {
                    await fileStream.CopyToAsync(zipStream);
                }

                zipStream.CloseEntry();
            }

            string[] directories = Directory.GetDirectories(directoryPath);
            foreach (string dir in directories)
            {
                string dirName = Path.GetFileName(dir);
                string dirRelativePath = string.IsNullOrEmpty(relativePath) ? dirName : $"{relativePath}/{dirName}";
                await AddDirectoryToZip(zipStream, dir, dirRelativePath);
            }
        }

        /// <summary>
        /// Both deletes share one try block, so if deleting the temp folder throws, the backup
        /// folder is left in place. The Exists checks make repeated calls from the finally block
        /// and Dispose harmless.
        /// </summary>
        protected void CleanupTempFiles()
        {
            try
            {
                if (Directory.Exists(TempDirectory))
                {
                    Directory.Delete(TempDirectory, true);
                }
                if (Directory.Exists(BackupDirectory))
                {
                    Directory.Delete(BackupDirectory, true);
                }
            }
            catch (Exception ex)
            {
                // Ignore cleanup errors
                System.Diagnostics.Debug.WriteLine($"Cleanup failed for temp directory '{TempDirectory}' or backup directory '{BackupDirectory}': {ex}");
            }
        }

        /// <summary>
        /// Expects the extension without its dot: "PNG" gives "image/png", but ".png" falls through
        /// to "application/octet-stream".
        /// </summary>
        protected string GetMimeType(string extension)
        {
            return extension.ToLowerInvariant() switch
            {
                "png" => "image/png",
                "jpg" or "jpeg" => "image/jpeg",
                "gif" => "image/gif",
                "bmp" => "image/bmp",
                "tif" or "tiff" => "image/tiff",
                "svg" => "image/svg+xml",
                "webp" => "image/webp",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Logs debug information related to image replacement processing.
        /// </summary>
        /// <param name="message">The debug message to log</param>
        protected void LogImageProcessingDebug(string message)
        {
        }

        /// <summary>
        /// Gets the list of processing errors that occurred during image processing.
        /// </summary>
        /// <returns>An array of error messages logged during processing.</returns>
        public string[] GetProcessingErrors()
        {
            // Returns a copy, so callers cannot change the internal list.
            return ProcessingErrors.ToArray();
        }

        /// <summary>
        /// Dispose temporary resources
        /// </summary>
        public void Dispose()
        {
            // If ProcessImageOperations never ran, this is what removes the folders created in the
            // constructor.
            CleanupTempFiles();
        }
    }
}
