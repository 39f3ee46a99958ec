/*
 * Keeps the extra Writer and Impress processing options in step with the stored app settings. The
 * constructor starts loading the stored values, and afterwards each property change handler writes
 * all of these options back through the settings service. The change handlers and the file-pick
 * commands keep header removal and header replacement from both being on, and do the same for
 * footers. A loading flag stops the handlers from saving while stored values are being copied in.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using OOFindReplace.DocumentProcessing.Services;
using Microsoft.Maui.Storage;

namespace OOFindReplace.Desktop.ViewModels
{
    public partial class AdditionalOptionsViewModel : ObservableObject
    {
        /// <summary>
        /// Both loading and saving go through this service.
        /// </summary>
        private readonly AppSettingsService _settingsService;
        // Set while the stored values are copied in, so that their change handlers save nothing.
        private bool _isLoading;

        /// <summary>Completes once the stored settings are loaded.</summary>
        public Task Loading { get; }

        [ObservableProperty]
        private bool removeWriterHeaders;

        [ObservableProperty]
        private bool removeWriterFooters;

        [ObservableProperty]
        private bool removeHighlightWriterAndImpress;

        [ObservableProperty]
        private bool removeFontColorWriterAndImpress;

        [ObservableProperty]
        private bool removeHyperlinksKeepText;

        [ObservableProperty]
        private bool replaceWriterHeaderEnable;

        [ObservableProperty]
        private string replaceHeaderSourceFile;

        [ObservableProperty]
        private bool replaceWriterFooterEnable;

        [ObservableProperty]
        private string replaceFooterSourceFile;

        public AdditionalOptionsViewModel(AppSettingsService settingsService)
        {
            _settingsService = settingsService;
            // The load is started here and not awaited. Callers can await Loading to know when the
            // properties hold the stored values.
            Loading = LoadAsync();
        }

        private async Task LoadAsync()
        {
            // This is set before the first await, so every property assignment below fires its
            // change handler while saving is off.
            _isLoading = true;
            var settings = await _settingsService.LoadAsync();
            RemoveWriterHeaders = settings.RemoveWriterHeaders;
            RemoveWriterFooters = settings.RemoveWriterFooters;
            RemoveHighlightWriterAndImpress = settings.RemoveHighlightWriterAndImpress;
            RemoveFontColorWriterAndImpress = settings.RemoveFontColorWriterAndImpress;
            RemoveHyperlinksKeepText = settings.RemoveHyperlinksKeepText;
            // The handlers still run during the load. If the stored settings have both header
            // removal and header replacement on, this assignment clears RemoveWriterHeaders, so
            // the loaded state ends with only replacement on.
            ReplaceWriterHeaderEnable = settings.ReplaceWriterHeaderEnable;
            // A null stored path becomes an empty string, so the bound text and the footer-default
            // check in SelectHeaderSource get a string.
            ReplaceHeaderSourceFile = settings.ReplaceHeaderSourceFile ?? string.Empty;
            ReplaceWriterFooterEnable = settings.ReplaceWriterFooterEnable;
            ReplaceFooterSourceFile = settings.ReplaceFooterSourceFile ?? string.Empty;
            _isLoading = false;
        }

        public async Task SaveNowAsync()
        {
            if (_isLoading)
                return;
            // The stored object is loaded fresh and only this view model's fields are overwritten,
            // so other stored settings keep their values.
            var settings = await _settingsService.LoadAsync();
            settings.RemoveWriterHeaders = RemoveWriterHeaders;
            settings.RemoveWriterFooters = RemoveWriterFooters;
            settings.RemoveHighlightWriterAndImpress = RemoveHighlightWriterAndImpress;
            settings.RemoveFontColorWriterAndImpress = RemoveFontColorWriterAndImpress;
            settings.RemoveHyperlinksKeepText = RemoveHyperlinksKeepText;
            settings.ReplaceWriterHeaderEnable = ReplaceWriterHeaderEnable;
            settings.ReplaceHeaderSourceFile = ReplaceHeaderSourceFile;
            settings.ReplaceWriterFooterEnable = ReplaceWriterFooterEnable;
            settings.ReplaceFooterSourceFile = ReplaceFooterSourceFile;
            await _settingsService.SaveAsync(settings);
        }

        [RelayCommand]
        private async Task SelectHeaderSource()
        {
            var result = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Select Writer header source file"
            });

            // The picker gives null when no file is chosen, and then nothing changes.
            if (result != null)
            {
                // Each assignment here fires its change handler, so one pick can start several
                // saves in turn.
                ReplaceHeaderSourceFile = result.FullPath;
                if (!ReplaceWriterHeaderEnable)
                {
                    ReplaceWriterHeaderEnable = true;
                }
                if (RemoveWriterHeaders)
                {
                    RemoveWriterHeaders = false;
                }
                // With no footer source set, the header file is reused. For example, picking a
                // header file when the footer path is empty fills in the same path for the footer.
                // The footer enable flag is left as it is.
                if (string.IsNullOrWhiteSpace(ReplaceFooterSourceFile))
                {
                    ReplaceFooterSourceFile = ReplaceHeaderSourceFile;
                }
            }
        }

        [RelayCommand]
        private async Task SelectFooterSource()
        {
            var result = await FilePicker.Default.PickAsync(new PickOptions
            {
                PickerTitle = "Select Writer footer source file"
            });

            if (result != null)
            {
                // Unlike the header pick, this never touches the header source path.
                ReplaceFooterSourceFile = result.FullPath;
                if (!ReplaceWriterFooterEnable)
                {
                    ReplaceWriterFooterEnable = true;
                }
                if (RemoveWriterFooters)
                {
                    RemoveWriterFooters = false;
                }
            }
        }

        /// <summary>
        /// Turning removal on turns replacement off. That handler gets false, so it does not switch
        /// removal back. Both handlers then save. The save task is not awaited.
        /// </summary>
        partial void OnRemoveWriterHeadersChanged(bool value)
        {
            if (value && ReplaceWriterHeaderEnable)
            {
                ReplaceWriterHeaderEnable = false;
            }
            SaveNowAsync();
        }

        partial void OnRemoveWriterFootersChanged(bool value)
        {
            if (value && ReplaceWriterFooterEnable)
            {
                ReplaceWriterFooterEnable = false;
            }
            SaveNowAsync();
        }

        /// <summary>
        /// These options have no conflicting partner, so a change only saves.
        /// </summary>
        partial void OnRemoveHighlightWriterAndImpressChanged(bool value) { SaveNowAsync(); }
        partial void OnRemoveFontColorWriterAndImpressChanged(bool value) { SaveNowAsync(); }
        partial void OnRemoveHyperlinksKeepTextChanged(bool value) { SaveNowAsync(); }
        /// <summary>
        /// This mirrors OnRemoveWriterHeadersChanged. Turning replacement on clears removal, so at
        /// most one of the two stays on.
        /// </summary>
        partial void OnReplaceWriterHeaderEnableChanged(bool value)
        {
            if (value && RemoveWriterHeaders)
            {
                RemoveWriterHeaders = false;
            }
            SaveNowAsync();
        }
        /// <summary>
        /// This also saves paths set by the pick commands.
        /// </summary>
        partial void OnReplaceHeaderSourceFileChanged(string value) { SaveNowAsync(); }
        /// <summary>
        /// This is the footer counterpart of OnReplaceWriterHeaderEnableChanged.
        /// </summary>
        partial void OnReplaceWriterFooterEnableChanged(bool value)
        {
            if (value && RemoveWriterFooters)
            {
                RemoveWriterFooters = false;
            }
            SaveNowAsync();
        }
        partial void OnReplaceFooterSourceFileChanged(string value) { SaveNowAsync(); }
    }
}
