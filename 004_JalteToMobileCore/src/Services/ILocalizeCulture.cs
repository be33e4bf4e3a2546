/*
 * Declares reading the current culture and setting the locale from a CultureInfo.
 */
using System.Globalization;

namespace JalteTo.Mobile.Core.Services
{
    public interface ILocalizeCulture
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
