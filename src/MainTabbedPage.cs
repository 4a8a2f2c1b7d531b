using Xamarin.Forms;

namespace SolmeVel
{
    // The tabs of the home shell: home, Me, chat, settings.
    public class MainTabbedPage : TabbedPage
    {
        // The set the workout list goes to next (null when none).
        public static WorkoutLogSerieModelRef ActiveSet { get; set; }

        public MainTabbedPage()
        {
        }
    }
}
