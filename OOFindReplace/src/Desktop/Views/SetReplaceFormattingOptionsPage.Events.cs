using OOFindReplace.Desktop.Enums;
using OOFindReplace.Desktop.ViewModels;
#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Xaml.Data;
#endif

namespace OOFindReplace.Desktop.Views;

public partial class SetReplaceFormattingOptionsPage : ContentPage
{
    /// <summary>
    /// Handles the strikethrough checkbox checked event.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The event arguments.</param>
    private void ReplaceStrikethroughCheckBox_CheckedChanged(object? sender, CheckedChangedEventArgs e)
    {
        _viewModel?.ParameterToEdit?.ReplaceStrikeThru = e.Value ? FormattingTriState.Is : FormattingTriState.Any;
    }
}
