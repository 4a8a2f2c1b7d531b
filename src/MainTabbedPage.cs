using Xamarin.Forms;

namespace SolmeVel
{
    // The tabs of the home shell.
    public class MainTabbedPage : TabbedPage
    {
    }
}
