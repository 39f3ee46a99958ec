/*
 * Describes one file picked for processing: its path parts, size, modification time, extension and
 * the folder it was found under, plus a selection flag. Every public property carries
 * [JsonInclude] for System.Text.Json. Only IsSelected raises PropertyChanged, so a bound view
 * refreshes only when the selection toggles.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace OOFindReplace.Desktop.Models;

    public class CustomFileInfo : INotifyPropertyChanged
    {
        // Base file properties for serialization
        [JsonInclude]
        public string FullPath { get; set; } = string.Empty;
        [JsonInclude]
        public string FileName { get; set; } = string.Empty;
        [JsonInclude]
        public string DirectoryPath { get; set; } = string.Empty;
        [JsonInclude]
        public long Size { get; set; }
        [JsonInclude]
        public DateTime LastModified { get; set; }
        [JsonInclude]
        public string Extension { get; set; } = string.Empty;
        [JsonInclude]
        public string SourceFolderPath { get; set; } = string.Empty;
        
        // Selection state for persistence
        private bool _isSelected = true;
        [JsonInclude]
        public bool IsSelected 
        { 
            get => _isSelected;
            set 
            {
                // Skipping equal values keeps repeated sets from firing redundant change events.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // A null name becomes an empty string, which listeners read as all properties having
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName ?? string.Empty));
        }
    }
