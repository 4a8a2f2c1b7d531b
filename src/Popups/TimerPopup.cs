using System.Globalization;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SolmeVel.Views
{
    // The rest timer shown full screen after a set: the seconds left (it starts the rest timer
    // afresh from RemainingSeconds, and closes when the time is up), the set to
    // do next, how it compares with last time and, for plate-loaded exercises, the plates for it.
    public class TimerPopup : PopupPage
    {
        readonly bool isPlate;
        readonly Label titleLabel, secondsLabel, nextLabel, repsSetsLabel, percentLabel, lastTimeLabel, platesLabel;

        public string RemainingSeconds { get; set; }

        // The title over the seconds; "Rest" when empty.
        public string popupTitle { get; set; }

        public TimerPopup(bool isPlate)
        {
            this.isPlate = isPlate;
            titleLabel = new Label { FontSize = 20 };
            secondsLabel = new Label { FontSize = 48 };
            nextLabel = new Label { Text = "Next set:" };
            repsSetsLabel = new Label { FontSize = 20 };
            percentLabel = new Label();
            lastTimeLabel = new Label();
            platesLabel = new Label { IsVisible = isPlate };
            var hideButton = new Button { Text = "Hide" };
            hideButton.Clicked += async (sender, e) => await Close();
            Title = "Rest timer";
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children = { titleLabel, secondsLabel, nextLabel, repsSetsLabel, percentLabel, lastTimeLabel, platesLabel, hideButton }
            };
        }

        // The set to do next: "8 x 60.00 kg".
        public void SetTimerRepsSets(string text) => repsSetsLabel.Text = text;

        // Shows the title and the seconds to rest.
        public void SetTimerText()
        {
            titleLabel.Text = string.IsNullOrEmpty(popupTitle) ? "Rest" : popupTitle;
            secondsLabel.Text = RemainingSeconds;
            WeightCalculateAgain();
        }

        // How the next set compares with last time: "+2.50%:", "Last time: 8 x 60 kg".
        public void SetLastTimeText(string percent, string lastTime)
        {
            percentLabel.Text = percent;
            lastTimeLabel.Text = lastTime;
        }

        // The plates for the next set's weight (App.PCWeight), for plate-loaded exercises.
        public void WeightCalculateAgain()
        {
            if (isPlate)
                platesLabel.Text = PlateCalculatorPopup.PlatesFor(App.PCWeight, LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg");
        }

        // Side 2 of a unilateral exercise: the same sets again.
        public void SetReadyForTitle() => nextLabel.Text = "Get ready for:";

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The title and seconds a caller set without SetTimerText (the work countdown of a
            // time-based set).
            SetTimerText();
            Timer.Instance.OnTimerChange += TimerChanged;
            Timer.Instance.OnTimerDone += TimerDone;
            if (int.TryParse(RemainingSeconds, NumberStyles.Integer, CultureInfo.InvariantCulture, out var seconds) && seconds > 0)
            {
                Timer.Instance.Remaining = seconds;
                Timer.Instance.StartTimer();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Timer.Instance.OnTimerChange -= TimerChanged;
            Timer.Instance.OnTimerDone -= TimerDone;
        }

        void TimerChanged(int remaining) => secondsLabel.Text = remaining.ToString(CultureInfo.InvariantCulture);

        async void TimerDone() => await Close();

        // Closes this popup when it is the one on top.
        System.Threading.Tasks.Task Close() =>
            PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack[PopupNavigation.Instance.PopupStack.Count - 1] == this
                ? PopupNavigation.Instance.PopAsync()
                : System.Threading.Tasks.Task.CompletedTask;
    }
}
