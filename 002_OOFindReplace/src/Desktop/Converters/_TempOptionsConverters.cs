// Temporary copies of two converters that are written on branch i6a, so that OptionsPage compiles
// here; this file goes when the branches are merged.
using System.Globalization;

namespace OOFindReplace.Desktop.Converters;

/// <summary>
/// True when the value is a non-empty string.
/// </summary>
public class StringNotEmptyConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrEmpty(value as string);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>
/// Shows an installed flag as "Installed" or "Not installed".
/// </summary>
public class BoolToInstalledTextConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? "Installed" : "Not installed";

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
