using Xamarin.Forms;

namespace SolmeVel
{
    // The tabs of the home shell: home, Me, chat, settings.
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            Children.Add(new Screens.User.SettingsPage());
        }
    }
}
