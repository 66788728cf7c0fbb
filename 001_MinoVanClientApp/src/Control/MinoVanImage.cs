/*
 * An Image whose source is set from an icon file name through the bindable ImageIcon property. On
 * each change, the handler maps the name to the current platform's asset path. It then assigns
 * that path to Source through the string-to-ImageSource conversion, and a null name clears Source.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class MinoVanImage : Image
    {
        public static BindableProperty ImageIconProperty = BindableProperty.Create("ImageIcon",
                                                                     typeof(string),
                                                                     typeof(Image),
                                                                     null,
                                                                     BindingMode.TwoWay,                                                                     
                                                                     propertyChanged: OnImageIconChanged);

        public string ImageIcon
        {
            get
            {
                return (string)GetValue(ImageIconProperty);
            }
            set
            {
                SetValue(ImageIconProperty, value);
            }
        }

        private static void OnImageIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as Image;

            if (control != null)
            {
                control.Source = newValue == null ? null : (ImageSource)OnPlatformConvertIcon((string)newValue);
            }
        }

        /// <summary>
        /// For UWP, "home-icon.png" becomes "Assets/home-icon.png"; for Android, hyphens become
        /// underscores, giving "home_icon.png"; any other platform uses the name unchanged.
        /// </summary>
        private static string OnPlatformConvertIcon(string iconFileName)
        {
            switch (Device.RuntimePlatform)
            {
                case "UWP":
                    return "Assets/" + iconFileName;
                case "Android":
                    return iconFileName.Replace("-", "_");
                default:
                    return iconFileName;
            }
        }
    }
}
