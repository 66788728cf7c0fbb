/*
 * Turns a bound flag into one of two resource colours for one-way bindings; ConvertBack throws, so
 * the converter must not sit on a two-way binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// True to the green resource, false to the red one.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true matches, so null or the string "True" gives Red.
            return value is true ? (Color)Application.Current.Resources["Green"] : (Color)Application.Current.Resources["Red"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
