/*
 * Shows every document path of a tapped image in an alert, with a blank line between paths.
 */
using Microsoft.Maui.Storage;

using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

public partial class ImageFindReplacePage : ContentPage
{
    internal void OnDocumentNamesClicked(object? sender, TappedEventArgs e)
    {
        // Taps on labels not bound to an image, or while the page lacks its view model, are
        // ignored.
        if (sender is not Label { BindingContext: ImageInfo imageInfo } || BindingContext is not ImageFindReplaceViewModel)
            return;

        var documentNames = string.Join("\n", imageInfo.DocumentPaths);
        if (string.IsNullOrEmpty(documentNames))
            return;

        var lines = documentNames.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        // Paths joined then split drop empty entries, so "a\n\nb" becomes "a" and "b" and shows as
        // "a\n\nb".
        var message = lines.Length <= 1
            ? documentNames
            : string.Join("\n\n", lines);

        // If no window or page exists, no alert appears.
        Application.Current?.Windows.FirstOrDefault()?.Page?.DisplayAlert("Full Document Names", message, "OK");
    }
}
