using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The header of a group of inbox rows (a GroupChannelType): its name.
    public class HeaderCell : ViewCell
    {
        public HeaderCell()
        {
            var name = new Label { FontAttributes = FontAttributes.Bold, Padding = new Thickness(15, 8) };
            name.SetBinding(Label.TextProperty, "Name");
            View = name;
        }
    }
}
