using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OOFindReplace.Desktop.Messages;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The find formatting of one parameter row (In / Not In), edited in place.
/// </summary>
public partial class SetFindFormattingOptionsViewModel : FormattingOptionsViewModel
{
    public SetFindFormattingOptionsViewModel(IServiceProvider services) : base(services)
    {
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

    [RelayCommand]
    private Task SelectFontColor() => OpenColorPicker(ParameterToEdit?.ActualFindFontColor, "Font");

    [RelayCommand]
    private Task SelectHighlightColor() => OpenColorPicker(ParameterToEdit?.ActualFindHighlightColor, "Highlight");
}
