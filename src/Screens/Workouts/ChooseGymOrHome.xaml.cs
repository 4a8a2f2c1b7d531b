/*
 * Lets the user pick a workout category: each of the three buttons pushes its own workout-list
 * page through PagesFactory. Button labels are set at construction and set again whenever a
 * "LocalizeUpdated" language-change message arrives. Each time the page appears, it clears the
 * shared CurrentLog swap context and reports its screen name.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using System;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    public partial class ChooseGymOrHome : SolmeVelPage
    {
        public ChooseGymOrHome()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent, which creates the buttons.
            GymWorkoutsButton.Clicked += GymWorkoutsButton_Clicked;
            HomeWorkoutsButton.Clicked += HomeWorkoutsButton_Clicked;
            BodyweightWorkoutsButton.Clicked += BodyweightWorkoutsButton_Clicked;
            RefreshLocalized();
            // Runs on every language-change message, so the labels follow the current language.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        async void GymWorkoutsButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<ChooseYourGymWorkoutPage>(false);
        }

        async void HomeWorkoutsButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<ChooseYourHomeWorkoutPage>(false);
        }

        async void BodyweightWorkoutsButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<ChooseYourBodyweightWorkoutPage>(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Any swap context left in the shared CurrentLog instance is dropped whenever this
            // page appears.
            if (CurrentLog.Instance.SwapContext != null)
            {
                CurrentLog.Instance.SwapContext = null;
            }

            DependencyService.Get<IFirebase>().SetScreenName("choose_gym_or_home");
        }

        private void RefreshLocalized()
        {
            Title = AppResources.ChooseWorkout;
            GymWorkoutsButton.Text = AppResources.Gym;
            // This label is a fixed literal, so it stays the same when the language changes.
            HomeWorkoutsButton.Text = "Home gym";
            BodyweightWorkoutsButton.Text = AppResources.Bodyweight;
        }
    }
}
