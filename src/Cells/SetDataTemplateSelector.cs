using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The rows of a workout's exercise list: each set (a WorkoutLogSerieModelRef) is a SetCell.
    public class SetDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate setTemplate = new DataTemplate(typeof(SetCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => setTemplate;
    }
}
