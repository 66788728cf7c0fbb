/*
 * Maps an int index to a text colour: 0 gives black, and every other value, 1 included, gives
 * gray. A non-int value makes the unboxing cast throw, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    public class TreeViewTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedIndex = (int)value;
            if (selectedIndex == 0)
                return Color.Black;
            else if (selectedIndex == 1)
                return Color.Gray;
            return Color.Gray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
