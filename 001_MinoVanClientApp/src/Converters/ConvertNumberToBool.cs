/*
 * A binding converter that gives true only for a double strictly between 0 and 100, so 0 and 100
 * give false. A null or non-double value makes the unboxing cast throw, and ConvertBack returns
 * the value unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    class ConvertNumberToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value < 100 && ((double)value) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
