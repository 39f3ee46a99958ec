// Stands in for the Windows app launcher: the start command (`dotnet run --project stubs/HeadlessHost`).
using HeadlessHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using OOFindReplace;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.Views;

Host.Install();

// The platform starts the app: SplashPage runs its startup, then swaps in AppShell with MainPage.
var app = MauiProgram.CreateMauiApp();
var window = await Host.StartAsync(app);
var page = await Host.WaitForPageAsync(window, p => p is MainPage, TimeSpan.FromSeconds(60));

var messages = app.Services.GetRequiredService<IMessagingService>();
await Host.Ui.InvokeAsync(() =>
{
    foreach (var message in messages.Messages)
        Console.WriteLine($"{message.FormattedTimestamp} {message.MessageTypeDisplay} [{message.Source}] {message.Message}");
    Console.WriteLine($"Page shown: {page?.GetType().Name ?? "none"} ({window.Page?.GetType().Name})");
});

return 0;
