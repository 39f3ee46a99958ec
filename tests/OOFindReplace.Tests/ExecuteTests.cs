/*
 * Drives Execute end to end through the real app. The lazy static App starts the program once.
 * StartAsync points Application.Current back at that app, clears the message log and reloads saved
 * state into the main view model. PrepareAsync saves a text row and an image choice, builds two
 * documents and adds their folder. Each test then queues dialog answers on the host, runs commands
 * on the UI thread as clicks would, and checks the written packages, PDFs, backups and messages.
 * Saved state and settings carry over between tests, so tests that change the install date or
 * removal settings restore them in finally blocks.
 */
using System.Reflection;
using System.Text;
using HeadlessHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using OOFindReplace.Desktop.Enums;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using OOFindReplace.DocumentProcessing.Services;
using ImageOperationType = OOFindReplace.DocumentProcessing.Models.ImageOperationType;
using OOFindReplace.Services;
using Xunit;
using static OOFindReplace.Tests.ImageTestDocuments;

namespace OOFindReplace.Tests;

/// <summary>
/// Execute, driven through the main page's view model as the user's clicks would, in trial mode.
/// </summary>
[Collection("App services")]
public class ExecuteTests
{
    /// <summary>
    /// The two pictures have different pixel sizes and so different byte lengths, which lets an
    /// output picture be told apart from both of them.
    /// </summary>
    private static readonly byte[] Red = Png(3, 2, 255, 0, 0), Green = Png(40, 40, 0, 255, 0);

    public ExecuteTests() => Host.Install();

    /// <summary>The app, started once as the start command starts it: splash, then the shell with MainPage.</summary>
    private static readonly Lazy<Task<(MainViewModel, MauiApp)>> App = new(async () =>
    {
        // Because the Lazy holds a Task, the first caller starts the app and every later test
        // awaits the same task, so the app starts once for the whole run.
        var app = MauiProgram.CreateMauiApp();
        var window = await Host.StartAsync(app);
        var splash = await Host.Ui.InvokeAsync(() => window.Page!);
        // Waits up to 60 seconds for the shell to replace the splash with MainPage.
        var page = await Host.WaitForPageAsync(window, p => p is MainPage, TimeSpan.FromSeconds(60));
        // The splash page's spinners stop once the shell has replaced it.
        Assert.False(await Host.Ui.InvokeAsync(() => splash.AnimationIsRunning("OuterSpinner") || splash.AnimationIsRunning("InnerSpinner")));
        // The main page's binding context is the view model that every test drives.
        return ((MainViewModel)page!.BindingContext, app);
    });

    /// <summary>A user's click: on the UI thread, where the page's bindings run.</summary>
    private static Task Ui(Func<Task> click) => Host.Ui.InvokeAsync(click);

    /// <summary>
    /// This overload takes property setters and synchronous calls that return no task.
    /// </summary>
    private static Task Ui(Action click) => Host.Ui.InvokeAsync(click);

    /// <summary>
    /// Returns the shared main view model after bringing it up to date with whatever state the
    /// calling test saved just before.
    /// </summary>
    internal static async Task<(MainViewModel Main, IMessagingService Messages)> StartAsync()
    {
        var (main, app) = await App.Value;
        Application.Current = (Application)app.Services.GetRequiredService<IApplication>();  // other tests start their own
        var messages = app.Services.GetRequiredService<IMessagingService>();
        // The message log is shared by all tests, so clearing it lets each test's assertions see
        // only its own messages.
        await Host.Ui.InvokeAsync(messages.ClearMessages);
        await Ui(async () =>
        {
            await main.Loading;  // the page's own load when it appeared
            await main.LoadAsync();  // as the page does on appearing
        });
        // Drops any dialog answers left over, so each command consumes only the answers its test
        // queues afterwards.
        Host.Dialogs.Clear();
        return (main, messages);
    }

