/*
 * Runs the home screen: it greets the user, shows the recommended program, the next workout and
 * the workouts left before levelling up, and starts that workout. The page's state centres on upi.
 * It is filled from stored sign-up recommendations in OnNewSignup and SetLocalizeText, from the
 * server's workout-log average fetched in FetchMainData, or by the start button itself.
 * RefreshLocalized, SetLocalizeText and the start-workout handler then read it. Starting a workout
 * fetches the template's exercises when it has none, stores the template and first exercise in
 * CurrentLog, and pushes the exercise page. FetchMainData can also raise a day-off or welcome-back
 * prompt whose accept action runs that same start-workout path.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using FFImageLoading.Forms;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.OxyPlot;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace SolmeVel
{
    public partial class MainPage : SolmeVelPage
    {
        Dictionary<double, string> IndexToDateLabel = new Dictionary<double, string> ();
        Dictionary<double, string> IndexToDateLabel2 = new Dictionary<double, string> ();
        IFirebase _firebase;
        /// <summary>
        /// Program info that drives the labels and the start button. It stays null until
        /// OnNewSignup, SetLocalizeText or the start-workout handler sets it. The program and
        /// workout labels are taken from it only when both RecommendedProgram and
        /// NextWorkoutTemplate are present.
        /// </summary>
        GetUserProgramInfoResponseModel upi;
        /// <summary>
        /// Last response from FetchMainData, also the source of upi in SetLocalizeText. Whether it
        /// is null also picks the next fetch call: the first fetch uses
        /// GetUserWorkoutLogAverageWithSets, and later ones use the WithoutLoader variant.
        /// </summary>
        GetUserWorkoutLogAverageResponse workoutLogAverage;

        bool ShowStartWorkoutPopup { get; set; }
        /// <summary>
        /// Set to false here and to true by the first OnAppearing that gets past the email check.
        /// </summary>
        bool IsLaunched;
        /// <summary>
        /// Wires the start button, fills the localized texts, and subscribes to language-change and
        /// connectivity events. RefreshLocalized runs here before upi is set, so at this point only
        /// the generic texts appear.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            ShowStartWorkoutPopup = false;

            WorkoutNowbutton.Clicked += WorkoutNowbutton_Clicked;

            RefreshLocalized();
            IsLaunched = false;
            _firebase = DependencyService.Get<IFirebase>();
            // Only a LanguageChangeMessage sent under the name "LocalizeUpdated" re-runs
            // RefreshLocalized; other messages are ignored.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        /// <summary>
        /// Rebuilds the title from the stored firstname and resets the generic labels. When no
        /// firstname row exists, ?.Value yields null and the name interpolates as empty. Program,
        /// next-workout and button texts are then replaced by upi's labels when available.
        /// </summary>
        private void RefreshLocalized()
        {
            var firstname = LocalDBManager.Instance.GetDBSetting("firstname");
            var welcome = App.IsNewUser ? Resx.AppResources.Welcome : Resx.AppResources.WelcomeBack;
            Title = $"{welcome} {firstname?.Value}!";
            lblProgram.Text = Resx.AppResources.Program;
            lblWorkout.Text = $"{Resx.AppResources.UpNext}:";
            WorkoutNowbutton.Text = Resx.AppResources.StartTodaysWorkout;

            LblGoodButImprove.Text = Resx.AppResources.GoodButCouldBeImproved;
            LblGreat.Text = Resx.AppResources.GreatExclamation;
            LblBad.Text = Resx.AppResources.Bad;

            // lblLevel is only written inside this branch, so without full program info it keeps
            // whatever text it last had.
            if (upi != null && upi.NextWorkoutTemplate != null && upi.RecommendedProgram != null)
            {
                lblProgram.Text = Resx.AppResources.Program + ": " + upi.RecommendedProgram.Label;
                lblWorkout.Text = Resx.AppResources.UpNext + ": " + upi.NextWorkoutTemplate.Label;
                WorkoutNowbutton.Text = Resx.AppResources.StartCapitalized + " " + upi.NextWorkoutTemplate.Label;


                lblLevel.Text = string.Format("{0} {1}", upi.RecommendedProgram.RemainingToLevelUp, Resx.AppResources.WorkoutsBeforeYouLevelUp);
         
            }
        }

        /// <summary>
        /// Opens ChooseSolmeVelOrCustomPage.
        /// </summary>
        async void WorkoutsButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<Screens.Workouts.ChooseSolmeVelOrCustomPage>();
        }

        /// <summary>
        /// Start-workout path, shared by the button and by the accept action of the prompts in
        /// FetchMainData, which pass a null sender. Connectivity is checked first, then access.
        /// When upi is missing it is fetched and the handler re-entered. Finally the next template,
        /// completed with exercises if needed, is stored in CurrentLog and the exercise page opens;
        /// if no usable template exists, the choose page opens instead.
        /// </summary>
        async void WorkoutNowbutton_Clicked(object sender, EventArgs e)
        {
            // Offline, only an alert shows and the method stops before any access check or
            // navigation.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError);
                return;
            }
            // Only paying and trial users may start a workout (the trial check sets
            // App.IsV1UserTrial). Everyone else is sent to the subscription page.
            if (App.IsV1UserTrial || await CanGoFurther())
            {
                if(upi != null)
                {
                    // Starts as upi's own template and is replaced by the server's customized copy
                    // when the template carries no exercises.
                    var nextWorkout = this.upi.NextWorkoutTemplate;
                    if(upi == null || upi.NextWorkoutTemplate == null)
                    {
                        await PagesFactory.PushAsync<Screens.Workouts.ChooseSolmeVelOrCustomPage>();
                    }
                    else
                    {
                        // Templates rebuilt from stored sign-up settings carry only Id and Label,
                        // so their exercises must come from the server before the workout can
                        // start.
                        if(upi.NextWorkoutTemplate.Exercises == null || upi.NextWorkoutTemplate.Exercises.Count() == 0)
                        {
                           

                            try
                            {
                                // Missing equipment settings get defaults before they are read, so
                                // every GetDBSetting(...).Value below finds a row. Equipment
                                // defaults to "false" and the others to "true".
                                if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("Equipment", "false");
                                }
                                if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                                }
                                if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                                }
                                if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("Plate", "true");
                                }
                                if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("Pully", "true");
                                }
                                // Each flag is true only when the stored value is exactly the
                                // string "true"; any other text counts as disabled.
                                var workouts = await SolmeVelRestClient.Instance.GetCustomizedUserWorkout(new EquipmentModel
                                {
                                    IsEquipmentEnabled = LocalDBManager.Instance.GetDBSetting("Equipment").Value == "true",
                                    IsChinUpBarEnabled = LocalDBManager.Instance.GetDBSetting("ChinUp").Value == "true",
                                    IsPullyEnabled = LocalDBManager.Instance.GetDBSetting("Pully").Value == "true",
                                    IsPlateEnabled = LocalDBManager.Instance.GetDBSetting("Plate").Value == "true",

                                });
                                // First throws when no returned workout has the template's Id.
                                // That throw, like a failed request, lands in the catch, which
                                // shows the connection alert and stops without navigating.
                                nextWorkout = workouts.Workouts.First(ww => ww.Id == upi.NextWorkoutTemplate.Id);
                            }
                            catch (Exception ex)
                            {
                                ex = ex;
                                await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError);
                                return;
                            }
                        }
                        // Checked again because nextWorkout may be the original template or the
                        // fetched copy. Without any exercise the user is sent to the choose page
                        // rather than into a workout.
                        if (nextWorkout != null && nextWorkout.Exercises != null && nextWorkout.Exercises.Any())
                        {
                            // The exercise page reads its starting state from CurrentLog, so the
                            // template, its current exercise and the started flag are all set
                            // before the push.
                            CurrentLog.Instance.CurrentWorkoutTemplate = nextWorkout;
                            // The check above ensures at least one exercise, so First finds one
                            // even though this line is outside the try.
                            CurrentLog.Instance.WorkoutTemplateCurrentExercise = nextWorkout.Exercises.First();
                            CurrentLog.Instance.WorkoutStarted = true;
                            await PagesFactory.PushAsync<Screens.Workouts.CyravioChooseYourWorkoutExercisePage>();
                        }
                        else
                        {
                            await PagesFactory.PushAsync<Screens.Workouts.ChooseSolmeVelOrCustomPage>();
                        }
                    }
                }
                else
                {
                    // After a successful fetch the handler calls itself, so the connectivity and
                    // access checks run again before the now non-null upi is used. A null result
                    // goes to the choose page instead.
                    upi = await SolmeVelRestClient.Instance.GetUserProgramInfo();
                    if(upi != null)
                    {
                        WorkoutNowbutton_Clicked(sender, e);
                    }
                    else
                    {
                        await PagesFactory.PushAsync<Screens.Workouts.ChooseSolmeVelOrCustomPage>();
                    }
                }
                
            }
            else
            {
                // Reached when the user is neither in the trial nor cleared by CanGoFurther.
                await PagesFactory.PushAsync<Screens.Subscription.SubscriptionPage>();
            }
        }

        /// <summary>
        /// Toggles the side menu. Before showing it, the menu is refreshed when it is a
        /// RightSideMasterPage; any other menu type is shown without a refresh.
        /// </summary>
        public void BuyButton_Clicked(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
            else
            {
                (SlideMenu as RightSideMasterPage)?.Refresh();
                ShowMenu();
            }
        }

        /// <summary>
        /// Runs once for a new user on first entry: it rebuilds upi from the five stored
        /// recommendation settings and goes straight into that workout. Unlike the button path, it
        /// has no connectivity or access check. It is called from both OnAppearing and
        /// OnBeforeShow.
        /// </summary>
        async void OnNewSignup()
        {
            if (App.IsNewUser && App.IsNewFirstTime)
            {
                // Cleared synchronously before any await, so every later call from either
                // lifecycle hook returns at the first check.
                App.IsNewFirstTime = false;
                if (LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null &&
                LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                {

                    try
                    {
                        // Convert.ToInt64 throws on a non-numeric value. The outer catch then ends
                        // the method with no navigation, and upi is unchanged because it is
                        // assigned only after both conversions.
                        long recommendedWorkoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);

                        long recommendedProgramId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);
                        // RemainingToLevelUp and RequiredWorkoutToLevelUp both come from
                        // recommendedRemainingWorkout; a stored "4" gives 4 for each.
                        upi = new GetUserProgramInfoResponseModel
                        {
                            NextWorkoutTemplate = new WorkoutTemplateModel
                            {
                                Id = recommendedWorkoutId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value
                            },
                            RecommendedProgram = new WorkoutTemplateGroupModel
                            {
                                Id = recommendedProgramId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                            }
                        };
                        if ( upi != null)
                        {
                            var nextWorkout = this.upi.NextWorkoutTemplate;
                            // The template just built here sets no Exercises, so the server's
                            // customized copy is normally fetched.
                            if (upi.NextWorkoutTemplate.Exercises == null || upi.NextWorkoutTemplate.Exercises.Count() == 0)
                            {
                              

                                try
                                {
                                    // Same defaults as the start-workout handler: Equipment
                                    // "false", the others "true", so the reads below always find a
                                    // row.
                                    if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("Equipment", "false");
                                    }
                                    if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                                    }
                                    if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                                    }
                                    if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("Plate", "true");
                                    }
                                    if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("Pully", "true");
                                    }
                                    var workouts = await SolmeVelRestClient.Instance.GetCustomizedUserWorkout(new EquipmentModel
                                    {
                                        IsEquipmentEnabled = LocalDBManager.Instance.GetDBSetting("Equipment").Value == "true",
                                        IsChinUpBarEnabled = LocalDBManager.Instance.GetDBSetting("ChinUp").Value == "true",
                                        IsPullyEnabled = LocalDBManager.Instance.GetDBSetting("Pully").Value == "true",
                                        IsPlateEnabled = LocalDBManager.Instance.GetDBSetting("Plate").Value == "true",

                                    });
                                    // As in the button path, a missing Id or failed request shows
                                    // the connection alert and returns before navigation.
                                    nextWorkout = workouts.Workouts.First(ww => ww.Id == upi.NextWorkoutTemplate.Id);
                                }
                                catch (Exception ex)
                                {
                                    ex = ex;
                                    await UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError);
                                    return;
                                }
                            }
                            if (nextWorkout != null)
                            {
                                // Sets the same CurrentLog state that the exercise page reads,
                                // then opens it.
                                CurrentLog.Instance.CurrentWorkoutTemplate = nextWorkout;
                                CurrentLog.Instance.WorkoutTemplateCurrentExercise = nextWorkout.Exercises.First();
                                CurrentLog.Instance.WorkoutStarted = true;
                                await PagesFactory.PushAsync<Screens.Workouts.CyravioChooseYourWorkoutExercisePage>();
                            }
                            else
                            {
                                await PagesFactory.PushAsync<Screens.Workouts.ChooseSolmeVelOrCustomPage>();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ex = ex;
                    }
                    
                }
                
            }
        }


        /// <summary>
        /// Adds nothing beyond the base OnShow.
        /// </summary>
        public override async void OnShow()
        {
            base.OnShow();
        }
        /// <summary>
        /// Each time the page appears with an email stored, it seeds the rest timer, tries the
        /// first-signup start, loads data, signals the background image, resets the title and
        /// checks reachability. Without an email it returns right after the base call, so none of
        /// this runs. OnNewSignup is async void, so LoadData starts without waiting for it.
        /// </summary>
        protected override async void OnAppearing()
		{
			base.OnAppearing();
            var email = LocalDBManager.Instance.GetDBSetting("email");
            if(email == null)
            {
                return;
            }
            if (LocalDBManager.Instance.GetDBSetting("timer_remaining") == null)
            {
                // A rest timer of 40 is stored only when no value exists yet, as on the chat home.
                LocalDBManager.Instance.SetDBSetting("timer_remaining", "40");
            }
            OnNewSignup();
            LoadData();
            if(!IsLaunched)
            {
                // Only flips the flag; no first-launch-only work is done in this method.
                IsLaunched = true;
            }
            // Broadcasts with this page as sender; subscribers elsewhere handle the background
            // image.
            MessagingCenter.Send<MainPage>(this, "BackgroundImageUpdated");
            // Same title format as RefreshLocalized, recomputed because App.IsNewUser or the
            // stored firstname may have changed since construction.
            Title = $"{(App.IsNewUser?Resx.AppResources.Welcome:Resx.AppResources.WelcomeBack)} {LocalDBManager.Instance.GetDBSetting("firstname")?.Value}!";
            CheckReachability();

        }

		void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
            // Runs on every connectivity change, whether connected or not; CheckReachability
            // decides whether to probe.
            CheckReachability();
        }

        /// <summary>
        /// Probes a fixed web host with a 5000 ms timeout, but only on iOS while a connection is
        /// reported. If the host can't be reached, a short toast appears. Offline or on other
        /// platforms it does nothing.
        /// </summary>
        async void CheckReachability()
        {
            if(CrossConnectivity.Current.IsConnected && Device.RuntimePlatform.Equals("iOS"))
            {
                var isReachable = await CrossConnectivity.Current.IsReachable("https://www.google.com/", 5000);
                if (!isReachable)
                {
					Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Limited data connectivity", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Unlike OnAppearing, OnNewSignup, the background message and the title run before the
        /// email check, so they happen even with no stored email. This hook sets no timer default
        /// and does no reachability check.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            OnNewSignup();
            MessagingCenter.Send<MainPage>(this, "BackgroundImageUpdated");
            Title = $"{(App.IsNewUser ? Resx.AppResources.Welcome : Resx.AppResources.WelcomeBack)} {LocalDBManager.Instance.GetDBSetting("firstname")?.Value}!";
            var email = LocalDBManager.Instance.GetDBSetting("email");
            if (email == null)
            {
                return;
            }
            
            LoadData();
        }

        /// <summary>
        /// Refreshes workoutLogAverage when online and may raise a day-off or welcome-back prompt.
        /// It caches the response app-wide, then updates the labels and chart. Offline it skips
        /// straight to SetLocalizeText and SetChartData, which then use whatever data the page
        /// already holds.
        /// </summary>
        public async void FetchMainData()
        {
            if(CrossConnectivity.Current.IsConnected)
            {
                // The device's local time zone is sent with the request.
                var tz = TimeZoneInfo.Local;
                if (this.workoutLogAverage != null)
                {
                    this.workoutLogAverage = await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithSetsWithoutLoader(tz);
                }
                else
                {
                    this.workoutLogAverage = await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithSets(tz);
                }
				// Returning here, after the fetch, also skips SetLocalizeText and SetChartData.
				var email = LocalDBManager.Instance.GetDBSetting("email");
				if (email == null)
				{
					return;
				}
				if (this.workoutLogAverage != null)
                {
                    // The prompt appears when the streak exceeds one day: 3 consecutive days shows
                    // it, 1 does not. App.IsTakeTimeOff is set before Confirm, so it shows once
                    // while that flag stays set, and App.IsSleeping suppresses it. Confirm does
                    // not block, so the date check below runs at once.
                    if(workoutLogAverage.LastConsecutiveWorkoutDays > 1 && !App.IsTakeTimeOff && !App.IsSleeping)
                    {
                        App.IsTakeTimeOff = true;
                        var message = $"{Resx.AppResources.YouHaveBeenWorkingOut} {workoutLogAverage.LastConsecutiveWorkoutDays} {Resx.AppResources.DaysInARowISuggestTalkingADayOffAreYouSureYouWantToWorkOutToday}";
                        var confirmConfig = new ConfirmConfig()
                        {
                            Title = Resx.AppResources.Caution,
                            Message = message,
                            OkText = Resx.AppResources.WorkOut,
                            CancelText = Resx.AppResources.Cancel,
                            OnAction = async (ok) =>
                            {
                                if (ok)
                                {
                                    WorkoutNowbutton_Clicked(null, EventArgs.Empty);
                                }
                            }
                        };
                        Acr.UserDialogs.UserDialogs.Instance.Confirm(confirmConfig);


                    }
                    if (this.workoutLogAverage.LastWorkoutDate.HasValue)
                    {
                        // Whole days, truncated: a last workout 6.8 days ago gives 6 and prompts,
                        // while 5.9 days gives 5 and does not.
                        var days = (int)((DateTime.Now - this.workoutLogAverage.LastWorkoutDate.Value).TotalDays);
                        if (days > 5 && !App.IsWelcomeBack && !App.IsSleeping)
                        {
                            App.IsWelcomeBack = true;

                            try
                            {
                                // The dialog is configured and shown inside Task.Run, and the
                                // await brings any exception from it into this catch.
                                await Task.Run(async () =>
                                {

                                    var message = $"{Resx.AppResources.YourLastWorkoutWas} {days} {Resx.AppResources.DaysAgoYouMayNeedToAdjustYourWeightsLetsSee}";
                                    var confirmConfig = new ConfirmConfig()
                                    {
                                        Title = Resx.AppResources.WelcomeBackExclamination,
                                        Message = message,
                                        OkText = Resx.AppResources.WorkOutNow,
                                        CancelText = Resx.AppResources.Cancel,
                                        OnAction = async (ok) =>
                                        {
                                            if (ok)
                                            {
                                                WorkoutNowbutton_Clicked(null, EventArgs.Empty);
                                            }
                                        }
                                    };
                                    Acr.UserDialogs.UserDialogs.Instance.Confirm(confirmConfig);

                                });
                            }
                            catch (Exception ex)
                            {
                                ex = ex;
                                
                            }
                        }

                    }
                    else
                    {
                        // With no last workout on record, the account's age stands in. The same
                        // rule applies: more than five whole days, shown once per
                        // App.IsWelcomeBack, with the same message text.
                        if(LocalDBManager.Instance.GetDBSetting("creation_date") != null)
                        {
                            try
                            {
                                // The setting is read as a tick count for the DateTime
                                // constructor. A non-numeric value throws and is caught by the
                                // outer catch without a prompt.
                                DateTime creationDate = new DateTime(Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("creation_date").Value));

                            
                                var createdDays = (int)((DateTime.Now - creationDate).TotalDays);
                                if (createdDays > 5 && !App.IsWelcomeBack && !App.IsSleeping)
                                {
                                    App.IsWelcomeBack = true;
                                    try
                                    {
                                        await Task.Run(async () =>
                                        {

                                            var message = $"{Resx.AppResources.YourLastWorkoutWas} {createdDays} {Resx.AppResources.DaysAgoYouMayNeedToAdjustYourWeightsLetsSee}";
                                            var confirmConfig = new ConfirmConfig()
                                            {
                                                Title = Resx.AppResources.WelcomeBackExclamination,
                                                Message = message,
                                                OkText = Resx.AppResources.WorkOutNow,
                                                CancelText = Resx.AppResources.Cancel,
                                                OnAction = async (ok) =>
                                                {
                                                    if (ok)
                                                    {
                                                        WorkoutNowbutton_Clicked(null, EventArgs.Empty);
                                                    }
                                                }
                                            };
                                            Acr.UserDialogs.UserDialogs.Instance.Confirm(confirmConfig);
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        ex = ex;

                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                ex = ex;
                            }
                        }
                       
                    }
                    // Stored in the app-wide UserWorkoutContexts and persisted through
                    // SaveContexts on every non-null response, whether or not a prompt was shown.
                    App.Current.UserWorkoutContexts.workouts = this.workoutLogAverage;
                    App.Current.UserWorkoutContexts.SaveContexts();
                }

            }


            // Labels are updated before the chart, and SetLocalizeText may replace upi first.
            SetLocalizeText();
            SetChartData();
			
		}

        /// <summary>
        /// Copies upi from the latest response when one exists; that can set upi to null if the
        /// response holds none. The labels then follow one of three cases. With full program info
        /// they show the program, the level and the button label. With partial info they show the
        /// not-set-up texts and then try the stored recommendation settings. With no upi only the
        /// button text is reset.
        /// </summary>
        async void SetLocalizeText()
        {
            if(this.workoutLogAverage != null)
            {
                // Tells other code using CurrentLog that the workout log has loaded.
                CurrentLog.Instance.getUserWorkoutLogLoaded = true;
                this.upi = this.workoutLogAverage.GetUserProgramInfoResponseModel;
            }
            if(upi != null)
            {
                
                if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                {
                    lblProgram.Text = Resx.AppResources.Program+": " + upi.RecommendedProgram.Label;
                    lblLevel.Text = string.Format("{0} {1}", upi.RecommendedProgram.RemainingToLevelUp, Resx.AppResources.WorkoutsBeforeYouLevelUp);

                    lblWorkout.Text = Resx.AppResources.UpNext + ": " + upi.NextWorkoutTemplate.Label;
                    WorkoutNowbutton.Text = Resx.AppResources.StartCapitalized + " " + upi.NextWorkoutTemplate.Label;

					// The level line is shown only for system workouts or featured programs and
					// hidden for everything else.
					if (upi.NextWorkoutTemplate.IsSystemExercise || upi.RecommendedProgram.IsFeaturedProgram)
					{
						lblLevel.IsVisible = true;
					}
					else
					{
						lblLevel.IsVisible = false;
					}
                    // Persisted as text; a RemainingToLevelUp of 3 is stored as "3".
                    LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());


				}
                else
                {
                    // ?? "" keeps the label texts non-null if a resource lookup returns null.
                    lblProgram.Text = Resx.AppResources.YourProgramNotSetUp ?? "";
                    lblWorkout.Text = Resx.AppResources.TodaysWorkoutNotSetUp ?? "";
                    WorkoutNowbutton.Text = Resx.AppResources.StartTodaysWorkout ?? "";


                    // Falls back to the stored sign-up recommendation, replacing upi and the three
                    // labels. A failed numeric conversion is caught, leaving upi as it was and the
                    // not-set-up texts in place.
                    if (LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null &&
                    LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                    && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                    && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                    && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                    {
                        try
                        {
                            long recommendedWorkoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);

                            long recommendedProgramId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);
                            upi = new GetUserProgramInfoResponseModel
                            {
                                NextWorkoutTemplate = new WorkoutTemplateModel
                                {
                                    Id = recommendedWorkoutId,
                                    Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value
                                },
                                RecommendedProgram = new WorkoutTemplateGroupModel
                                {
                                    Id = recommendedProgramId,
                                    Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                    RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                    RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                                }
                            };
                            if (this.upi != null)
                            {
                                lblProgram.Text = Resx.AppResources.Program + ": " + upi.RecommendedProgram.Label;
                                lblWorkout.Text = Resx.AppResources.UpNext + ": " + upi.NextWorkoutTemplate.Label;
                                WorkoutNowbutton.Text = Resx.AppResources.StartCapitalized + " " + upi.NextWorkoutTemplate.Label;


                                lblLevel.Text = string.Format("{0} {1}", upi.RecommendedProgram.RemainingToLevelUp, Resx.AppResources.WorkoutsBeforeYouLevelUp);
                            }
                               
                        }catch(Exception ex)
                        {
                            ex = ex;
                        }
					
                    }
                    // Here upi is either the partial server value or the one rebuilt above;
                    // "remain" is updated whenever it has a program.
                    if (upi.RecommendedProgram != null)
                    {
                        LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                    }


				}
			}
			else
            {
                // With no program info, only the button text is reset; the other labels keep their
                // earlier values.
                WorkoutNowbutton.Text = Resx.AppResources.StartTodaysWorkout;

            }
        }
    }



    
}
