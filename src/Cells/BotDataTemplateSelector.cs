using SolmeVel.Helpers;
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The rows of the coach's chat, by their BotType: the coach's text, the user's answer, the
    // loading row, the progress chart and the stats card.
    public class BotDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate questionTemplate = new DataTemplate(typeof(BotQuestionCell));
        readonly DataTemplate answerTemplate = new DataTemplate(typeof(BotAnswerCell));
        readonly DataTemplate loaderTemplate = new DataTemplate(typeof(BotLoaderCell));
        readonly DataTemplate chartTemplate = new DataTemplate(typeof(BotChartCell));
        readonly DataTemplate statsTemplate = new DataTemplate(typeof(StatsCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch ((item as BotModel)?.Type)
            {
                case BotType.Ans:
                    return answerTemplate;
                case BotType.Loader:
                    return loaderTemplate;
                case BotType.Chart:
                    return chartTemplate;
                case BotType.Stats:
                    return statsTemplate;
                default:
                    return questionTemplate;
            }
        }
    }
}
