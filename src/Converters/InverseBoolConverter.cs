/*
 * Negates a boolean both ways; anything that is not true, including null or a non-bool, gives
 * true.
 */
using System.Globalization;

namespace TyckTill.Converters;

public class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is true);
}
