using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// IsSelected to the colour of the selection line beside a row; transparent when not selected.
    /// </summary>
    public class ConverterSelectedItemLineColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? (Color)Application.Current.Resources["PrimaryColor1"] : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
