using System;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    // A man who said no to the goal of his body type chooses one: it stores the goal and its
    // repetition range, as the body type pages' "Yes" does, then asks whether he is a beginner.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingGoalMan : SolmeVelPage
    {
        public OnBoardingGoalMan()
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

        void RefreshLocalized()
        {
            LblChooseAGoal.Text = ChooseAGoalText;
            BtnBuildMuscle.Text = AppResources.FocusOnBuildingMuscle;
            BtnBuildMuscleBurnFat.Text = AppResources.BuildMuscleAndBurnFat;
            BtnFatBurning.Text = AppResources.FocusOnBurningFat;
        }

        protected virtual string ChooseAGoalText => AppResources.GotItPleaseChooseAGoalDontWorryYouCanForMan;

        void BuildMuscleClicked(object sender, EventArgs e) => SetGoal("BuildMuscle", "5", "12");

        void BuildMuscleBurnFatClicked(object sender, EventArgs e) => SetGoal("BuildMuscleBurnFat", "8", "15");

        void FatBurningClicked(object sender, EventArgs e) => SetGoal("FatBurning", "12", "20");

        void SetGoal(string reprange, string repsminimum, string repsmaximum)
        {
            LocalDBManager.Instance.SetDBSetting("reprange", reprange);
            LocalDBManager.Instance.SetDBSetting("repsminimum", repsminimum);
            LocalDBManager.Instance.SetDBSetting("repsmaximum", repsmaximum);
            PagesFactory.PushAsync<OnboardingPage3Beginner>(false);
        }
    }
}
