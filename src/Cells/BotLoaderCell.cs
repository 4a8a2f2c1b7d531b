using Xamarin.Forms;

namespace SolmeVel.Cells
{
    // The row shown in the home chat while its data loads.
    public class BotLoaderCell : ViewCell
    {
        public BotLoaderCell()
        {
            View = new ActivityIndicator { IsRunning = true, Margin = new Thickness(10) };
        }
    }
}
