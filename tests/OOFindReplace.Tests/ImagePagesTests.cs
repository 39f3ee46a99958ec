/*
 * Checks picture extraction, image choices and their persistence through
 * ImageFindReplaceViewModel, both on its own and under ImageFindReplacePage hosted in a small app.
 * ViewModelFor saves the documents as the selected files before creating the view model, which
 * then finds them through its AppStateService. ShowAsync starts an app around the page and polls
 * until extraction ends. The choices are checked on the view model, then on a new view model that
 * reloads them from saved state, and then through the library's image processor.
 */
using CommunityToolkit.Mvvm.Messaging;
using HeadlessHost;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Services;
using OOFindReplace.Desktop.ViewModels;
using OOFindReplace.Desktop.Views;
using OOFindReplace.DocumentProcessing.Factory;
using Xunit;
using ImageOperationType = OOFindReplace.DocumentProcessing.Models.ImageOperationType;
using static OOFindReplace.Tests.ImageTestDocuments;

namespace OOFindReplace.Tests;

/// <summary>The image find and replace page and its view model, over documents with pictures.</summary>
[Collection("App services")]
public class ImagePagesTests
{
    /// <summary>
    /// The two pictures have different sizes and colours, so their bytes differ and matching by
    /// content can tell them apart.
    /// </summary>
    private static readonly byte[] Logo = Png(40, 20, 200, 0, 0), Photo = Png(30, 30, 0, 0, 200);

    public ImagePagesTests() => Host.Install();

    /// <summary>An app whose window shows the given page, as the shell would.</summary>
    private sealed class PageApp(Page page) : Application
    {
        /// <summary>
        /// The window shows the page directly, with no shell around it.
        /// </summary>
        protected override Window CreateWindow(IActivationState? activationState) => new(page);
    }

    /// <summary>A view model over these documents as the selected files, as the DI container makes it.</summary>
    private static async Task<ImageFindReplaceViewModel> ViewModelFor(params string[] documents)
    {
        var state = new AppState();
        // Only FullPath is set, which is enough for the view model to open each document.
        state.SelectedFiles.AddRange(documents.Select(path => new CustomFileInfo { FullPath = path }));
        await new AppStateService().SaveStateAsync(state);
        return new ImageFindReplaceViewModel(new AppStateService(), new DocumentProcessorFactory(new LoggingService()), new FolderPickerService());
    }

    /// <summary>
    /// Initialization runs on the UI thread, where the view model's collections are bound.
    /// </summary>
    private static Task Initialize(ImageFindReplaceViewModel vm) => Host.Ui.InvokeAsync(vm.InitializeAsync);

    /// <summary>The page over the view model, shown in a window; once it has extracted the pictures.</summary>
    private static async Task<ImageFindReplacePage> ShowAsync(ImageFindReplaceViewModel vm)
    {
        // The page is created on the UI thread because its controls belong to that thread.
        var page = await Host.Ui.InvokeAsync(() => new ImageFindReplacePage(vm));
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp(_ => new PageApp(page));
        await Host.StartAsync(builder.Build());
        // Polls up to 500 times every 20 ms, about 10 seconds, until extraction has finished.
        for (int wait = 0; wait < 500 && !vm.IsExtractingComplete; wait++)
            await Task.Delay(20);
        return page;
    }

    [Fact]
    public async Task OpeningThePageListsAPictureSharedByTwoDocumentsOnce()
    {
        var first = Build("odt", ("logo.png", Logo), ("photo.png", Photo));
        // The ODP stores the same logo bytes under a different name, so the two copies can only be
        // merged by content.
        var second = Build("odp", ("image1.png", Logo));
        var vm = await ViewModelFor(first, second);

        var page = await ShowAsync(vm);
        var cardTexts = await Host.Ui.InvokeAsync(() =>
        {
            // Reaches into the page layout: the root grid's third child is a scroll view holding
            // the list. Changing the page layout breaks this cast.
            var list = (CollectionView)((ScrollView)((Grid)page.Content).Children[2]).Content;
            // Creates one card from the list's item template and binds it to the shared picture,
            // so its labels show the text a user would see.
            var card = (Border)list.ItemTemplate.CreateContent();
            card.BindingContext = vm.ExtractedImages.Single(i => i.DocumentCount == 2);
            return card.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList();
        });

        // The logo is found by its bytes because it has different names in the two documents.
        var logo = Assert.Single(vm.ExtractedImages, i => i.OriginalImageData.SequenceEqual(Logo));
        // The document paths follow the order in which the files were selected.
        Assert.Equal([first, second], logo.DocumentPaths);
        Assert.Equal([first], vm.ExtractedImages.Single(i => i != logo).DocumentPaths);
        Assert.Equal(2, vm.ExtractedImages.Count);
        Assert.NotEmpty(logo.ThumbnailImageData);
        Assert.Contains("In 2 documents", cardTexts);
    }

