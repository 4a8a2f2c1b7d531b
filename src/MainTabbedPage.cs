using Xamarin.Forms;

namespace SolmeVel
{
    // The tabs of the home shell: home, Me, chat, settings.
    public class MainTabbedPage : TabbedPage
    {
        // The set the workout list goes to next (null when none).
        public static WorkoutLogSerieModelRef ActiveSet { get; set; }

        // The home tab is the coach's chat, or the dashboard for a home shell built with true.
        // Each tab is named by its navigation page; the page in it keeps its title for its bar.
        public MainTabbedPage(bool dashboard = false)
        {
            Children.Add(new NavigationPage(dashboard ? (Page)new MainPage() : new Screens.User.MainAIPage()) { Title = Resx.AppResources.Home });
            Children.Add(new NavigationPage(new Screens.Me.MeCombinePage()) { Title = "Me" });
            Children.Add(new NavigationPage(new Screens.User.ChatPage()) { Title = "Chat" });
            Children.Add(new NavigationPage(new Screens.User.SettingsPage()) { Title = Resx.AppResources.Settings });
        }

        // The Me tab and the coach's home load their data before they are shown (OnBeforeShow),
        // also when the user taps them.
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            var page = (CurrentPage as NavigationPage)?.RootPage;
            if (page is Screens.Me.MeCombinePage || page is Screens.User.MainAIPage)
                ((Layout.SolmeVelPage)page).OnBeforeShow();
        }
    }
}
