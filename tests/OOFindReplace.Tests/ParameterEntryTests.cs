/*
 * Runs the find/replace parameter pages in a minimal Shell app with its own service container.
 * OpenParameterEntry registers services and routes, saves an empty AppState, starts the host,
 * navigates to ParameterEntryPage and loads its view model. The tests set row properties and run
 * commands on the UI thread. They open the formatting pages through commands, set radio buttons by
 * caption with Check and colours with PickColor. They then compare what ToTextReplacements
 * produces and what AppStateService reloads. The template tests load CSV and XLSX files through
 * LoadTemplate and export through the scripted save dialog.
 */
using System.Text.Json;
using ClosedXML.Excel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using HeadlessHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using Xunit;

namespace OOFindReplace.Tests;

/// <summary>
/// The text substitution pages in a shell, registered and routed as MauiProgram and AppShell do,
/// driven as a user's clicks would.
/// </summary>
[Collection("App services")]
public class ParameterEntryTests
{
    public ParameterEntryTests() => Host.Install();

    /// <summary>
    /// The root route is an empty MainPage, so ParameterEntryPage is pushed on top of it and
    /// SaveAndReturn has a page to return to.
    /// </summary>
    sealed class ShellApp : Application
    {
        protected override Window CreateWindow(IActivationState? activationState) =>
            new(new Shell { Items = { new ShellContent { Route = "MainPage", Content = new ContentPage() } } });
    }

    static async Task<(Shell Shell, ParameterEntryViewModel Vm)> OpenParameterEntry()
    {
        // Pages and view models are transient, so each navigation gets fresh instances.
        // AppStateService is a singleton that all of them share.
        var services = new ServiceCollection()
            .AddSingleton<IApplication, ShellApp>()
            .AddSingleton<AppStateService>().AddSingleton<IFileSavePickerService, FileSavePickerService>()
            .AddSingleton<IMessagingService, MessagingService>()
            .AddTransient<ParameterEntryPage>().AddTransient<SetFindFormattingOptionsPage>()
            .AddTransient<SetReplaceFormattingOptionsPage>().AddTransient<ColorPickerPage>()
            .AddTransient<ParameterEntryViewModel>().AddTransient<SetFindFormattingOptionsViewModel>()
            .AddTransient<SetReplaceFormattingOptionsViewModel>().AddTransient<ColorPickerViewModel>()
            .BuildServiceProvider();
        // Resets the persisted state before each test. After loading from it, the page holds
        // exactly one row, and the first test takes that row with Single.
        await services.GetRequiredService<AppStateService>().SaveStateAsync(new AppState());
        // Only the pushed pages get routes. ColorPickerPage is shown modally instead, as PickColor
        // reads it from the modal stack.
        Routing.RegisterRoute(nameof(ParameterEntryPage), typeof(ParameterEntryPage));
        Routing.RegisterRoute(nameof(SetFindFormattingOptionsPage), typeof(SetFindFormattingOptionsPage));
        Routing.RegisterRoute(nameof(SetReplaceFormattingOptionsPage), typeof(SetReplaceFormattingOptionsPage));
        var shell = (Shell)(await Host.StartAsync(services)).Page!;
        return await Host.Ui.InvokeAsync(async () =>
        {
            await shell.GoToAsync(nameof(ParameterEntryPage));
            var vm = (ParameterEntryViewModel)shell.CurrentPage.BindingContext;
            await vm.LoadAsync();
            return (shell, vm);
        });
    }

    static void Check(Page page, params string[] radios)
    {
        foreach (var text in radios)
            page.GetVisualTreeDescendants().OfType<RadioButton>().Single(r => Equals(r.Content, text)).IsChecked = true;
    }

