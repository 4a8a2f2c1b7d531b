/*
 * Builds an onboarding page that recommends a workout program from the stored experience and
 * workout_place settings, shows a weekly schedule and legal links, and lets the user continue.
 * RefreshLocalized derives a program id from those two settings, maps it to a program title and
 * first workout id, saves that workout id as recommendedWorkoutId, and fills every label from
 * AppResources. It runs at construction, before each showing, and on every LocalizeUpdated
 * message. Any exception inside it is caught and ignored, so labels already set keep their text.
 */
using SolmeVel.Helpers;
using System;
using System.CodeDom.Compiler;
using AppCenter = Microsoft.AppCenter;
using SolmeVel.Layout;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using static SolmeVel.Helpers.PagesFactory;
using OxyPlot.Series;
using SolmeVel.Message;
using OxyPlot;
using SolmeVel.Resx;
using Plugin.Connectivity;
using SendBird;
using static SendBird.GroupChannel;
using static SendBird.SendBirdClient;

namespace SolmeVel.Screens.User.OnBoarding
{
	public partial class OnboardingPage9Program : SolmeVelPage
	{
		public OnboardingPage9Program()
		{
			InitializeComponent();

			HasSlideMenu = false;
			ToolbarItems.Clear();

			// Tapping the terms or privacy labels opens the matching page through Device.OpenUri
			// instead of navigating inside the app.
			var termsGestureRecognizer = new TapGestureRecognizer();
			termsGestureRecognizer.Tapped += (s, e) =>
			{
				Device.OpenUri(new Uri("http://app.example/news/terms/"));
			};
			TermsOfUse.GestureRecognizers.Add(termsGestureRecognizer);

			var PrivacyPolicyGestureRecognizer = new TapGestureRecognizer();
			PrivacyPolicyGestureRecognizer.Tapped += (s, e) =>
			{
				Device.OpenUri(new Uri("http://app.example/news/privacy/"));
			};
			PrivacyPolicy.GestureRecognizers.Add(PrivacyPolicyGestureRecognizer);

			RefreshLocalized();

			// Re-running on the LocalizeUpdated message lets the texts follow a language change
			// while this page instance is still alive.
			MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
			{
				RefreshLocalized();
			});
		}

		public override void OnBeforeShow()
		{
			base.OnBeforeShow();
			// Refreshing before each showing picks up experience or workout_place values that
			// earlier onboarding pages may have changed since construction.
			RefreshLocalized();
		}

