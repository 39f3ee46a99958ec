using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.Views;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The find formatting of one parameter row. The row comes as the "ParameterToEdit" navigation
/// parameter and is edited in place, so the parameter entry page sees every change.
/// </summary>
public partial class SetFindFormattingOptionsViewModel : ObservableObject, IQueryAttributable
{
    /// <summary>The placeholder (no style) first, then the usual paragraph styles.</summary>
    internal static readonly List<string> StyleNames =
    [
        FindReplaceParameter.DefaultStylePlaceholder, "Default Paragraph Style", "Heading 1", "Heading 2",
        "Heading 3", "Heading 4", "Heading 5", "Heading 6", "Title", "Subtitle", "Body Text", "Quote",
        "List Paragraph", "Caption"
    ];

    private readonly IServiceProvider _services;

    [ObservableProperty]
    private FindReplaceParameter? _parameterToEdit;

    public List<string> CommonStyleNames { get; } = StyleNames;

    public SetFindFormattingOptionsViewModel(IServiceProvider services)
    {
        _services = services;
        // The colour picker answers everyone; this view model is the token of its own picks only.
        WeakReferenceMessenger.Default.Register<SetFindFormattingOptionsViewModel, ColorSelectedMessage>(this, (vm, m) =>
        {
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualFindFontColor = m.Value;
        });
        WeakReferenceMessenger.Default.Register<SetFindFormattingOptionsViewModel, HighlightColorSelectedMessage>(this, (vm, m) =>
        {
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualFindHighlightColor = m.Value;
        });
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue(nameof(ParameterToEdit), out var parameter))
            ParameterToEdit = parameter as FindReplaceParameter;
    }

    [RelayCommand]
    private Task SelectFontColor() => OpenColorPicker(ParameterToEdit?.ActualFindFontColor, "Font");

    [RelayCommand]
    private Task SelectHighlightColor() => OpenColorPicker(ParameterToEdit?.ActualFindHighlightColor, "Highlight");

    /// <summary>The row is already changed in place; it is saved with the others on the entry page.</summary>
    [RelayCommand]
    private async Task CloseWindow()
    {
        await Shell.Current.GoToAsync("..");
    }

    private async Task OpenColorPicker(Color? color, string colorType)
    {
        if (color == null)
            return;
        var page = _services.GetRequiredService<ColorPickerPage>();
        ((ColorPickerViewModel)page.BindingContext).Prepare(color, this, colorType);
        await Shell.Current.Navigation.PushModalAsync(page);
    }
}
