namespace SolmeVel.Constants
{
    // Named by `using static` in the workout pages (CyravioSingleExercisePage.4 and
    // CyravioChooseYourWorkoutExercisePage.9), which use no member of them.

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
