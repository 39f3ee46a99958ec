using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Views;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

public partial class ImageFindReplacePage : ContentPage
{
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        
        var window = Application.Current?.MainPage?.Window;
        // Without a window, resizing is skipped but data still loads.
        if (window is not null)
        {
            // Save only on the first appearance, so later ones don't record the enlarged 1200x800
            // as the original size.
            if (_originalWidth == -1)
            {
                _originalWidth = window.Width;
                _originalHeight = window.Height;
            }
            
            window.Width = 1200;
            window.Height = 800;
        }

        await _viewModel.InitializeAsync();
    }
}
