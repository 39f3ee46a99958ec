/*
 * Lets one parameter row's replace-side font and highlight colours be picked through the shared
 * colour picker. The two commands open the picker with the row's current colour. Each pick comes
 * back as a message, which is written to ParameterToEdit only when its SenderToken is this view
 * model, so picks made for the find-side editor are ignored.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using OOFindReplace.Desktop.Messages;

namespace OOFindReplace.Desktop.ViewModels;

/// <summary>
/// The formatting a parameter row applies to its replaced text (Apply / Remove), edited in place.
/// </summary>
public partial class SetReplaceFormattingOptionsViewModel : FormattingOptionsViewModel
{
    public SetReplaceFormattingOptionsViewModel(IServiceProvider services) : base(services)
    {
        WeakReferenceMessenger.Default.Register<SetReplaceFormattingOptionsViewModel, ColorSelectedMessage>(this, (vm, m) =>
        {
            // A colour picked while no row is being edited is dropped.
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualReplaceFontColor = m.Value;
        });
        WeakReferenceMessenger.Default.Register<SetReplaceFormattingOptionsViewModel, HighlightColorSelectedMessage>(this, (vm, m) =>
        {
            if (m.SenderToken == vm && vm.ParameterToEdit != null)
                vm.ParameterToEdit.ActualReplaceHighlightColor = m.Value;
        });
    }

    [RelayCommand]
    private Task SelectReplaceFontColor() => OpenColorPicker(ParameterToEdit?.ActualReplaceFontColor, "Font");

    [RelayCommand]
    private Task SelectReplaceHighlightColor() => OpenColorPicker(ParameterToEdit?.ActualReplaceHighlightColor, "Highlight");
}
