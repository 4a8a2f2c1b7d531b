/*
 * Onboarding page that shows localized text with two choices. Accepting stores a fat-burning rep
 * range in local settings and moves on to a beginner page. Declining opens a goal-choice page. The
 * texts are set at construction and again on each language-change message.
 */
using SolmeVel.Layout;
using SolmeVel.Helpers;
using Xamarin.Forms.Xaml;
using SolmeVel.Message;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingManBodyBig : SolmeVelPage
    {
        public OnBoardingManBodyBig()
        {
            InitializeComponent();

            HasSlideMenu = false;

            ToolbarItems.Clear();

            RefreshLocalized();

            // Re-applies the texts whenever a "LocalizeUpdated" message arrives, so a language
            // switch updates an already built page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });

        }

        void RefreshLocalized()
        {
            LblBigManOftenSay.Text = Resx.AppResources.BigMenOftenSay;

            LblTheyWanttoGetRidOfThisBody.Text = Resx.AppResources.TheyWantToGetRidOfThisBodyFatAndLoseMyGut;

            BtnYes.Text = Resx.AppResources.Yes;
            BtnNoChooseOtherGoal.Text = Resx.AppResources.NoChooseOtherGoal;
        }



        void YesBigClicked(object sender, System.EventArgs e)
        {
            // Writes the range name plus 12 and 20 as string bounds, all before the push.
            LocalDBManager.Instance.SetDBSetting("reprange", "FatBurning");
            LocalDBManager.Instance.SetDBSetting("repsminimum", "12");
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "20");

            PagesFactory.PushAsync<OnboardingPage3Beginner>(false);
        }
		void OtherGoalClicked(object sender, System.EventArgs e)
		{            
            // Unlike the yes path, no settings are written here.
            PagesFactory.PushAsync<OnBoardingGoalMan>(false);
        }
    }
}
