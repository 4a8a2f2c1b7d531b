using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The coach's text in the home chat (BotModel.Question), on the left.
    public class BotQuestionCell : ViewCell
    {
        public BotQuestionCell()
        {
            var label = new Label { TextColor = Color.Black };
            label.SetBinding(Label.TextProperty, "Question");
            View = new Frame { Content = label, Margin = new Thickness(10, 5, 60, 5), HorizontalOptions = LayoutOptions.Start, BackgroundColor = Color.White };
        }
    }
}
