using System.Collections.Generic;

namespace SolmeVel.Helpers
{
    // The languages the app offers (the codes stored as the "AppLanguage" setting).
    public static class Languages
    {
        static readonly AppLanguage[] languages =
        {
            new AppLanguage("en", "English", "flag_en.png"),
            new AppLanguage("sv", "Swedish", "flag_sv.png"),
            new AppLanguage("de-CH", "German", "flag_de.png"),
            new AppLanguage("fr-FR", "French", "flag_fr.png"),
        };

        public static IEnumerable<AppLanguage> GetAppLanguages() => languages;
    }

    // A language of the app: its culture code, its name and its flag's image file.
    public class AppLanguage
    {
        public AppLanguage(string languageCode, string languageName, string flagImage)
        {
            LanguageCode = languageCode;
            LanguageName = languageName;
            FlagImage = flagImage;
        }

        public string LanguageCode { get; }

        public string LanguageName { get; }

        public string FlagImage { get; }
    }
}
