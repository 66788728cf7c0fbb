/*
 * Gives a highlight background for a selected item from a bound flag; ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// IsSelected to the background of a selected item; transparent otherwise.
    /// </summary>
    public class ConvertSelectedItemColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only true reads the resource dictionary; every other value, null included, gives
            // Transparent without any lookup.
            return value is true ? (Color)Application.Current.Resources["SelectedFilterItemBackgroundColor"] : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
