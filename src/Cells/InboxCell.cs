/*
 * Builds a list row with a bold name and a small time on one line and the message text below it.
 * EndAndExpand pushes the time to the right edge. All three labels take their text from the row's
 * binding context by property name, so that context must expose those names.
 */
using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // A conversation in the support inbox (a Messages): who wrote last, what, and when.
    public class InboxCell : ViewCell
    {
        public InboxCell()
        {
            var name = new Label { FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, "Nickname");
            var time = new Label { FontSize = 12, HorizontalOptions = LayoutOptions.EndAndExpand };
            time.SetBinding(Label.TextProperty, "TImeAgo");
            var message = new Label();
            message.SetBinding(Label.TextProperty, "Message");
            View = new StackLayout
            {
                Padding = new Thickness(15, 10),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, time } },
                    message
                }
            };
        }
    }
}
