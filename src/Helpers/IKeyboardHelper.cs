namespace SolmeVel
{
    // Closes the on-screen keyboard, from DependencyService (the phone registers it).
    // In the root namespace: CyravioChooseYourWorkoutExercisePage.xaml.cs uses it without importing
    // SolmeVel.Helpers.
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
