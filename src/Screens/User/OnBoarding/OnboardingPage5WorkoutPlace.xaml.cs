/*
 * Onboarding screen that asks where the user works out and records the answer. Its labels are
 * filled from the localized resources at construction and again on each language-change message.
 * Each of the three buttons saves a "workout_place" setting in the local settings store and then
 * opens the increments onboarding page.
 */
using System;
using SolmeVel.Layout;
using Rg.Plugins.Popup.Extensions;
using SolmeVel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Resx;
using SolmeVel.Message;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage5WorkoutPlace : SolmeVelPage
    {
        public OnboardingPage5WorkoutPlace()
        {
            InitializeComponent();

            //DONT open menu at start, set content before setting HasSlidemenu to true 
            HasSlideMenu = false;
            //kill all the toolbar items in menu
            ToolbarItems.Clear();

            //set language for this view
            RefreshLocalized();
            // Refills the labels whenever a "LocalizeUpdated" message arrives, so the texts follow
            // a language switch made while this page exists.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => RefreshLocalized());
        }

        //query the language source and update ui to a current state
        private void RefreshLocalized()
        {
            LblWhereDoYouWorkout.Text = AppResources.WhereDoYouWorkOut;
            BtnGym.Text = AppResources.Gym;;
            BtnHomeGymEquipment.Text = AppResources.HomeGymBasicEqipment;
            BtnHomeBodyweightOnly.Text = AppResources.HomeBodtweightOnly;

        }

        private void GymClicked(object sender, EventArgs e)
        {
            // The three handlers differ only in the value they store, and each then pushes the
            // same next page.
            LocalDBManager.Instance.SetDBSetting("workout_place", "gym");
            PagesFactory.PushAsync<OnboardingPage6Increments>(false);
        }

        private void HomeClicked(object sender, EventArgs e)
        {
            LocalDBManager.Instance.SetDBSetting("workout_place", "home");
            PagesFactory.PushAsync<OnboardingPage6Increments>(false);
        }

        private void BodyweightClicked(object sender, EventArgs e)
        {
            // Bodyweight-only training gets its own value, separate from "home", which is stored
            // by the equipment button.
            LocalDBManager.Instance.SetDBSetting("workout_place", "homeBodyweightOnly");
            PagesFactory.PushAsync<OnboardingPage6Increments>(false);
        }
    }
}
