// Stands in for CommunityToolkit.Maui.Storage's folder picker. The OS dialog is the host's part:
// a host sets its implementation with SetDefault; without one (no platform) every pick answers as Cancel.
namespace CommunityToolkit.Maui.Storage;

public record Folder(string Path, string Name);

public record FolderPickerResult(Folder? Folder, Exception? Exception)
{
    public bool IsSuccessful => Exception is null && Folder is not null;
}

public interface IFolderPicker
{
    Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default);
}

public static class FolderPicker
{
    static IFolderPicker? defaultImplementation;

    public static IFolderPicker Default => defaultImplementation ??= new CancelledFolderPicker();

    public static void SetDefault(IFolderPicker implementation) => defaultImplementation = implementation;

    sealed class CancelledFolderPicker : IFolderPicker
    {
        public Task<FolderPickerResult> PickAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new FolderPickerResult(null, new OperationCanceledException("Folder was not selected")));
    }
}
