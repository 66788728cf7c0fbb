/*
 * Declares reading the current CultureInfo and setting the locale to a given culture.
 */
using System.Globalization;

namespace MinoVan.Client.App.Interfaces
{
    public interface ILocalizationPlatformService
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
