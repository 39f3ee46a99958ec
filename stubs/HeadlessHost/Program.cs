// Stands in for the Windows app launcher: the start command (`dotnet run --project stubs/HeadlessHost`).
using HeadlessHost;

Host.Install();

// The app's start comes with the main page: MauiProgram.CreateMauiApp(), then Host.StartAsync(app)
// (SplashPage, then AppShell with MainPage; waited for, bounded), then print the messages of
// IMessagingService and the page shown.

return 0;
