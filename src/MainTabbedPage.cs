using Xamarin.Forms;

namespace SolmeVel
{
    // The tabs of the home shell: home, Me, chat, settings.
    public class MainTabbedPage : TabbedPage
    {
        // The set the workout list goes to next (null when none).
        public static WorkoutLogSerieModelRef ActiveSet { get; set; }

        // The home tab is the coach's chat, or the dashboard for a home shell built with true.
        public MainTabbedPage(bool dashboard = false)
        {
            Children.Add(dashboard ? (Page)new MainPage() : new Screens.User.MainAIPage());
            Children.Add(new Screens.Me.MeCombinePage());
            Children.Add(new Screens.User.ChatPage());
            Children.Add(new Screens.User.SettingsPage());
        }

        // The Me tab loads its data before it is shown (OnBeforeShow), also when the user taps it.
        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();
            (CurrentPage as Screens.Me.MeCombinePage)?.OnBeforeShow();
        }
    }
}
