/*
 * Builds an edited copy of an OpenDocument package, or pulls its images out, by working on an
 * extracted copy in a private temporary folder. ProcessDocument runs a fixed pipeline.
 * UnzipDocument writes every archive entry under TempDirectory, the derived class's
 * ProcessXmlFiles and ValidateOutput edit and check those files, and CreateFinalPackage zips the
 * folder back up and moves it onto SourcePath or OutputPath through intermediate files.
 * ExtractImages reuses the same unzip step, then gathers images from picture folders, the manifest
 * and content.xml, reading pixel sizes from file headers. The debug switches are static, so all
 * instances share them, and each construction reloads them from app settings. The working folders
 * are deleted when either public operation finishes and again on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using OOFindReplace.DocumentProcessing.Models;
using OOFindReplace.DocumentProcessing.Services;
using OOFindReplace;

namespace OOFindReplace.DocumentProcessing.Base
{
    /// <summary>
    /// Derived classes supply ProcessXmlFiles and ValidateOutput. Both run against files already
    /// extracted under TempDirectory, and a change reaches the output only if it is written back to
    /// those files before ProcessDocument reaches CreateFinalPackage.
    /// </summary>
    public abstract class OODocumentProcessor : IDocumentProcessor, IDisposable
    {
        /// <summary>
        /// UnzipDocument reads this package, and it is also the destination of the rebuilt package
        /// when OverwriteOriginal is true.
        /// </summary>
        protected readonly string SourcePath;
        protected readonly string OutputPath;
        /// <summary>
        /// When true, CreateFinalPackage replaces SourcePath and OutputPath is not used at all.
        /// </summary>
        protected readonly bool OverwriteOriginal;
        protected readonly IProgress<ProcessingProgress> Progress;
        protected readonly ILoggingService LoggingService;
        /// <summary>
        /// Holds the extracted package. Every XML edit, the image scan and the final zip work
        /// against this folder, which the constructor builds as a unique path per instance.
        /// </summary>
        protected readonly string TempDirectory;
        protected readonly string BackupDirectory;
        /// <summary>
        /// Collects readable failure messages from ProcessDocument and ExtractImages.
        /// GetProcessingErrors hands out a copy of this list.
        /// </summary>
        protected readonly List<string> ProcessingErrors;
        /// <summary>
        /// Per-file counters behind GetNextRunId, keyed by the exact path string passed in.
        /// </summary>
        protected readonly Dictionary<string, int> RunCounters;
        protected ProcessingProgress CurrentProgress;
        /// <summary>
        /// _xmlDocument and _zipFile are assigned only by derived classes. SaveContentXml and
        /// SaveDocument dereference them without a null check, so each must be set before the
        /// matching save is called.
        /// </summary>
        protected XmlDocument? _xmlDocument;
        protected ZipFile? _zipFile;
        /// <summary>
        /// Edit count exposed read-only through ChangesMade. This class only resets it to zero in
        /// the constructor.
        /// </summary>
        protected int _changesMade;

        protected static int PARAGRAPH_CHUNK_SIZE = 50;

        /// <summary>
        /// These three switches are static, so every processor instance shares them, and a settings
        /// load by any instance changes them for all of them.
        /// </summary>
        protected static bool TextAndFormattingDebug = false;
        protected static bool ImageProcessingDebug = false;
        protected static bool SaveDebugXmlOutput = false;

        /// <summary>
        /// Copies the three debug flags from app settings. Any failure while loading is swallowed,
        /// and the flags keep whatever values they held before, which start as false.
        /// </summary>
        public static async Task LoadDebugSettingsAsync()
        {
            try
            {
                var settingsService = new AppSettingsService();
                var settings = await settingsService.LoadAsync();
                TextAndFormattingDebug = settings.DebugTextAndFormatting;
                ImageProcessingDebug = settings.DebugImageProcessing;
                SaveDebugXmlOutput = settings.DebugSaveXmlOutput;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Blocking variant of LoadDebugSettingsAsync, used by the constructor. It follows the same
        /// rule: a failed load leaves the flags unchanged.
        /// </summary>
        public static void LoadDebugSettings()
        {
            try
            {
                // LoadAsync runs on a thread-pool thread while the caller blocks on the result, so
                // its continuations do not need the caller's synchronization context to be free.
                var settings = Task.Run(async () =>
                {
                    var settingsService = new AppSettingsService();
                    return await settingsService.LoadAsync();
                }).GetAwaiter().GetResult();
                
                TextAndFormattingDebug = settings.DebugTextAndFormatting;
                ImageProcessingDebug = settings.DebugImageProcessing;
                SaveDebugXmlOutput = settings.DebugSaveXmlOutput;
            }
            catch (Exception)
            {
            }
        }

        public int ChangesMade => _changesMade;

        /// <summary>
        /// Sets up per-instance state and creates the two working folders. It does no archive work,
        /// so construction succeeds even if SourcePath does not exist yet.
        /// </summary>
        protected OODocumentProcessor(
            string sourcePath,
            string outputPath,
            bool overwriteOriginal,
            string tempDirectory,
            string backupDirectory,
            IProgress<ProcessingProgress>? progress,
            ILoggingService loggingService)
        {
            SourcePath = sourcePath;
            OutputPath = outputPath;
            OverwriteOriginal = overwriteOriginal;
            TempDirectory = tempDirectory;
            BackupDirectory = backupDirectory;
            Progress = progress;
            LoggingService = loggingService;

            // A millisecond timestamp plus a random key keeps folder names apart, even for
            // processors created in the same millisecond. The key is the 8.3 random name from
            // GetRandomFileName with its dot removed, which leaves 11 characters.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss_fff");
            var uniqueKey = Path.GetRandomFileName().Replace(".", "");
            TempDirectory = Path.Combine(Path.GetTempPath(), "OOFindReplace", "temp", $"{timestamp}_{uniqueKey}");
            BackupDirectory = Path.Combine(Path.GetTempPath(), "OOFindReplace", "backup", $"{timestamp}_{uniqueKey}");

            // A leftover folder with the same name is removed before recreation, so extraction
            // always starts from an empty tree.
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

            ProcessingErrors = new List<string>();
            RunCounters = new Dictionary<string, int>();
            CurrentProgress = new ProcessingProgress();
            _changesMade = 0;

            // This blocks until settings are read. Because the flags are static, building any
            // processor refreshes them for every live instance.
            LoadDebugSettings();
        }

        /// <summary>
        /// Runs the pipeline in a fixed order, and each step assumes the previous one has left its
        /// files under TempDirectory. Any exception stops the remaining steps, so the destination
        /// file is only touched once CreateFinalPackage reaches its final move.
        /// </summary>
        public async Task ProcessDocument()
        {
            LogTextAndFormattingDebug("DEBUG: ProcessDocument started");
            LogTextAndFormattingDebug($"DEBUG: SourcePath: {SourcePath}");
            LogTextAndFormattingDebug($"DEBUG: OutputPath: {OutputPath}");
            LogTextAndFormattingDebug($"DEBUG: OverwriteOriginal: {OverwriteOriginal}");
            LogTextAndFormattingDebug($"DEBUG: TempDirectory: {TempDirectory}");
            LogTextAndFormattingDebug($"DEBUG: BackupDirectory: {BackupDirectory}");
            
            try
            {
                LogTextAndFormattingDebug("DEBUG: Creating backup...");
                await CreateBackup();
                LogTextAndFormattingDebug("DEBUG: Backup created successfully");
                
                LogTextAndFormattingDebug("DEBUG: Unzipping document...");
                await UnzipDocument();
                LogTextAndFormattingDebug("DEBUG: Document unzipped successfully");
                
                LogTextAndFormattingDebug("DEBUG: About to call ProcessXmlFiles...");
                // Derived-class step that edits the extracted XML files on disk.
                await ProcessXmlFiles();
                LogTextAndFormattingDebug("DEBUG: ProcessXmlFiles completed successfully");
                
                LogTextAndFormattingDebug("DEBUG: About to call ValidateOutput...");
                // Runs before packaging, so a failure here aborts the run before any output file
                // is written.
                await ValidateOutput();
                LogTextAndFormattingDebug("DEBUG: ValidateOutput completed successfully");
                
                LogTextAndFormattingDebug("DEBUG: About to call CreateFinalPackage...");
                await CreateFinalPackage();
                LogTextAndFormattingDebug("DEBUG: CreateFinalPackage completed successfully");
            }
            catch (Exception ex)
            {
                LogTextAndFormattingDebug($"DEBUG: Exception in ProcessDocument: {ex.GetType().Name} - {ex.Message}");
                LogTextAndFormattingDebug($"DEBUG: Exception stack trace: {ex.StackTrace}");
                
                // The message goes into ProcessingErrors. LogProcessingStatus forwards only text
                // that begins with Error, so this Processing failed text, and the Inner error text
                // below, stay in ProcessingErrors only.
                var errorMessage = $"Processing failed: {ex.GetType().Name} - {ex.Message}";
                ProcessingErrors.Add(errorMessage);
                await LogProcessingStatus(errorMessage);
                
                if (ex.InnerException != null)
                {
                    LogTextAndFormattingDebug($"DEBUG: Inner exception: {ex.InnerException.GetType().Name} - {ex.InnerException.Message}");
                    LogTextAndFormattingDebug($"DEBUG: Inner exception stack trace: {ex.InnerException.StackTrace}");
                    var innerErrorMessage = $"Inner error: {ex.InnerException.Message}";
                    ProcessingErrors.Add(innerErrorMessage);
                    await LogProcessingStatus(innerErrorMessage);
                }
                
                // Rethrown after recording so callers still see the failure, with its original
                // stack trace. The finally block runs afterwards either way.
                throw;
            }
            finally
            {
                LogTextAndFormattingDebug("DEBUG: Cleaning up temp files...");
                // The temp and backup folders are deleted whether the run succeeded or failed, so
                // a failed run leaves no extracted copy behind to inspect.
                CleanupTempFiles();
                LogTextAndFormattingDebug("DEBUG: ProcessDocument completed");
            }
        }

        /// <summary>
        /// Unzips the package and collects its images without editing anything. Failures are
        /// recorded in ProcessingErrors instead of thrown, so an unzip failure yields an empty
        /// list. The extracted folder is deleted before returning, which leaves callers with the
        /// in-memory bytes only.
        /// </summary>
        public virtual async Task<List<ExtractedImage>> ExtractImages()
        {
            var images = new List<ExtractedImage>();
            try
            {
                LogImageProcessingDebug("DEBUG: ExtractImages started");
                await UnzipDocument();
                images = await ExtractImagesFromDocument();
                LogImageProcessingDebug($"DEBUG: ExtractImages completed, found {images.Count} images");
            }
            catch (Exception ex)
            {
                LogImageProcessingDebug($"DEBUG: Exception in ExtractImages: {ex.Message}");
                ProcessingErrors.Add($"Image extraction failed: {ex.Message}");
            }
            finally
            {
                CleanupTempFiles();
            }
            return images;
        }

        /// <summary>
        /// Gathers images in passes whose order matters for duplicate handling. It takes every file
        /// under Pictures, then files with image extensions from a fixed list of other folders,
        /// then manifest and content.xml references, which skip names already collected. An error
        /// in one file is logged and that file is skipped, while any other error ends collection
        /// and returns the images found so far.
        /// </summary>
        protected virtual async Task<List<ExtractedImage>> ExtractImagesFromDocument()
        {
            var images = new List<ExtractedImage>();
            
            try
            {
                LogImageProcessingDebug($"DEBUG: Looking for images in temp directory: {TempDirectory}");
                
                // Throws if TempDirectory is missing, and the outer catch then turns that into an
                // empty result.
                var allDirs = Directory.GetDirectories(TempDirectory);
                LogImageProcessingDebug($"DEBUG: Found directories: {string.Join(", ", allDirs.Select(Path.GetFileName))}");
                
                var picturesPath = Path.Combine(TempDirectory, "Pictures");
                LogImageProcessingDebug($"DEBUG: Looking for Pictures folder at: {picturesPath}");
                
                {
                if (Directory.Exists(picturesPath))
                {
                    LogImageProcessingDebug("DEBUG: Pictures folder exists");
                    // Pictures entries are taken whatever their extension, unlike the alternative
                    // folders below, which filter by extension.
                    var imageFiles = Directory.GetFiles(picturesPath, "*.*", SearchOption.AllDirectories);
                    LogImageProcessingDebug($"DEBUG: Found {imageFiles.Length} files in Pictures folder");
                    
                    foreach (var file in imageFiles)
                    {
                        var fileName = Path.GetFileName(file);
                        var normalizedExtension = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                        LogImageProcessingDebug($"DEBUG: Found file in Pictures: {fileName} (extension: {normalizedExtension})");
                    }
                    
                    // Each file has its own try block, so one unreadable file does not stop the
                    // rest of the folder.
                    foreach (var imageFile in imageFiles)
                    {
                        try
                        {
                            LogImageProcessingDebug($"DEBUG: Processing image file: {imageFile}");
                            var imageData = await File.ReadAllBytesAsync(imageFile);
                            var fileName = Path.GetFileName(imageFile);
                            var extension = Path.GetExtension(imageFile).TrimStart('.').ToLowerInvariant();
                            
                            LogImageProcessingDebug($"DEBUG: Image {fileName} has {imageData.Length} bytes");
                            
                            // Width and height stay 0 whenever the header cannot be read, so the
                            // image is still added, just without a size.
                            int width = 0, height = 0;
                            try
                            {
                                LogImageProcessingDebug($"DEBUG: Attempting to extract dimensions for {fileName} (extension: {extension}, data length: {imageData.Length})");
                                var dimensions = GetImageDimensions(imageData, extension);
                                width = dimensions.Width;
                                height = dimensions.Height;
                                LogImageProcessingDebug($"DEBUG: Image {fileName} dimensions: {width}x{height}");
                                
                                // The header bytes only feed the debug log and do not change the
                                // result.
                                if (imageData.Length >= 4)
                                {
                                    var headerBytes = imageData.Take(8).ToArray();
                                    var headerString = BitConverter.ToString(headerBytes).Replace("-", " ");
                                    LogImageProcessingDebug($"DEBUG: Image {fileName} header bytes: {headerString}");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogImageProcessingDebug($"DEBUG: Could not extract dimensions for {fileName}: {ex.Message}");
                                LogImageProcessingDebug($"DEBUG: Stack trace: {ex.StackTrace}");
                            }
                            
                            // XPath holds the file's package-relative path, for example
                            // Pictures/a.png, not an XML path.
                            var extractedImage = new ExtractedImage
                            {
                                FileName = fileName,
                                Extension = extension,
                                ImageData = imageData,
                                Width = width,
                                Height = height,
                                MimeType = GetMimeType(extension),
                                XPath = $"Pictures/{fileName}"
                            };
                            
                            images.Add(extractedImage);
                            LogImageProcessingDebug($"DEBUG: Added image {fileName} to collection");
                        }
                        catch (Exception ex)
                        {
                            LogImageProcessingDebug($"DEBUG: Error processing image file {imageFile}: {ex.Message}");
                        }
                    }
                }
                else
                {
                    LogImageProcessingDebug("DEBUG: Pictures folder does not exist");
                }

                // Each spelling is probed as a separate folder directly under TempDirectory. Files
                // in these folders go through the extension filter below.
                var alternativePaths = new[]
                {
                    "media", "Media", "images", "Images", "graphics", "Graphics"
                };

                foreach (var path in alternativePaths)
                {
                    var altPath = Path.Combine(TempDirectory, path);
                    if (Directory.Exists(altPath))
                    {
                        LogImageProcessingDebug($"DEBUG: Found alternative image directory: {path}");
                        var altImageFiles = Directory.GetFiles(altPath, "*.*", SearchOption.AllDirectories);
                        LogImageProcessingDebug($"DEBUG: Found {altImageFiles.Length} files in {path} folder");
                        
                        foreach (var file in altImageFiles)
                        {
                            var fileName = Path.GetFileName(file);
                            var normalizedExtension = Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                            LogImageProcessingDebug($"DEBUG: Found file in {path}: {fileName} (extension: {normalizedExtension})");
                        }
                        
                        foreach (var imageFile in altImageFiles)
                        {
                            try
                            {
                                var imageData = await File.ReadAllBytesAsync(imageFile);
                                var fileName = Path.GetFileName(imageFile);
                                var extension = Path.GetExtension(imageFile).TrimStart('.').ToLowerInvariant();
                                
                                // The comparison is exact after lower-casing. For example, a file
                                // named X.JPEG matches, while X.jpe does not and is skipped.
                                var imageExtensions = new[] { "png", "jpg", "jpeg", "gif", "bmp", "tiff", "tif", "svg", "webp" };
                                LogImageProcessingDebug($"DEBUG: Checking file {fileName} with extension '{extension}' against image extensions");
                                if (imageExtensions.Contains(extension))
                                {
                                    LogImageProcessingDebug($"DEBUG: Processing image file: {imageFile}");
                                    int width = 0, height = 0;
                                    try
                                    {
                                        var dimensions = GetImageDimensions(imageData, extension);
                                        width = dimensions.Width;
                                        height = dimensions.Height;
                                        LogImageProcessingDebug($"DEBUG: Image {fileName} dimensions: {width}x{height}");
                                    }
                                    catch (Exception ex)
                                    {
                                        LogImageProcessingDebug($"DEBUG: Could not extract dimensions for {fileName}: {ex.Message}");
                                    }
                                    
                                    var extractedImage = new ExtractedImage
                                    {
                                        FileName = fileName,
                                        Extension = extension,
                                        ImageData = imageData,
                                        Width = width,
                                        Height = height,
                                        MimeType = GetMimeType(extension),
                                        XPath = $"{path}/{fileName}"
                                    };
                                    
                                    images.Add(extractedImage);
                                    LogImageProcessingDebug($"DEBUG: Added image {fileName} from {path} to collection");
                                }
                                else
                                {
                                    LogImageProcessingDebug($"DEBUG: Skipping non-image file: {fileName} (extension: {extension})");
                                }
                            }
                            catch (Exception ex)
                            {
                                LogImageProcessingDebug($"DEBUG: Error processing image file {imageFile}: {ex.Message}");
                            }
                        }
                    }
                }
                }

                // Runs after the folder scans, so its duplicate checks see every image those scans
                // added.
                await ExtractEmbeddedImages(images);
                
                LogImageProcessingDebug($"DEBUG: Total images extracted: {images.Count}");
            }
            catch (Exception ex)
            {
                LogImageProcessingDebug($"DEBUG: Error in ExtractImagesFromDocument: {ex.Message}");
            }

            return images;
        }

        /// <summary>
        /// Runs the manifest pass first, then content.xml. Both skip names already present, so an
        /// image listed in both places is added once, with the manifest's media type.
        /// </summary>
        protected virtual async Task ExtractEmbeddedImages(List<ExtractedImage> images)
        {
            await ExtractImagesFromManifest(images);
            await ExtractImagesFromContent(images);
        }

        /// <summary>
        /// Reads META-INF/manifest.xml and adds files the manifest declares as images that the
        /// folder scans did not already pick up. A missing manifest is only logged, and any parse
        /// error ends this pass without affecting images already collected.
        /// </summary>
        protected virtual async Task ExtractImagesFromManifest(List<ExtractedImage> images)
        {
            try
            {
                var manifestPath = Path.Combine(TempDirectory, "META-INF", "manifest.xml");
                LogImageProcessingDebug($"DEBUG: Looking for manifest.xml at: {manifestPath}");
                
                if (File.Exists(manifestPath))
                {
                    LogImageProcessingDebug("DEBUG: Found manifest.xml");
                    var manifestXml = new XmlDocument();
                    manifestXml.Load(manifestPath);
                    var ns = new XmlNamespaceManager(manifestXml.NameTable);
                    ns.AddNamespace("manifest", "urn:oasis:names:tc:opendocument:xmlns:manifest:1.0");
                    
                    // Selects manifest entries whose media-type starts with image/, such as
                    // image/png. Entries of other types, including XML parts, are never
                    // considered.
                    var fileNodes = manifestXml.SelectNodes("//manifest:file-entry[starts-with(@manifest:media-type, 'image/')]", ns);
                    LogImageProcessingDebug($"DEBUG: Found {fileNodes?.Count ?? 0} image entries in manifest");
                    
                    if (fileNodes != null)
                    {
                        foreach (XmlNode fileNode in fileNodes)
                        {
                            try
                            {
                                var fullPath = fileNode.Attributes["manifest:full-path"]?.Value;
                                var mediaType = fileNode.Attributes["manifest:media-type"]?.Value;
                                
                                if (!string.IsNullOrEmpty(fullPath))
                                {
                                    // Thumbnail previews are left out. StartsWith ignores case
                                    // here, so Thumbnails/ and THUMBNAILS/ are both skipped.
                                    if (fullPath.StartsWith("Thumbnails/", StringComparison.OrdinalIgnoreCase) || 
                                        fullPath.StartsWith("thumbnails/", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LogImageProcessingDebug($"DEBUG: Skipping thumbnail image: {fullPath}");
                                        continue;
                                    }
                                    
                                    LogImageProcessingDebug($"DEBUG: Processing manifest image: {fullPath} ({mediaType})");
                                    
                                    // Manifest paths use forward slashes, and converting them
                                    // builds the matching path inside the extracted tree.
                                    var imageFile = Path.Combine(TempDirectory, fullPath.Replace('/', Path.DirectorySeparatorChar));
                                    // The Pictures/ scan has already listed most of these.
                                    if (images.Any(img => img.FileName == Path.GetFileName(fullPath)))
                                    {
                                        // This check compares file names only. An entry with the
                                        // same name as an already collected image is skipped even
                                        // if it sits in another folder, and the skip happens
                                        // before the file is read.
                                        continue;
                                    }
                                    if (File.Exists(imageFile))
                                    {
                                        var imageData = await File.ReadAllBytesAsync(imageFile);
                                        var fileName = Path.GetFileName(fullPath);
                                        var extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
                                        
                                        int width = 0, height = 0;
                                        try
                                        {
                                            var dimensions = GetImageDimensions(imageData, extension);
                                            width = dimensions.Width;
                                            height = dimensions.Height;
                                            LogImageProcessingDebug($"DEBUG: Image {fileName} dimensions: {width}x{height}");
                                        }
                                        catch (Exception ex)
                                        {
                                            LogImageProcessingDebug($"DEBUG: Could not extract dimensions for {fileName}: {ex.Message}");
                                        }
                                        
                                        // MimeType comes straight from the manifest's media-type
                                        // rather than from GetMimeType, and XPath keeps the
                                        // manifest's own path.
                                        var extractedImage = new ExtractedImage
                                        {
                                            FileName = fileName,
                                            Extension = extension,
                                            ImageData = imageData,
                                            Width = width,
                                            Height = height,
                                            MimeType = mediaType,
                                            XPath = fullPath
                                        };
                                        
                                        images.Add(extractedImage);
                                        LogImageProcessingDebug($"DEBUG: Added image from manifest: {fileName}");
                                    }
                                    else
                                    {
                                        LogImageProcessingDebug($"DEBUG: Image file not found: {imageFile}");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogImageProcessingDebug($"DEBUG: Error processing manifest entry: {ex.Message}");
                            }
                        }
                    }
                }
                else
                {
                    LogImageProcessingDebug("DEBUG: manifest.xml not found");
                }
            }
            catch (Exception ex)
            {
                LogImageProcessingDebug($"DEBUG: Error extracting images from manifest: {ex.Message}");
            }
        }

        /// <summary>
        /// Follows the xlink:href of every draw:image in content.xml and adds each referenced file
        /// that exists in the extracted tree and is not already collected. A missing content.xml is
        /// only logged.
        /// </summary>
        protected virtual async Task ExtractImagesFromContent(List<ExtractedImage> images)
        {
            try
            {
                var contentPath = Path.Combine(TempDirectory, "content.xml");
                LogImageProcessingDebug($"DEBUG: Looking for content.xml at: {contentPath}");
                
                if (File.Exists(contentPath))
                {
                    LogImageProcessingDebug("DEBUG: Found content.xml");
                    var contentXml = new XmlDocument();
                    contentXml.Load(contentPath);
                    
                    var ns = new XmlNamespaceManager(contentXml.NameTable);
                    ns.AddNamespace("draw", "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0");
                    ns.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
                    
                    var imageNodes = contentXml.SelectNodes("//draw:image", ns);
                    LogImageProcessingDebug($"DEBUG: Found {imageNodes?.Count ?? 0} draw:image elements in content.xml");
                    
                    if (imageNodes != null)
                    {
                        foreach (XmlNode imageNode in imageNodes)
                        {
                            try
                            {
                                // Elements without an href, or with an empty one, are passed over.
                                var href = imageNode.Attributes["xlink:href"]?.Value;
                                if (!string.IsNullOrEmpty(href))
                                {
                                    if (href.StartsWith("Thumbnails/", StringComparison.OrdinalIgnoreCase) || 
                                        href.StartsWith("thumbnails/", StringComparison.OrdinalIgnoreCase) ||
                                        href.StartsWith("./Thumbnails/", StringComparison.OrdinalIgnoreCase) ||
                                        href.StartsWith("./thumbnails/", StringComparison.OrdinalIgnoreCase))
                                    {
                                        LogImageProcessingDebug($"DEBUG: Skipping thumbnail image from content: {href}");
                                        continue;
                                    }
                                    
                                    LogImageProcessingDebug($"DEBUG: Processing content image reference: {href}");
                                    
                                    string imageFile;
                                    // A leading ./ is dropped, so ./Pictures/a.png and
                                    // Pictures/a.png both resolve to Pictures/a.png under
                                    // TempDirectory.
                                    if (href.StartsWith("./"))
                                    {
                                        imageFile = Path.Combine(TempDirectory, href.Substring(2).Replace('/', Path.DirectorySeparatorChar));
                                    }
                                    else
                                    {
                                        imageFile = Path.Combine(TempDirectory, href.Replace('/', Path.DirectorySeparatorChar));
                                    }
                                    
                                    // An href that does not name an extracted file, such as a link
                                    // to a file outside the package, fails this test and is only
                                    // logged.
                                    if (File.Exists(imageFile))
                                    {
                                        var imageData = await File.ReadAllBytesAsync(imageFile);
                                        var fileName = Path.GetFileName(href);
                                        var extension = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
                                        
                                        // Unlike the manifest pass, this duplicate check runs
                                        // after the bytes have been read, and it likewise compares
                                        // file names only.
                                        if (images.Any(img => img.FileName == fileName))
                                        {
                                            continue;
                                        }
                                        
                                        int width = 0, height = 0;
                                        try
                                        {
                                            var dimensions = GetImageDimensions(imageData, extension);
                                            width = dimensions.Width;
                                            height = dimensions.Height;
                                            LogImageProcessingDebug($"DEBUG: Image {fileName} dimensions: {width}x{height}");
                                        }
                                        catch (Exception ex)
                                        {
                                            LogImageProcessingDebug($"DEBUG: Could not extract dimensions for {fileName}: {ex.Message}");
                                        }
                                        
                                        var extractedImage = new ExtractedImage
                                        {
                                            FileName = fileName,
                                            Extension = extension,
                                            ImageData = imageData,
                                            Width = width,
                                            Height = height,
                                            MimeType = GetMimeType(extension),
                                            XPath = href
                                        };
                                        
                                        images.Add(extractedImage);
                                        LogImageProcessingDebug($"DEBUG: Added image from content: {fileName}");
                                    }
                                    else
                                    {
                                        LogImageProcessingDebug($"DEBUG: Referenced image file not found: {imageFile}");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogImageProcessingDebug($"DEBUG: Error processing content image element: {ex.Message}");
                            }
                        }
                    }
                }
                else
                {
                    LogImageProcessingDebug("DEBUG: content.xml not found");
                }
            }
            catch (Exception ex)
            {
                LogImageProcessingDebug($"DEBUG: Error extracting images from content: {ex.Message}");
            }
        }

        /// <summary>
        /// Maps a bare extension to a MIME type, ignoring case. Anything outside the table,
        /// including an empty extension, maps to application/octet-stream.
        /// </summary>
        protected virtual string GetMimeType(string extension)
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

        protected async Task CreateBackup()
        {
            LogTextAndFormattingDebug("DEBUG: Skipping legacy .bak backup (handled by centralized run backup)");
            await Task.CompletedTask;
        }

        /// <summary>
        /// Writes _xmlDocument over the given path, retrying on IOException after 1000 ms and then
        /// 2000 ms. The third failure is not caught by the filter, so it reaches the outer catch,
        /// which logs and rethrows. FileShare.None makes the open fail while another handle holds
        /// the file.
        /// </summary>
        protected async Task SaveContentXml(string contentXmlPath)
        {
            try
            {
                int maxRetries = 3;
                int retryDelay = 1000;

                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        using (var fileStream = new FileStream(contentXmlPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var writer = new StreamWriter(fileStream))
                        {
                            _xmlDocument!.Save(writer);
                            return;
                        }
                    }
                    catch (IOException) when (i < maxRetries - 1)
                    {
                        await Task.Delay(retryDelay);
                        retryDelay *= 2;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logging task is not awaited, so logging does not delay the rethrow.
                _ = LogProcessingStatus($"Error saving content.xml: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Commits pending updates to _zipFile and then closes it, using the same three-attempt
        /// schedule as SaveContentXml: 1000 ms, then 2000 ms, then the exception propagates.
        /// </summary>
        protected async Task SaveDocument()
        {
            try
            {
                int maxRetries = 3;
                int retryDelay = 1000;

                for (int i = 0; i < maxRetries; i++)
                {
                    try
                    {
                        _zipFile!.BeginUpdate();
                        _zipFile.CommitUpdate();
                        _zipFile.Close();
                        return;
                    }
                    catch (IOException) when (i < maxRetries - 1)
                    {
                        await Task.Delay(retryDelay);
                        retryDelay *= 2;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = LogProcessingStatus($"Error saving document: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Streams every entry of SourcePath into TempDirectory, keeping the archive's folder
        /// layout. Any failure is logged and rethrown, so ProcessDocument stops before any XML
        /// processing starts.
        /// </summary>
        protected async Task UnzipDocument()
        {
            LogTextAndFormattingDebug("DEBUG: UnzipDocument started");
            try
            {
                LogTextAndFormattingDebug($"DEBUG: Opening source file: {SourcePath}");
                // FileShare.Read lets other readers keep the source open while it is being
                // extracted.
                using (var sourceStream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var zipStream = new ZipInputStream(sourceStream))
                {
                    LogTextAndFormattingDebug("DEBUG: ZipInputStream created successfully");
                    // The trailing separator makes the prefix check below exact.
                    var extractRoot = Path.GetFullPath(TempDirectory);
                    if (!extractRoot.EndsWith(Path.DirectorySeparatorChar))
                    {
                        extractRoot += Path.DirectorySeparatorChar;
                    }
                    ZipEntry? entry;
                    int entryCount = 0;

                    // ZipInputStream reads entries in sequence. An entry's data can only be read
                    // until GetNextEntry is called again, so each file is copied out inside the
                    // loop.
                    while ((entry = zipStream.GetNextEntry()) != null)
                    {
                        entryCount++;
                        LogTextAndFormattingDebug($"DEBUG: Processing zip entry {entryCount}: {entry.Name}");
                        
                        var filePath = Path.GetFullPath(Path.Combine(extractRoot, entry.Name));
                        if (!filePath.StartsWith(extractRoot, StringComparison.Ordinal))
                        {
                            throw new IOException($"Archive entry '{entry.Name}' resolves outside the extraction folder.");
                        }
                        var directoryName = Path.GetDirectoryName(filePath);

                        // Parent folders are created for every entry, so a file still extracts
                        // when the archive has no directory entry for its folder.
                        if (!string.IsNullOrEmpty(directoryName))
                        {
                            Directory.CreateDirectory(directoryName);
                        }

                        if (!entry.IsDirectory)
                        {
                            // The first failure waits 200 ms and the second waits 300 ms. A third
                            // IOException fails the filter and propagates to the outer catch.
                            int retries = 3;
                            while (retries > 0)
                            {
                                try
                                {
                                    using (var outputStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        await zipStream.CopyToAsync(outputStream);
                                        LogTextAndFormattingDebug($"DEBUG: Successfully extracted: {entry.Name}");
                                        break;
                                    }
                                }
                                catch (IOException) when (retries > 1)
                                {
                                    retries--;
                                    LogTextAndFormattingDebug($"DEBUG: Retry {4 - retries} for {entry.Name}");
                                    await Task.Delay(100 * (4 - retries));
                                }
                            }
                            if (retries == 0)
                            {
                                throw new IOException($"Failed to create file after multiple attempts: {filePath}");
                            }
                        }
                    }
                    LogTextAndFormattingDebug($"DEBUG: Total entries processed: {entryCount}");
                }

                await LogProcessingStatus($"Unzipped document to {TempDirectory}");
                LogTextAndFormattingDebug("DEBUG: UnzipDocument completed successfully");
            }
            catch (Exception ex)
            {
                LogTextAndFormattingDebug($"DEBUG: Exception in UnzipDocument: {ex.GetType().Name} - {ex.Message}");
                await LogProcessingStatus($"Error unzipping document: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Forwards a status to LogProcessedFileAsync, with a count of 0, only when it begins with
        /// Error, compared without regard to case. Every other status, such as the unzip and
        /// package success messages, is discarded.
        /// </summary>
        protected async Task LogProcessingStatus(string status)
        {
            if (status.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
            {
                await LoggingService.LogProcessedFileAsync(SourcePath, 0, status);
            }
        }

        protected void LogDebugInfo(string message)
        {
        }

        protected void LogTextAndFormattingDebug(string message)
        {
            if (TextAndFormattingDebug)
            {
            }
        }

        protected void LogImageProcessingDebug(string message)
        {
            if (ImageProcessingDebug)
            {
            }
        }

        /// <summary>
        /// Writes straight to the console when the text-and-formatting flag is on.
        /// </summary>
        protected void LogTextAndFormattingConsole(string message)
        {
            if (TextAndFormattingDebug)
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Returns 1, 2, 3 and so on for successive calls with the same path, and each path keeps
        /// its own count for the life of the instance. Keys are exact strings, so two spellings of
        /// the same file are counted separately.
        /// </summary>
        protected int GetNextRunId(string xmlFilePath)
        {
            if (!RunCounters.ContainsKey(xmlFilePath))
            {
                RunCounters[xmlFilePath] = 0;
            }
            
            return ++RunCounters[xmlFilePath];
        }

        /// <summary>
        /// Zips TempDirectory into a new package and puts it at the destination through two
        /// intermediate files. The destination is replaced only by the final move in
        /// CopyToFinalLocationWithRetry, and any failure is logged and rethrown.
        /// </summary>
        protected async Task CreateFinalPackage()
        {
            try
            {
                // With OverwriteOriginal the rebuilt package replaces SourcePath, and otherwise it
                // goes to OutputPath, whose folder is created if missing.
                var finalPath = OverwriteOriginal ? SourcePath : OutputPath;
                var finalDirectory = Path.GetDirectoryName(finalPath);
                if (!string.IsNullOrEmpty(finalDirectory))
                {
                    Directory.CreateDirectory(finalDirectory);
                }

                // The first zip is written beside the destination as temp_ plus its name. For
                // example, out.odt gives temp_out.odt in the same folder.
                var tempZipPath = Path.Combine(Path.GetDirectoryName(finalPath)!, $"temp_{Path.GetFileName(finalPath)}");

                try
                {
                    using (var zipFile = ZipFile.Create(tempZipPath))
                    {
                        zipFile.BeginUpdate();

                        // OrderBy on a bool sorts false before true, so only mimetype, whose key
                        // is false, moves to the front. OrderBy is stable, so every other file
                        // keeps its listing order.
                        var files = Directory.GetFiles(TempDirectory, "*.*", SearchOption.AllDirectories);
                        // ODF packaging: mimetype is the first entry, stored uncompressed.
                        files = files.OrderBy(f => Path.GetRelativePath(TempDirectory, f) != "mimetype").ToArray();
                        foreach (var file in files)
                        {
                            var relativePath = Path.GetRelativePath(TempDirectory, file);
                            
                            // Same schedule as in UnzipDocument: waits of 200 ms and 300 ms, and a
                            // third IOException propagates to the outer catch.
                            int retries = 3;
                            while (retries > 0)
                            {
                                try
                                {
                                    // StaticDiskDataSource with CompressionMethod.Stored adds
                                    // mimetype uncompressed. Every other file uses the ZipFile's
                                    // default compression.
                                    if (relativePath == "mimetype")
                                        zipFile.Add(new StaticDiskDataSource(file), relativePath, CompressionMethod.Stored);
                                    else
                                        zipFile.Add(file, relativePath);
                                    break;
                                }
                                catch (IOException) when (retries > 1)
                                {
                                    retries--;
                                    await Task.Delay(100 * (4 - retries));
                                }
                            }
                            if (retries == 0)
                            {
                                throw new IOException($"Failed to add file to zip after multiple attempts: {file}");
                            }
                        }

                        // Nothing is written to disk until CommitUpdate runs. The using block then
                        // closes the archive so the copy step can read it.
                        zipFile.CommitUpdate();
                    }

                    await CopyToFinalLocationWithRetry(tempZipPath, finalPath);
                    
                    // Debug copies of content.xml and styles.xml go beside the output as name.xml
                    // and name.styles.xml, overwriting earlier copies. Any failure is ignored, so
                    // it cannot fail a run that has already produced its package.
                    if (SaveDebugXmlOutput)
                    {
                        try
                        {
                            var outputDir = Path.GetDirectoryName(finalPath);
                            if (!string.IsNullOrEmpty(outputDir))
                            {
                                var outputBaseName = Path.GetFileNameWithoutExtension(finalPath);
                                var mainXmlPath = Path.Combine(TempDirectory, "content.xml");
                                var stylesXmlPath = Path.Combine(TempDirectory, "styles.xml");
                                var xmlOutputPath = Path.Combine(outputDir, outputBaseName + ".xml");
                                var stylesOutputPath = Path.Combine(outputDir, outputBaseName + ".styles.xml");
                                
                                if (File.Exists(mainXmlPath))
                                {
                                    File.Copy(mainXmlPath, xmlOutputPath, true);
                                }
                                if (File.Exists(stylesXmlPath))
                                {
                                    File.Copy(stylesXmlPath, stylesOutputPath, true);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    // The intermediate zip is removed whether or not the copy succeeded, and a
                    // failed delete is ignored.
                    if (File.Exists(tempZipPath))
                    {
                        try
                        {
                            File.Delete(tempZipPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                await LogProcessingStatus($"Created final package at {finalPath}");
            }
            catch (Exception ex)
            {
                await LogProcessingStatus($"Error creating final package: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Copies the finished zip to a randomly named file in the destination folder, checks that
        /// the existing destination is not held open, then moves the copy over it. It makes up to
        /// five attempts, waiting 200, 400, 600 and 800 ms between them. An IOException whose
        /// message contains unavailable for writing is rethrown at once, without retrying.
        /// </summary>
        private async Task CopyToFinalLocationWithRetry(string tempZipPath, string finalPath)
        {
            const int maxCopyRetries = 5;
            const int baseDelayMs = 200;
            
            // The intermediate file sits in the same folder as the destination, so the move below
            // is a rename within one volume. The random part keeps concurrent runs from colliding.
            var tempFinalPath = Path.Combine(Path.GetDirectoryName(finalPath) ?? Path.GetTempPath(), 
                "temp_final_" + Path.GetRandomFileName() + "_" + Path.GetFileName(finalPath));
            
            try
            {
                for (int attempt = 1; attempt <= maxCopyRetries; attempt++)
                {
                    try
                    {
                        using (var sourceStream = new FileStream(tempZipPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var destStream = new FileStream(tempFinalPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await sourceStream.CopyToAsync(destStream);
                        }

                        // The check is skipped when the destination does not exist yet, for
                        // example on a first write to a new OutputPath.
                        if (File.Exists(finalPath))
                        {
                            // Waits 200 ms and then 300 ms. A third failure propagates to the
                            // attempt loop's catch and uses up one outer attempt.
                            int accessRetries = 3;
                            while (accessRetries > 0)
                            {
                                try
                                {
                                    // Only checks that nothing holds the file: the move below replaces it,
                                    // so the original stays until the new package takes its place.
                                    using (new FileStream(finalPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                                    break;
                                }
                                catch (IOException) when (accessRetries > 1)
                                {
                                    accessRetries--;
                                    await Task.Delay(100 * (4 - accessRetries));
                                }
                            }
                            if (accessRetries == 0)
                            {
                                throw new IOException($"Cannot replace existing file: {finalPath}. It may be open in another application.");
                            }
                        }

                        // File.Move with overwrite true replaces the destination in one step, with
                        // the same 200 ms and 300 ms retry pattern.
                        int moveRetries = 3;
                        while (moveRetries > 0)
                        {
                            try
                            {
                                File.Move(tempFinalPath, finalPath, true);
                                break;
                            }
                            catch (IOException) when (moveRetries > 1)
                            {
                                moveRetries--;
                                await Task.Delay(100 * (4 - moveRetries));
                            }
                        }
                        if (moveRetries == 0)
                        {
                            throw new IOException($"Failed to move file to final location after multiple attempts: {finalPath}");
                        }
                        return;
                    }
                    catch (IOException ioEx) when (attempt < maxCopyRetries && !ioEx.Message.Contains("unavailable for writing"))
                    {
                        // Linear back-off: attempt 1 waits 200 ms and attempt 4 waits 800 ms. The
                        // status text starts with File, so LogProcessingStatus drops it.
                        var delay = baseDelayMs * attempt;
                        await LogProcessingStatus($"File access conflict on attempt {attempt}/{maxCopyRetries}, retrying in {delay}ms...");
                        await Task.Delay(delay);
                    }
                    catch (IOException ioEx) when (ioEx.Message.Contains("unavailable for writing"))
                    {
                        throw;
                    }
                }
                
                throw new IOException($"Failed to write output file after {maxCopyRetries} attempts. The file '{finalPath}' may be open in another application. Processing abandoned - no changes were made to the original document.");
            }
            finally
            {
                // Removes the intermediate copy if the move never happened. After a successful
                // move, no file exists under this name any more.
                if (File.Exists(tempFinalPath))
                {
                    try
                    {
                        File.Delete(tempFinalPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes both working folders. It can be called more than once, since each delete is
        /// guarded by an existence check. All errors are swallowed, so a locked file silently
        /// leaves its folder behind.
        /// </summary>
        private void CleanupTempFiles()
        {
            try
            {
                if (Directory.Exists(TempDirectory))
                {
                    // Forcing a collection and running pending finalizers first lets unreachable
                    // objects that still hold handles on files in the folder release them before
                    // the recursive delete.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    
                    Directory.Delete(TempDirectory, true);
                }

                if (Directory.Exists(BackupDirectory))
                {
                    Directory.Delete(BackupDirectory, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a copy, so errors recorded later do not show up in an array that has already
        /// been handed out.
        /// </summary>
        public string[] GetProcessingErrors()
        {
            return ProcessingErrors.ToArray();
        }

        /// <summary>
        /// Picks a header reader by extension, and for any other extension, such as tiff, svg, webp
        /// or none, falls back to sniffing the signature. It returns (0, 0) for null data, data
        /// shorter than 16 bytes, unrecognised formats or any exception.
        /// </summary>
        private (int Width, int Height) GetImageDimensions(byte[] imageData, string extension)
        {
            LogImageProcessingDebug($"DEBUG: GetImageDimensions called with extension '{extension}', data length: {imageData?.Length ?? 0}");
            
            if (imageData == null || imageData.Length < 16)
            {
                LogImageProcessingDebug($"DEBUG: GetImageDimensions returning (0, 0) - data null or too short");
                return (0, 0);
            }
            
            try
            {
                extension = extension.ToLowerInvariant();
                LogImageProcessingDebug($"DEBUG: Processing normalized extension '{extension}'");
                
                switch (extension)
                {
                    case "png":
                        LogImageProcessingDebug($"DEBUG: Attempting PNG dimension extraction");
                        return ReadPngDimensions(imageData);
                    case "jpg":
                    case "jpeg":
                        LogImageProcessingDebug($"DEBUG: Attempting JPEG dimension extraction");
                        return ReadJpegDimensions(imageData);
                    case "gif":
                        LogImageProcessingDebug($"DEBUG: Attempting GIF dimension extraction");
                        return ReadGifDimensions(imageData);
                    case "bmp":
                        LogImageProcessingDebug($"DEBUG: Attempting BMP dimension extraction");
                        return ReadBmpDimensions(imageData);
                    default:
                        LogImageProcessingDebug($"DEBUG: Unknown extension '{extension}', trying format detection");
                        return DetectAndReadDimensions(imageData);
                }
            }
            catch (Exception ex)
            {
                LogImageProcessingDebug($"DEBUG: Error reading image dimensions: {ex.Message}");
                return (0, 0);
            }
        }

        /// <summary>
        /// Only the first four signature bytes are checked. Width and height are the big-endian
        /// 32-bit values at offsets 16 and 20, inside the first chunk that follows the 8-byte
        /// signature and that chunk's length and type. For example, bytes 00 00 01 E0 at offsets 16
        /// to 19 give a width of 480.
        /// </summary>
        private (int Width, int Height) ReadPngDimensions(byte[] data)
        {
            LogImageProcessingDebug($"DEBUG: ReadPngDimensions - data length: {data.Length}");
            if (data.Length < 24 || 
                data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47)
            {
                LogImageProcessingDebug($"DEBUG: ReadPngDimensions - invalid PNG signature or insufficient data");
                return (0, 0);
            }

            var width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            var height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            LogImageProcessingDebug($"DEBUG: ReadPngDimensions - extracted dimensions: {width}x{height}");
            return (width, height);
        }

        private (int Width, int Height) ReadJpegDimensions(byte[] data)
        {
            LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - data length: {data.Length}");
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - invalid JPEG signature or insufficient data");
                return (0, 0);
            }

            LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - valid JPEG signature found");
            var offset = 2;
            // Walks the segments from just after the start marker, stepping over non-FF bytes one
            // at a time.
            while (offset < data.Length - 4)
            {
                if (data[offset] == 0xFF)
                {
                    var marker = data[offset + 1];
                    LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - found marker: 0x{marker:X2} at offset {offset}");
                    
                    // These are the start-of-frame markers. C4, C8 and CC are left out because
                    // they share the FF Cx form but are other segment types.
                    if ((marker >= 0xC0 && marker <= 0xC3) || 
                        (marker >= 0xC5 && marker <= 0xC7) || 
                        (marker >= 0xC9 && marker <= 0xCB) || 
                        (marker >= 0xCD && marker <= 0xCF))
                    {
                        // The frame header holds two length bytes and one precision byte, then
                        // height and width as big-endian 16-bit values at offset+5 and offset+7.
                        // For example, bytes 01 E0 02 80 there give a height of 480 and a width of
                        // 640.
                        if (offset + 9 < data.Length)
                        {
                            var height = (data[offset + 5] << 8) | data[offset + 6];
                            var width = (data[offset + 7] << 8) | data[offset + 8];
                            LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - extracted dimensions: {width}x{height} from marker 0x{marker:X2}");
                            return (width, height);
                        }
                    }
                    
                    // The length counts its own two bytes but not the marker, hence the +2. For
                    // example, an APP0 segment at offset 2 with length 16 moves the scan to offset
                    // 20.
                    var length = (data[offset + 2] << 8) | data[offset + 3];
                    LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - skipping segment of length {length}");
                    offset += length + 2;
                }
                else
                {
                    offset++;
                }
            }

            LogImageProcessingDebug($"DEBUG: ReadJpegDimensions - no valid SOF marker found");
            return (0, 0);
        }

        /// <summary>
        /// Reads the logical screen size: a little-endian 16-bit width at offset 6 and height at
        /// offset 8. For example, bytes 40 01 give 320.
        /// </summary>
        private (int Width, int Height) ReadGifDimensions(byte[] data)
        {
            if (data.Length < 10 || data[0] != 0x47 || data[1] != 0x49 || data[2] != 0x46)
            {
                return (0, 0);
            }

            var width = data[6] | (data[7] << 8);
            var height = data[8] | (data[9] << 8);
            return (width, height);
        }

        /// <summary>
        /// Width and height are signed little-endian 32-bit values at offsets 18 and 22. A negative
        /// height marks a top-down bitmap, so its absolute value is returned.
        /// </summary>
        private (int Width, int Height) ReadBmpDimensions(byte[] data)
        {
            if (data.Length < 26 || data[0] != 0x42 || data[1] != 0x4D)
            {
                return (0, 0);
            }

            var width = data[18] | (data[19] << 8) | (data[20] << 16) | (data[21] << 24);
            var height = data[22] | (data[23] << 8) | (data[24] << 16) | (data[25] << 24);
            return (width, Math.Abs(height));
        }

        /// <summary>
        /// Checks the same signatures as the per-format readers, in the order PNG, JPEG, GIF, BMP.
        /// Anything else, including TIFF and SVG data, returns (0, 0).
        /// </summary>
        private (int Width, int Height) DetectAndReadDimensions(byte[] data)
        {
            if (data.Length < 16)
            {
                return (0, 0);
            }
            
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                return ReadPngDimensions(data);
            }
            
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                return ReadJpegDimensions(data);
            }
            
            if (data[0] == 0x47 && data[1] == 0x49 && data[2] == 0x46)
            {
                return ReadGifDimensions(data);
            }
            
            if (data[0] == 0x42 && data[1] == 0x4D)
            {
                return ReadBmpDimensions(data);
            }
            
            return (0, 0);
        }

        /// <summary>
        /// Deletes the working folders, so a processor disposed without ever running still removes
        /// the folders its constructor created.
        /// </summary>
        public void Dispose()
        {
            CleanupTempFiles();
        }

        /// <summary>
        /// Runs after UnzipDocument, with every package file under TempDirectory. Changes reach the
        /// output only if they are written back to those files.
        /// </summary>
        protected abstract Task ProcessXmlFiles();
        /// <summary>
        /// Runs after ProcessXmlFiles and before packaging. Throwing here stops ProcessDocument
        /// before anything is written to the destination.
        /// </summary>
        protected abstract Task ValidateOutput();
    }
}
