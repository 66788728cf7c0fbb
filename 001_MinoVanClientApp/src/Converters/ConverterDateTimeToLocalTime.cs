/*
 * Shows a bound point in time in the device's local time zone and leaves other values as they are;
 * binding back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// A DateTimeOffset or DateTime as local time.
    /// </summary>
    public class ConverterDateTimeToLocalTime : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // DateTimeOffset is tested first because it carries its own offset. For a DateTime,
            // ToLocalTime returns a Local value unchanged and treats one of Unspecified kind as
            // UTC.
            if (value is DateTimeOffset offset)
                return offset.LocalDateTime;
            return value is DateTime dateTime ? dateTime.ToLocalTime() : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
