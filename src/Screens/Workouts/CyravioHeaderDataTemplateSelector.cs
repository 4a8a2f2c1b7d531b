using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    /// <summary>
    /// Chooses the group header template for the exercise list; only WorkoutExercise items are
    /// inspected, everything else gets the regular template.
    /// </summary>
    public class CyravioHeaderDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RegularDateTemplate { get; set; }

        public DataTemplate FooterExerciseTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is WorkoutExercise workoutExercise)
            {
                // Exact, case-sensitive match on three instruction keys; any other key, including
                // null, falls through to the regular template.
                if (workoutExercise.Exercise.InstructionsResourceKey == "body_none" ||
                    workoutExercise.Exercise.InstructionsResourceKey == "body_run" ||
                    workoutExercise.Exercise.InstructionsResourceKey == "body_swim")
                {
                    return FooterExerciseTemplate;
                }
                else
                {
                    return RegularDateTemplate;
                }
            }

            return RegularDateTemplate;
        }
    }
}
