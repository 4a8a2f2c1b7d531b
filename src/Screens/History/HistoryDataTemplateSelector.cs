/*
 * Picks the row template for the history list from each item's ItemType: dates and exercises get
 * their own templates, and every other kind falls to the set template.
 */
using Xamarin.Forms;

namespace SolmeVel.Screens.History
{
    // The template of a row of the logs list, by its kind.
    public class HistoryDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HistoryDateTemplate { get; set; }

        public DataTemplate HistoryExerciseTemplate { get; set; }

        public DataTemplate HistorySetTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a HistoryItem makes this cast throw.
            switch (((HistoryItem)item).ItemType)
            {
                case HistoryItemType.DateType:
                    return HistoryDateTemplate;
                case HistoryItemType.ExerciseType:
                    return HistoryExerciseTemplate;
                default:
                    return HistorySetTemplate;
            }
        }
    }
}
