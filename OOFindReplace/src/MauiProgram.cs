using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
#if WINDOWS
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;
using WinRT.Interop;
#endif
using OOFindReplace.DocumentProcessing.Factory;
using OOFindReplace.DocumentProcessing.Services;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using OOFindReplace.Services;

namespace OOFindReplace;

/// <summary>
/// Builds the app, registers its services, pages and view models, and sets the initial window size
/// and position on Windows.
/// </summary>
public static class MauiProgram
{
#if WINDOWS
    private const int DefaultWindowWidth = 1200;
    private const int DefaultWindowHeight = 800;

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(nint hwnd);
#endif

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            })
            .ConfigureWindowSize();

        // Register services
        builder.Services.AddSingleton<ILicenseClientService, LicenseClientService>();
        builder.Services.AddSingleton<ITrialService, TrialService>();
        // The services are registered as singletons so every page and view model shares one
        // instance for the whole run.
        builder.Services.AddSingleton<AppStateService>();
        // The shared default messenger is registered as well, so injected and static users post to
        // the same channel.
        builder.Services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
        builder.Services.AddSingleton<IFolderPickerService, FolderPickerService>();
        builder.Services.AddSingleton<IFileSavePickerService, FileSavePickerService>();
        builder.Services.AddSingleton<ILoggingService, LoggingService>();
        builder.Services.AddSingleton<IMessagingService, MessagingService>();
        builder.Services.AddSingleton<DocumentProcessorFactory>();
        builder.Services.AddSingleton<ImageProcessorFactory>();
        builder.Services.AddSingleton<IWatermarkService, WatermarkService>();
        builder.Services.AddSingleton<OdfWatermarkService>();
        builder.Services.AddSingleton<AppSettingsService>();

        // Register pages
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<LoadingPage>();
        builder.Services.AddTransient<SplashPage>();
        builder.Services.AddTransient<ActivationPage>();
        builder.Services.AddTransient<ReviewFilesPage>();
        builder.Services.AddTransient<ParameterEntryPage>();
        builder.Services.AddTransient<SetFindFormattingOptionsPage>();
        builder.Services.AddTransient<ColorPickerPage>();
        builder.Services.AddTransient<SetReplaceFormattingOptionsPage>();
        builder.Services.AddTransient<ImageFindReplacePage>();
        builder.Services.AddTransient<ImageDetailPage>();
        builder.Services.AddTransient<ImageReplacementOptionsPage>();
        builder.Services.AddTransient<OptionsPage>();
        builder.Services.AddTransient<SupportPage>();
        builder.Services.AddTransient<AdditionalOptionsPage>();

        // Register view models
        builder.Services.AddTransient<SplashViewModel>();
        builder.Services.AddTransient<ParameterEntryViewModel>();
        builder.Services.AddTransient<SetFindFormattingOptionsViewModel>();
        builder.Services.AddTransient<ColorPickerViewModel>();
        builder.Services.AddTransient<SetReplaceFormattingOptionsViewModel>();
        builder.Services.AddTransient<ImageFindReplaceViewModel>();
        builder.Services.AddTransient<ImageDetailViewModel>();
        builder.Services.AddTransient<ImageReplacementOptionsViewModel>();
        builder.Services.AddTransient<AdditionalOptionsViewModel>();
        // MainViewModel is a singleton so its state lasts across navigations, unlike the transient
        // view models.
        builder.Services.AddSingleton<MainViewModel>();

        // Shell routes are registered here so these pages can be reached by name through
        // navigation.
        Routing.RegisterRoute(nameof(ParameterEntryPage), typeof(ParameterEntryPage));
        Routing.RegisterRoute(nameof(ReviewFilesPage), typeof(ReviewFilesPage));
        Routing.RegisterRoute(nameof(ActivationPage), typeof(ActivationPage));
        Routing.RegisterRoute(nameof(SetFindFormattingOptionsPage), typeof(SetFindFormattingOptionsPage));
        Routing.RegisterRoute(nameof(ImageDetailPage), typeof(ImageDetailPage));
        Routing.RegisterRoute(nameof(ImageReplacementOptionsPage), typeof(ImageReplacementOptionsPage));

        return builder.Build();
    }

    /// <summary>
    /// Configures the initial window size to be proportional to the display's DPI.
    /// </summary>
    private static MauiAppBuilder ConfigureWindowSize(this MauiAppBuilder builder)
    {
#if WINDOWS
        builder.ConfigureLifecycleEvents(events =>
        {
            events.AddWindows(windowsLifecycleBuilder =>
            {
                windowsLifecycleBuilder.OnWindowCreated(window =>
                {
                    var nativeWindow = window as Microsoft.UI.Xaml.Window;
                    // Only a WinUI window has a native handle to size, so any other window type is
                    // left as created.
                    if (nativeWindow == null) return;

                    var windowHandle = WindowNative.GetWindowHandle(nativeWindow);
                    var windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);
                    var appWindow = AppWindow.GetFromWindowId(windowId);

                    // The size and position are left to the platform defaults when no AppWindow is
                    // found for the handle.
                    if (appWindow != null)
                    {
                        // Get the DPI scale factor for the window
                        double dpi = GetDpiForWindow(windowHandle);
                        // GetDpiForWindow reports the window's monitor DPI, so 144 DPI gives a
                        // factor of 1.5 and a 1200x800 default becomes 1800x1200 physical pixels.
                        double scaleFactor = dpi / 96.0; // 96 DPI is the baseline

                        // Apply DPI scaling to window dimensions
                        int width = (int)(DefaultWindowWidth * scaleFactor);
                        int height = (int)(DefaultWindowHeight * scaleFactor);

                        appWindow.Resize(new SizeInt32(width, height));

                        // Center the window on the display
                        var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Nearest);
                        if (displayArea != null)
                        {
                            // Centring uses the scaled size and the work area, which leaves out
                            // the taskbar. If the window is larger than the work area the offset
                            // is negative and the window starts above or left of the work area's
                            // origin.
                            var centerX = displayArea.WorkArea.X + (displayArea.WorkArea.Width - width) / 2;
                            var centerY = displayArea.WorkArea.Y + (displayArea.WorkArea.Height - height) / 2;
                            appWindow.Move(new PointInt32(centerX, centerY));
                        }
                    }
                });
            });
        });
#endif

        return builder;
    }
}
