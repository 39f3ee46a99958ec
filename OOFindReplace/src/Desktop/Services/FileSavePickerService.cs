using CommunityToolkit.Maui.Storage;

namespace OOFindReplace.Desktop.Services;

public interface IFileSavePickerService
{
    /// <summary>
    /// Asks where to save <paramref name="content"/> under the suggested <paramref name="fileName"/>
    /// and saves it there; returns the saved path, or null when the dialog was cancelled.
    /// </summary>
    Task<string?> SaveFileAsync(string fileName, Stream content);
}

/// <summary>
/// Opens the system save dialog through the toolkit's FileSaver.
/// </summary>
public class FileSavePickerService : IFileSavePickerService
{
    public async Task<string?> SaveFileAsync(string fileName, Stream content)
    {
        var result = await FileSaver.Default.SaveAsync(fileName, content, CancellationToken.None);
        return result.IsSuccessful ? result.FilePath : null;
    }
}
