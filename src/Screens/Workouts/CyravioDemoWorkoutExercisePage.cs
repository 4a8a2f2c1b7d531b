namespace SolmeVel.Screens.Workouts
{
    // The demo workout the end of onboarding opens ("View program"): the workout page itself.
    // Its first-commit pieces (CyravioDemoWorkoutExercisePage.xaml.cs and .2) repeat the view and
    // cell builders of CyravioChooseYourWorkoutExercisePage and stay out of the build.
    public class CyravioDemoWorkoutExercisePage : CyravioChooseYourWorkoutExercisePage
    {
    }
}
