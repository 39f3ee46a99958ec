using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Views;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// What the find and the replace formatting pages share: the row comes as the "ParameterToEdit"
/// navigation parameter and is edited in place, so the parameter entry page sees every change.
/// </summary>
public abstract partial class FormattingOptionsViewModel : ObservableObject, IQueryAttributable
{
    /// <summary>The placeholder (no style) first, then the usual paragraph styles.</summary>
    private static readonly List<string> StyleNames =
    [
        FindReplaceParameter.DefaultStylePlaceholder, "Default Paragraph Style", "Heading 1", "Heading 2",
        "Heading 3", "Heading 4", "Heading 5", "Heading 6", "Title", "Subtitle", "Body Text", "Quote",
        "List Paragraph", "Caption"
    ];

    private readonly IServiceProvider _services;

    [ObservableProperty]
    private FindReplaceParameter? _parameterToEdit;

    public List<string> CommonStyleNames { get; } = StyleNames;

    protected FormattingOptionsViewModel(IServiceProvider services)
    {
        _services = services;
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue(nameof(ParameterToEdit), out var parameter))
            ParameterToEdit = parameter as FindReplaceParameter;
    }

    /// <summary>The row is already changed in place; it is saved with the others on the entry page.</summary>
    [RelayCommand]
    private async Task CloseWindow()
    {
        await Shell.Current.GoToAsync("..");
    }

    /// <summary>Opens the colour picker modally; this view model is the token of its own picks.</summary>
    protected async Task OpenColorPicker(Color? color, string colorType)
    {
        if (color == null)
            return;
        var page = _services.GetRequiredService<ColorPickerPage>();
        ((ColorPickerViewModel)page.BindingContext).Prepare(color, this, colorType);
        await Shell.Current.Navigation.PushModalAsync(page);
    }
}
