/*
 * Colours an attachment icon from a bound download flag, reading both colours from the
 * application's resources by key on every conversion; binding back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// IsFileDownLoaded to the attachment icon colour: primary once downloaded, grey before.
    /// </summary>
    public class ConvertAttacmentIconColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a boxed true gives the CotainerIconsColor resource, including
            // null while the flag is still unset.
            return value is true ? (Color)Application.Current.Resources["PrimaryColor1"] : (Color)Application.Current.Resources["CotainerIconsColor"];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
