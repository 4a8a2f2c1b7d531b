namespace SolmeVel.Constants
{
    // Named by `using static` in the workout pages (CyravioSingleExercisePage.Layout and
    // CyravioChooseYourWorkoutExercisePage.Layout), which use no member of them.

    public static class ConstWorkout
    {
    }

    public static class SolmeVelApi
    {
    }

    public static class SolmeVelResources
    {
    }
}
