/*
 * Reads the user's top Windows language preference as a CultureInfo, and applies a given culture
 * to the calling thread for both formatting and UI resource lookup.
 */
using MinoVan.Client.App.Interfaces;
using System;
using System.Globalization;
using System.Threading;
using Windows.System.UserProfile;

namespace MinoVan.Client.App.UWP.PlatformServices
{
    public sealed class LocalizationPlatformService : ILocalizationPlatformService
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            // Languages[0] is the highest-ranked preference; an empty list would throw here.
            var netLanguage = GlobalizationPreferences.Languages[0].ToString();
            return new CultureInfo(netLanguage);
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }
    }
}
