using System.Globalization;

namespace TyckTill.Converters;

/// <summary>
/// A valid field keeps the normal placeholder colour; an invalid one is shown in red.
/// </summary>
public class IsValidColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is true ? Colors.DimGray : Colors.Red;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
