/*
 * A binding converter that maps a ShareType to a fixed character code, one for Public and one for
 * Shared. Null or any other value gives an empty string, and ConvertBack passes the value through.
 * ConverterSharedCommentTypeIconFontFamily picks the font for the same two cases.
 */
using MinoVan.Models.Shared.Enums;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    public class ConverterSharedCommentTypeIconText : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = "";

            if (value == null)
                return "";

            if ((ShareType)value == ShareType.Public)
            {
                result = "\uF213";
            }
            else if ((ShareType)value == ShareType.Shared)
            {
                result = "\uE921";
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