    static async Task PickColor(Shell shell, IAsyncRelayCommand command, string r, string g, string b)
    {
        await command.ExecuteAsync(null);
        // The colour command opens the picker modally, so the topmost modal page's binding context
        // is the picker's view model.
        var picker = (ColorPickerViewModel)shell.Navigation.ModalStack.Last().BindingContext;
        (picker.RText, picker.GText, picker.BText) = (r, g, b);
        await picker.AcceptColorCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Comparing serialized TextReplacements checks every mapped field without relying on reference
    /// equality.
    /// </summary>
    static string Json(IEnumerable<FindReplaceParameter> rows) => JsonSerializer.Serialize(rows.ToTextReplacements());

    [Fact]
    public async Task FormattingEnteredOnThePagesReachesTheTextReplacementAndSurvivesSaveAndReload()
    {
        var (shell, vm) = await OpenParameterEntry();
        var saved = await Host.Ui.InvokeAsync(async () =>
        {
            var row = vm.Parameters.Single();
            (row.TextToFind, row.TextToReplace, row.IgnoreCase, row.WholeWord, row.EntireCell) = ("alpha", "beta", false, true, true);
            // Adds a second row, which is why two rows are expected after the reload.
            vm.AddParameterCommand.Execute(null);

            await vm.EditFindFormattingCommand.ExecuteAsync(row);
            var findVm = (SetFindFormattingOptionsViewModel)shell.CurrentPage.BindingContext;
            // Expected results: Bold sets IsBold and Underlined sets IsUnderline. Not In Italics
            // sets Not.IsItalic with IsItalic false. In Font Color with red gives "#ff0000", and
            // Superscript gives the VerticalAlign value asserted below.
            Check(shell.CurrentPage, "Bold", "Underlined", "Not In Italics", "In Font Color", "Superscript");
            await PickColor(shell, findVm.SelectFontColorCommand, "255", "0", "0");
            await findVm.CloseWindowCommand.ExecuteAsync(null);

            await vm.EditReplaceFormattingCommand.ExecuteAsync(row);
            var replacePage = shell.CurrentPage;
            var replaceVm = (SetReplaceFormattingOptionsViewModel)replacePage.BindingContext;
            // Expected results: Apply Italics sets IsItalic, Remove Bold sets Not.IsBold, yellow
            // highlight gives "#ffff00", and the style picker fills Style.
            Check(replacePage, "Apply Italics", "Remove Bold", "Apply Highlight Color");
            replacePage.FindByName<Picker>("StylePicker").SelectedItem = "Heading 1";
            await PickColor(shell, replaceVm.SelectReplaceHighlightColorCommand, "255", "255", "0");
            await replaceVm.CloseWindowCommand.ExecuteAsync(null);

            await vm.SaveAndReturnCommand.ExecuteAsync(null);
            // A successful save leaves ParameterEntryPage.
            Assert.IsNotType<ParameterEntryPage>(shell.CurrentPage);
            return vm.Parameters.ToList();
        });
        // No exception may have been recorded on the UI thread during the steps above.
        Assert.Empty(Host.Ui.Errors);

        var t = Assert.Single(saved.ToTextReplacements());
        Assert.Equal(("alpha", "beta", false, true, true, true), (t.SearchPattern, t.ReplacementText, t.IsRegex, t.MatchCase, t.MatchWholeWord, t.EntireCell));
        var find = t.SearchFormatting!;
        Assert.Equal((true, true, false, "#ff0000", "", "*VERTICAL_ALIGNED*"), (find.IsBold, find.IsUnderline, find.IsItalic, find.FontColor, find.HighlightColor, find.VerticalAlign));
        Assert.Equal((true, false, ""), (find.Not!.IsItalic, find.Not.IsBold, find.Not.FontColor));
        var apply = t.ReplacementFormatting!;
        Assert.Equal((true, false, "#ffff00", "Heading 1", ""), (apply.IsItalic, apply.IsBold, apply.HighlightColor, apply.Style, apply.FontColor));
        Assert.Equal((true, false), (apply.Not!.IsBold, apply.Not.IsItalic));

        // A new AppStateService reads what was persisted rather than the singleton's copy.
        var reloaded = (await new AppStateService().LoadStateAsync())!.FindReplaceParameters;
        Assert.Equal(2, reloaded.Count);
        Assert.Equal(Json(saved), Json(reloaded));
    }

    [Fact]
    public async Task AnInvalidRegexStopsSaveAndReturnAndAsksForItsEntry()
    {
        var (shell, vm) = await OpenParameterEntry();
        var focus = new List<(FindReplaceParameter, FocusTargetField)>();
        var recipient = new object();
        // WeakReferenceMessenger.Default is shared by the whole process, so the handler is
        // registered under its own recipient and removed in the finally block.
        WeakReferenceMessenger.Default.Register<FocusInvalidRegexFieldMessage>(recipient, (_, m) => focus.Add(m.Value));
        try
        {
            await Host.Ui.InvokeAsync(async () =>
            {
                vm.AddParameterCommand.Execute(null);
                var row = vm.Parameters[1];
                (row.TextToFind, row.TextToReplace) = ("x", "(unclosed");
                // The fourth "R" button in visual-tree order is the second row's replace-regex
                // toggle, which the IsReplaceRegexMode assertion confirms.
                var replaceRegexButton = shell.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Where(b => b.Text == "R").ElementAt(3);
                replaceRegexButton.Command.Execute(replaceRegexButton.CommandParameter);
                Assert.True(row.IsReplaceRegexMode);
                await vm.SaveAndReturnCommand.ExecuteAsync(null);

                // The invalid pattern keeps the page open and sends one focus request naming the
                // row and its Replace field.
                Assert.IsType<ParameterEntryPage>(shell.CurrentPage);
                Assert.Equal([(row, FocusTargetField.Replace)], focus);
            });
            // Nothing was saved, so the empty state written at startup remains.
            Assert.Empty((await new AppStateService().LoadStateAsync())!.FindReplaceParameters);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    [Fact]
    public async Task TemplatesLoadFromCsvAndXlsxAndAnExportLoadsBack()
    {
        var folder = TestEnvironment.NewFolder("templates");
        var csv = Path.Combine(folder, "rules.csv");
        // The doubled quotes inside the quoted field give the value a, "b", and the blank ",,"
        // line yields no row. The header names only four columns. The test expects "1" and "true"
        // in the later columns to set FileName and FollowCase. The short row "d,e" keeps the
        // defaults SearchBody true and FileName false.
        File.WriteAllText(csv, "Text To Find,Text To Replace,Search Body,Search Header\r\n\"a, \"\"b\"\"\",c,no,YES,,,,,,,1,true\r\n,,\r\nd,e\r\n");
        var xlsx = Path.Combine(folder, "rules.xlsx");
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Rules");
            // A header cell with surrounding spaces and different casing must still be treated as
            // the header.
            sheet.Cell(1, 1).Value = " text to FIND ";
            sheet.Cell(2, 1).Value = "f";
            // A numeric cell is read as text, giving "42".
            sheet.Cell(2, 2).Value = 42;
            // The test expects column 7 (false) to set IgnoreCase and column 8 ("yes") to set
            // WholeWord.
            sheet.Cell(2, 7).Value = false;
            sheet.Cell(2, 8).Value = "yes";
            workbook.SaveAs(xlsx);
        }
        var exported = Path.Combine(folder, "exported.csv");
        // Queues the path that the save dialog returns for the export below.
        Host.Dialogs.Save(exported);

        var (_, vm) = await OpenParameterEntry();
        var rows = await Host.Ui.InvokeAsync(async () =>
        {
            // Loaded templates append to the list, so the CSV rows come before the XLSX row.
            // Clearing the list and loading the exported CSV must give the same three rows back.
            vm.LoadTemplate(csv);
            vm.LoadTemplate(xlsx);
            await vm.ExportCsvCommand.ExecuteAsync(null);
            vm.ClearAllCommand.Execute(null);
            vm.LoadTemplate(exported);
            return vm.Parameters.ToList();
        });

        Assert.Equal([("a, \"b\"", "c"), ("d", "e"), ("f", "42")], rows.Select(p => (p.TextToFind, p.TextToReplace)));
        Assert.Equal((false, true, true, true), (rows[0].SearchBody, rows[0].SearchHeader, rows[0].FileName, rows[0].FollowCase));
        Assert.Equal((true, false), (rows[1].SearchBody, rows[1].FileName));
        Assert.Equal((false, true), (rows[2].IgnoreCase, rows[2].WholeWord));
    }

    [Fact]
    public async Task AFirstRowNamingFindOrTextIsAHeaderAndAnyOtherIsKept()
    {
        var folder = TestEnvironment.NewFolder("templates");
        var withHeader = Path.Combine(folder, "header.csv");
        // The first line names Find and Replace, so it is skipped as a header.
        File.WriteAllText(withHeader, "Find,Replace\r\nold,new\r\n");
        var headerless = Path.Combine(folder, "rules.csv");
        // The first cell here names neither Find nor Text, so this line is kept as data.
        File.WriteAllText(headerless, "plain,PLAIN\r\nmore,MORE\r\n");

        var (_, vm) = await OpenParameterEntry();
        var rows = await Host.Ui.InvokeAsync(() => { vm.LoadTemplate(withHeader); vm.LoadTemplate(headerless); return vm.Parameters.ToList(); });

        Assert.Equal([("old", "new"), ("plain", "PLAIN"), ("more", "MORE")], rows.Select(p => (p.TextToFind, p.TextToReplace)));
    }
}
