/*
 * Drives the Settings page of the running headless app the way a user's clicks would. OpenAsync
 * presses the main page's Settings button and takes the modal OptionsPage. Click finds buttons by
 * their text in the visual tree and fires them through IButtonController, and BackAsync closes the
 * page again. The page's children are addressed by position: 0 holds the settings fields, 1 the
 * message log and 2 the About links. Dialog answers and launched links are scripted or recorded
 * through Host, and the tests share the "App services" collection so they run one at a time.
 */
using HeadlessHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using OOFindReplace.DocumentProcessing.Services;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>The Settings page of the start command's app, opened by the main page's Settings button and driven as a user's clicks would.</summary>
[Collection("App services")]
public class OptionsPageTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so Host.Install runs before every test.
    /// </summary>
    public OptionsPageTests() => Host.Install();

    [Fact]
    public async Task TheBackupFolderChosenInSettingsIsWhereExecuteBacksUp()
    {
        var (main, _, input) = await ExecuteTests.PrepareAsync();
        var backup = TestEnvironment.NewFolder("backup");
        var office = TestEnvironment.NewFolder("office");
        // An empty file named soffice in the chosen office folder is enough for the page to report
        // it as installed.
        File.WriteAllText(Path.Combine(office, "soffice"), "");
        // Folder answers are queued for the Browse clicks below: the backup folder for the first,
        // the office folder for the second.
        Host.Dialogs.Folder(backup);
        Host.Dialogs.Folder(office);

        var page = await OpenAsync();
        var (entries, installed) = await Host.Ui.InvokeAsync(() =>
        {
            // Clicks every Browse button in visual-tree order, which is the order the queued
            // folders are handed out.
            foreach (var browse in Views<Button>(page.Children[0]).Where(b => b.Text == "Browse"))
                ((IButtonController)browse).SendClicked();
            return (Views<Entry>(page.Children[0]).Select(e => e.Text).ToArray(),
                Views<Label>(page.Children[0]).Select(l => l.Text).Where(t => t.EndsWith("nstalled")).ToArray());
        });
        await BackAsync(page);
        await Host.Ui.InvokeAsync(() => main.OverwriteOriginalDocs = true);
        await Host.Ui.InvokeAsync(() => main.ExecuteCommand.ExecuteAsync(null));

        // Picking the office folder puts the path of the soffice file inside it into the entry,
        // not the folder itself.
        Assert.Equal([backup, Path.Combine(office, "soffice")], entries);
        Assert.Equal(["Installed", "Not installed"], installed);
        Assert.Equal(Path.Combine(office, "soffice"), (await new AppSettingsService().LoadAsync()).SofficePathOverride);
        // Single requires execution to have created exactly one folder under backup, and that
        // folder must hold the original a.odt.
        Assert.StartsWith("Before", ExecuteTests.Text(Path.Combine(Directory.GetDirectories(backup).Single(), "a.odt")));
    }

    [Fact]
    public async Task MessageListShowsTheLogWithItsCountsAndClearAllEmptiesItOnYes()
    {
        var (_, messages) = await ExecuteTests.StartAsync();
        await Host.Ui.InvokeAsync(() =>
        {
            messages.AddInfo("started", "App");
            messages.AddInfo("settings loaded", "App");
            messages.AddWarning("disk almost full", "Backup");
        });
        var page = await OpenAsync();
        var (counts, rows, clickableRow) = await Host.Ui.InvokeAsync(async () =>
        {
            // Added after the page opened, so the list and counts must follow later changes.
            // Task.Yield lets queued binding updates run before the labels are read.
            messages.AddClickableError("update available", "Update", "https://updates.example/get");
            await Task.Yield();
            var list = Views<CollectionView>(page.Children[1]).Single();
            // Builds a row from the ItemTemplate, bound to the last message, so that the labels of
            // a clickable row can be read.
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = messages.Messages.Last();
            // Selecting the clickable message is what opens its link, which is checked against
            // Host.Launcher.Opened below.
            list.SelectedItem = messages.Messages.Last();
            return (Views<Label>(page.Children[1]).Select(l => l.Text).Where(t => t.Contains(": ")).ToArray(),
                list.ItemsSource.Cast<AppMessage>().Select(m => m.Message).ToArray(),
                Views<Label>(row).Select(l => l.Text).ToArray());
        });
        // The confirmation is answered Yes before Clear All is clicked, and the log must then be
        // empty.
        Host.Dialogs.Alert("Yes");
        await Click(page.Children[1], "Clear All");
        await BackAsync(page);

        Assert.Equal(["Errors: 1", "Warnings: 1", "Info: 2"], counts);
        Assert.Equal(["started", "settings loaded", "disk almost full", "update available"], rows);
        Assert.Contains("update available", clickableRow);
        Assert.Contains("Update", clickableRow);
        Assert.Contains(new Uri("https://updates.example/get"), Host.Launcher.Opened);
        Assert.Empty(messages.Messages);
    }

    [Fact]
    public async Task AboutTabLinksOpenTheWebsiteAndTheSupportMail()
    {
        await ExecuteTests.StartAsync();
        var page = await OpenAsync();
        await Click(page.Children[2], "Website");
        await Click(page.Children[2], "Contact Support");
        await BackAsync(page);

        Assert.Contains(Host.Launcher.Opened, uri => uri.Scheme == "https");
        Assert.Contains(Host.Launcher.Opened, uri => uri.Scheme == "mailto");
    }

    [Fact]
    public async Task CountsFollowTheLogAfterTheActivationPageWasOpenedOverSettings()
    {
        var (_, messages) = await ExecuteTests.StartAsync();
        var page = await OpenAsync();
        // This opens ActivationPage modally on top of Settings. The test waits for it, cancels it
        // and waits until Settings is on top again.
        await Click(page.Children[2], "License Information");
        var window = page.Window;
        var activation = await Host.WaitForPageAsync(window, p => window.Navigation.ModalStack.LastOrDefault() is ActivationPage, TimeSpan.FromSeconds(10));
        await Click(window.Navigation.ModalStack.Last(), "Cancel");
        await Host.WaitForPageAsync(window, p => window.Navigation.ModalStack.LastOrDefault() == page, TimeSpan.FromSeconds(10));
        var warnings = await Host.Ui.InvokeAsync(async () =>
        {
            // Added after the round trip through ActivationPage, so the warning count must still
            // update.
            messages.AddWarning("disk almost full", "Backup");
            await Task.Yield();
            return Views<Label>(page.Children[1]).Select(l => l.Text).Single(t => t.StartsWith("Warnings: "));
        });
        await BackAsync(page);

        Assert.NotNull(activation);
        Assert.Equal($"Warnings: {messages.WarningCount}", warnings);
    }

    /// <summary>The main page's Settings button, then the page the shell shows once it has read the saved settings.</summary>
    private static async Task<OptionsPage> OpenAsync()
    {
        var window = Application.Current!.Windows[0];
        var main = await Host.WaitForPageAsync(window, p => p is MainPage, TimeSpan.FromSeconds(10));
        await Click(main!, "⚙ Settings");
        // Settings is shown modally, so the page is the last entry on the window's modal stack.
        var page = await Host.Ui.InvokeAsync(() => (OptionsPage)window.Navigation.ModalStack.Last());
        await new AppSettingsService().LoadAsync();  // the reads and writes take turns
        // Running an empty action on the UI thread waits until the work already queued there has
        // run.
        await Host.Ui.InvokeAsync(() => { });
        return page;
    }

    /// <summary>The page's Back button, until the main page shows again.</summary>
    private static async Task BackAsync(OptionsPage page)
    {
        await Click(page.Children[0], "Back");
        await new AppSettingsService().LoadAsync();  // the page saves its settings as it goes
    }

    private static Task Click(IVisualTreeElement root, string text) =>
        Host.Ui.InvokeAsync(() => ((IButtonController)Views<Button>(root).First(b => b.Text == text)).SendClicked());

    private static IEnumerable<T> Views<T>(IVisualTreeElement root) => root.GetVisualTreeDescendants().OfType<T>();
}
