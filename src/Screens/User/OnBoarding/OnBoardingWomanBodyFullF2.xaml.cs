/*
 * Onboarding step that shows localized confirmation text and two choices. Yes saves a fat-burning
 * rep range of 12 to 20 reps into local settings and then pushes the beginner page. The other
 * button opens the goal choice page instead. The texts are set once at construction and set again
 * on every "LocalizeUpdated" message.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Layout;
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVel.Resx;

namespace SolmeVel.Screens.User.OnBoarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingWomanBodyFullF2 : SolmeVelPage
    {
        public OnBoardingWomanBodyFullF2 ()
		{
			InitializeComponent ();

            HasSlideMenu = false;
            ToolbarItems.Clear();

            // Needed at construction because the subscription below only runs on later language
            // changes.
            RefreshLocalized();

            // The handler re-reads every label from AppResources so the page follows a language
            // switch without being rebuilt.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            LblThankYou.Text = AppResources.ThankYouTitle;
            LblFullFiguredWomanAlsoOftenSay.Text = AppResources.FullFiguredWomenAlsoOftenSay;
            LblTheyWantToGetFitAndStrongWhileDroppingbodyfat.Text = AppResources.TheyWantToGetFitAndStrongWhileDroppingBodyFatShapeArms;
            BtnYes.Text = AppResources.Yes;
            BtnNoChooseOther.Text = AppResources.NoChooseOtherGoal;
        }

        void YesBigClicked(object sender, EventArgs e)
        {
            // All three settings are written before navigation, with the rep bounds stored as
            // strings.
            LocalDBManager.Instance.SetDBSetting("reprange", "FatBurning");
            LocalDBManager.Instance.SetDBSetting("repsminimum", "12");
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "20");

            PagesFactory.PushAsync<OnboardingPage3Beginner>();
        }

        void OtherGoalClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingGoalWoman>();
        }
    }
}
