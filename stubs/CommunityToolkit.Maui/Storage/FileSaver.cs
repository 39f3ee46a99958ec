// Stands in for CommunityToolkit.Maui.Storage's file saver. The OS dialog is the host's part:
// a host sets its implementation with SetDefault; without one (no platform) every save answers as Cancel.
namespace CommunityToolkit.Maui.Storage;

public record FileSaverResult(string? FilePath, Exception? Exception)
{
    public bool IsSuccessful => Exception is null && FilePath is not null;
}

public interface IFileSaver
{
    Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
}

public static class FileSaver
{
    static IFileSaver? defaultImplementation;

    public static IFileSaver Default => defaultImplementation ??= new CancelledFileSaver();

    public static void SetDefault(IFileSaver implementation) => defaultImplementation = implementation;

    sealed class CancelledFileSaver : IFileSaver
    {
        public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default) =>
            Task.FromResult(new FileSaverResult(null, new OperationCanceledException("File was not saved")));
    }
}
