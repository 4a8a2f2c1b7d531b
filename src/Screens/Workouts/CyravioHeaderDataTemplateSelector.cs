using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    /// <summary>
    /// Chooses the group header template for the exercise list: the footer template for the
    /// finish tile, the regular template for everything else.
    /// </summary>
    public class CyravioHeaderDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RegularDateTemplate { get; set; }

        public DataTemplate FooterExerciseTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ExerciseWorkSetsModel workoutExercise)
            {
                if (workoutExercise.IsFinishWorkoutExe)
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