    /// <summary>in/a.odt and in/sub/b.odt, each "Before [red picture] after"; steps 1, 2 and 3 done as the user would.</summary>
    internal static async Task<(MainViewModel Main, IMessagingService Messages, string In)> PrepareAsync()
    {
        var input = TestEnvironment.NewFolder("in");
        Directory.CreateDirectory(Path.Combine(input, "sub"));
        // Build returns a document containing red.png, which is moved into place so that one
        // document sits in the folder itself and one in a subfolder.
        File.Move(Build("odt", ("red.png", Red)), Path.Combine(input, "a.odt"));
        File.Move(Build("odt", ("red.png", Red)), Path.Combine(input, "sub", "b.odt"));
        // The state is saved before StartAsync so that LoadAsync picks it up. It holds one row
        // replacing "before" with bold "First", and a choice to replace the red picture with the
        // green one in both documents.
        await new AppStateService().SaveStateAsync(new AppState
        {
            FindReplaceParameters = [new FindReplaceParameter { TextToFind = "before", TextToReplace = "First", ReplaceBold = FormattingTriState.Is }],
            ImageExtractionState = new ImageExtractionState
            {
                ExtractedImages = [new ImageInfo
                {
                    FileName = "red.png", Extension = ".png", OriginalImageData = Red, OperationType = ImageOperationType.ReplaceWithImage,
                    ReplacementImageData = Green, DocumentPaths = [Path.Combine(input, "a.odt"), Path.Combine(input, "sub", "b.odt")],
                }],
            },
        });
        // This backup folder is where the originals go when Execute overwrites them.
        await new AppSettingsService().SaveAsync(new AppSettings { BackupDirectory = TestEnvironment.NewFolder("backup") });
        var (main, messages) = await StartAsync();
        // Queues the folder that AddFolderCommand's picker will return.
        Host.Dialogs.Folder(input);
        await Ui(() =>
        {
            (main.IsOdtChecked, main.SearchSubfolders) = (true, true);
            return main.AddFolderCommand.ExecuteAsync(null);
        });
        return (main, messages, input);
    }

    /// <summary>
    /// Returns all the text of content.xml, which the tests use to check how a document's body
    /// starts.
    /// </summary>
    internal static string Text(string package) => Content(Read(package)).Document.DocumentElement!.InnerText;

    [Fact]
    public async Task ExecuteWritesBothDocumentsUnderTheDestinationWithTextFormattingAndWatermarkedPicture()
    {
        var (main, messages, input) = await PrepareAsync();
        var destination = TestEnvironment.NewFolder("out");
        // The destination is set through the browse command, the same way a user picks it.
        Host.Dialogs.Folder(destination);
        await Ui(() => main.BrowseDestinationCommand.ExecuteAsync(null));

        await Ui(() => main.ExecuteCommand.ExecuteAsync(null));
        await Host.Ui.InvokeAsync(() => { });  // the message log fills on the UI thread

        // The output mirrors the input layout, so sub/b.odt is written under the destination's sub
        // folder.
        foreach (var output in new[] { Path.Combine(destination, "a.odt"), Path.Combine(destination, "sub", "b.odt") })
        {
            var entries = Read(output);
            var (content, ns) = Content(entries);
            // The row's lower-case "before" replaced the document's "Before", which shows that the
            // match ignores case.
            Assert.StartsWith("First", content.SelectSingleNode("//text:p", ns)!.InnerText);
            // Finds the style name on the replaced span, then requires that this style sets a bold
            // font weight.
            var style = content.SelectSingleNode("//text:span[.='First']/@text:style-name", ns)!.Value;
            Assert.NotNull(content.SelectSingleNode($"//style:style[@style:name='{style}']/style:text-properties[@fo:font-weight='bold']", ns));
            var picture = content.SelectSingleNode("//draw:image/@xlink:href", ns)!.Value;
            // The picture entry no longer keeps the original file name.
            Assert.NotEqual("Pictures/red.png", picture);
            Assert.NotEqual(Green.Length.ToString(), entries[picture]);  // watermarked in trial
        }
        // A destination was set, so the original document keeps its old text.
        Assert.Contains("Before", Text(Path.Combine(input, "a.odt")));
        // One text change and one image change for each of the two documents gives the counts 2
        // and 2.
        Assert.Contains(messages.Messages, m => m.Message.StartsWith("2 of 2 files processed, 0 failed; 2 text changes, 2 images changed."));
    }

