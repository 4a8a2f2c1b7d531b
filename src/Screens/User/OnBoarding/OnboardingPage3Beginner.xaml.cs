using System;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    // After the goal: a beginner with no equipment gets the bodyweight program and skips the
    // questions on experience, place and increments; anyone else is asked for their experience.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage3Beginner : SolmeVelPage
    {
        public OnboardingPage3Beginner()
        {
            InitializeComponent();
            HasSlideMenu = false;
            ToolbarItems.Clear();

            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        // The goal may have changed since the page was last shown.
        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
            RefreshLocalized();
        }

        void RefreshLocalized()
        {
            switch (LocalDBManager.Instance.GetDBSetting("reprange")?.Value)
            {
                case "BuildMuscle":
                    LblAreYouABeginner.Text = AppResources.BuildingMuscleGotItAreYouABeginnerWithNoEquipment;
                    break;
                case "BuildMuscleBurnFat":
                    LblAreYouABeginner.Text = AppResources.BuildingMuscleBuriningFatGotItAreYouBeginner;
                    break;
                case "FatBurning":
                    LblAreYouABeginner.Text = AppResources.BurningFatGotItAreYouBegginerWithNoEquipment;
                    break;
                default:
                    LblAreYouABeginner.Text = AppResources.GotItAreYouABeginnerWithNoEquipment;
                    break;
            }
            LblBodyweightOnly.Text = AppResources.IWillSimplyYourAccountSetupAndGiveYouBodyWeightExercisesOnly;
            BtnYesBeginner.Text = AppResources.YesIMBeginner;
            BtnNoMoreAdvanced.Text = AppResources.NoImMoreAdvanced;
        }

        void YesBeginnerClicked(object sender, EventArgs e)
        {
            // The program suggestion reads both: "beginner" gives the bodyweight program.
            LocalDBManager.Instance.SetDBSetting("experience", "beginner");
            LocalDBManager.Instance.SetDBSetting("workout_place", "homeBodyweightOnly");
            PagesFactory.PushAsync<OnboardingPage7MassUnit>(false);
        }

        void MoreAdvancedClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnboardingPage4Experience>(false);
        }
    }
}
