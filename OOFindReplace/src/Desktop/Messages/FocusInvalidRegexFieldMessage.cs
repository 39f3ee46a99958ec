/*
 * Bundles a FindReplaceParameter and a FocusTargetField into one tuple value, so messenger
 * recipients read both from Value.Parameter and Value.Field.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.ViewModels;


namespace OOFindReplace.Desktop.Messages;

public class FocusInvalidRegexFieldMessage : ValueChangedMessage<(FindReplaceParameter Parameter, FocusTargetField Field)>
{
    public FocusInvalidRegexFieldMessage(FindReplaceParameter parameter, FocusTargetField field)
        : base((parameter, field))
    {
    }
}
