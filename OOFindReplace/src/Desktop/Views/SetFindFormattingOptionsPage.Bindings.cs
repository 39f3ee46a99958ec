/*
 * Provides static path helpers that let the page's bindings read and write values reached through
 * a SetFindFormattingOptionsViewModel, mostly on the FindReplaceParameter held in its
 * ParameterToEdit. Each Get method walks the path one step at a time from the view model and
 * returns a (Value, Resolved) tuple, where Resolved is true only when every object along the path
 * was non-null. Each Set method walks the same path and assigns only when the path is complete;
 * otherwise it does nothing. The ...Source helpers return the objects on the path, either the view
 * model itself or its ParameterToEdit. FindBold, FindItalics, FindUnderline and FindStrikeThru
 * have numbered copies with identical bodies that all share one stored value per property.
 */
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
    /// Resolves the view model's CloseWindowCommand over a one-step path. A null view model yields
    /// (null, false) instead of throwing. Nothing in this class assigns the command, so this path
    /// is only read.
    /// </summary>
    private static (
        CommunityToolkit.Mvvm.Input.IAsyncRelayCommand Value,
        bool Resolved
    ) GetCloseWindowCommand(SetFindFormattingOptionsViewModel source)
    {
        // stage0 holds the same reference as source, so the null check on source also guards the
        // read through stage0.
        SetFindFormattingOptionsViewModel stage0 = source;
        if (source != null)
        {
            return (stage0.CloseWindowCommand, true);
        }

        // The default tuple is (null, false). The false Resolved flag tells the caller that the
        // view model was missing, as opposed to the view model holding a null command.
        return default;
    }

    /// <summary>
    /// Returns the view model unchanged as the only object on the close-command path. There is no
    /// null check, so a null argument comes back as null.
    /// </summary>
    private static object CloseWindowCommandSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Reads TextToFind over a two-step path: view model, then ParameterToEdit. Example: with both
    /// present and TextToFind "abc", the result is ("abc", true). With TextToFind null it is (null,
    /// true). With ParameterToEdit null it is (null, false).
    /// </summary>
    private static (string Value, bool Resolved) GetTextToFind(
        SetFindFormattingOptionsViewModel source
    )
    {
        // stage0 is typed object so one variable can carry each step of the path. Each step casts
        // it back to the type it expects before reading the next member.
        object stage0 = source;
        if (source != null)
        {
            // stage0 is replaced by the next object on the path. From here on, the null check
            // tests the parameter rather than the view model.
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).TextToFind, true);
            }
        }

        // This is reached when either the view model or its ParameterToEdit is null. Both cases
        // give (null, false), so the caller cannot tell which link was missing.
        return default;
    }

    /// <summary>
    /// Writes TextToFind only when both the view model and its ParameterToEdit are non-null. When
    /// either is null, the value is dropped silently and no exception is raised.
    /// </summary>
    private static void SetTextToFind(
        SetFindFormattingOptionsViewModel target,
        string value
    )
    {
        object stage0 = target;
        if (target != null)
        {
            // ParameterToEdit is read again on every call and not cached, so a write always lands
            // on whatever parameter the view model holds at that moment.
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                ((FindReplaceParameter)stage0).TextToFind = value;
            }
        }
    }

    /// <summary>
    /// Returns the view model as the first object on the TextToFind path. A null argument is passed
    /// through as null.
    /// </summary>
    private static object TextToFindViewModelSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns the second object on the path. Unlike the getter and setter, this does not check
    /// source for null, so a null view model raises NullReferenceException. A null ParameterToEdit
    /// is simply returned as null.
    /// </summary>
    private static object TextToFindParameterSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads the nullable highlight color through ParameterToEdit. Resolved separates a color that
    /// is stored as null, giving (null, true), from a missing parameter, giving (null, false).
    /// </summary>
    private static (
        global::Microsoft.Maui.Graphics.Color? Value,
        bool Resolved
    ) GetActualFindHighlightColor(SetFindFormattingOptionsViewModel source)
    {
        object stage0 = source;
        if (source != null)
        {
            stage0 = ((SetFindFormattingOptionsViewModel)stage0).ParameterToEdit;
            if (stage0 != null)
            {
                return (((FindReplaceParameter)stage0).ActualFindHighlightColor, true);
            }
        }

        return default;
    }

    /// <summary>
    /// Writes the highlight color through ParameterToEdit. A null value is assigned as-is, so this
    /// path can clear the color. When the path is broken, nothing is written.
    /// </summary>
    private static void SetActualFindHighlightColor(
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

    /// <summary>
    /// Returns the view model as the first object on the highlight color path. There is no null
    /// check.
    /// </summary>
    private static object ActualFindHighlightColorViewModelSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns ParameterToEdit. As with the other parameter sources, a null view model throws here
    /// instead of yielding null.
    /// </summary>
    private static object ActualFindHighlightColorParameterSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Follows the same two-step path and null handling as the highlight color getter, but reads
    /// ActualFindFontColor.
    /// </summary>
    private static (
        global::Microsoft.Maui.Graphics.Color? Value,
        bool Resolved
    ) GetActualFindFontColor(SetFindFormattingOptionsViewModel source)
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
    /// Assigns the nullable font color when the path is complete. A null value is written through
    /// unchanged.
    /// </summary>
    private static void SetActualFindFontColor(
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

    /// <summary>
    /// Returns the view model as the first object on the font color path.
    /// </summary>
    private static object ActualFindFontColorViewModelSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns ParameterToEdit and dereferences source without checking it for null.
    /// </summary>
    private static object ActualFindFontColorParameterSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads CalculatedFontAttributes from the parameter. Nothing in this class writes that
    /// property, so this path only flows from the parameter to the page. On a broken path the
    /// result is (FontAttributes.None, false).
    /// </summary>
    private static (
        global::Microsoft.Maui.Controls.FontAttributes Value,
        bool Resolved
    ) GetCalculatedFontAttributes(SetFindFormattingOptionsViewModel source)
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

    /// <summary>
    /// Returns the view model as the first object on the font attributes path.
    /// </summary>
    private static object CalculatedFontAttributesViewModelSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns ParameterToEdit. A null view model throws NullReferenceException.
    /// </summary>
    private static object CalculatedFontAttributesParameterSource(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindUnderline as a FormattingTriState. On a broken path, Value is the enum's zero
    /// value with Resolved false, so a caller must check Resolved rather than trusting Value.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindUnderline1(SetFindFormattingOptionsViewModel source)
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
    /// Assigns FindUnderline only when both links are present. Otherwise the call has no effect.
    /// </summary>
    private static void SetFindUnderline1(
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

    /// <summary>
    /// Returns the view model as the first object on this FindUnderline path.
    /// </summary>
    private static object FindUnderlineViewModelSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns ParameterToEdit without a null check on source.
    /// </summary>
    private static object FindUnderlineParameterSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindStrikeThru with the same null handling as the other tri-state getters.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindStrikeThru1(SetFindFormattingOptionsViewModel source)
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
    /// Writes FindStrikeThru when the path is complete and silently skips it otherwise.
    /// </summary>
    private static void SetFindStrikeThru1(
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

    private static object FindStrikeThruViewModelSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindStrikeThruParameterSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindItalics. The copies numbered 2 and 3 read the same property in the same way, so
    /// all three always agree.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindItalics1(SetFindFormattingOptionsViewModel source)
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
    /// Writes FindItalics. Because every numbered copy targets the one stored property, a write
    /// through this setter is seen by all FindItalics getters.
    /// </summary>
    private static void SetFindItalics1(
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

    private static object FindItalicsViewModelSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindItalicsParameterSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Behaves the same as GetFindItalics1. It is a separate method over the same FindItalics
    /// value.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindItalics2(SetFindFormattingOptionsViewModel source)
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
    /// Same write as SetFindItalics1. Using it or the other copies changes the same FindItalics
    /// property.
    /// </summary>
    private static void SetFindItalics2(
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

    private static object FindItalicsViewModelSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindItalicsParameterSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Third identical reader of FindItalics. On a broken path it returns the enum's zero value
    /// with Resolved false.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindItalics3(SetFindFormattingOptionsViewModel source)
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
    /// Third identical writer of FindItalics. It is skipped when the view model or parameter is
    /// null.
    /// </summary>
    private static void SetFindItalics3(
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

    private static object FindItalicsViewModelSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindItalicsParameterSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Second copy of the FindUnderline reader. Its behavior matches GetFindUnderline1 exactly.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindUnderline2(SetFindFormattingOptionsViewModel source)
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
    /// Second copy of the FindUnderline writer. It writes the same property that the other
    /// underline setters write.
    /// </summary>
    private static void SetFindUnderline2(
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

    private static object FindUnderlineViewModelSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindUnderlineParameterSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Third FindUnderline reader, with the same two null checks and default result.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindUnderline3(SetFindFormattingOptionsViewModel source)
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
    /// Third FindUnderline writer. A value written through it is returned by every FindUnderline
    /// getter.
    /// </summary>
    private static void SetFindUnderline3(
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

    private static object FindUnderlineViewModelSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindUnderlineParameterSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Fourth FindUnderline reader. It is identical to the earlier copies.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindUnderline4(SetFindFormattingOptionsViewModel source)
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
    /// Fourth FindUnderline writer. It does nothing when the path is broken.
    /// </summary>
    private static void SetFindUnderline4(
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

    private static object FindUnderlineViewModelSource4(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    /// <summary>
    /// Returns ParameterToEdit for the fourth underline path. A null view model throws here.
    /// </summary>
    private static object FindUnderlineParameterSource4(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Reads FindBold. Copies 2 and 3 below read the same property and return the same tuple for
    /// the same view model.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindBold1(SetFindFormattingOptionsViewModel source)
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
    /// Writes FindBold through ParameterToEdit when both links exist. All FindBold copies share
    /// this one stored value.
    /// </summary>
    private static void SetFindBold1(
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

    private static object FindBoldViewModelSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindBoldParameterSource1(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Second FindBold reader, identical to GetFindBold1.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindBold2(SetFindFormattingOptionsViewModel source)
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
    /// Second FindBold writer. It has the same silent no-op on a null view model or parameter.
    /// </summary>
    private static void SetFindBold2(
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

    private static object FindBoldViewModelSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindBoldParameterSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Third FindBold reader. A broken path gives the enum's zero value with Resolved false.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindBold3(SetFindFormattingOptionsViewModel source)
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
    /// Third FindBold writer. It targets the same FindBold property as the other copies.
    /// </summary>
    private static void SetFindBold3(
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

    private static object FindBoldViewModelSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindBoldParameterSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Second FindStrikeThru reader, matching GetFindStrikeThru1.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindStrikeThru2(SetFindFormattingOptionsViewModel source)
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
    /// Second FindStrikeThru writer. Its writes are visible to every strike-through getter.
    /// </summary>
    private static void SetFindStrikeThru2(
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

    private static object FindStrikeThruViewModelSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindStrikeThruParameterSource2(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Third FindStrikeThru reader, with the same two-step null handling.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindStrikeThru3(SetFindFormattingOptionsViewModel source)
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
    /// Third FindStrikeThru writer. It is skipped when either link on the path is null.
    /// </summary>
    private static void SetFindStrikeThru3(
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

    private static object FindStrikeThruViewModelSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }

    private static object FindStrikeThruParameterSource3(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source.ParameterToEdit;
    }

    /// <summary>
    /// Fourth FindStrikeThru reader, identical to the earlier copies.
    /// </summary>
    private static (
        global::OOFindReplace.Desktop.Enums.FormattingTriState Value,
        bool Resolved
    ) GetFindStrikeThru4(SetFindFormattingOptionsViewModel source)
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
    /// Fourth FindStrikeThru writer. It assigns only when both the view model and ParameterToEdit
    /// are present.
    /// </summary>
    private static void SetFindStrikeThru4(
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
    /// Returns the view model as the first object on the fourth strike-through path. A null
    /// argument is returned as null.
    /// </summary>
    private static object FindStrikeThruViewModelSource4(
        SetFindFormattingOptionsViewModel source
    )
    {
        return source;
    }
}
