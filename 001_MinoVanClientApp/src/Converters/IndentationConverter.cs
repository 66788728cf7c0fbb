using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// Nesting depth (TopicPostion or a number) to a left margin: 10, 40, 70 as the topic rows use.
    /// </summary>
    public class IndentationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var depth = value == null ? 0 : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return new Thickness(10 + 30 * depth, 0, 10, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
