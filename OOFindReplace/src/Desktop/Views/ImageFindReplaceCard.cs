namespace OOFindReplace.Desktop.Views;

/// <summary>
/// Loads the card of one picture (ImageFindReplacePage.xaml) for the page's item template; Page is
/// the page, whose resources the card uses.
/// </summary>
internal sealed class ImageTemplateLoader
{
    public ImageFindReplacePage Page = null!;

    public object LoadDataTemplate() => new ImageFindReplaceCard(Page);
}

/// <summary>The card of one picture on ImageFindReplacePage.</summary>
public partial class ImageFindReplaceCard : Border
{
    private readonly ImageFindReplacePage _page;

    public ImageFindReplaceCard(ImageFindReplacePage page)
    {
        _page = page;
        Resources.MergedDictionaries.Add(page.Resources);
        InitializeComponent();
    }

    private void OnDocumentNamesClicked(object? sender, TappedEventArgs e) => _page.OnDocumentNamesClicked(sender, e);
}
