using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The rows of a workout's exercise list: each set (a WorkoutLogSerieModelRef) is a SetCell, each
    // set of the demo workout (an ExerciseSet) a SetsDemoCell.
    public class SetDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate setTemplate = new DataTemplate(typeof(SetCell));
        readonly DataTemplate demoSetTemplate = new DataTemplate(typeof(SetsDemoCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item is ExerciseSet ? demoSetTemplate : setTemplate;
    }
}
