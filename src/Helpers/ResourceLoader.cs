using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using SolmeVel.Resx;

namespace SolmeVel.Helpers
{
    // The app's texts (SolmeVel.Resx.AppResources) in the app's language, for bindings that follow
    // a language change: {Binding [Video].Value, Source={x:Static helpers:ResourceLoader.Instance}}.
    public class ResourceLoader : INotifyPropertyChanged
    {
        public static ResourceLoader Instance { get; } = new ResourceLoader();

        readonly Dictionary<string, LocalizedText> texts = new Dictionary<string, LocalizedText>();
        CultureInfo culture;

        ResourceLoader()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // The language set last; before any, the one App set for the XAML texts.
        CultureInfo Culture => culture ?? TranslateExtension.Culture ?? CultureInfo.CurrentUICulture;

        // The text of an AppResources key; the same object for a key, whose Value follows the
        // language. A key without text gives the key itself.
        public LocalizedText this[string key]
        {
            get
            {
                if (key == null)
                    return null;
                if (!texts.TryGetValue(key, out var text))
                {
                    text = new LocalizedText(key, Read(key));
                    texts[key] = text;
                }
                return text;
            }
        }

        // Makes culture the app's language: AppResources and the XAML Translate texts read it from
        // now on, and every text given out changes to it.
        public void SetCultureInfo(CultureInfo culture)
        {
            this.culture = culture;
            AppResources.Culture = culture;
            TranslateExtension.Culture = culture;
            foreach (var text in texts.Values)
                text.Value = Read(text.Key);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        }

        string Read(string key) => AppResources.ResourceManager.GetString(key, Culture) ?? key;
    }

    // One text of ResourceLoader; Value changes with the app's language.
    public class LocalizedText : INotifyPropertyChanged
    {
        string value;

        public LocalizedText(string key, string value)
        {
            Key = key;
            this.value = value;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; }

        public string Value
        {
            get => value;
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public override string ToString() => Value;
    }
}
