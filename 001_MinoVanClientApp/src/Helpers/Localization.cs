using System.ComponentModel;
using System.Globalization;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Resx;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers
{
    /// <summary>
    /// Looks texts up in Resx/AppResources for the current culture. XAML binds to the indexer
    /// (see TranslateExtension), so SetCulture switches every bound text at once.
    /// </summary>
    public class Localization : INotifyPropertyChanged
    {
        public static Localization Instance { get; } = new Localization();

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

        public string this[string key] => Localize(key);

        /// <summary>
        /// The text for the key in the current culture, or the key itself when there is none;
        /// args fill the text's {0}, {1}… placeholders.
        /// </summary>
        public static string Localize(string key, params object[] args)
        {
            var text = AppResources.ResourceManager.GetString(key, Instance.CurrentCulture) ?? key;
            return args != null && args.Length > 0 ? string.Format(Instance.CurrentCulture, text, args) : text;
        }

        public void SetCulture(string cultureName)
        {
            SetCulture(new CultureInfo(cultureName));
        }

        public void SetCulture(CultureInfo culture)
        {
            CurrentCulture = culture;
            AppResources.Culture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            DependencyService.Resolve<ILocalizationPlatformService>()?.SetLocale(culture);
            // A null name refreshes every binding on this object, the indexer included.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
