/*
 * XAML markup extension that looks up Text in the embedded AppResources for the device culture. It
 * returns the key itself when there is no entry and an empty string when Text is null.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TordaNex
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "TordaNex.Localization.AppResources";

        readonly CultureInfo ci;

        public string Text { get; set; }

        public TranslateExtension()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ||
                Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                // Only iOS and Android ask the ILocalize platform service; elsewhere ci stays null
                // and ResourceManager uses the current UI culture.
                ci = Xamarin.Forms.DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            }
        }

        /// <summary>
        /// One ResourceManager, built on first lookup, is shared by every instance.
        /// </summary>
        static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(
            () => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return string.Empty;
            }

            var result = ResMgr.Value.GetString(Text, ci);

            if (result == null)
            {
                result = Text;
            }

            return result;
        }
    }
}
