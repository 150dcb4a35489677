using System.Globalization;

namespace TyckTill.Converters;

/// <summary>
/// True for text with a value, false for null, empty or blank.
/// </summary>
public class EmptyValueToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value?.ToString());

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
