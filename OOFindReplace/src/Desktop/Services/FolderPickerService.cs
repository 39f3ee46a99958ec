using CommunityToolkit.Maui.Storage;

namespace OOFindReplace.Desktop.Services;

public interface IFolderPickerService
{
    /// <summary>
    /// The folder the user picked, or null when the dialog was cancelled.
    /// </summary>
    Task<string?> PickFolderAsync();
}

/// <summary>
/// Opens the system folder dialog through the toolkit's FolderPicker.
/// </summary>
public class FolderPickerService : IFolderPickerService
{
    public async Task<string?> PickFolderAsync()
    {
        var result = await FolderPicker.Default.PickAsync(CancellationToken.None);
        return result.IsSuccessful ? result.Folder?.Path : null;
    }
}
