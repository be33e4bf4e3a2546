/*
 * A XAML markup extension that looks up its Text as a key in the embedded app resources and
 * returns the localized string. On iOS and Android the culture comes from the platform culture
 * service when the extension is constructed. A single resource manager is shared by all instances
 * and created on the first lookup.
 */
using JalteTo.Mobile.Core.Services;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace JalteTo.Mobile.Core.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }
        private readonly CultureInfo ci;
        public const string TranslationResourceId = "JalteTo.Mobile.Core.Resources.AppResources";

        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(()
            => new ResourceManager(TranslationResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public TranslateExtension()
        {
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                ci = DependencyService.Get<ILocalizeCulture>().GetCurrentCultureInfo();
            }
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            // On other platforms ci stays null, so the ResourceManager uses the current UI
            // culture.
            var translateValue = ResMgr.Value.GetString(Text, ci);
            if (translateValue == null)
                translateValue = Text + "_NotProvided";
            return translateValue;
        }
    }
}