		void RefreshLocalized()
        {
            try
            {
				var ExperienceDB = LocalDBManager.Instance.GetDBSetting("experience");
				var WorkoutPlace = LocalDBManager.Instance.GetDBSetting("workout_place");

				// Stays 0 when no branch matches, for example an unknown place value; the switch
				// then leaves an empty title and stores "0".
				int _programId = 0;
				// If either setting is missing, the whole block is skipped: no label changes and
				// recommendedWorkoutId is not written.
				if(ExperienceDB != null && WorkoutPlace != null)
				{
					if (WorkoutPlace.Value == "gym")
					{
						if (ExperienceDB.Value == "less1year")
						{
							_programId = 10;

						}

						if (ExperienceDB.Value == "1-3years")
						{
							_programId = 15;

						}

						if (ExperienceDB.Value == "more3years")
						{
							_programId = 16;
						}
					}
					else if (WorkoutPlace.Value == "home")
					{
						if (ExperienceDB.Value == "less1year")
						{
							_programId = 17;

						}

						if (ExperienceDB.Value == "1-3years")
						{
							_programId = 21;

						}

						if (ExperienceDB.Value == "more3years")
						{
							_programId = 22;
						}
					}
					else if (WorkoutPlace.Value == "homeBodyweightOnly")
					{
						_programId = 487;
					}

					// Because this check comes after the place branches, "beginner" overrides
					// them: gym with beginner ends at 488, not 0.
					if (ExperienceDB.Value == "beginner")
					{
						_programId = 488;
					}

					string GetProgram = "";
					// The program's first workout, which the account made at the end of the
					// onboarding does first (WelcomePage).
					long firstWorkoutId = 0;
					// Example: home with more3years gives 22, so the title is "[Home] Up/Low Split
					// Level 2" and 118 is stored.
					switch (_programId)
					{
						case 10:
							GetProgram = "[Gym] Full-Body Level 1";
							firstWorkoutId = 108;
							break;
						case 15:
							GetProgram = "[Gym] Up/Low Split Level 1";
							firstWorkoutId = 114;
							break;
						case 16:
							GetProgram = "[Gym] Up/Low Split Level 2";
							firstWorkoutId = 110;
							break;
						case 17:
							GetProgram = "[Home] Full-Body Level 1";
							firstWorkoutId = 112;
							break;
						case 21:
							GetProgram = "[Home] Up/Low Split Level 1";
							firstWorkoutId = 116;
							break;
						case 22:
							GetProgram = "[Home] Up/Low Split Level 2";
							firstWorkoutId = 118;
							break;
						case 487:
							GetProgram = "Bodyweight Level 2";
							firstWorkoutId = 12647;
							break;
						case 488:
							GetProgram = "Bodyweight Level 1";
							firstWorkoutId = 12645;
							break;
					}

					lblLevel.Text = GetProgram;
					LocalDBManager.Instance.SetDBSetting("recommendedWorkoutId", firstWorkoutId.ToString());

					// The schedule depends only on experience: 1-3years or more3years gets the
					// upper/lower split days, while every other value, including less1year and
					// beginner, gets full-body days.
					if (LocalDBManager.Instance.GetDBSetting("experience").Value == "more3years" || LocalDBManager.Instance.GetDBSetting("experience").Value == "1-3years")
					{
						lblMonday.Text = AppResources.MondayUpperBody1More1Year;
						lblTuesday.Text = AppResources.TuesdayLowerBodyMore1Year;
						lblWednesday.Text = AppResources.WednesdayOffMore1Year;
						lblThursday.Text = AppResources.ThursdayUpperBodyMore1Year;
						lblFridayOrSaturday.Text = AppResources.FridayOrSaturdayLowerBodyMore1Year;
						lblSunday.Text = AppResources.SundayOffMore1Year;
						lblStructureComment.Text = AppResources.WorkOutYourUpperAndYourLowerBody2xWeekForBestResultsMore1Year;

					}
					else
					{

						lblMonday.Text = AppResources.MondayFullBody;
						lblTuesday.Text = AppResources.TuesdayOff;
						lblWednesday.Text = AppResources.WednesdayFullBody;
						lblThursday.Text = AppResources.ThursdayOff;
						lblFridayOrSaturday.Text = AppResources.FridayOrSaturdayFullBody;
						lblSunday.Text = AppResources.SundayOff;
						lblStructureComment.Text = AppResources.WorkOutYourFullBody3xWeekForBestResults;
                    }

					// These fixed texts are reassigned on each refresh so they follow the current
					// language.
					LblYouCanChangeWorkoutDays.Text = AppResources.YouCanChangeWorkoutDays;
					BtnIUnderstand.Text = AppResources.IUnderstand;
					LblWarning.Text = AppResources.WarningIMNOtLikeOtherAppsIGuideYouInRealTimeBased;
					PrivacyPolicy.Text = AppResources.PrivacyPolicy;
					TermsOfUse.Text = AppResources.TermsOfUse;
                    LblAnd.Text = AppResources.And;
					ByContinueAgree.Text = AppResources.ByContinuingYouAgreeToOur;
					LblSuggestedProgram.Text = AppResources.SuggestedProgram;
				}
			}
            catch (Exception)
            {


            }

		}

	

        void IUnderstandClicked(object sender, EventArgs e)
        {
			// Moves on to OnboardingPage10Firtname. Nothing is saved here because RefreshLocalized
			// has already stored the recommendation.
			PushAsync<OnboardingPage10Firtname>(false);
		}
    }
}
