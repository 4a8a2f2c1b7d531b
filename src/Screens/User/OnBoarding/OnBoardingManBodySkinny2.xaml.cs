/*
 * Onboarding screen that asks a skinny man whether he wants lean mass with defined abs, with
 * localized labels that refresh whenever a language-change message arrives. Yes stores a
 * muscle-building rep range and pushes the beginner onboarding page; the other button returns to
 * goal selection.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingManBodySkinny2 : SolmeVelPage
    {
        public OnBoardingManBodySkinny2()
        {
            InitializeComponent();
            HasSlideMenu = false;
            ToolbarItems.Clear();

            // Sets the texts once at construction, since the subscription below only fires on
            // later language changes.
            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            LblGotIt.Text = AppResources.GotIt;
            LblSkinnyMenAlsoOftenSay.Text = AppResources.SkinnyMenAlsoOftenSay;
            LblTheyWantToPutOnLeanMass.Text = AppResources.TheyWantToPutOnLeanMassWhileKeepingmyAbsDefinedGainHealthy;
            BtnYes.Text = AppResources.Yes;
            BtnNoChooseOther.Text = AppResources.NoChooseOtherGoal;
        }

        void YesSkinnyClicked(object sender, EventArgs e)
        {
            // Yes records the goal with a 5 to 12 rep range, saved as strings, before pushing the
            // next page.
            LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
            LocalDBManager.Instance.SetDBSetting("repsminimum", "5"); 
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
            PagesFactory.PushAsync<OnboardingPage3Beginner>(false);
        }

        void OtherGoalClicked(object sender, EventArgs e)
        {
            // Writes no settings and leaves the user to pick a different goal.
            PagesFactory.PushAsync<OnBoardingGoalMan>(false);
        }
    }
}
