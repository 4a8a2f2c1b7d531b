using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Resx
{
    // {localize:Translate Key} in XAML: the text of an AppResources key in the app's language.
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public static CultureInfo Culture { get; set; }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
            return AppResources.ResourceManager.GetString(Text, Culture) ?? Text;
        }
    }
}
