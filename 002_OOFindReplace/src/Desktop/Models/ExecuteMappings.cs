namespace OOFindReplace.Desktop.Models;

// Interim: the images' library form, until the image pages issue brings its own.
public static class ExecuteMappings
{
    public static DocumentProcessing.Models.ImageInfo ToLibraryImageInfo(this ImageInfo i) => new()
    {
        Id = i.Id, FileName = i.FileName, Extension = i.Extension, OriginalImageData = i.OriginalImageData,
        Width = i.Width, Height = i.Height, OperationType = i.OperationType, ReplacementImageData = i.ReplacementImageData,
        ReplacementText = i.ReplacementText, DocumentPaths = i.DocumentPaths, ReplacementMode = i.ReplacementMode,
        ScalePercentage = i.ScalePercentage, RemoveCropping = i.RemoveCropping, IsFillMode = i.IsFillMode,
    };
}
