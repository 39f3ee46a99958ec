using System.Drawing;



using System.Collections.Concurrent;


#if WINDOWS
using WinRT;
#endif

using ICSharpCode.SharpZipLib.Zip;

using ExisOne.Client;


using System.ComponentModel;




using System.Net.Http;

using System;

#if WINDOWS
using WinRT.OOFindReplaceVtableClasses;
#endif

using System.Xml.XPath;






using Microsoft.Maui.Controls.Compatibility;


using System.IO.Compression;


using System.Drawing.Text;

using Microsoft.Maui.Graphics;

using Microsoft.Maui;

using CommunityToolkit.Mvvm.ComponentModel;


#if WINDOWS
using WinRT.Interop;
#endif

using CommunityToolkit.Maui.Core.Extensions;

using System.Diagnostics;

using Microsoft.Maui.Controls.Shapes;

using Microsoft.Maui.Graphics.Text;


using Microsoft.Maui.Controls.Xaml;

using OOFindReplace.Desktop.Converters;

using Microsoft.Win32;


using CommunityToolkit.Maui;

using Microsoft.Extensions.DependencyInjection;

using Microsoft.Maui.ApplicationModel;

using Microsoft.Maui.Controls;

using Microsoft.Maui.Devices;

using Microsoft.Maui.Dispatching;

using Microsoft.Maui.Graphics.Platform;

#if WINDOWS
using Microsoft.UI;
#endif

#if WINDOWS
using Microsoft.UI.Windowing;
#endif

using OOFindReplace.Desktop.Services;

using OOFindReplace.Desktop.ViewModels;

using OOFindReplace.Desktop.Views;

using Application = Microsoft.Maui.Controls.Application;

using Colors = Microsoft.Maui.Graphics.Colors;


using Color = Microsoft.Maui.Graphics.Color;

using Debugger = System.Diagnostics.Debugger;

using Font = Microsoft.Maui.Font;

using GraphicsColor = Microsoft.Maui.Graphics.Color;

using Size = Microsoft.Maui.Graphics.Size;

using Point = Microsoft.Maui.Graphics.Point;

using Rect = Microsoft.Maui.Graphics.Rect;

namespace OOFindReplace.Desktop.Views;

#if WINDOWS
[WinRTExposedType(typeof(OOFindReplace_AppShellWinRTTypeDetails))]
#endif
[XamlFilePath("src\\OOFindReplace.Desktop\\Views\\SetFindFormattingOptionsPage.xaml")]
#if WINDOWS
[WinRTRuntimeClassName("Microsoft.UI.Xaml.Data.INotifyPropertyChanged")]
#endif
public partial class SetFindFormattingOptionsPage : ContentPage
{
    private readonly SetFindFormattingOptionsViewModel _viewModel;
    // Built and assigned by InitializeComponent in SetFindFormattingOptionsPage.View.cs.
    private Picker StylePicker;

    /// <summary>
    /// The view model is injected and also used as the binding context, so bindings and code-behind
    /// share one instance.
    /// </summary>
    public SetFindFormattingOptionsPage(SetFindFormattingOptionsViewModel viewModel)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = _viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Queued to run on the main thread after OnAppearing returns, so the picker is set after
        // the current layout pass, not during it.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Nothing is reset when there is no parameter to edit; the picker then keeps whatever
            // its bindings produced.
            if (_viewModel?.ParameterToEdit != null && StylePicker != null)
            {
                // Re-set ItemsSource and SelectedItem now that the
                // binding chain has settled post-layout.
                StylePicker.ItemsSource = _viewModel.CommonStyleNames;
                // The selection is set after ItemsSource, because replacing ItemsSource can clear
                // or reset the selection. If ActualFindStyleName is not one of CommonStyleNames,
                // the picker may show no selection.
                StylePicker.SelectedItem = _viewModel.ParameterToEdit.ActualFindStyleName;
            }
        });
    }

    /// <summary>
    /// Being async void, any exception escaping here could bring down the app, so failures to open
    /// help are swallowed.
    /// </summary>
    private async void OnHelpClicked(object sender, EventArgs e)
    {
        try
        {
            var helpPage = new SetFindFormattingHelpPage();
            // Shown modally, so the user must dismiss help before going back to this page. A new
            // help page is built on every click.
            await Navigation.PushModalAsync(helpPage);
        }
        catch (Exception)
        {
        }
    }
}
