using System.Globalization;
using SlideOverKit;
using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The slide menu on the right of each page: the rest timer, with the seconds to rest (the
    // setting "timer_remaining") and a button that starts or stops it, and the ways to the exercise
    // library, the choice of exercises to train on their own and the help page, which no page opens,
    // and the log-out.
    public class RightSideMasterPage : SlideMenuView
    {
        readonly Entry secondsEntry;
        readonly Button startStopButton;

        public RightSideMasterPage()
        {
            HorizontalOptions = LayoutOptions.End;
            WidthRequest = 260;
            BackgroundColor = Color.FromHex("#195377");

            secondsEntry = new Entry
            {
                Placeholder = "Rest timer (seconds)",
                Keyboard = Keyboard.Numeric,
                TextColor = Color.White,
                PlaceholderColor = Color.LightGray
            };
            secondsEntry.Unfocused += (sender, e) => SaveSeconds();

            startStopButton = new Button { TextColor = Color.White, BackgroundColor = Color.Transparent };
            startStopButton.Clicked += StartStop_Clicked;

            var exercisesButton = PushButton<Screens.Exercises.AllExercisePage>(Resx.AppResources.Exercises);
            var chooseExercisesButton = PushButton<Screens.Workouts.ChooseSolmeVelOrCustomExercisePage>(Resx.AppResources.ChooseExercises);
            var helpButton = PushButton<Screens.User.FAQPage>("Help");

            var logOutButton = new Button { Text = Resx.AppResources.LogOut, TextColor = Color.White, BackgroundColor = Color.Transparent };
            logOutButton.Clicked += (sender, e) => App.Current.LogOut();

            var closeButton = new Button { Text = "Close", TextColor = Color.White, BackgroundColor = Color.Transparent };
            closeButton.Clicked += (sender, e) => HostPage()?.HideMenu();

            Content = new StackLayout
            {
                Padding = new Thickness(20, 30, 20, 20),
                Children = { secondsEntry, startStopButton, exercisesButton, chooseExercisesButton, helpButton, logOutButton, closeButton }
            };
        }

        // A button that closes the menu and opens the page.
        Button PushButton<T>(string text) where T : Page, new()
        {
            var button = new Button { Text = text, TextColor = Color.White, BackgroundColor = Color.Transparent };
            button.Clicked += async (sender, e) =>
            {
                HostPage()?.HideMenu();
                await Helpers.PagesFactory.PushAsync<T>();
            };
            return button;
        }

        // Shows the timer as it is now; called each time the menu opens.
        public void Refresh()
        {
            secondsEntry.Text = LocalDBManager.Instance.GetDBSetting("timer_remaining")?.Value;
            startStopButton.Text = Timer.Instance.State == "RUNNING" ? "Stop timer" : "Start timer";
        }

        // Leaves the seconds field, so the keyboard goes away.
        public void ResignedField()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (secondsEntry.IsFocused)
                    secondsEntry.Unfocus();
            });
        }

        void SaveSeconds()
        {
            if (int.TryParse(secondsEntry.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds) && seconds > 0)
                LocalDBManager.Instance.SetDBSetting("timer_remaining", seconds.ToString(CultureInfo.InvariantCulture));
        }

        async void StartStop_Clicked(object sender, System.EventArgs e)
        {
            if (Timer.Instance.State == "RUNNING")
            {
                await Timer.Instance.StopTimer();
            }
            else
            {
                SaveSeconds();
                if (int.TryParse(LocalDBManager.Instance.GetDBSetting("timer_remaining")?.Value, out var seconds) && seconds > 0)
                {
                    Timer.Instance.Remaining = seconds;
                    Timer.Instance.StartTimer();
                    (HostPage() as SolmeVelPage)?.HideTimerIcon();
                }
            }
            Refresh();
        }

        MenuContainerPage HostPage()
        {
            Element element = Parent;
            while (element != null && !(element is MenuContainerPage))
                element = element.Parent;
            return element as MenuContainerPage;
        }
    }
}
