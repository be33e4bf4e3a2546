/*
 * Looks up a localized string by resource name in the AppResources resource set, using the culture
 * reported by the platform's ILocalizeCulture service.
 */
using JalteTo.Mobile.Core.Extensions;
using JalteTo.Mobile.Core.Exceptions;
using JalteTo.Mobile.Core.Services;
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;

namespace JalteTo.Mobile.Core.Helpers
{
    public static class Translator
    {
        public const string TranslationResourceId = "JalteTo.Mobile.Core.Resources.AppResources";
        
        public static string Translate(string resourceName)
        {
            try
            {
                var resourceManager = new Lazy<ResourceManager>(() => new ResourceManager(TranslationResourceId,
                    typeof(Extensions.TranslateExtension).GetTypeInfo().Assembly));

                // If no ILocalizeCulture implementation is registered, DependencyService.Get
                // returns null and this line throws, which is logged and rethrown. For an unknown
                // resource name GetString returns null before EmptyIfNull is applied.
                var cultureInfo = DependencyService.Get<ILocalizeCulture>().GetCurrentCultureInfo();

                return resourceManager.Value.GetString(resourceName, cultureInfo).EmptyIfNull();
            }
            catch (Exception ex)
            {
                ExceptionHandler.LogException(ex);
                throw ex;
            }
        }
    }
}
