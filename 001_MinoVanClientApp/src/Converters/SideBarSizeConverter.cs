/*
 * Turns a bool binding value into a sidebar width that depends on the device idiom and, outside
 * phones, on whether the language is Dutch.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace MinoVan.Client.App.Converters
{
    public class SideBarSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // On desktop and other idioms, true gives 190 for Dutch, else 160, and false gives
            // 100; tablets give 185 or 160 for true and 130 for false; phones give 130 or 100.
            int width = (bool)value ? MinoVanContext.Instance.CheckIsDutchLanguage ? 190 : 160 : 100;

            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    width = (bool)value ? MinoVanContext.Instance.CheckIsDutchLanguage ? 185 : 160 : 130;
                    break;
                case TargetIdiom.Phone:
                    width = (bool)value ? 130 : 100;
                    break;
            }

            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
