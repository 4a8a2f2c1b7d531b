// A placeholder for the subscription page (Screens/Subscription, area "Settings and
// subscription") while its own files are kept out of the build: the page the home pages open for
// a user without a subscription or trial. src/SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Subscription
{
    public class SubscriptionPage : SolmeVelPage
    {
        public SubscriptionPage()
        {
            Content = new Label { Text = "Subscription" };
        }
    }
}
