/*
 * Caches the outcome of the last image extraction: the images found, which files were processed
 * and each one's last write time. NeedsReExtraction compares a new file list against that record,
 * UpdateState stores a finished run, and ClearCache drops it so the next check asks for extraction
 * again.
 */
namespace OOFindReplace.Desktop.Models;

public class ImageExtractionState
{
    public List<ImageInfo> ExtractedImages { get; set; } = new();
    public List<string> LastProcessedFiles { get; set; } = new();
    public Dictionary<string, DateTime> FileModificationTimes { get; set; } = new();
    public string ExtractionSummary { get; set; } = "";
    public DateTime LastExtractionTime { get; set; }
    public bool IsExtractionComplete { get; set; }

    public bool NeedsReExtraction(List<string> currentFiles)
    {
        // Any state not completed through UpdateState forces extraction.
        if (!IsExtractionComplete)
            return true;

        // Check if file count changed
        if (currentFiles.Count != LastProcessedFiles.Count)
            return true;

        // Check if any files are new or modified
        foreach (var file in currentFiles)
        {
            // List order is ignored; e.g. the same two files in swapped order count as unchanged.
            // Files missing from disk are skipped, so a deleted file alone does not trigger
            // extraction.
            if (!LastProcessedFiles.Contains(file))
                return true;

            if (File.Exists(file))
            {
                var lastModified = File.GetLastWriteTime(file);
                if (!FileModificationTimes.ContainsKey(file) || FileModificationTimes[file] != lastModified)
                    return true;
            }
        }

        return false;
    }

    public void UpdateState(List<string> processedFiles, List<ImageInfo> images)
    {
        // Copies the caller's lists so later edits to them leave the cache untouched.
        LastProcessedFiles = new List<string>(processedFiles);
        ExtractedImages = new List<ImageInfo>(images);
        LastExtractionTime = DateTime.Now;
        IsExtractionComplete = true;

        // Update file modification times
        FileModificationTimes.Clear();
        foreach (var file in processedFiles)
        {
            if (File.Exists(file))
            {
                FileModificationTimes[file] = File.GetLastWriteTime(file);
            }
        }

        ExtractionSummary = $"Extracted {images.Count} images from {processedFiles.Count} documents";
    }

    public void ClearCache()
    {
        ExtractedImages.Clear();
        LastProcessedFiles.Clear();
        FileModificationTimes.Clear();
        IsExtractionComplete = false;
        ExtractionSummary = "";
        LastExtractionTime = DateTime.MinValue;
    }
}
