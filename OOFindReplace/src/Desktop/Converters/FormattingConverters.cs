using System.Globalization;
using Microsoft.Maui.Controls;
using OOFindReplace.Desktop.Enums;

namespace OOFindReplace.Desktop.Converters;

/// <summary>
/// One radio button of a tri-state group: checked when the state is TargetState ("Any", "Is" or
/// "IsNot"); checking it sets that state. Unchecking sets nothing, the group's checked button does.
/// </summary>
public class FormattingTriStateToBooleanConverter : IValueConverter
{
    public string TargetState { get; set; } = nameof(FormattingTriState.Any);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == TargetState;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Enum.Parse<FormattingTriState>(TargetState) : Binding.DoNothing;
}

/// <summary>
/// True when a formatting state is set either way (Is or IsNot).
/// </summary>
public class IsNotAnyStateConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is FormattingTriState state && state != FormattingTriState.Any;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Shows an indicator (the underline or strike-through bar) only while its state is Is.
/// </summary>
public class IsStateToVisibilityConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is FormattingTriState.Is;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
