// Stands in for CommunityToolkit.Maui.Converters.ByteArrayToImageSourceConverter: byte[] to ImageSource.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

public class ByteArrayToImageSourceConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not byte[] bytes)
            return null;

        return ImageSource.FromStream(() => new MemoryStream(bytes));
    }

    /// <summary>
    /// Stub throws; the toolkit converts stream images back to bytes.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException("One-way converter");
}
