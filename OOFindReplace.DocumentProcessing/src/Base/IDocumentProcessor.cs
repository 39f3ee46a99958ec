using System.Threading.Tasks;
using OOFindReplace.DocumentProcessing.Models;

namespace OOFindReplace.DocumentProcessing.Base
{
    /// <summary>
    /// Base interface for all document processors
    /// </summary>
    public interface IDocumentProcessor : IDisposable
    {
        /// <summary>
        /// Processes a document and performs search/replace operations
        /// </summary>
        Task ProcessDocument();
        
        /// <summary>
        /// Extracts images from a document for editing
        /// </summary>
        Task<List<ExtractedImage>> ExtractImages();
        
        /// <summary>
        /// Gets the number of changes made during processing
        /// </summary>
        int ChangesMade { get; }
        
        /// <summary>
        /// Gets any error messages that occurred during processing
        /// </summary>
        string[] GetProcessingErrors();
    }

    /// <summary>
    /// Interface for image processing operations
    /// </summary>
    public interface IImageProcessor : IDisposable
    {
        /// <summary>
        /// Applies image operations (replacements, removals) to a document
        /// </summary>
        Task ProcessImageOperations(List<ImageInfo> imageOperations);
        
        /// <summary>
        /// Gets any error messages that occurred during image processing
        /// </summary>
        string[] GetProcessingErrors();
        
        /// <summary>
        /// Gets the number of images processed
        /// </summary>
        int ImagesProcessed { get; }
    }
}
