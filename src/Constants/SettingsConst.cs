namespace SolmeVel.Constants
{
    // Keys of what the app keeps in CrossSettings, with the values read when a key is missing.
    public static class SettingsConst
    {
        public const string LanguageKey = "language";
        public const string SettingsKey = "settings";
        public const string SettingsDefaultValue = "{}";
        public const string UserKey = "user";
        public const string UserKeyValue = "{}";
    }
}
