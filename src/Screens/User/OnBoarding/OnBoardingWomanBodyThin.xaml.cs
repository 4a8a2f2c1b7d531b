/*
 * Shows an onboarding screen whose labels and buttons take their text from localized resources and
 * update again whenever a language change is announced. Choosing yes stores the BuildMuscle rep
 * range with 5 to 12 reps as local settings, then pushes OnboardingPage3Beginner; the other button
 * pushes OnBoardingGoalWoman instead.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Helpers;
using SolmeVel.Message;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingWomanBodyThin : SolmeVelPage
    {
        public OnBoardingWomanBodyThin()
        {
            InitializeComponent();

            HasSlideMenu = false;
            ToolbarItems.Clear();

            // Fills the texts right away, because the subscription below only reacts to later
            // language changes.
            RefreshLocalized();

            // add listener to observe changes of language
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            this.LblThinWoman.Text = AppResources.ThinWomenOftenSay;
            this.LblTheyWant.Text = AppResources.TheyWantToGetFitAndStrongWhileMaintaingLeanPhysiqueAddSizeToLegsBootyDenseLookingMuscleOverall;
            this.BtnYes.Text = AppResources.Yes;
            this.BtnNoChooseOther.Text = AppResources.NoChooseOtherGoal;
        }

        void YesSkinnyClicked(object sender, System.EventArgs e)
        {
            // All three values are stored as strings, and they are written before the push.
            LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
            LocalDBManager.Instance.SetDBSetting("repsminimum", "5");
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");

            PagesFactory.PushAsync<OnboardingPage3Beginner>(false);
        }

        void OtherGoalClicked(object sender, System.EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingGoalWoman>(false);
        }
    }
}
