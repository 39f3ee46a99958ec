/*
 * Tests the messaging, saved-state, license, trial and watermark services directly on top of the
 * headless host, with each test creating its own service objects. The saved-state test saves with
 * one service instance and loads with a new one, so the values must come back from storage. The
 * trial test writes the first-install preference under the service's own private key, read by
 * reflection, and removes it in a finally block so that later tests start with no install date.
 */
using System.Drawing;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using System.Reflection;
using HeadlessHost;
using Microsoft.Maui.Storage;
using OOFindReplace.Desktop.Enums;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Services;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>
/// The app's services under the headless platform stand-ins. They share the activation flag and the
/// stored preferences, so they run one after another.
/// </summary>
[Collection("App services")]
public class AppServicesTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the host is installed again before every
    /// test.
    /// </summary>
    public AppServicesTests() => Host.Install();

    [Fact]
    public async Task MessagesFromAnyThreadReachTheUiThreadWithCountsAndClickTargets()
    {
        var messages = new MessagingService();
        var raisedOnUiThread = new List<bool>();
        // No dispatch is required only when the handler already runs on the UI thread, so every
        // true entry marks one event that was raised there.
        messages.MessageAdded += (_, _) => raisedOnUiThread.Add(!Host.Ui.IsDispatchRequired);
        var cleared = false;
        messages.MessagesCleared += (_, _) => cleared = true;

        // The five adds run on pool threads at the same time. The clickable info counts as info
        // and the clickable error as an error, which gives the expected 2 info, 1 warning and 2
        // errors.
        await Task.WhenAll(
            Task.Run(() => messages.AddInfo("started", "App")),
            Task.Run(() => messages.AddWarning("log empty", "Diagnostics")),
            Task.Run(() => messages.AddError("no server", "License")),
            Task.Run(() => messages.AddClickableInfo("update", "Update", "https://updates.example/")),
            Task.Run(() => messages.AddClickableError("upgrade", "Update", "https://updates.example/")));
        // Awaiting an empty call on the UI thread lets the events queued by the adds run before
        // the counts and the handler's list are read.
        await Host.Ui.InvokeAsync(() => { });

        Assert.Equal((2, 1, 2), (messages.InfoCount, messages.WarningCount, messages.ErrorCount));
        // All five events must arrive on the UI thread, even though none of the adds ran there.
        Assert.Equal(5, raisedOnUiThread.Count(onUi => onUi));
        Assert.Equal(["update", "upgrade"], messages.Messages.Where(m => m.IsClickable).Select(m => m.Message).Order());
        Assert.All(messages.Messages.Where(m => m.IsClickable), m => Assert.Equal("https://updates.example/", m.ClickUrl));

        messages.ClearMessages();
        // Flushes the UI thread again so that MessagesCleared has fired before the flag is
        // checked.
        await Host.Ui.InvokeAsync(() => { });
        Assert.True(cleared);
        Assert.Empty(messages.Messages);
        Assert.Equal((0, 0, 0), (messages.InfoCount, messages.WarningCount, messages.ErrorCount));
    }

    [Fact]
    public async Task StateSavedInOneRunIsLoadedInTheNext()
    {
        // A non-default tri-state and a colour with an alpha channel check that enums and colours
        // survive the round trip, not only strings and flags.
        var parameter = new FindReplaceParameter { TextToFind = "alpha", TextToReplace = "beta", FindBold = FormattingTriState.IsNot };
        parameter.ActualFindFontColor = Microsoft.Maui.Graphics.Color.FromArgb("#FF336699");
        var state = new AppState { IsOdtChecked = true, KeepInputSubfolders = false, DestinationFolderPath = "/tmp/out" };
        state.SelectedFolders.Add("/tmp/in");
        state.FindReplaceParameters.Add(parameter);
        await new AppStateService().SaveStateAsync(state);

        var loaded = await new AppStateService().LoadStateAsync();

        Assert.NotNull(loaded);
        Assert.True(loaded.IsOdtChecked);
        Assert.False(loaded.KeepInputSubfolders);
        Assert.Equal(("/tmp/out", "/tmp/in"), (loaded.DestinationFolderPath, loaded.SelectedFolders.Single()));
        var p = loaded.FindReplaceParameters.Single();
        Assert.Equal(("alpha", "beta", FormattingTriState.IsNot), (p.TextToFind, p.TextToReplace, p.FindBold));
        // Including alpha in the hex string compares all four channels of the saved colour.
        Assert.Equal("#FF336699", p.ActualFindFontColor.ToArgbHex(includeAlpha: true));
    }

    [Fact]
    public async Task ActivationAgainstTheStandInServerFailsAndTheAppStaysInTrial()
    {
        var license = new LicenseClientService();

        var online = await license.ActivateLicenseAsync("ABCD-EFGH-IJKL", "user@example.org");
        // According to the assertions, the short key fails because the server is unreachable,
        // while the 81-character code takes the offline path and is rejected as an invalid offline
        // code.
        var offline = await license.ActivateLicenseAsync(new string('A', 40) + "-" + new string('B', 40), "user@example.org");

        Assert.False(online.IsSuccess);
        Assert.Contains("could not be reached", online.ErrorMessage);
        Assert.False(offline.IsSuccess);
        Assert.Equal("Invalid offline license code.", offline.ErrorMessage);
        // After both failures, nothing may count as licensed or activated, and the trial service
        // still reports trial mode.
        Assert.False(await license.IsLicenseValidAsync());
        Assert.False(ActivationState.IsActivated);
        var status = await new TrialService(license).GetTrialStatusAsync();
        Assert.True(status.IsTrialMode);
        Assert.False(status.IsLicensed);
    }

    [Fact]
    public async Task TrialExpiresFourteenDaysAfterFirstInstallAndThenRefusesToRun()
    {
        var trial = new TrialService(new LicenseClientService());
        // The key is read by reflection so that the test writes the same preference the service
        // reads.
        var firstInstallKey = (string)typeof(LicenseClientService)
            .GetField("FirstInstallDateKey", BindingFlags.NonPublic | BindingFlags.Static)!.GetRawConstantValue()!;

        // The install date is 3 days ago, so the 14-day trial has 11 days left and expires on
        // today's date plus 11 days.
        Preferences.Default.Set(firstInstallKey, DateTime.UtcNow.AddDays(-3).ToString("o"));
        var active = await trial.GetTrialStatusAsync();
        Assert.True(active.IsTrialMode);
        Assert.Equal(DateTime.UtcNow.AddDays(11).Date, active.ExpirationDate!.Value.Date);
        Assert.True((await trial.CanExecuteOperationAsync()).CanExecute);

        // 15 days ago is past the 14-day trial, so both the status and the operation check must
        // report that the trial has expired.
        Preferences.Default.Set(firstInstallKey, DateTime.UtcNow.AddDays(-15).ToString("o"));
        try
        {
            var expired = await trial.GetTrialStatusAsync();
            Assert.True(expired.IsTrialExpired);
            var (canExecute, error) = await trial.CanExecuteOperationAsync();
            Assert.False(canExecute);
            Assert.Contains("trial period has expired", error);
        }
        finally
        {
            Preferences.Default.Remove(firstInstallKey);
        }
    }

    [Fact]
    public void TrialImageComesBackWatermarked()
    {
        // A 400 by 100 solid blue image has a red channel of 0 at every pixel before watermarking.
        using var picture = new Bitmap(400, 100);
        using (var g = Graphics.FromImage(picture))
            g.Clear(System.Drawing.Color.FromArgb(255, 0, 0, 255));
        using var input = new MemoryStream();
        picture.Save(input, ImageFormat.Png);

        var output = new WatermarkService().AddTrialWatermark(input.ToArray(), "picture.png");

        using var marked = new Bitmap(new MemoryStream(output));
        Assert.Equal((400, 100), (marked.Width, marked.Height));
        var corner = marked.GetPixel(1, 1);
        // A corner red value between 120 and 135, up from 0, shows that the watermark also covers
        // the edge of the image.
        Assert.InRange(corner.R, 120, 135);
        var pixels = Enumerable.Range(0, 400).SelectMany(x => Enumerable.Range(0, 100).Select(y => marked.GetPixel(x, y)));
        // The blue fill has a blue channel of 255, so a pixel with all three channels under 30 can
        // only come from dark marks drawn by the watermark.
        Assert.Contains(pixels, p => p.R < 30 && p.G < 30 && p.B < 30);
    }
}
