using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SlideOverKit;
using SolmeVel.Dependencies;
using SolmeVel.Helpers;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The base of the app's pages: a page with the slide menu (the rest timer) on its right, the
    // rest timer's countdown in its toolbar, the chosen background image, and the check that lets
    // only paying and trial users on.
    public class SolmeVelPage : MenuContainerPage
    {
        // The days a new account may use everything before it must subscribe.
        const int TrialDays = 14;

        protected IFirebase _firebase;

        // The stopwatch item a page puts in its toolbar; while the timer runs it shows the
        // seconds left instead of the icon.
        protected ToolbarItem timerToolbarItem;

        public SolmeVelPage()
        {
            _firebase = DependencyService.Get<IFirebase>();
            SlideMenu = new RightSideMasterPage();
            HearBackground(true);
        }

        // The pages that store a background choice tell it so: heard from the start, and no longer
        // (false) once Log out drops the page's shell.
        internal void HearBackground(bool hear)
        {
            HearBackground<MainPage>(hear);
            HearBackground<Screens.User.MainAIPage>(hear);
            HearBackground<Screens.User.SettingsPage>(hear);
            HearBackground<Screens.User.SettingsView>(hear);
            HearBackground<Screens.User.OnBoarding.OnboardingPage1Welcome>(hear);
        }

        void HearBackground<TSender>(bool hear) where TSender : class
        {
            if (hear)
                MessagingCenter.Subscribe<TSender>(this, "BackgroundImageUpdated", _ => ShowBackground());
            else
                MessagingCenter.Unsubscribe<TSender>(this, "BackgroundImageUpdated");
        }

        // The chosen background image (the setting BackgroundImage, a file name); without one the
        // page's background stays blank, as it does for an image the phone doesn't have.
        void ShowBackground()
        {
            var image = LocalDBManager.Instance.GetDBSetting("BackgroundImage")?.Value;
            BackgroundImageSource = image == null ? null : ImageSource.FromFile(image);
        }

        // False for pages without the slide menu (onboarding).
        public bool HasSlideMenu
        {
            get => SlideMenu != null;
            set
            {
                if (value == HasSlideMenu)
                    return;
                if (value)
                {
                    SlideMenu = new RightSideMasterPage();
                    return;
                }
                HideMenu();
                SlideMenu = null;
            }
        }

        public bool NavigateAfterCurrentPagePopToRoot { get; set; }

        // Called before the page is shown, each time; pages load their data here.
        public virtual void OnBeforeShow()
        {
        }

        public virtual void OnShow()
        {
        }

        // Runs each time the page appears, after the page's own OnAppearing has called this one.
        protected virtual void CustomOnAppearing()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StopHearingTimer();
            Timer.Instance.OnTimerChange += OnTimerChange;
            Timer.Instance.OnTimerDone += OnTimerDone;
            Timer.Instance.OnTimerStop += OnTimerStop;
            if (Timer.Instance.State == "RUNNING")
                HideTimerIcon();
            else
                ShowTimerIcon();
            ShowBackground();
            CustomOnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            StopHearingTimer();
            HideMenu();
        }

        void StopHearingTimer()
        {
            Timer.Instance.OnTimerChange -= OnTimerChange;
            Timer.Instance.OnTimerDone -= OnTimerDone;
            Timer.Instance.OnTimerStop -= OnTimerStop;
        }

        // The stopwatch: opens or closes the slide menu with the rest timer.
        public void SlideTimerAction() => ToggleMenu();

        // The home page's menu button.
        public void SlideGeneralHomeAction() => ToggleMenu();

        void ToggleMenu()
        {
            if (SlideMenu == null)
                return;
            if (SlideMenu.IsShown)
            {
                HideMenu();
                return;
            }
            (SlideMenu as RightSideMasterPage)?.Refresh();
            ShowMenu();
        }

        // The timer runs: the toolbar shows its seconds instead of the stopwatch.
        public void HideTimerIcon()
        {
            if (timerToolbarItem == null)
                return;
            timerToolbarItem.IconImageSource = null;
            timerToolbarItem.Text = Timer.Instance.Remaining.ToString(CultureInfo.InvariantCulture);
        }

        void ShowTimerIcon()
        {
            if (timerToolbarItem == null)
                return;
            timerToolbarItem.Text = "";
            timerToolbarItem.IconImageSource = "stopwatch.png";
        }

        protected void OnTimerChange(int remaining)
        {
            if (timerToolbarItem == null)
                return;
            timerToolbarItem.IconImageSource = null;
            timerToolbarItem.Text = remaining.ToString(CultureInfo.InvariantCulture);
        }

        protected void OnTimerDone() => TimerStopped();

        protected void OnTimerStop() => TimerStopped();

        void TimerStopped()
        {
            ShowTimerIcon();
            if (SlideMenu?.IsShown == true)
                (SlideMenu as RightSideMasterPage)?.Refresh();
        }

        // Prompt filters, run on each change of the prompt's text. A weight keeps its digits and
        // one decimal separator after them ("12,5" or "12.5") with up to five decimals; reps keep
        // digits.
        protected void FirsttimeExercisePopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            var value = obj.Value ?? "";
            var match = Regex.Match(value, @"^(?:\d+(?:[.,]\d{0,5})?)?");
            if (match.Length != value.Length)
                obj.Value = match.Value;
        }

        protected void ExerciseRepsPopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            var value = obj.Value ?? "";
            var match = Regex.Match(value, @"^\d*");
            if (match.Length != value.Length)
                obj.Value = match.Value;
        }

        // Trains the exercise on its own (the lists of the app's and of one's own exercises): its
        // chart and today's sets (ExerciseChartPage), then the sets are logged (SaveSetPage) and
        // the end of the exercise comes back to this page.
        protected async Task RunExercise(ExerciceModel exercise)
        {
            CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel { Exercice = exercise };
            CurrentLog.Instance.EndExerciseActivityPage = GetType();
            await PagesFactory.PushAsync<Screens.Exercises.ExerciseChartPage>(false);
        }

        // Whether the user may go on: a paying user (the server says so, or the store has an
        // active subscription) or an account younger than 14 days. Sets App.IsV1User and
        // App.IsV1UserTrial.
        public Task<bool> CanGoFurther() => CanGoFurther(SolmeVelRestClient.Instance.IsV1User);

        // The same check without the loading indicator.
        public Task<bool> CanGoFurtherWithoughtLoader() => CanGoFurther(SolmeVelRestClient.Instance.IsV1UserWithoutLoader);

        static async Task<bool> CanGoFurther(Func<Task<BooleanModel>> isV1User)
        {
            var created = AccountCreationDate();
            BooleanModel server = null;
            try
            {
                server = await isV1User();
            }
            catch (Exception)
            {
                // No answer from the server: it does not say the user pays.
            }
            return Decide(created, server?.Result == true);
        }

        // The account's creation date, kept as UTC ticks in the setting "creation_date". The
        // first check stores now (and tells the server); a value that can't be read gives null,
        // which counts as outside the trial.
        static DateTime? AccountCreationDate()
        {
            var stored = LocalDBManager.Instance.GetDBSetting("creation_date")?.Value;
            if (string.IsNullOrEmpty(stored))
            {
                var utcNow = DateTime.UtcNow;
                LocalDBManager.Instance.SetDBSetting("creation_date", utcNow.Ticks.ToString(CultureInfo.InvariantCulture));
                SolmeVelRestClient.Instance.SetUserCreationDate(utcNow);
                return utcNow;
            }
            if (long.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out var ticks)
                && ticks >= DateTime.MinValue.Ticks && ticks <= DateTime.MaxValue.Ticks)
                return new DateTime(ticks, DateTimeKind.Utc);
            return null;
        }

        static bool Decide(DateTime? created, bool serverSaysV1)
        {
            var store = DependencyService.Get<ISolmeVelSubcription>();
            App.IsV1User = serverSaysV1 || (store != null && store.IsActiveSubscriptions());
            App.IsV1UserTrial = App.IsV1User
                || (created.HasValue && (DateTime.UtcNow - created.Value).TotalDays < TrialDays);
            return App.IsV1UserTrial;
        }
    }
}
