using HeadlessHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.Views;
using OOFindReplace.DocumentProcessing.Services;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>OptionsPage under the headless stand-ins, driven as a user's clicks would.</summary>
[Collection("App services")]
public class OptionsPageTests
{
    public OptionsPageTests() => Host.Install();

    [Fact]
    public async Task OptionsKeepsTheBackupFolderAndSofficePathItWasGiven()
    {
        var backup = TestEnvironment.NewFolder("backup");
        var office = TestEnvironment.NewFolder("office");
        File.WriteAllText(Path.Combine(office, "soffice"), "");
        Host.Dialogs.Folder(backup);
        Host.Dialogs.Folder(office);
        string?[] expected = [backup, Path.Combine(office, "soffice")];

        var (afterBrowse, nextVisit) = await Host.Ui.InvokeAsync(async () =>
        {
            var page = await OpenAsync(new MessagingService());
            foreach (var browse in Views<Button>(page.Children[0]).Where(b => b.Text == "Browse"))
                ((IButtonController)browse).SendClicked();
            var shown = Views<Entry>(page.Children[0]).Select(e => e.Text).ToArray();
            page.SendDisappearing();

            var again = await OpenAsync(new MessagingService());
            return (shown, Views<Entry>(again.Children[0]).Select(e => e.Text).ToArray());
        });

        Assert.Equal(expected, afterBrowse);
        Assert.Equal(expected, nextVisit);
    }

    [Fact]
    public async Task MessageListShowsTheLogWithItsCountsAndOpensClickableMessages()
    {
        var messages = new MessagingService();
        var (counts, rows, clickableRow) = await Host.Ui.InvokeAsync(async () =>
        {
            messages.AddInfo("started", "App");
            messages.AddInfo("settings loaded", "App");
            messages.AddWarning("disk almost full", "Backup");
            var page = await OpenAsync(messages);
            messages.AddClickableError("update available", "Update", "https://updates.example/get");
            await Task.Yield();

            var list = Views<CollectionView>(page.Children[1]).Single();
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = messages.Messages.Last();
            list.SelectedItem = messages.Messages.Last();
            return (Views<Label>(page.Children[1]).Select(l => l.Text).Where(t => t.Contains(": ")).ToArray(),
                list.ItemsSource.Cast<AppMessage>().Select(m => m.Message).ToArray(),
                Views<Label>(row).Select(l => l.Text).ToArray());
        });

        Assert.Equal(["Errors: 1", "Warnings: 1", "Info: 2"], counts);
        Assert.Equal(["started", "settings loaded", "disk almost full", "update available"], rows);
        Assert.Contains("update available", clickableRow);
        Assert.Contains("Update", clickableRow);
        Assert.Contains(new Uri("https://updates.example/get"), Host.Launcher.Opened);
    }

    /// <summary>A new page, once it has read the saved settings (the reads and writes take turns).</summary>
    private static async Task<OptionsPage> OpenAsync(IMessagingService messages)
    {
        var page = new OptionsPage(messages, new AppSettingsService());
        await new AppSettingsService().LoadAsync();
        await Task.Yield();
        return page;
    }

    private static IEnumerable<T> Views<T>(IVisualTreeElement root) => root.GetVisualTreeDescendants().OfType<T>();
}
