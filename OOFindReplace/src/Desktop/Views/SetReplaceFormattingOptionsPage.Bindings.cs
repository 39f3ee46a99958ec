#pragma warning disable

namespace OOFindReplace.Desktop.Views;

public partial class SetReplaceFormattingOptionsPage : ContentPage 
{
    private static (global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand? Source, bool IsValid) GetCloseWindowCommand(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel viewModel => (viewModel.CloseWindowCommand, true),
            _ => (null, false)
        };
    }

    private static object CloseWindowCommandSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static (string? Source, bool IsValid) GetTextToReplace(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.TextToReplace, true),
            _ => (null, false)
        };
    }

    private static void SetTextToReplace(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::System.String value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.TextToReplace = value;
        }
    }

    private static object TextToReplaceViewModelSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object TextToReplaceParameterSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::Microsoft.Maui.Graphics.Color? Source, bool IsValid) GetActualReplaceHighlightColor(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ActualReplaceHighlightColor, true),
            _ => (null, false)
        };
    }

    private static void SetActualReplaceHighlightColor(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::Microsoft.Maui.Graphics.Color value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ActualReplaceHighlightColor = value;
        }
    }

    private static object ActualReplaceHighlightColorViewModelSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ActualReplaceHighlightColorParameterSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::Microsoft.Maui.Graphics.Color? Source, bool IsValid) GetActualReplaceFontColor(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ActualReplaceFontColor, true),
            _ => (null, false)
        };
    }

    private static void SetActualReplaceFontColor(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::Microsoft.Maui.Graphics.Color value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ActualReplaceFontColor = value;
        }
    }

    private static object ActualReplaceFontColorViewModelSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ActualReplaceFontColorParameterSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::Microsoft.Maui.Controls.FontAttributes Source, bool IsValid) GetCalculatedReplaceFontAttributes(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.CalculatedReplaceFontAttributes, true),
            _ => default
        };
    }

    private static object CalculatedReplaceFontAttributesViewModelSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object CalculatedReplaceFontAttributesParameterSource(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceUnderline1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceUnderline, true),
            _ => default
        };
    }

    private static void SetReplaceUnderline1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceUnderline = value;
        }
    }

    private static object ReplaceUnderlineViewModelSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceUnderlineParameterSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceStrikeThru1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceStrikeThru, true),
            _ => default
        };
    }

    private static void SetReplaceStrikeThru1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceStrikeThru = value;
        }
    }

    private static object ReplaceStrikeThruViewModelSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceStrikeThruParameterSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceItalics1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceItalics, true),
            _ => default
        };
    }

    private static void SetReplaceItalics1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceItalics = value;
        }
    }

    private static object ReplaceItalicsViewModelSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceItalicsParameterSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceItalics2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceItalics, true),
            _ => default
        };
    }

    private static void SetReplaceItalics2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceItalics = value;
        }
    }

    private static object ReplaceItalicsViewModelSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceItalicsParameterSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceItalics3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceItalics, true),
            _ => default
        };
    }

    private static void SetReplaceItalics3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceItalics = value;
        }
    }

    private static object ReplaceItalicsViewModelSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceItalicsParameterSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceUnderline2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceUnderline, true),
            _ => default
        };
    }

    private static void SetReplaceUnderline2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceUnderline = value;
        }
    }

    private static object ReplaceUnderlineViewModelSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceUnderlineParameterSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceUnderline3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceUnderline, true),
            _ => default
        };
    }

    private static void SetReplaceUnderline3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceUnderline = value;
        }
    }

    private static object ReplaceUnderlineViewModelSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceUnderlineParameterSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceUnderline4(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceUnderline, true),
            _ => default
        };
    }

    private static void SetReplaceUnderline4(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceUnderline = value;
        }
    }

    private static object ReplaceUnderlineViewModelSource4(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceUnderlineParameterSource4(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceBold1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceBold, true),
            _ => default
        };
    }

    private static void SetReplaceBold1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceBold = value;
        }
    }

    private static object ReplaceBoldViewModelSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceBoldParameterSource1(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceBold2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceBold, true),
            _ => default
        };
    }

    private static void SetReplaceBold2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceBold = value;
        }
    }

    private static object ReplaceBoldViewModelSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceBoldParameterSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceBold3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceBold, true),
            _ => default
        };
    }

    private static void SetReplaceBold3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceBold = value;
        }
    }

    private static object ReplaceBoldViewModelSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceBoldParameterSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceStrikeThru2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceStrikeThru, true),
            _ => default
        };
    }

    private static void SetReplaceStrikeThru2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceStrikeThru = value;
        }
    }

    private static object ReplaceStrikeThruViewModelSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceStrikeThruParameterSource2(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceStrikeThru3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceStrikeThru, true),
            _ => default
        };
    }

    private static void SetReplaceStrikeThru3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj, global::OOFindReplace.Desktop.Enums.FormattingTriState value)
    {
        if (obj?.ParameterToEdit is { } parameter)
        {
            parameter.ReplaceStrikeThru = value;
        }
    }

    private static object ReplaceStrikeThruViewModelSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj;
    }

    private static object ReplaceStrikeThruParameterSource3(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj.ParameterToEdit;
    }

    private static (global::OOFindReplace.Desktop.Enums.FormattingTriState Source, bool IsValid) GetReplaceStrikeThru4(global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel obj)
    {
        return obj switch
        {
            global::OOFindReplace.Desktop.ViewModels.SetReplaceFormattingOptionsViewModel { 
                ParameterToEdit: { } parameter
             } => (parameter.ReplaceStrikeThru, true),
            _ => default
        };
    }
}
