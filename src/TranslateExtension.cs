/*
 * XAML markup extension that returns the localized string whose key is Text, or null when Text is
 * unset.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DorneNor.Shared.Standard;

namespace DorneNor.Shared
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "DorneNor.Shared.Standard.Localization";

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;
            // Looks the key up in the Localization resources of the assembly that defines
            // Localization, using Localization.Culture.
            var ret = new ResourceManager(ResourceId, typeof(Localization).GetTypeInfo().Assembly).GetString(Text, Localization.Culture);

            return ret;
        }

    }
}
