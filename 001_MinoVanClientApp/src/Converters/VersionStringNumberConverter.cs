using System;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    public class VersionStringNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string versionString = (string)value;
            var versionArray = versionString.Split('.');
            var versionTakeNumbers = string.Join(".", versionArray.Take(3));
            return versionTakeNumbers;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
