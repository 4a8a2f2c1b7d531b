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
	public partial class OnBoardingManBodyMidsize : SolmeVelPage
	{
		public OnBoardingManBodyMidsize()
		{
			InitializeComponent();
			HasSlideMenu = false;
			ToolbarItems.Clear();

			//wires up the static localized strings in the UI
			RefreshLocalized();

			// Reruns RefreshLocalized on each "LocalizeUpdated" message so the labels follow a
			// language change made while this page exists.
			MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
			{
				//refreshes the content when the language has changed
				RefreshLocalized();
			});
		}

		void RefreshLocalized()
		{
			LblMidSizeMenOftenSay.Text = AppResources.MidsizeMenOftenSay;
			LblTheyWantToGetFitStrong.Text = AppResources.TheyWantToGetFitStrongAndMoreMuscularGainLeanMassAndHaveAVisibleSetOf;
			BtnYes.Text = AppResources.Yes;
			BtnNoChooseOther.Text = AppResources.NoChooseOtherGoal;
		}

		void YesMidsizeClicked(object sender, EventArgs e)
		{
			//Buildmuscle burn fat
			LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscleBurnFat");

			//set reps to a higher range by setting reps
			LocalDBManager.Instance.SetDBSetting("repsminimum", "8");
			// Both bounds are saved as strings; together they give the 8–15 range that goes with
			// "BuildMuscleBurnFat".
			LocalDBManager.Instance.SetDBSetting("repsmaximum", "15");
			PagesFactory.PushAsync<OnboardingPage3Beginner>();

		}
		/// <summary>
		/// Saves no setting; the goal is picked on the next screen.
		/// </summary>
		void OtherGoalClicked(object sender, EventArgs e)
		{
			PagesFactory.PushAsync<OnBoardingGoalMan>();

		}



	}



}
