/*
 * A XAML markup extension that returns the translation for Key from an ILanguageHelper. The helper
 * is resolved from the current Prism Unity application's container on each call, and a "!!!_"
 * placeholder is returned when Key or the helper is missing.
 */
using System;
using Ace.Common.Languages;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ace.Common
{
    [ContentPropertyAttribute("Key")]
    public class TranslationExtension : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                return "!!!_NoKey";

            var helper = ((Prism.Unity.PrismApplication)Xamarin.Forms.Application.Current)
                .Container.Resolve<ILanguageHelper>();

            if (helper == null)
                return "!!!_NoHelper";

            return helper.Get(Key);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
