using Xamarin.Forms;

namespace SolmeVel
{
    // The app's root navigation page.
    public class NoAnimationNavigationPage : NavigationPage
    {
        public NoAnimationNavigationPage(Page root) : base(root)
        {
        }
    }
}
