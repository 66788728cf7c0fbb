/*
 * Reports whether a bound sequence has any element; binding back throws.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// True when the bound collection holds at least one element.
    /// </summary>
    public class CollectionHasElementsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any stops at the first element, so a lazy sequence is not walked in full. Null or a
            // non-enumerable value gives false, and a non-empty string counts as true because it
            // is IEnumerable.
            return value is IEnumerable items && items.Cast<object>().Any();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
