/*
 * An onboarding screen that tells the user their program levels up automatically, adding a
 * sentence picked from the stored "reprange" goal setting. The constructor hides the slide menu
 * and toolbar, fills in the localized text, and fills it in again whenever a "LocalizeUpdated"
 * message arrives. Tapping the button pushes the next onboarding page.
 */
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage8LevelUp: SolmeVelPage
    {
        public OnboardingPage8LevelUp()
        {
            InitializeComponent();
            HasSlideMenu = false;
            ToolbarItems.Clear();

            RefreshLocalized();
            // Re-running RefreshLocalized here keeps all labels in the current language after the
            // page is built.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            LblYourProgramLevelUpAutomatically.Text = AppResources.YourProgramLevelsUpAutomatically;
            BtnGotIt.Text = AppResources.GotIt;

            string goalLabelString = "";
            try
            {
                // A value matching none of the three goals sets the goal label to an empty string;
                // any exception while reading the setting is only logged, leaving the label as it
                // was.
                if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscle")
                {
                    goalLabelString = AppResources.IUpdateItEveryTimeYouWorkOutBuild;
                }
                else if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscleBurnFat")
                {
                    goalLabelString = AppResources.IUpdateItEveryTimeYouWorkOutBuildNBuildFat;
                }
                else if (LocalDBManager.Instance.GetDBSetting("reprange").Value == "FatBurning")
                {
                    goalLabelString = AppResources.IUpdateItEveryTimeYouWorkOutBurnFatFaster;
                }

                GoalLabel.Text = goalLabelString;
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }

        private void GotItClicked(object sender, EventArgs e)
        {
            SolmeVel.Helpers.PagesFactory.PushAsync<OnboardingPage9Program>(false);
        }
    }
}
