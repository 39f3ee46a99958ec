/*
 * Drives the licence activation and support pages on the host's UI thread as a user would. Each
 * test builds the page under a freshly created App, types into its named entries and clicks its
 * named buttons. It then polls until the page has settled on a status message. Every read or write
 * of a control goes through Host.Ui.InvokeAsync, so the pages are only touched on the UI thread.
 */
using HeadlessHost;
using Microsoft.Extensions.DependencyInjection;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using OOFindReplace.Services;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>
/// The licence and support pages, filled in and clicked as a user would, against the stand-in
/// licence server. They share the activation flag with the services' tests.
/// </summary>
[Collection("App services")]
public class ActivationSupportPagesTests
{
    /// <summary>
    /// Install does nothing after its first call, so every test instance can call it to make sure
    /// the UI thread and platform services exist before any page is created.
    /// </summary>
    public ActivationSupportPagesTests() => Host.Install();

    /// <summary>Creates the page on the UI thread, under the app whose resources it styles from.</summary>
    private static Task<T> Open<T>(Func<T> page) => Host.Ui.InvokeAsync(() =>
    {
        var services = new ServiceCollection().AddTransient<SplashPage>().AddTransient<SplashViewModel>();
        _ = new App(services.BuildServiceProvider());
        return page();
    });

    private static Task Click(Page page, string button) =>
        Host.Ui.InvokeAsync(() => ((IButtonController)page.FindByName<Button>(button)).SendClicked());

    /// <summary>
    /// Polls up to 100 times with 50 ms pauses (about five seconds plus the UI round trips) until
    /// the status label is visible and the loading indicator has stopped. A status set while work
    /// is still running is therefore not taken as the result.
    /// </summary>
    private static async Task<string> ShownStatus(Page page)
    {
        for (var i = 0; i < 100; i++)
        {
            var status = await Host.Ui.InvokeAsync(() => page.FindByName<Label>("StatusLabel"));
            if (await Host.Ui.InvokeAsync(() => status.IsVisible && !page.FindByName<ActivityIndicator>("LoadingIndicator").IsRunning))
                return status.Text;
            await Task.Delay(50);
        }
        throw new TimeoutException("The page showed no status.");
    }

    [Fact]
    public async Task ActivationFromThePageIsRefusedWithTheServersMessage()
    {
        var page = await Open(() => new ActivationPage(new LicenseClientService()));
        await Host.Ui.InvokeAsync(() =>
        {
            page.FindByName<Entry>("KeyEntry").Text = "ABCD-EFGH-IJKL";
            page.FindByName<Entry>("EmailEntry").Text = "user@example.org";
            page.FindByName<Entry>("ConfirmEmailEntry").Text = "other@example.org";
        });

        await Click(page, "ActivateButton");
        Assert.Equal("Email addresses do not match. Please check and try again.", await ShownStatus(page));

        await Host.Ui.InvokeAsync(() => page.FindByName<Entry>("ConfirmEmailEntry").Text = "user@example.org");
        // With matching addresses the request goes out: the status must report the server
        // unreachable, activation must stay off and the button must be enabled again for another
        // try.
        await Click(page, "ActivateButton");
        Assert.Contains("could not be reached", await ShownStatus(page));
        Assert.False(ActivationState.IsActivated);
        Assert.True(await Host.Ui.InvokeAsync(() => page.FindByName<Button>("ActivateButton").IsEnabled));
    }

    [Fact]
    public async Task SupportTicketThatCannotBeSentSaysSoAndKeepsTheMessage()
    {
        var page = await Open(() => new SupportPage(new LicenseClientService()));
        await Host.Ui.InvokeAsync(() =>
        {
            page.FindByName<Entry>("EmailEntry").Text = "user@example.org";
            page.FindByName<Editor>("MessageEditor").Text = "The PDF is empty.";
        });

        await Click(page, "SubmitButton");

        Assert.StartsWith("Failed to send support request.", await ShownStatus(page));
        Assert.Equal("The PDF is empty.", await Host.Ui.InvokeAsync(() => page.FindByName<Editor>("MessageEditor").Text));
    }
}
