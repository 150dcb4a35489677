using System.Collections;
using System.Globalization;

namespace TyckTill.Converters;

/// <summary>
/// True for a collection with at least one element, so a list shows only when it has something.
/// </summary>
public class CollectionHasElementsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is IEnumerable collection && collection.GetEnumerator().MoveNext();

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
