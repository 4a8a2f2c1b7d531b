// A placeholder for the coach home page (Screens/User/MainAIPage, area "Home") while its own
// files are kept out of the build: the page the subscription page opens for a user who already
// has access. SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.User
{
    public class MainAIPage : SolmeVelPage
    {
        public MainAIPage()
        {
            Content = new Label { Text = "Home" };
        }
    }
}
