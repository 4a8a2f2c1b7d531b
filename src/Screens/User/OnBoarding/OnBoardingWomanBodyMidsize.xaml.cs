/*
 * An onboarding page that shows a goal statement for midsize women and lets the user accept it or
 * pick another goal. Its labels and button texts are set at construction and set again on each
 * "LocalizeUpdated" message. Accepting stores a rep range and its bounds in local settings, then
 * pushes the beginner onboarding page; declining pushes the women's goal page.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingWomanBodyMidsize : SolmeVelPage
    {
        #region Constructor
        public OnBoardingWomanBodyMidsize()
        {
            //
            // Studio Code
            //
            InitializeComponent();
            HasSlideMenu = false;

            // Clear toolbar items
            ToolbarItems.Clear();


            //
            // Data Binding
            //
            RefreshLocalized();

            //
            // Messages
            //
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                // Re-runs the text assignment so labels follow a language switch without
                // rebuilding the page.
                RefreshLocalized();
            });
        }
        #endregion


        #region Method: Refresh Localized
        private void RefreshLocalized()
        {
            LblTheyWant.Text = SolmeVel.Resx.AppResources.TheyWantToGetFitAndStrongLeanerAndComfortableInMyBody;
            LblMidSizeWomenOftenSay.Text = SolmeVel.Resx.AppResources.MidsizeWomenOftenSay;

            BtnYes.Text = SolmeVel.Resx.AppResources.Yes;
            BtnNoChooseOther.Text = SolmeVel.Resx.AppResources.NoChooseOtherGoal;
        }
        #endregion


        #region Event:

        private void YesMidsizeClicked(object sender, System.EventArgs e)
        {
            // Settings are written before navigation, so the next page sees these values.
            LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscleBurnFat");

            // Bounds are stored as strings, giving a range of 8 to 15 reps.
            LocalDBManager.Instance.SetDBSetting("repsminimum", "8");
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "15");

            PagesFactory.PushAsync<OnboardingPage3Beginner>(false);
        }


        private void OtherGoalClicked(object sender, System.EventArgs e)
        {
            // Nothing is saved on this path.
            PagesFactory.PushAsync<OnBoardingGoalWoman>(false);
        }
        #endregion
    }
}
