using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The user's answer in the home chat (BotModel.Answer), on the right.
    public class BotAnswerCell : ViewCell
    {
        public BotAnswerCell()
        {
            var label = new Label { TextColor = Color.White };
            label.SetBinding(Label.TextProperty, "Answer");
            View = new Frame { Content = label, Margin = new Thickness(60, 5, 10, 5), HorizontalOptions = LayoutOptions.End, BackgroundColor = Color.FromHex("#195377") };
        }
    }
}
