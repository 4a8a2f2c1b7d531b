namespace SolmeVel.View
{
    // The home shell: the app's navigation stack, with the tabs at its root.
    public class MainHomePage : NoAnimationNavigationPage
    {
        // App passes true for users of the ProviderEmail.Space_Glow provider: their home tab is
        // the dashboard (MainPage) instead of the coach's chat.
        public MainHomePage(bool isProviderUser = false) : base(new MainTabbedPage(isProviderUser))
        {
        }
    }
}
