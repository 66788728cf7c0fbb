using System;
using System.Globalization;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace MinoVan.Client.App.Converters
{
    /// <summary>
    /// True when the selected annotation was written by someone else; used as a markup extension in XAML.
    /// </summary>
    public class AnnotationPermissionBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is AnnotationViewModel annotation && !annotation.AuthoredByCurrentUser;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
