using MinoVan.Models.Shared.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    public class ConverterSharedCommentTypeIconFontFamily : IValueConverter
    {
        /// <summary>
        /// Picks the icon font resource for a ShareType: IONICONS for Public, MINOVANICONS for
        /// Shared. Null or any other value gives "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = "";

            if (value == null)
                return "";

            // The unboxing cast throws if value is not a ShareType.
            if ((ShareType)value == ShareType.Public)
            {
                result = (string)Application.Current.Resources["IONICONS"];
            }
            else if ((ShareType)value == ShareType.Shared)
            {
                result = (string)Application.Current.Resources["MINOVANICONS"];
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
