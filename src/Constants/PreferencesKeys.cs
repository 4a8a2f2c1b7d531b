namespace SolmeVel.Constants
{
    // Keys of the phone's preferences (Xamarin.Essentials.Preferences).
    public static class PreferencesKeys
    {
        // The help on finishing an exercise was shown once.
        public const string WorkoutHelpToastShown = "WorkoutHelpToastShown";
    }
}
