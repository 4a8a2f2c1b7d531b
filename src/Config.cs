/*
 * Reads and writes the app's remembered values as strings in the phone's settings through
 * Plugin.Settings, one key per property, named with nameof. Every read goes to the store, so
 * nothing is cached and a write is seen by the next read. A key that was never written reads as
 * false for the booleans, 0 for the int and DateTime.MinValue for the date. The token is the one
 * member held only in memory, for the current run.
 */
using System;
using System.Globalization;
using Plugin.Settings;

namespace SolmeVel
{
    // Flags the app remembers between runs (popups already shown, rating given), kept in the
    // phone's settings.
    public static class Config
    {
        /// <summary>
        /// Stores the bool as its text, "True" or "False", and parses it back. The default is also
        /// turned into text, so a missing key parses the same way. Any other stored text makes
        /// bool.Parse throw.
        /// </summary>
        static bool Get(string key, bool defaultValue) => bool.Parse(CrossSettings.Current.GetValueOrDefault(key, defaultValue.ToString()));
        static void Set(string key, bool value) => CrossSettings.Current.AddOrUpdateValue(key, value.ToString());

        public static bool AddExercisesPopUp { get => Get(nameof(AddExercisesPopUp), false); set => Set(nameof(AddExercisesPopUp), value); }
        public static bool RateAlreadyGiven { get => Get(nameof(RateAlreadyGiven), false); set => Set(nameof(RateAlreadyGiven), value); }
        public static bool ShowEasyExercisePopUp { get => Get(nameof(ShowEasyExercisePopUp), false); set => Set(nameof(ShowEasyExercisePopUp), value); }
        public static bool ShowExplainRIRPopUp { get => Get(nameof(ShowExplainRIRPopUp), false); set => Set(nameof(ShowExplainRIRPopUp), value); }
        public static bool ShowWelcomePopUp2 { get => Get(nameof(ShowWelcomePopUp2), false); set => Set(nameof(ShowWelcomePopUp2), value); }
        public static bool ShowWelcomePopUp3 { get => Get(nameof(ShowWelcomePopUp3), false); set => Set(nameof(ShowWelcomePopUp3), value); }
        public static bool ShowWelcomePopUp4 { get => Get(nameof(ShowWelcomePopUp4), false); set => Set(nameof(ShowWelcomePopUp4), value); }
        public static bool ShowWelcomePopUp5 { get => Get(nameof(ShowWelcomePopUp5), false); set => Set(nameof(ShowWelcomePopUp5), value); }
        public static bool Superset_warning_shown { get => Get(nameof(Superset_warning_shown), false); set => Set(nameof(Superset_warning_shown), value); }
        public static bool SurprisePopup { get => Get(nameof(SurprisePopup), false); set => Set(nameof(SurprisePopup), value); }
        public static bool ViewWebHistoryPopup { get => Get(nameof(ViewWebHistoryPopup), false); set => Set(nameof(ViewWebHistoryPopup), value); }

        /// <summary>
        /// Written and read with the invariant culture, so the stored digits parse back the same
        /// whatever the phone's language.
        /// </summary>
        public static int ShowPlateCalculatorPopup
        {
            get => int.Parse(CrossSettings.Current.GetValueOrDefault(nameof(ShowPlateCalculatorPopup), "0"), CultureInfo.InvariantCulture);
            set => CrossSettings.Current.AddOrUpdateValue(nameof(ShowPlateCalculatorPopup), value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Stored as its Ticks in invariant digits. A missing key reads "0", which gives
        /// DateTime.MinValue, earlier than any date the setter can have written.
        /// </summary>
        public static DateTime LastOpenCongratsPopupDate
        {
            get => new DateTime(long.Parse(CrossSettings.Current.GetValueOrDefault(nameof(LastOpenCongratsPopupDate), "0"), CultureInfo.InvariantCulture));
            set => CrossSettings.Current.AddOrUpdateValue(nameof(LastOpenCongratsPopupDate), value.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        // The push notification token, set by the platform when it registers the phone.
        public static string RegisteredDeviceToken { get; set; }
    }
}