    [Fact]
    public async Task AnImageChoiceOutlivesTheDetailPageAndReachesExecute()
    {
        var (main, messages, input) = await PrepareAsync();
        // With overwrite on, the later check can read the changed b.odt in place.
        await Ui(() => main.OverwriteOriginalDocs = true);
        var window = await Host.Ui.InvokeAsync(() => Application.Current!.Windows[0]);
        // Waits up to 30 seconds for a page whose binding context is a T, then returns that view
        // model.
        async Task<T> Shown<T>() => (T)(await Host.WaitForPageAsync(window, p => p.BindingContext is T, TimeSpan.FromSeconds(30)))!.BindingContext;

        await Ui(() => main.OpenImageFindReplaceCommand.ExecuteAsync(null));
        var images = await Shown<ImageFindReplaceViewModel>();
        await Ui(async () =>
        {
            // Polls up to 500 times every 20 ms, about 10 seconds, until extraction has finished.
            for (int wait = 0; wait < 500 && !images.IsExtractingComplete; wait++)
                await Task.Delay(20);
            // Both documents share the same red picture, so there is exactly one entry. Removing
            // it replaces the saved replace-with-image choice with removal.
            images.ExtractedImages.Single().IsSelected = true;
            images.RemoveSelectedImagesCommand.Execute(null);
            await images.ShowImageDetailCommand.ExecuteAsync(images.ExtractedImages[0]);
        });
        // The detail page saves and goes back; the rest of the test checks that this did not undo
        // the removal.
        await Ui((await Shown<ImageDetailViewModel>()).SaveAndReturnAsync);
        await Shown<ImageFindReplaceViewModel>();
        await Ui(async () =>
        {
            // Waits until the page is no longer busy before saving and closing it.
            for (int wait = 0; wait < 500 && images.IsBusy; wait++)
                await Task.Delay(20);
            await images.SaveAndCloseCommand.ExecuteAsync(null);
            // Awaiting the main page's pending load first makes Execute see the image choice that
            // was just saved.
            await main.Loading;
            await main.ExecuteCommand.ExecuteAsync(null);
        });
        await Host.Ui.InvokeAsync(() => { });  // the message log fills on the UI thread

        // b.odt has no image element left, so the picture was removed rather than replaced with
        // the green one.
        Assert.DoesNotContain("draw:image", Read(Path.Combine(input, "sub", "b.odt"))["content.xml"]);
        Assert.Contains(messages.Messages, m => m.Message.Contains("2 images changed"));
    }

    [Fact]
    public async Task OverwriteReplacesTheOriginalsAfterBackingThemUp()
    {
        var (main, messages, input) = await PrepareAsync();
        // With overwrite on, Execute backs up the originals to the settings folder and then
        // changes them in place.
        await Ui(() => main.OverwriteOriginalDocs = true);

        await Ui(() => main.ExecuteCommand.ExecuteAsync(null));
        await Host.Ui.InvokeAsync(() => { });  // the message log fills on the UI thread

        Assert.StartsWith("First", Text(Path.Combine(input, "sub", "b.odt")));
        // The backup folder is new for each test, so exactly one subfolder from this run should be
        // in it.
        var backup = Directory.GetDirectories((await new AppSettingsService().LoadAsync()).BackupDirectory).Single();
        // The backup keeps the input's relative layout and the text from before the change.
        Assert.StartsWith("Before", Text(Path.Combine(backup, "sub", "b.odt")));
        Assert.Contains(messages.Messages, m => m.Message.StartsWith("2 of 2 files processed"));
    }

    [Fact]
    public async Task ExecuteAfterTheTrialHasExpiredSaysWhyAndChangesNothing()
    {
        var (main, messages, input) = await PrepareAsync();
        await Ui(() => main.OverwriteOriginalDocs = true);
        var firstInstallKey = (string)typeof(LicenseClientService)
            .GetField("FirstInstallDateKey", BindingFlags.NonPublic | BindingFlags.Static)!.GetRawConstantValue()!;
        // 15 days ago is past the trial length, so Execute must refuse to run.
        Preferences.Default.Set(firstInstallKey, DateTime.UtcNow.AddDays(-15).ToString("o"));
        try
        {
            await Ui(() => main.ExecuteCommand.ExecuteAsync(null));
        await Host.Ui.InvokeAsync(() => { });  // the message log fills on the UI thread
        }
        finally
        {
            // Removes the install date so that later tests are back in an active trial.
            Preferences.Default.Remove(firstInstallKey);
        }

        Assert.Contains(messages.Messages, m => m.Source == "Trial" && m.Message.Contains("trial period has expired"));
        // The original still has its old text and no backup folder was made, so the refusal
        // happens before any backup or write.
        Assert.StartsWith("Before", Text(Path.Combine(input, "a.odt")));
        Assert.Empty(Directory.GetDirectories((await new AppSettingsService().LoadAsync()).BackupDirectory));
    }

