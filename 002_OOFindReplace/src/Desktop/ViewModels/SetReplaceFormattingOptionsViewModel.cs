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
/// The formatting a parameter row applies to its replaced text (Apply / Remove), edited in place.
/// </summary>
public partial class SetReplaceFormattingOptionsViewModel : ObservableObject, IQueryAttributable
{
    private readonly IServiceProvider _services;

    [ObservableProperty]
    private FindReplaceParameter? _parameterToEdit;

    public List<string> CommonStyleNames { get; } = SetFindFormattingOptionsViewModel.StyleNames;

    public SetReplaceFormattingOptionsViewModel(IServiceProvider services)
    {
        _services = services;
        WeakReferenceMessenger.Default.Register<SetReplaceFormattingOptionsViewModel, ColorSelectedMessage>(this, (vm, m) =>
        {
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualReplaceFontColor = m.Value;
        });
        WeakReferenceMessenger.Default.Register<SetReplaceFormattingOptionsViewModel, HighlightColorSelectedMessage>(this, (vm, m) =>
        {
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualReplaceHighlightColor = m.Value;
        });
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue(nameof(ParameterToEdit), out var parameter))
            ParameterToEdit = parameter as FindReplaceParameter;
    }

    [RelayCommand]
    private Task SelectReplaceFontColor() => OpenColorPicker(ParameterToEdit?.ActualReplaceFontColor, "Font");

    [RelayCommand]
    private Task SelectReplaceHighlightColor() => OpenColorPicker(ParameterToEdit?.ActualReplaceHighlightColor, "Highlight");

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
