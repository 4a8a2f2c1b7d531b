/*
 * Asks whether the user weighs in pounds or kilograms, saves the answer as the "massunit" setting
 * ("lb" or "kg"), then pushes the level-up onboarding page; label texts come from localized
 * resources and are refilled on each "LocalizeUpdated" message.
 */
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
    public partial class OnboardingPage7MassUnit : SolmeVel.Layout.SolmeVelPage
    {
        public OnboardingPage7MassUnit()
        {
            InitializeComponent();

            HasSlideMenu = false;
            this.ToolbarItems.Clear();

            RefreshLocalized();

            // Re-runs the text assignment so a language switch updates this page while it is open.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            LblDoUUseLbsorKg.Text = AppResources.DoYouUseLbsOrKgs;

            btnLbs.Text = AppResources.Lbs;
            BtnKgs.Text = AppResources.Kg;
        }

        private void LbsClicked(object sender, System.EventArgs e)
        {
            LocalDBManager.Instance.SetDBSetting("massunit", "lb");
            GotoLevelUp();
        }

        private void KgClicked(object sender, System.EventArgs e)
        {
            LocalDBManager.Instance.SetDBSetting("massunit", "kg");

            GotoLevelUp();
        }

        async void GotoLevelUp()
        {
            // Both click handlers save the setting before calling this, so it is stored before the
            // next page appears.
            await PagesFactory.PushAsync<OnboardingPage8LevelUp>(false);
        }
    }
}
