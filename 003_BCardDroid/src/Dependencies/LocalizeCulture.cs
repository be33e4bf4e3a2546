/*
 * Bridges the Android device locale to .NET cultures. GetCurrentCultureInfo turns the Java locale
 * string into a .NET name and remaps identifiers that .NET names differently. If that name is not
 * a known culture, it tries a language-only fallback and then "en". SetLocale applies the chosen
 * culture, for formatting and for resources, to the calling thread only.
 */
using System;
using Android.Content;
using System.Globalization;
using System.Threading;
using JalteTo.Mobile.Core.Services;

[assembly: Xamarin.Forms.Dependency(typeof(BCard.Droid.Dependencies.LocalizeCulture))]

namespace BCard.Droid.Dependencies
{
    public class LocalizeCulture : ILocalizeCulture
    {
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";

            var javaLocale = Java.Util.Locale.Default;
            // Java writes locales with underscores, such as "en_US", so they are turned into
            // "en-US" form; the "en" assigned above is always overwritten.
            netLanguage = AndroidToDotnetLanguage(javaLocale.ToString().Replace("_", "-"));

            CultureInfo ci = null;
            try {
                ci = new CultureInfo(netLanguage);
            } catch(CultureNotFoundException ex) {
                try {
                    var fallback = ToDotnetFallbackLanguage(new PlatformCulture(netLanguage));
                    Console.WriteLine(netLanguage + " failed, trying " + fallback + " (" + ex.Message + ")");
                    ci = new CultureInfo(fallback);
                }
                catch (CultureNotFoundException fallbackEx) {
                    Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + fallbackEx.Message + ")");
                    ci = new CultureInfo("en");
                }
            }            
            
            return ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            Console.WriteLine("Android Language:" + androidLanguage);
            var netLanguage = androidLanguage;
            // Maps "in-ID" to "id-ID" and "gsw-CH" to "de-CH"; any other name is returned
            // unchanged.
            switch(androidLanguage) {
                case "in-ID": // Indonesian
                    netLanguage = "id-ID"; // override Indonesian
                    break;
                case "gsw-CH": // Swiss German
                    netLanguage = "de-CH"; 
                    break;
            }
            Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }

        private string ToDotnetFallbackLanguage(PlatformCulture platCulture)
        {
            Console.WriteLine(".NET Fallback Language:" + platCulture.LanguageCode);
            var dotnet = platCulture.LanguageCode; // use the first part of the identifier (two chars, usually);
            var netLocale = platCulture.LanguageCode;
            // Only "gsw" is remapped; every other language code is returned as it is.
            if (netLocale == "gsw") {
                dotnet = "de-CH"; // Swiss German
            }
            Console.WriteLine(".NET Fallback Language/Locale:" + dotnet + " (application-specific)");
            return dotnet;
        }
    }
}
