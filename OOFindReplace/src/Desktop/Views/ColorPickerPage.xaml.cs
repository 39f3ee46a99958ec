using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

/// <summary>
/// Modal colour dialog; the opener calls Prepare on its view model (the BindingContext) first.
/// </summary>
public partial class ColorPickerPage : ContentPage
{
    public ColorPickerPage(ColorPickerViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