    [Fact]
    public async Task TheRemovalOptionsSetOnTheirPageTakeEffectAtExecute()
    {
        // Builds one document with something for each removal option: a span with a font colour
        // and a highlight, a hyperlink, and a header and footer in the master page.
        var document = OdfTestDocument.Create("o.odt", OdfTestDocument.Content(
            "<office:text><text:p>plain <text:span text:style-name=\"T1\">marked</text:span> <text:a xlink:href=\"https://x.example/\">link</text:a></text:p></office:text>",
            "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:color=\"#ff0000\" fo:background-color=\"#ffff00\"/></style:style>"),
            OdfTestDocument.Styles(masterStyles: "<style:master-page style:name=\"Standard\"><style:header><text:p>Head</text:p></style:header><style:footer><text:p>Foot</text:p></style:footer></style:master-page>"));
        // Only the ODT filter and a destination are saved, so there are no find rows or image
        // choices to affect the output.
        await new AppStateService().SaveStateAsync(new AppState { IsOdtChecked = true, DestinationFolderPath = TestEnvironment.NewFolder("out") });
        var (main, _) = await StartAsync();
        Host.Dialogs.File(document);
        await Ui(() => main.AddFilesCommand.ExecuteAsync(null));
        // The options view model comes from the same container as the main view model, so Execute
        // reads the settings it saves.
        var options = (await App.Value).Item2.Services.GetRequiredService<AdditionalOptionsViewModel>();
        // Waits for the view model's own load first, so the settings it loads cannot overwrite the
        // flags set on the next line.
        await options.Loading;
        (options.RemoveWriterHeaders, options.RemoveWriterFooters, options.RemoveHighlightWriterAndImpress, options.RemoveFontColorWriterAndImpress, options.RemoveHyperlinksKeepText) = (true, true, true, true, true);
        // Saves straight away so that Execute reads the new flags.
        await options.SaveNowAsync();
        try
        {
            await Ui(() => main.ExecuteCommand.ExecuteAsync(null));
        }
        finally
        {
            // Restores default settings so that later tests run without the removal options.
            await new AppSettingsService().SaveAsync(new AppSettings());
        }

        var output = Path.Combine(main.DestinationFolderPath, "o.odt");
        var (content, styles) = (OdfTestDocument.Read(output, "content.xml"), OdfTestDocument.Read(output, "styles.xml"));
        // With all tags stripped, the text still reads "plain marked link", so the link's text
        // stayed while its element went.
        Assert.Contains("plain marked link", System.Text.RegularExpressions.Regex.Replace(content, "<[^>]+>", ""));
        // The trailing space matches only an opening link tag that has attributes.
        Assert.DoesNotContain("text:a ", content);
        Assert.DoesNotContain("fo:color", content);
        Assert.DoesNotContain("fo:background-color", content);
        // The header and footer live in the master page in styles.xml, so that is the file
        // checked.
        Assert.DoesNotContain("Head", styles);
        Assert.DoesNotContain("Foot", styles);
    }

    [Fact]
    public async Task ARowWithEmptyTextToFindAndInHighlightColorReplacesEachHighlightedStretch()
    {
        // The paragraph has highlighted "mark" (T1) directly followed by highlighted bold "ed"
        // (T2), then " keep ", then highlighted "this" (T1).
        var document = OdfTestDocument.Create("h.odt", OdfTestDocument.Content(
            "<office:text><text:p>keep <text:span text:style-name=\"T1\">mark</text:span><text:span text:style-name=\"T2\">ed</text:span> keep <text:span text:style-name=\"T1\">this</text:span></text:p></office:text>",
            "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:background-color=\"#ffff00\"/></style:style>" +
            "<style:style style:name=\"T2\" style:family=\"text\"><style:text-properties fo:background-color=\"#ffff00\" fo:font-weight=\"bold\"/></style:style>"));
        // The first row is a default, empty one; the second row finds any text in yellow highlight
        // and replaces it with "X".
        await new AppStateService().SaveStateAsync(new AppState
        {
            IsOdtChecked = true, DestinationFolderPath = TestEnvironment.NewFolder("out"),
            FindReplaceParameters = [new FindReplaceParameter(), new FindReplaceParameter
                { TextToReplace = "X", FindHighlightColor = FormattingTriState.Is, ActualFindHighlightColor = Microsoft.Maui.Graphics.Colors.Yellow }],
        });
        var (main, messages) = await StartAsync();
        Host.Dialogs.File(document);
        await Ui(() => main.AddFilesCommand.ExecuteAsync(null));

        await Ui(() => main.ExecuteCommand.ExecuteAsync(null));
        await Host.Ui.InvokeAsync(() => { });  // the message log fills on the UI thread

        Assert.Equal(1, main.FindReplaceCount);  // the empty row is skipped
        var content = OdfTestDocument.Read(Path.Combine(main.DestinationFolderPath, "h.odt"), "content.xml");
        // "mark" and "ed" are next to each other and both highlighted, so they are replaced as one
        // stretch despite T2's bold. "this" is the second stretch, which gives "keep X keep X" and
        // 2 text changes.
        Assert.Contains("keep X keep X", System.Text.RegularExpressions.Regex.Replace(content, "<[^>]+>", ""));
        Assert.Contains(messages.Messages, m => m.Message.StartsWith("1 of 1 files processed, 0 failed; 2 text changes"));
    }

