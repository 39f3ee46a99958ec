// Stands in for the Windows platform that hosts the app (WinUI's app host): the UI thread and its
// dispatcher, the animation manager, the application and window handlers, the Essentials services,
// the OS dialogs and the alerts and prompts the pages show. No window is drawn. The start program
// and the tests call it.
using System.Reflection;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace HeadlessHost;

public static class Host
{
    private static readonly object Gate = new();
    private static bool _installed;

    /// <summary>The UI thread; run work that touches pages through <c>Host.Ui.InvokeAsync</c>.</summary>
    public static UiDispatcher Ui { get; private set; } = null!;

    public static IAnimationManager Animations { get; private set; } = null!;

    /// <summary>Where Preferences, SecureStorage and FileSystem keep their files: $OOFR_DATA, else ~/.oofindreplace.</summary>
    public static string DataFolder { get; private set; } = "";

    /// <summary>Answers for the next file, folder and save dialogs, alerts and prompts.</summary>
    public static DialogAnswers Dialogs { get; } = new();

    /// <summary>The addresses the app asked to open (web pages, mail, files).</summary>
    public static RecordingLauncher Launcher { get; } = new();

    /// <summary>Sets up the platform stand-ins once per process; later calls do nothing.</summary>
    public static void Install()
    {
        lock (Gate)
        {
            if (_installed) return;

            var data = Environment.GetEnvironmentVariable("OOFR_DATA");
            DataFolder = Directory.CreateDirectory(string.IsNullOrEmpty(data)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".oofindreplace")
                : data).FullName;

            Ui = new UiDispatcher();
            DispatcherProvider.SetCurrent(Ui);
            Animations = new AnimationManager(new UiTicker(Ui));
            SetMainThread(Ui);

            SetInternal(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(DataFolder, "preferences.json")));
            SetInternal(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(DataFolder, "securestorage.json")));
            SetInternal(typeof(FileSystem), "SetCurrent", new FolderFileSystem(DataFolder));
            SetInternal(typeof(AppInfo), "SetCurrent", new AssemblyAppInfo());
            SetInternal(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
            SetInternal(typeof(Clipboard), "SetDefault", new MemoryClipboard());
            SetInternal(typeof(Microsoft.Maui.ApplicationModel.Launcher), "SetDefault", Launcher);
            SetInternal(typeof(FilePicker), "SetDefault", new QueuedFilePicker(Dialogs));
            CommunityToolkit.Maui.Storage.FolderPicker.SetDefault(new QueuedFolderPicker(Dialogs));
            CommunityToolkit.Maui.Storage.FileSaver.SetDefault(new QueuedFileSaver(Dialogs));

            _installed = true;
        }
    }

    /// <summary>
    /// Starts a built app as the platform does: on the UI thread, creates its Application with a
    /// handler over the app's services, asks it for its window and opens that window.
    /// </summary>
    public static Task<Window> StartAsync(MauiApp app) => StartAsync(app.Services);

    public static Task<Window> StartAsync(IServiceProvider services)
    {
        Install();
        return Ui.InvokeAsync(() =>
        {
            var context = new MauiContext(new HostServices(services));
            var application = services.GetRequiredService<IApplication>();
            application.Handler = WithContext(new HeadlessApplicationHandler(), context);
            ((Application)application).PageAppearing += (_, page) => Appeared(page);

            var window = application.CreateWindow(new ActivationState(context));
            window.Handler = WithContext(new HeadlessWindowHandler(), context);
            TakeAlerts((Window)window);
            window.Created();
            window.Activated();
            return (Window)window;
        });
    }

    /// <summary>
    /// Waits (bounded) until the page the window shows, inside its shell if it has one, passes the
    /// test; that page, or null when the time ran out.
    /// </summary>
    public static async Task<Page?> WaitForPageAsync(Window window, Func<Page, bool> test, TimeSpan timeout)
    {
        var until = DateTime.UtcNow + timeout;
        while (true)
        {
            var page = await Ui.InvokeAsync(() => window.Page is Shell shell ? Shown(shell) : window.Page);
            if (page != null && test(page))
                return page;
            if (DateTime.UtcNow > until)
                return null;
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// The shell's current page; the platform's shell view creates it when it shows the shell's
    /// current item, as this does.
    /// </summary>
    private static Page? Shown(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        return shell.CurrentPage;
    }

    private static IElementHandler WithContext(IElementHandler handler, IMauiContext context)
    {
        handler.SetMauiContext(context);
        return handler;
    }

    private static readonly PropertyInfo PlatformEnabled =
        typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
    private static readonly PropertyInfo AlertManager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>A page shown is platform-enabled, as its platform view makes it; its window takes its alerts.</summary>
    private static void Appeared(Page page)
    {
        PlatformEnabled.SetValue(page, true);
        TakeAlerts(page.Window);
    }

    /// <summary>The window takes its pages' alerts once it has its handler, and again whenever its page changed.</summary>
    private static void TakeAlerts(Window? window)
    {
        if (window != null && AlertManager.GetValue(window) is { } alerts && alerts.GetType().GetProperty("Subscription")!.GetValue(alerts) == null)
            alerts.GetType().GetMethod("Subscribe", Type.EmptyTypes)!.Invoke(alerts, null);
    }

    // MainThread keeps its implementation in an internal field, set by the platform code.
    private static void SetMainThread(UiDispatcher ui)
    {
        var type = typeof(MainThread).GetNestedType("MainThreadImplementation", BindingFlags.NonPublic)!;
        var implementation = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
            [new Func<bool>(() => !ui.IsDispatchRequired), new Action<Action>(action => ui.Dispatch(action))], null);
        typeof(MainThread).GetField("s_mainThreadImplementation", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, implementation);
    }

    // Essentials keeps its SetDefault/SetCurrent for the platform code.
    private static void SetInternal(Type holder, string method, object implementation) =>
        holder.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!
            .Invoke(null, [implementation]);

    /// <summary>
    /// The app's services, with the platform's own UI dispatcher, animation manager and the window's
    /// alert and prompt dialogs (the keys under which MAUI's windows look them up).
    /// </summary>
    private sealed class HostServices(IServiceProvider services) : IKeyedServiceProvider
    {
        private readonly Func<Page, AlertArguments, Task<bool>> _alert = Dialogs.AnswerAlert;
        private readonly Func<Page, PromptArguments, Task<string>> _prompt = Dialogs.AnswerPrompt;

        public object? GetService(Type serviceType) =>
            serviceType == typeof(IDispatcher) ? Ui
            : serviceType == typeof(IAnimationManager) ? Animations
            : services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert" && serviceType == _alert.GetType() ? _alert
            : serviceKey as string == "Microsoft.Maui.Controls.DisplayPrompt" && serviceType == _prompt.GetType() ? _prompt
            : (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service for type '{serviceType}' has been registered.");
    }
}

/// <summary>The application's handler; its platform element is a plain object, as no native app exists.</summary>
public sealed class HeadlessApplicationHandler : ApplicationHandler
{
    protected override object CreatePlatformElement() => new();
}

/// <summary>The window's handler; its platform element is a plain object, as no window is drawn.</summary>
public sealed class HeadlessWindowHandler : WindowHandler
{
    protected override object CreatePlatformElement() => new();
}
