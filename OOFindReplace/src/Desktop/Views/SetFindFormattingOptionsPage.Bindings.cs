using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using OOFindReplace.Desktop.Enums;
using OOFindReplace.Desktop.Models;
using OOFindReplace.Desktop.ViewModels;

namespace OOFindReplace.Desktop.Views;

public partial class SetFindFormattingOptionsPage : ContentPage
{
    /// <summary>
    /// Reads CloseWindowCommand from the view model. The flag is true only when a view model is
    /// present; with a null source the default tuple is returned, so the value is null and the flag
    /// is false.
    /// </summary>
    private static (
        CommunityToolkit.Mvvm.Input.IAsyncRelayCommand Value,
        bool Resolved
    ) Resolve_95B2EC2DE81A308D(SetFindFormattingOptionsViewModel source)
    {
        SetFindFormattingOptionsViewModel stage0 = source;
        if (source != null)
        {
            // stage0 is the same reference as source, so the null check above also covers this
            // member access.
            return (stage0.CloseWindowCommand, true);
        }

        // default here is (null, false). Callers must use the flag, not the null value, to tell
        // "no source" from a resolved value.
        return default;
    }

    /// <summary>
    /// Returns the view model itself, unchanged, so it can act as the first object in the watched
    /// chain. A null source comes back as null.
    /// </summary>
    private static object Resolve_A8251FB8A6781FEE(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Reads ParameterToEdit.TextToFind. Each link in the chain is checked for null, so a missing
    /// view model or a missing entry gives (null, false) instead of throwing.
    /// </summary>
    private static (string Value, bool Resolved) Resolve_EF146B8D01DAC0D8(
        SetFindFormattingOptionsViewModel source
    )
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                // A resolved null is possible here: the flag is true even when TextToFind itself
                // is null, as long as both the view model and the entry exist.
                return (((FindReplaceParameter)stage0).TextToFind, true);
            }
        }

        // Either link was null: (null, false) means nothing was read.
        return default;
    }

    /// <summary>
    /// Writes TextToFind back into the entry being edited. If the view model or its ParameterToEdit
    /// is null, the value is dropped silently and nothing throws.
    /// </summary>
    private static void Apply_E09FE8352C0737F3(
        SetFindFormattingOptionsViewModel target,
        string value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            // The entry is re-read at write time, so a write always goes to whatever entry is
            // current, not to one captured earlier.
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).TextToFind = value;
            }
        }
    }

    private static object Resolve_015635F342E7DE8C(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Unlike the tuple resolvers, this dereferences source without a check. A null source throws
    /// NullReferenceException. A null ParameterToEdit is returned as null.
    /// </summary>
    private static object Resolve_FD2B67DE06C68A60(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads the highlight colour the search must match. Color? allows null as a real resolved
    /// value. Only the flag says whether the chain resolved.
    /// </summary>
    private static (
        global::Microsoft.Maui.Graphics.Color? Value,
        bool Resolved
    ) Resolve_191D2F0C2CC99A3E(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                // The value is returned as stored, with no conversion or defaulting of a null
                // colour.
                return (((FindReplaceParameter)stage0).ActualFindHighlightColor, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Writes the chosen highlight colour into the entry. Null is accepted and stored. The write is
    /// skipped when either link is null.
    /// </summary>
    private static void Apply_15C24C883028572F(
        SetFindFormattingOptionsViewModel target,
        global::Microsoft.Maui.Graphics.Color? value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).ActualFindHighlightColor = value;
            }
        }
    }

    private static object Resolve_72E10F94A487CF51(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_ADB4112F8D54590B(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Same pattern as the highlight colour, for ActualFindFontColor. Null is a valid resolved
    /// value, distinct from the (null, false) returned on a broken chain.
    /// </summary>
    private static (
        global::Microsoft.Maui.Graphics.Color? Value,
        bool Resolved
    ) Resolve_F8789F2E3C729198(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).ActualFindFontColor, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Stores the font colour on the current entry, or does nothing if there is no view model or no
    /// entry.
    /// </summary>
    private static void Apply_6CCA1D74E4F62765(
        SetFindFormattingOptionsViewModel target,
        global::Microsoft.Maui.Graphics.Color? value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).ActualFindFontColor = value;
            }
        }
    }

    private static object Resolve_D23B0E91BD5820CD(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_D1DB68C7C1960112(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads CalculatedFontAttributes. No matching writer exists, so this path only flows from the
    /// entry to the view. When unresolved, the value is FontAttributes.None (the enum's zero) and
    /// the flag is false.
    /// </summary>
    private static (
        global::Microsoft.Maui.Controls.FontAttributes Value,
        bool Resolved
    ) Resolve_560E5040B04D9F87(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).CalculatedFontAttributes, true);
            }
        }

        return default;
    }

    private static object Resolve_38D49F69A43A7FF2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_271F357EAA0D8C0D(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindUnderline, a FormattingTriState. When unresolved, the value is the enum's zero
    /// member with the flag false. Callers must check the flag, because that zero may also be a
    /// legitimate setting.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_A0BB5878546F9997(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindUnderline, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Writes the underline tri-state back to the entry. Silently skipped on a null view model or
    /// entry.
    /// </summary>
    private static void Apply_82EC9C0A879B783A(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindUnderline = value;
            }
        }
    }

    private static object Resolve_074DA2BCF34A687B(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_899C9E18CE843C08(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindStrikeThru. Same null handling and default-on-failure rule as the underline
    /// reader.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_CAD406B3B7818746(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindStrikeThru, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Stores the strikethrough tri-state on the current entry when one exists.
    /// </summary>
    private static void Apply_06A7A7F1BB272B75(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindStrikeThru = value;
            }
        }
    }

    private static object Resolve_59C27AC73925C437(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_10776D6A33DBD9FC(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindItalics. Several reader/writer pairs below target this same property, so a write
    /// through any of them is seen by all of them.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_9B839A1A4DF17878(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindItalics, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Writes FindItalics. The pairs for FindItalics, FindUnderline, FindBold and FindStrikeThru
    /// each repeat this null-guarded pattern. A change to one property's handling has to be made in
    /// every pair that targets it.
    /// </summary>
    private static void Apply_EC71DBFAE84877DB(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindItalics = value;
            }
        }
    }

    private static object Resolve_819B13BDB9D5E28B(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_FC9FBE41EC9D902F(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Another reader of FindItalics, with the same behaviour as the one above.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_FC3741B452E4A5D8(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindItalics, true);
            }
        }

        return default;
    }

    private static void Apply_17C8E7E1AF658082(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindItalics = value;
            }
        }
    }

    private static object Resolve_A63BAC95FD1D54F5(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_FEEF15834CE4915E(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// A third reader of FindItalics, which resolves and defaults identically.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_3A7A0834BBC975BA(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindItalics, true);
            }
        }

        return default;
    }

    private static void Apply_85B903010E7E856E(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindItalics = value;
            }
        }
    }

    private static object Resolve_017B2A7E01B535FC(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_B2CD85838C8B9109(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Another reader of FindUnderline. It shares the state with the other underline pairs.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_C123782E8444CE44(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindUnderline, true);
            }
        }

        return default;
    }

    private static void Apply_927C444416F06D76(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindUnderline = value;
            }
        }
    }

    private static object Resolve_622CA18E535A955E(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_D81ABA065C36F642(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_6ED81C18606C8926(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindUnderline, true);
            }
        }

        return default;
    }

    private static void Apply_21579CC2EF35CCB0(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindUnderline = value;
            }
        }
    }

    private static object Resolve_9640BCFCEF975C86(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_024164587CFEDC62(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_762BA837ADAD056B(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindUnderline, true);
            }
        }

        return default;
    }

    private static void Apply_0B99C1C370729B54(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindUnderline = value;
            }
        }
    }

    private static object Resolve_64E75EF22E63FE79(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_88AE87FA9F69CD3C(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindBold. An unresolved chain gives the enum's zero member with the flag false.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_B56637C94211C6ED(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindBold, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Writes FindBold to the current entry. Skipped when the view model or entry is null.
    /// </summary>
    private static void Apply_B09C82530DC3A79F(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindBold = value;
            }
        }
    }

    private static object Resolve_7C8C1F28CE98F129(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_13FC3B2685EE85B8(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// A second FindBold reader, with the same semantics.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_E7E1FA7BF41BFBB5(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindBold, true);
            }
        }

        return default;
    }

    private static void Apply_8741BDA413864D95(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindBold = value;
            }
        }
    }

    private static object Resolve_8B51F07EB268B264(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_99AD04FD1D445BA3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// A third FindBold reader, with the same semantics.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_509B29CECB6312E0(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindBold, true);
            }
        }

        return default;
    }

    private static void Apply_7735646D7ED4AD90(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindBold = value;
            }
        }
    }

    private static object Resolve_09A4070EBDE4B432(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_ADE6120DC478144F(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Another FindStrikeThru reader. All strikethrough pairs read and write the same field.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_3EC4833C72C867A3(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindStrikeThru, true);
            }
        }

        return default;
    }

    private static void Apply_F63C509D932C59FC(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindStrikeThru = value;
            }
        }
    }

    private static object Resolve_5B14A728B939652B(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object Resolve_64CF4B2BA72E8F33(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_A1E79B0D816CF453(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindStrikeThru, true);
            }
        }

        return default;
    }

    private static void Apply_E0E502078F4B50CA(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindStrikeThru = value;
            }
        }
    }

    private static object Resolve_4C1E9A2B7D3F6058(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Dereferences source without a null check, like the other single-object resolvers that return
    /// ParameterToEdit.
    /// </summary>
    private static object Resolve_B7A03D5E91C2F486(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) Resolve_2E8D6F41A0B93C75(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).FindStrikeThru, true);
            }
        }

        return default;
    }

    private static void Apply_9F5C03B8E6D1A247(
        SetFindFormattingOptionsViewModel target,
        global::OOFindReplace.Desktop.Enums.FormattingTriState value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).FindStrikeThru = value;
            }
        }
    }

    /// <summary>
    /// Returns the view model unchanged. Null passes through as null.
    /// </summary>
    private static object Resolve_13FA0EE49C0C9148(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }
}
