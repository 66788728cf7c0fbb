using System;
using System.Globalization;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// Height for a list showing every element: the element count times the row height in the parameter (50 if none).
    /// </summary>
    public class CollectionElementsToNumberHightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var count = (value as IEnumerable)?.Cast<object>().Count() ?? 0;
            return count * System.Convert.ToDouble(parameter ?? 50, CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
