namespace OOFindReplace.DocumentProcessing.Models
{
    /// <summary>
    /// The payload processors report through IProgress while they work.
    /// </summary>
    public class ProcessingProgress
    {
        public string CurrentFile { get; set; } = string.Empty;
        public string Status { get; set; } = string.Empty;
        public int ChangesMade { get; set; }
        public int PercentComplete { get; set; }
    }
}