    [Fact]
    public async Task ConvertToPdfMakesThePdfFromTheWatermarkedCopyInTrial()
    {
        // This document has no picture and an 8.5in by 11in page layout.
        var document = OdfTestDocument.Create("p.odt", OdfTestDocument.Content("<office:text><text:p>Page text</text:p></office:text>"),
            OdfTestDocument.Styles(masterStyles: "<style:master-page style:name=\"Standard\" style:page-layout-name=\"pm1\"/>",
                automaticStyles: "<style:page-layout style:name=\"pm1\"><style:page-layout-properties fo:page-width=\"8.5in\" fo:page-height=\"11in\"/></style:page-layout>"));
        // ConvertToPdf is on, so Execute writes p.pdf next to p.odt in the destination.
        await new AppStateService().SaveStateAsync(new AppState { IsOdtChecked = true, ConvertToPdf = true, DestinationFolderPath = TestEnvironment.NewFolder("out") });
        var (main, messages) = await StartAsync();
        Host.Dialogs.File(document);
        await Ui(() => main.AddFilesCommand.ExecuteAsync(null));

        await Ui(() => main.ExecuteCommand.ExecuteAsync(null));

        // Latin1 maps each byte to one character, so the binary PDF reads without decoding errors.
        // Removing the spaces lets "/Subtype /Image" match however it is spaced.
        var pdf = File.ReadAllText(Path.Combine(main.DestinationFolderPath, "p.pdf"), Encoding.Latin1).Replace(" ", "");
        Assert.Contains("/Subtype/Image", pdf);  // the page's watermark: the document has no picture
        Assert.DoesNotContain(OdfTestDocument.Read(Path.Combine(main.DestinationFolderPath, "p.odt"), "styles.xml"), "OOFR_TRIAL_WM");
    }

    [Theory]
    [InlineData("s.csv", "a,b", "ods")]
    [InlineData("p.fodp", "<?xml version=\"1.0\"?><office:document " + OdfTestDocument.Namespaces + " office:mimetype=\"application/vnd.oasis.opendocument.presentation\"><office:body><office:presentation><draw:page/></office:presentation></office:body></office:document>", "odp")]
    public async Task ConvertToPdfWatermarksSpreadsheetsAndPresentationsMadeByLibreOffice(string name, string source, string format)
    {
        var made = Path.Combine(TestEnvironment.NewFolder("lo"), name);
        // The source is either CSV text or a flat presentation document.
        File.WriteAllText(made, source);
        await new AppStateService().SaveStateAsync(new AppState { IsOdsChecked = true, IsOdpChecked = true, ConvertToPdf = true, DestinationFolderPath = TestEnvironment.NewFolder("out") });
        var (main, _) = await StartAsync();
        // Soffice converts the source to the given format, and the path it returns is queued as
        // the picked file.
        Host.Dialogs.File(OdfTestDocument.Soffice(made, format));
        await Ui(() => main.AddFilesCommand.ExecuteAsync(null));

        await Ui(() => main.ExecuteCommand.ExecuteAsync(null));

        // The PDF is expected under the source's base name with a .pdf extension, so s.csv gives
        // s.pdf and p.fodp gives p.pdf.
        var pdf = File.ReadAllText(Path.Combine(main.DestinationFolderPath, Path.ChangeExtension(name, "pdf")), Encoding.Latin1).Replace(" ", "");
        Assert.Contains("/Subtype/Image", pdf);  // the pages' watermark: the document has no picture
    }
}
