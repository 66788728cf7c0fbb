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
            return string.Join(".", versionArray.Take(3));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
