using System.Globalization;

namespace OOFindReplace.Desktop.Converters;

// Temporary copies for the image page until the page-loading branch brings the converters in;
// deleted at merge.

/// <summary>true to false and back.</summary>
public class InverseBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}

/// <summary>Fill mode (true) shows the picture filling its box, else the whole picture fits in it.</summary>
public class BoolToAspectConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Aspect.AspectFill : Aspect.AspectFit;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is Aspect.AspectFill;
}
