/*
 * Backs up an OpenDocument package, extracts it into a private temp folder, lets a subclass change
 * the extracted files, and zips that folder back to the output path or over the source.
 * ProcessImageOperations drives these steps in a fixed order: CreateBackup, UnzipDocument, the
 * abstract ProcessImages, then CreateFinalPackage. Whatever ProcessImages leaves in TempDirectory
 * is exactly what gets repackaged. Each step logs its own failure into ProcessingErrors and
 * rethrows. CleanupTempFiles runs afterwards whether the steps succeed or fail, and again on
 * Dispose.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;

namespace OOFindReplace.DocumentProcessing.Base
{
    /// <summary>
    /// Base class for OpenOffice/LibreOffice image processing operations
    /// </summary>
    public abstract class OOImageProcessor : IImageProcessor
    {
        protected readonly string SourcePath;
        protected readonly string OutputPath;
        protected readonly bool OverwriteOriginal;
        protected readonly ILoggingService LoggingService;
        /// <summary>
        /// Both folders are unique to this instance and shared by every step: TempDirectory holds
        /// the unzipped package and BackupDirectory holds the copy of the source file.
        /// </summary>
        protected readonly string TempDirectory;
        protected readonly string BackupDirectory;
        /// <summary>
        /// Collects messages from every step; GetProcessingErrors hands out a copy, so callers
        /// cannot change this list.
        /// </summary>
        protected readonly List<string> ProcessingErrors;
        /// <summary>
        /// Stays 0 until the whole pipeline in ProcessImageOperations succeeds.
        /// </summary>
        protected int _imagesProcessed;

        // Debug flags for image processing - loaded from settings
        protected static bool ImageProcessingDebug = false;
        /// <summary>
        /// These flags are static, so every instance shares them, and each constructor reloads
        /// them. A failed load leaves whatever values were set before, which is false at startup.
        /// </summary>
        protected static bool SaveDebugXmlOutput = false;

        /// <summary>
        /// Reads the app settings synchronously by blocking on an async load, then copies the two
        /// debug options into the shared static flags.
        /// </summary>
        public static void LoadDebugSettings()
        {
            try
            {
                // The load runs inside Task.Run, so its continuations run on the thread pool
                // instead of waiting for the synchronization context of the blocked caller.
                var settings = System.Threading.Tasks.Task.Run(async () =>
                {
                    var settingsService = new AppSettingsService();
                    return await settingsService.LoadAsync();
                }).GetAwaiter().GetResult();

                ImageProcessingDebug = settings.DebugImageProcessing;
                SaveDebugXmlOutput = settings.DebugSaveXmlOutput;

                System.Diagnostics.Debug.WriteLine($"OOImageProcessor debug settings loaded: ImageProcessing={ImageProcessingDebug}, SaveXmlOutput={SaveDebugXmlOutput}");
            }
            catch (Exception ex)
            {
                // Any exception is only written to debug output; the constructor that calls this
                // method still completes.
                System.Diagnostics.Debug.WriteLine($"Failed to load debug settings in OOImageProcessor: {ex.Message}");
            }
        }
        /// <summary>
        /// Equals the number of operations whose type is not None, counted once per successful
        /// ProcessImageOperations run.
        /// </summary>
        public int ImagesProcessed => _imagesProcessed;

        // Comprehensive mapping of OpenDocument XML namespaces
        protected static readonly Dictionary<string, string> NamespaceMap = new()
        {
            // Core OpenDocument namespaces
            ["office"] = "urn:oasis:names:tc:opendocument:xmlns:office:1.0",
            ["style"] = "urn:oasis:names:tc:opendocument:xmlns:style:1.0", 
            ["text"] = "urn:oasis:names:tc:opendocument:xmlns:text:1.0",
            ["table"] = "urn:oasis:names:tc:opendocument:xmlns:table:1.0",
            ["draw"] = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0",
            ["fo"] = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0",
            ["xlink"] = "http://www.w3.org/1999/xlink",
            ["dc"] = "http://purl.org/dc/elements/1.1/",
            ["meta"] = "urn:oasis:names:tc:opendocument:xmlns:meta:1.0",
            ["number"] = "urn:oasis:names:tc:opendocument:xmlns:datastyle:1.0",
            ["svg"] = "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0",
            ["chart"] = "urn:oasis:names:tc:opendocument:xmlns:chart:1.0",
            ["dr3d"] = "urn:oasis:names:tc:opendocument:xmlns:dr3d:1.0",
            ["math"] = "http://www.w3.org/1998/Math/MathML",
            ["form"] = "urn:oasis:names:tc:opendocument:xmlns:form:1.0",
            ["script"] = "urn:oasis:names:tc:opendocument:xmlns:script:1.0",
            
            // OpenOffice.org specific namespaces (2004-2009)
            ["ooo"] = "http://openoffice.org/2004/office",
            ["ooow"] = "http://openoffice.org/2004/writer",
            ["oooc"] = "http://openoffice.org/2004/calc",
            ["dom"] = "http://www.w3.org/2001/xml-events",
            ["xforms"] = "http://www.w3.org/2002/xforms",
            ["xsd"] = "http://www.w3.org/2001/XMLSchema",
            ["xsi"] = "http://www.w3.org/2001/XMLSchema-instance",
            ["rpt"] = "http://openoffice.org/2005/report",
            ["of"] = "urn:oasis:names:tc:opendocument:xmlns:of:1.2",
            ["xhtml"] = "http://www.w3.org/1999/xhtml",
            ["grddl"] = "http://www.w3.org/2003/g/data-view#",
            
            // 2007+ OpenOffice.org extensions commonly found in LibreOffice 5.1+/OOo 4.x
            ["officeooo"] = "http://openoffice.org/2009/office",
            ["tableooo"] = "http://openoffice.org/2009/table", 
            ["drawooo"] = "http://openoffice.org/2010/draw",
            ["calcext"] = "urn:org:documentfoundation:names:experimental:calc:xmlns:calcext:1.0",
            ["loext"] = "urn:org:documentfoundation:names:experimental:office:xmlns:loext:1.0",
            ["field"] = "urn:openoffice:names:experimental:ooo-ms-interop:xmlns:field:1.0",
            ["formx"] = "urn:openoffice:names:experimental:ooxml-odf-interop:xmlns:form:1.0",
            ["css3t"] = "http://www.w3.org/TR/css3-text/",
            
            // Additional manifest namespaces
            ["manifest"] = "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0"
        };

        /// <summary>
        /// Creates the temp and backup folders at construction time, so creating an instance
        /// already touches the file system.
        /// </summary>
        protected OOImageProcessor(string sourcePath, string outputPath, bool overwriteOriginal, ILoggingService loggingService)
        {
            SourcePath = sourcePath;
            OutputPath = outputPath;
            OverwriteOriginal = overwriteOriginal;
            LoggingService = loggingService;
            const string TimestampFormat = "yyyy-MM-dd_HH-mm-ss_fff";
            string date = DateTime.Now.ToString(TimestampFormat);
            // The dot is removed from the random name, so "abcdefgh.xyz" becomes "abcdefghxyz". It
            // follows the millisecond timestamp, which keeps folders apart when two instances are
            // created in the same millisecond.
            string randomName = Path.GetRandomFileName().Replace(".", "");
            // Both folders share one suffix: one lives under OOFindReplace/imageTemp and the other
            // under OOFindReplace/imageBackup in the user's temp path.
            TempDirectory = Path.Combine(Path.GetTempPath(),"OOFindReplace", "imageTemp" ,date+ "_" + randomName);
            BackupDirectory = Path.Combine(Path.GetTempPath(), "OOFindReplace","imageBackup",date + "_" +  randomName);
            
            // Recreate directories fresh
            if (Directory.Exists(TempDirectory))
                Directory.Delete(TempDirectory, true);
            // A leftover folder with the same name is wiped, so every run starts empty.
            if (Directory.Exists(BackupDirectory))
                Directory.Delete(BackupDirectory, true);
                
            Directory.CreateDirectory(TempDirectory);
            Directory.CreateDirectory(BackupDirectory);
            
            ProcessingErrors = new List<string>();
            _imagesProcessed = 0;
            
            // Load debug settings
            LoadDebugSettings();
        }

        /// <summary>
        /// Operations of type None are dropped first. If none remain, the method returns without
        /// touching the document, but the finally block still deletes the temp and backup folders.
        /// </summary>
        public async Task ProcessImageOperations(List<ImageInfo> imageOperations)
        {
            try
            {
                System.Diagnostics.Debug.WriteLine($"DEBUG: Starting image processing for {imageOperations.Count} operations on {Path.GetFileName(SourcePath)}");
                
                var validOperations = imageOperations.Where(img => img.OperationType != ImageOperationType.None).ToList();
                if (!validOperations.Any())
                {
                    System.Diagnostics.Debug.WriteLine("DEBUG: No valid image operations to process");
                    return;
                }

                System.Diagnostics.Debug.WriteLine($"DEBUG: Processing {validOperations.Count} valid image operations");

                // Step 1: Backup original file
                await CreateBackup();
                
                // Step 2: Extract document
                await UnzipDocument();
                
                // Step 3: Process images (format-specific implementation)
                await ProcessImages(validOperations);
                
                // Step 4: Re-package document
                await CreateFinalPackage();
                
                // This only runs when all four steps have finished, so a failure at any step
                // leaves the count unchanged.
                _imagesProcessed = validOperations.Count;
                System.Diagnostics.Debug.WriteLine($"DEBUG: Successfully processed {_imagesProcessed} image operations");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"ERROR: Exception in ProcessImageOperations: {ex.Message}");
                // A failing step has already added its own message, so a single failure produces
                // two entries: the step's message, then this "Image processing failed" one.
                ProcessingErrors.Add($"Image processing failed: {ex.Message}");
                throw;
            }
            finally
            {
                // This runs after the backup restore in CreateFinalPackage, so it deletes the
                // backup only once it is no longer needed.
                CleanupTempFiles();
            }
        }

        /// <summary>
        /// Copies the source into BackupDirectory under its own file name; CreateFinalPackage
        /// restores from that same path.
        /// </summary>
        protected async Task CreateBackup()
        {
            try
            {
                string backupPath = Path.Combine(BackupDirectory, Path.GetFileName(SourcePath));
                File.Copy(SourcePath, backupPath, overwrite: true);
                System.Diagnostics.Debug.WriteLine($"DEBUG: Created backup at {backupPath}");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"ERROR: Failed to create backup: {ex.Message}");
                ProcessingErrors.Add($"Failed to create backup: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Streams the package entry by entry into TempDirectory, recreating its folder tree.
        /// </summary>
        protected async Task UnzipDocument()
        {
            try
            {
                System.Diagnostics.Debug.WriteLine($"DEBUG: Unzipping document to {TempDirectory}");
                string extractRoot = Path.GetFullPath(TempDirectory);
                // Without the trailing separator, a sibling folder whose name merely starts with
                // the temp folder's name, such as "..._abc" next to "..._abcdef", would pass the
                // StartsWith test.
                if (!extractRoot.EndsWith(Path.DirectorySeparatorChar))
                {
                    extractRoot += Path.DirectorySeparatorChar;
                }
                using (var sourceStream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(sourceStream))
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                    while ((entry = zipStream.GetNextEntry()) != null)
                    {
                        string filePath = Path.GetFullPath(Path.Combine(extractRoot, entry.Name));
                        // An entry named "../x.xml" resolves to the parent of the extraction root,
                        // fails this test, and aborts the whole unzip.
                        if (!filePath.StartsWith(extractRoot, StringComparison.Ordinal))
                        {
                            throw new IOException($"Archive entry '{entry.Name}' resolves outside the extraction folder.");
                        }
                        string? directoryPath = Path.GetDirectoryName(filePath);
                        
                        if (!string.IsNullOrEmpty(directoryPath))
                        {
                            // Parent folders are created for every entry, so files can be written
                            // even when the archive lists no directory entries.
                            Directory.CreateDirectory(directoryPath);
                        }

                        // Directory entries only need the folder created above. For file entries,
                        // CopyToAsync reads the zip stream only up to the end of the current
                        // entry.
                        if (!entry.IsDirectory)
                        {
                            using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                await zipStream.CopyToAsync(outputStream);
                            }
                        }
                    }
                }
                System.Diagnostics.Debug.WriteLine($"DEBUG: Document unzipped successfully");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"ERROR: Failed to unzip document: {ex.Message}");
                ProcessingErrors.Add($"Failed to unzip document: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Zips TempDirectory into a temp file next to the destination, then copies it over the
        /// destination with retries, so a failed build never leaves the destination half written.
        /// </summary>
        protected async Task CreateFinalPackage()
        {
            try
            {
                // With OverwriteOriginal set, OutputPath is ignored and the source file is
                // replaced.
                string finalPath = OverwriteOriginal ? SourcePath : OutputPath;
                System.Diagnostics.Debug.WriteLine($"DEBUG: Creating final package at {finalPath}");
                
                // Ensure output directory exists
                string? outputDir = Path.GetDirectoryName(finalPath);
                if (!string.IsNullOrEmpty(outputDir) && !Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }
                
                // Create ZIP in a temporary location to avoid file locking conflicts
                string tempZipPath = Path.Combine(Path.GetDirectoryName(finalPath) ?? Path.GetTempPath(), "temp_image_" + Path.GetRandomFileName() + "_" + Path.GetFileName(finalPath));
                
                // The finally below deletes the temp zip, named "temp_image_<random>_<destination
                // name>", whether the copy succeeds or fails.
                try
                {
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Creating temporary zip at {tempZipPath}");
                    
                    using (var outputStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputStream))
                    {
                        // Level 6 applies to every entry written with the default method; the
                        // mimetype entry overrides it with Stored.
                        zipStream.SetLevel(6); // Balanced compression
                        // ODF readers need "mimetype" as the first entry, stored uncompressed.
                        string mimetypePath = Path.Combine(TempDirectory, "mimetype");
                        if (File.Exists(mimetypePath))
                        {
                            byte[] mimetype = await File.ReadAllBytesAsync(mimetypePath);
                            // A stored entry written before its data needs its size and CRC up
                            // front, so both are computed from the bytes in memory first.
                            var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                            crc.Update(mimetype);
                            zipStream.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("mimetype")
                            {
                                CompressionMethod = ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored,
                                Size = mimetype.Length,
                                Crc = crc.Value
                            });
                            await zipStream.WriteAsync(mimetype);
                            zipStream.CloseEntry();
                        }
                        // The root mimetype file is skipped inside AddDirectoryToZip, so it
                        // appears only once, as the first entry.
                        await AddDirectoryToZip(zipStream, TempDirectory, "");
                    }
                    
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Temporary zip created, copying to final location");
                    
                    // Enhanced debugging for output file issues
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Final output path: {finalPath}");
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Output directory exists: {Directory.Exists(Path.GetDirectoryName(finalPath))}");
                    
                    // Copy with retry mechanism for file locking issues
                    await CopyToFinalLocationWithRetry(tempZipPath, finalPath);
                    
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Final package created successfully at: {finalPath}");
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Final file exists: {File.Exists(finalPath)}");
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Final file size: {(File.Exists(finalPath) ? new FileInfo(finalPath).Length : 0)} bytes");

                    // Optional: Save extracted content.xml and styles.xml next to final output for debugging
                    if (SaveDebugXmlOutput)
                    {
                        try
                        {
                            // For a destination "report.odt", this writes "report.xml" and
                            // "report.styles.xml" beside it and overwrites older copies. Any
                            // failure here is only logged and does not fail the package.
                            string? outDir = Path.GetDirectoryName(finalPath);
                            if (!string.IsNullOrEmpty(outDir))
                            {
                                string baseName = Path.GetFileNameWithoutExtension(finalPath);
                                string contentXml = Path.Combine(TempDirectory, "content.xml");
                                string stylesXml = Path.Combine(TempDirectory, "styles.xml");
                                string debugContent = Path.Combine(outDir, baseName + ".xml");
                                string debugStyles = Path.Combine(outDir, baseName + ".styles.xml");
                                if (File.Exists(contentXml))
                                {
                                    File.Copy(contentXml, debugContent, overwrite: true);
                                    System.Diagnostics.Debug.WriteLine($"Debug XML saved: {debugContent}");
                                }
                                if (File.Exists(stylesXml))
                                {
                                    File.Copy(stylesXml, debugStyles, overwrite: true);
                                    System.Diagnostics.Debug.WriteLine($"Debug styles XML saved: {debugStyles}");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Debug.WriteLine($"Failed to save debug XML: {ex.Message}");
                        }
                    }
                }
                finally
                {
                    // Clean up temporary ZIP file
                    if (File.Exists(tempZipPath))
                    {
                        // A failed delete is ignored, so cleanup never hides the result or the
                        // original exception.
                        try { File.Delete(tempZipPath); }
                        catch (Exception) { /* Ignore cleanup errors */ }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"ERROR: Failed to create final package: {ex.Message}");
                ProcessingErrors.Add($"Failed to create final package: {ex.Message}");
                // A failed overwrite may leave the source half written: the backup puts it back
                // before cleanup deletes the backup folder.
                if (OverwriteOriginal)
                {
                    // The restore itself may fail; that is logged and the original exception is
                    // still rethrown.
                    try { File.Copy(Path.Combine(BackupDirectory, Path.GetFileName(SourcePath)), SourcePath, overwrite: true); }
                    catch (Exception restoreEx) { System.Diagnostics.Debug.WriteLine($"ERROR: Failed to restore backup: {restoreEx.Message}"); }
                }
                // The caller, ProcessImageOperations, adds its own error entry and cleans up after
                // this rethrow.
                throw;
            }
        }

        /// <summary>
        /// Copies temporary ZIP file to final location with retry mechanism for file locking issues
        /// </summary>
        private async Task CopyToFinalLocationWithRetry(string tempZipPath, string finalPath)
        {
            // Only IOException triggers a retry; any other exception leaves the loop on its first
            // occurrence.
            int maxRetries = 5;
            int attempt = 1;

            while (attempt <= maxRetries)
            {
                try
                {
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Attempting to copy to final location (attempt {attempt}/{maxRetries})");
                    
                    // Use File.Copy which handles existing file overwrite
                    File.Copy(tempZipPath, finalPath, overwrite: true);
                    
                    System.Diagnostics.Debug.WriteLine($"DEBUG: Successfully copied to final location: {finalPath}");
                    break;
                }
                catch (IOException ioEx) when (attempt < maxRetries)
                {
                    // Waits of 200, 400, 600 and 800 ms follow attempts 1 to 4, which is 2 seconds
                    // in total before the fifth and last attempt.
                    int delayMs = 200 * attempt; // Linear backoff: 200ms, 400ms, 600ms, etc.
                    System.Diagnostics.Debug.WriteLine($"DEBUG: File access conflict on attempt {attempt}/{maxRetries}, retrying in {delayMs}ms... Error: {ioEx.Message}");
                    await Task.Delay(delayMs);
                }
                catch (IOException ioEx) when (attempt == maxRetries)
                {
                    // The last IOException is replaced by one that names the destination and
                    // suggests the file may be open elsewhere.
                    System.Diagnostics.Debug.WriteLine($"ERROR: Failed to copy to final location after {maxRetries} attempts: {ioEx.Message}");
                    throw new IOException($"Failed to write output file after {maxRetries} attempts. The file '{finalPath}' may be open in another application. Error: {ioEx.Message}");
                }
                
                attempt++;
            }
        }

        /// <summary>
        /// Writes every file in the tree, files before subfolders, under entry names built with
        /// forward slashes. Empty folders produce no entries.
        /// </summary>
        private async Task AddDirectoryToZip(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipStream, string directoryPath, string relativePath)
        {
            string[] files = Directory.GetFiles(directoryPath);
            
            foreach (string filePath in files)
            {
                string fileName = Path.GetFileName(filePath);
                // Nested files get names such as "Pictures/a.png", whatever the platform's path
                // separator is.
                string entryName = string.IsNullOrEmpty(relativePath) ? fileName : $"{relativePath}/{fileName}";
                // Only the root file matches, because a nested file would carry a folder prefix,
                // such as "x/mimetype".
                if (entryName == "mimetype")
                    continue; // already written first by CreateFinalPackage
                
                var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(entryName);
                entry.DateTime = File.GetLastWriteTime(filePath);
                // A known size keeps Zip64 headers out of the entry; LibreOffice rejects them.
                entry.Size = new FileInfo(filePath).Length;
                
                // The size is set before the header is written, and the entry timestamp comes from
                // the file's local last-write time.
                zipStream.PutNextEntry(entry);
                
                using (var fileStream = File.OpenRead(filePath))
                {
                    await fileStream.CopyToAsync(zipStream);
                }
                
                zipStream.CloseEntry();
            }
            
            // Recursively handle subdirectories
            string[] directories = Directory.GetDirectories(directoryPath);
            // Each recursion extends the relative prefix by one folder name.
            foreach (string subDirectory in directories)
            {
                string dirName = Path.GetFileName(subDirectory);
                string subRelativePath = string.IsNullOrEmpty(relativePath) ? dirName : $"{relativePath}/{dirName}";
                await AddDirectoryToZip(zipStream, subDirectory, subRelativePath);
            }
        }

        /// <summary>
        /// Deletes both folders and tolerates ones that are already gone, so calling it more than
        /// once does no harm. Failures are only logged.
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
                System.Diagnostics.Debug.WriteLine($"DEBUG: Cleanup completed");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"WARNING: Failed to cleanup temp files: {ex.Message}");
            }
        }

        /// <summary>
        /// Expects the extension without its dot and ignores case: "PNG" gives "image/png", while
        /// ".png" falls through to "application/octet-stream".
        /// </summary>
        protected string GetMimeType(string extension)
        {
            return extension.ToLowerInvariant() switch
            {
                "png" => "image/png",
                "jpg" or "jpeg" => "image/jpeg",
                "gif" => "image/gif",
                "bmp" => "image/bmp",
                "tiff" or "tif" => "image/tiff",
                "svg" => "image/svg+xml",
                "webp" => "image/webp",
                _ => "application/octet-stream"
            };
        }

        /// <summary>
        /// Writes to debug output whatever the value of the debug flags.
        /// </summary>
        protected void LogImageProcessingDebug(string message)
        {
            System.Diagnostics.Debug.WriteLine($"DEBUG: {message}");
        }

        public string[] GetProcessingErrors()
        {
            return ProcessingErrors.ToArray();
        }

        /// <summary>
        /// Dispose only removes the temp and backup folders; ProcessingErrors and the image count
        /// stay readable afterwards.
        /// </summary>
        public void Dispose()
        {
            CleanupTempFiles();
        }

        // Abstract method for format-specific image processing
        protected abstract Task ProcessImages(List<ImageInfo> imageOperations);
    }
}
