/*
 * Plain settings container that gathers search options, the chosen folders and files, find/replace
 * pairs, output choices and image extraction state, marked [Serializable] so it can be persisted
 * as one object.
 */
namespace OOFindReplace.Desktop.Models;

    [Serializable]
    public sealed class AppState
    {
        // Settings
        public bool SearchSubfolders { get; set; }
        public bool IsOdsChecked { get; set; }
        public bool IsOdtChecked { get; set; }
        public bool IsOdpChecked { get; set; }
        public DateTime LastSaved { get; set; }
        public bool OverwriteOriginalDocs { get; set; }
        
        // Image changes tracking
        public int ImageChangesCount { get; set; }
        
        // PDF conversion setting
        public bool ConvertToPdf { get; set; }
        
        // Selected folders and files
        public List<string> SelectedFolders { get; set; } = new();
        public List<CustomFileInfo> SelectedFiles { get; set; } = new();

        // Find/Replace state
        public List<FindReplaceParameter> FindReplaceParameters { get; set; } = new();
        public string DestinationFolderPath { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to true, while every bool above it starts false.
        /// </summary>
        public bool KeepInputSubfolders { get; set; } = true;
        
        // Image extraction state
        public ImageExtractionState ImageExtractionState { get; set; } = new();

        /// <summary>
        /// Recreates both lists, so a fresh state starts with empty, non-null collections.
        /// </summary>
        public AppState()
        {
            SelectedFolders = new();
            SelectedFiles = new();
        }
    }
