/*
 * Onboarding step that asks how long the user has been working out. Its labels and buttons are
 * filled from localized resources at construction and again on each "LocalizeUpdated" message.
 * Each answer button saves a fixed code under the "experience" setting, then opens the
 * workout-place page.
 */
using SolmeVel.Resx;
using System;
using SolmeVel.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OnboardingPage4Experience
	{
		public OnboardingPage4Experience ()
		{
			InitializeComponent();
			this.HasSlideMenu = false;
			ToolbarItems.Clear();
			// Initial fill, because the subscription below only reacts to later language changes.
			RefreshLocalized();
			MessagingCenter.Subscribe<Message.LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
			{
				RefreshLocalized();
			});
		}

		void RefreshLocalized()
		{
			LblHOwLongYOuHaveBeen.Text = AppResources.HowLongHaveYouBeenWorkingOut;
			LblCustomizingYourProg.Text = AppResources.CustomizingYourProgram;
			LblYourProgramStartAtYourLevelandProgress.Text = AppResources.YourProgramStartsAtYourLevelItLevelsUpWithAsYouProgress;
			Btn13Year.Text = AppResources.OneToThreeYears;
			BtnLessThan1Year.Text = AppResources.LessThan1Year;
			BtnMorethan3Year.Text = AppResources.MoreThan3Years;
		}

		void LessOneYearClicked(object sender, EventArgs e)
		{
			// Each handler writes its code before navigating, so the setting is already stored
			// when the next page is pushed.
			LocalDBManager.Instance.SetDBSetting("experience", "less1year");
			PagesFactory.PushAsync<OnboardingPage5WorkoutPlace>();
		}
		void OneThreeYearsClicked(object sender, EventArgs e)
		{
			LocalDBManager.Instance.SetDBSetting("experience", "1-3years");
			PagesFactory.PushAsync<OnboardingPage5WorkoutPlace>();
		}
		void More3YearsClicked(object sender, EventArgs e)
		{
			LocalDBManager.Instance.SetDBSetting("experience", "more3years");
			PagesFactory.PushAsync<OnboardingPage5WorkoutPlace>();
		}


	}
}
