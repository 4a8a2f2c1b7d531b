namespace SolmeVel.Layout
{
    // An exercise as a layout shows it. CyravioChooseYourWorkoutExercisePage.RowMenu names it in a
    // using alias and uses none of its members.
    public class ExerciseModel
    {
    }
}