    [Fact]
    public async Task ChoicesSurviveSaveAndReturnAndAReload()
    {
        var document = Build("odt", ("logo.png", Logo), ("photo.png", Photo));
        var replacement = Path.Combine(TestEnvironment.NewFolder("pick"), "new.png");
        // An 8 by 4 green picture, so the reloaded replacement size can be checked against it.
        File.WriteAllBytes(replacement, Png(8, 4, 0, 200, 0));
        var vm = await ViewModelFor(document);
        await Initialize(vm);
        var logo = vm.ExtractedImages.Single(i => i.FileName == "logo.png");
        var photo = vm.ExtractedImages.Single(i => i.FileName == "photo.png");

        // Queues the file that ReplaceImageCommand's picker will return.
        Host.Dialogs.File(replacement);
        await vm.ReplaceImageCommand.ExecuteAsync(logo);
        photo.IsSelected = true;
        vm.RemoveSelectedImagesCommand.Execute(null);
        int? sent = null;
        // Registers to capture the count that SaveAndClose sends out.
        WeakReferenceMessenger.Default.Register<ImageChangesCountChangedMessage>(this, (_, m) => sent = m.Value);
        await vm.SaveAndCloseCommand.ExecuteAsync(null);
        WeakReferenceMessenger.Default.Unregister<ImageChangesCountChangedMessage>(this);

        // 2 counts the replaced logo plus the removed photo.
        Assert.Equal(2, sent);
        Assert.Equal(2, (await new AppStateService().LoadStateAsync())!.ImageChangesCount);
        // A new view model has no choices in memory, so any it shows must come from saved state.
        var reloaded = new ImageFindReplaceViewModel(new AppStateService(), new DocumentProcessorFactory(new LoggingService()), new FolderPickerService());
        await Initialize(reloaded);
        var choices = reloaded.ExtractedImages.ToDictionary(i => i.FileName);
        Assert.Equal(ImageOperationType.ReplaceWithImage, choices["logo.png"].OperationType);
        Assert.Equal((8, 4), (choices["logo.png"].ReplacementWidth, choices["logo.png"].ReplacementHeight));
        Assert.Equal(ImageOperationType.Remove, choices["photo.png"].OperationType);

        // As Execute hands them to the library's image processor.
        var output = Path.Combine(TestEnvironment.NewFolder("out"), "doc.odt");
        // Hands the reloaded choices to the library the same way Execute does, so the processor's
        // output is checked as well as the saved state.
        using (var processor = new ImageProcessorFactory(new LoggingService()).CreateImageProcessor(document, output, false))
            await processor.ProcessImageOperations(reloaded.ExtractedImages.Select(i => i.ToProcessorImage()).ToList());
        var pictures = Read(output).Keys.Where(k => k.StartsWith("Pictures/")).ToList();
        // The only picture left has the replacement's byte length, so the photo was removed and
        // the logo was swapped.
        Assert.Equal(File.ReadAllBytes(replacement).Length.ToString(), Read(output)[Assert.Single(pictures)]);

        // Other files selected: the page extracts anew and the old choices no longer count.
        WeakReferenceMessenger.Default.Register<ImageChangesCountChangedMessage>(this, (_, m) => sent = m.Value);
        var state = (await new AppStateService().LoadStateAsync())!;
        // Pointing the selection at a new document makes the selected files differ from the ones
        // the choices were made for.
        state.SelectedFiles[0].FullPath = Build("odt", ("logo.png", Logo));
        await new AppStateService().SaveStateAsync(state);
        await Initialize(new ImageFindReplaceViewModel(new AppStateService(), new DocumentProcessorFactory(new LoggingService()), new FolderPickerService()));
        WeakReferenceMessenger.Default.Unregister<ImageChangesCountChangedMessage>(this);
        // Both the sent count and the stored count drop to 0, so the old choices are dropped.
        Assert.Equal((0, 0), (sent, (await new AppStateService().LoadStateAsync())!.ImageChangesCount));
    }

    [Fact]
    public async Task ReplaceWithTextTakesThePromptsTextAndCancelLeavesThePicture()
    {
        var vm = await ViewModelFor(Build("odt", ("logo.png", Logo), ("photo.png", Photo)));
        await ShowAsync(vm);
        var (logo, photo) = (vm.ExtractedImages.Single(i => i.FileName == "logo.png"), vm.ExtractedImages.Single(i => i.FileName == "photo.png"));

        // This answer is used by the first prompt only.
        Host.Dialogs.Prompt("Our logo");
        await Host.Ui.InvokeAsync(() => vm.ReplaceWithTextCommand.ExecuteAsync(logo));
        await Host.Ui.InvokeAsync(() => vm.ReplaceWithTextCommand.ExecuteAsync(photo));  // nothing queued: Cancel

        Assert.Equal((ImageOperationType.ReplaceWithText, "Our logo"), (logo.OperationType, logo.ReplacementText));
        // After Cancel, the photo has no operation at all, not a text replacement with empty text.
        Assert.Equal(ImageOperationType.None, photo.OperationType);
    }
}
