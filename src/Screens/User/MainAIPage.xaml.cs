/*
 * Drives a chat-style home screen: BotList, bound to lstChats, holds the bot messages, charts and
 * stats cards, and stackOptions holds the answer buttons. FetchMainData and FetchMainDataWithSets
 * pull program info and workout log figures through the REST client into workoutLogAverage, the
 * same object saved as the app's UserWorkoutContexts.workouts. StartSetup, SetStatsMessage and the
 * greeting handlers then rebuild the chat from that cache, and several of them add content only
 * when BotList has a given count. Subscribed messages (workout finished, workout updated, signup
 * finished, a home option) enter the same paths, and the start buttons check connectivity and
 * access before opening an exercise page with the next workout. Check10Days and the rating
 * handlers add a trial, rating or monthly congratulations prompt based on the account's creation
 * date.
 */
using System;
using System.Threading.Tasks;
using SolmeVel.Constants;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using SolmeVel.Helpers;
using Plugin.Toast;
using System.Collections.ObjectModel;
using System.Linq;
using SolmeVel.Screens.Workouts;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainAIPage : SolmeVelPage
    {
        /// <summary>
        /// Program info that the chat and the start buttons read. It is copied from the cached
        /// server data, or rebuilt from the stored recommended-workout settings when the server
        /// model carries neither program nor next template. StartTodaysWorkout fetches it when it
        /// is still null.
        /// </summary>
        GetUserProgramInfoResponseModel upi;
        /// <summary>
        /// The page's copy of the server response; after a fetch the same object is stored as
        /// UserWorkoutContexts.workouts and saved. FetchMainData and FetchMainDataWithSets use its
        /// nullness to choose between two fetches. When it is null they do a full fetch. When it is
        /// set they refresh only program info, last workout date and consecutive days, which keeps
        /// the sets and averages already held.
        /// </summary>
        GetUserWorkoutLogAverageResponse workoutLogAverage;
        /// <summary>
        /// Taken from DependencyService in the constructor; used for the screen name, the user id
        /// and the rating events.
        /// </summary>
        IFirebase _firebase;
        bool _isFirstDemoOpen = false;
        bool _isSecondDemoOpen = false;
        /// <summary>
        /// The chat: each BotModel is one row of lstChats, by type a loader, chart, stats card, bot
        /// question or user answer. Several methods read its Count to decide whether they still add
        /// content, so clearing it at the right moment matters.
        /// </summary>
        public ObservableCollection<BotModel> BotList = new ObservableCollection<BotModel>();
        /// <summary>
        /// Wires the chat list, the message subscriptions and the toolbar; no data is loaded here,
        /// that happens when the page is shown.
        /// </summary>
        public MainAIPage()
        {
            InitializeComponent();

            // Bound once; later Add and Clear calls reach the list through the collection's change
            // notifications, so BotList must not be replaced by a new instance.
            lstChats.ItemsSource = BotList;
            Title = AppResources.TorroRia;

            _firebase = DependencyService.Get<IFirebase>();

            // Every network change triggers the reachability check in CheckReachability.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            // The finish message carries popup text that FinishWorkout shows after its own
            // summary, with the placeholder {NextWorkout} filled in.
            MessagingCenter.Subscribe<Message.FinishWorkoutMessage>(this, "FinishWorkoutMessage", (obj) =>
            {
                FinishWorkout(obj.PopupMessage);
            });
            // Sent when the planned workout changed: the cached data is dropped and the chat
            // rebuilt.
            MessagingCenter.Subscribe<Message.UpdatedWorkoutMessage>(this, "UpdatedWorkoutMessage", (obj) =>
            {
                UpdatedWorkout();
            });
            // At the end of signup the user is offered the custom program, which leads to the demo
            // workout.
            MessagingCenter.Subscribe<Message.SignupFinishMessage>(this, "SignupFinishMessage", (obj) =>
            {
                WalkthroughPopup();
            });
            // A throwaway button carries the chosen option text, because
            // BtnFeelingWeekShortOnTime_Clicked echoes its sender's Text as the user's reply in
            // the chat.
            MessagingCenter.Subscribe<Message.HomeOptionsMessage>(this, "HomeOptionsMessage", (obj) =>
            {
                var btn = new SolmeVelButton { Text = obj.Options };
                BtnFeelingWeekShortOnTime_Clicked(btn, EventArgs.Empty);
            });
            // Removing a handler that was never added is a no-op, so after these lines this page
            // holds none of these three Timer.Instance subscriptions.
            Timer.Instance.OnTimerChange -= OnTimerChange;
            Timer.Instance.OnTimerDone -= OnTimerDone;
            Timer.Instance.OnTimerStop -= OnTimerStop;
            // The page's only toolbar item: it opens the slide menu.
            ToolbarItem item = new ToolbarItem("Buy", "menu.png", () =>
            {
                SlideGeneralHomeAction();
            }, ToolbarItemOrder.Primary);

            this.ToolbarItems.Add(item);
        }

        /// <summary>
        /// The ConfirmConfig is shown without waiting for the answer; the OnAction callback runs
        /// when the user picks. OK sets App.IsOnboarding and starts the demo workout. OnAppearing
        /// later reads that flag to show the recommendation alert and the share prompt once.
        /// </summary>
        async void WalkthroughPopup()
        {
            ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
            {
                Title = "Custom program ready!",
                Message = $"View your custom program?",
                OkText = $"View program",
                CancelText = AppResources.Skip,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        App.IsOnboarding = true;
                        DemoStartTodaysWorkout();
                    }
                }
            };
            // A half-second pause after the signup message arrives, before the dialog opens.
            await Task.Delay(500);
            UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
        }
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();

            // Notifies any subscriber of BackgroundImageUpdated, with this page as sender, before
            // any data work starts.
            MessagingCenter.Send<MainAIPage>(this, "BackgroundImageUpdated");

            // The figures logged since the last show (elsewhere in the app, or on another phone)
            // are fetched first. StartSetup is not awaited, so the chat is rebuilt in the
            // background on every show. BotList is cleared first.
            await FetchMainDataWithSets();
            StartSetup();

            try
            {
                // Fills CurrentLog's per-exercise series from the app's WorkoutLogContext only
                // when it is still unset and a first name is stored; any failure is ignored so the
                // show goes on.
                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null && LocalDBManager.Instance.GetDBSetting("firstname") != null)
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = ((App)App.Current).WorkoutLogContext.WorkoutLogSeriesByExerciseRef;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Runs when a workout ends. It drops the cached data, shows a loader and refetches
        /// everything with sets, then writes a chart and a summary of today's time, exercises, work
        /// sets and records. The counters live in settings whose keys end with today's date, so
        /// only values written under today's date are read. The outer catch swallows any failure,
        /// which ends the method at the point where it failed.
        /// </summary>
        async void FinishWorkout(string msg)
        {
            try
            {
                ((App)App.Current).UserWorkoutContexts.workouts = null;
                ((App)App.Current).UserWorkoutContexts.SaveContexts();
                // Both the chat and the option buttons are emptied so the summary starts on a
                // clean screen.
                BotList.Clear();
                stackOptions.Children.Clear();
                await Task.Delay(1000);
                // A loader row stays in the chat while FetchMainDataWithSets runs.
                BotList.Add(new BotModel { Type = BotType.Loader });
                await Task.Delay(100);

                // workoutLogAverage still refers to the last object here, so this call refreshes
                // only program info unless that field was null. The sets request is awaited in
                // both cases.
                await FetchMainDataWithSets();
                // The loader is removed by clearing again; the chart then becomes the first row.
                BotList.Clear();
                stackOptions.Children.Clear();
                BotList.Add(new BotModel { Type = BotType.Chart });

                // Without a stored first name only the chart is left.
                if (LocalDBManager.Instance.GetDBSetting("firstname") == null)
                {
                    return;
                }

                var strProgress = msg;

                Title = "Nice work!";

                // The summary text starts with this header; msg itself is used later, once the
                // program info is known.
                strProgress = "Today, you did:";
                // Time<date> holds the workout's start time as DateTime ticks; a missing value or
                // "0" means no start was recorded and no duration line is added.
                if (LocalDBManager.Instance.GetDBSetting($"Time{DateTime.Now.Date}") != null)
                {
                    var oldTime = LocalDBManager.Instance.GetDBSetting($"Time{DateTime.Now.Date}").Value;

                    if (oldTime != null && oldTime != "0")
                    {
                        var workoutDate = new DateTime(long.Parse(oldTime));

                        // Durations under one minute add no line.
                        if ((DateTime.Now - workoutDate).TotalMinutes >= 1)
                        {
                            var timeSpan = DateTime.Now - workoutDate;

                            if ((DateTime.Now - workoutDate).TotalMinutes < 60)
                            {
                                // Under an hour only minutes are shown: a start 1 min 30 s ago
                                // gives "- 1 minute", and one 25 min ago gives "- 25 minutes".
                                strProgress += (DateTime.Now - workoutDate).Minutes < 2 ? $"\n- {(DateTime.Now - workoutDate).Minutes} minute" : $"\n- {(DateTime.Now - workoutDate).Minutes} minutes";
                            }
                            else if ((DateTime.Now - workoutDate).TotalHours < 24)
                            {
                                // Between one and 24 hours: a start 2 h 30 min ago gives "- 2
                                // hours and 30 minutes"; a single hour takes the singular "hour".
                                strProgress += $"\n- {timeSpan.Hours} {(timeSpan.Hours > 1 ? "hours" : "hour")} and {timeSpan.Minutes} {(timeSpan.Minutes > 1 ? "minutes" : "minute")}";
                            }
                            else
                            {
                                // From one day up, days, hours and minutes are listed without
                                // "and": 1 d 3 h 10 min gives "- 1 day 3 hours 10 minutes".
                                strProgress += $"\n- {timeSpan.Days} {(timeSpan.Days > 1 ? "days" : "day")} {timeSpan.Hours} {(timeSpan.Hours > 1 ? "hours" : "hour")} {timeSpan.Minutes} {(timeSpan.Minutes > 1 ? "minutes" : "minute")}";
                            }
                        }
                    }
                }
                // The start time is cleared so a later finish does not measure from this workout.
                LocalDBManager.Instance.SetDBSetting($"Time{DateTime.Now.Date}", null);

                // Each counter is read, added with a singular form below two, then reset to "0" so
                // the next finish today counts anew. For example Exercises = "4" adds "- 4
                // exercises". A value that is not a whole number makes Int32.Parse throw, and the
                // outer catch ends the method.
                if (LocalDBManager.Instance.GetDBSetting($"Exercises{DateTime.Now.Date}") != null)
                {
                    var exercisesCount = Int32.Parse(LocalDBManager.Instance.GetDBSetting($"Exercises{DateTime.Now.Date}").Value);

                    strProgress += exercisesCount < 2 ? $"\n- {exercisesCount} exercise" : $"\n- {exercisesCount} exercises";
                    LocalDBManager.Instance.SetDBSetting($"Exercises{DateTime.Now.Date}", "0");
                }

                if (LocalDBManager.Instance.GetDBSetting($"Sets{DateTime.Now.Date}") != null)
                {
                    var setsCount = Int32.Parse(LocalDBManager.Instance.GetDBSetting($"Sets{DateTime.Now.Date}").Value);
                    // Same pattern for work sets: "1" gives "- 1 work set", "6" gives "- 6 work
                    // sets".
                    strProgress += setsCount < 2 ? $"\n- {setsCount} work set" : $"\n- {setsCount} work sets";
                    LocalDBManager.Instance.SetDBSetting($"Sets{DateTime.Now.Date}", "0");
                }

                if (LocalDBManager.Instance.GetDBSetting($"Record{DateTime.Now.Date}") != null)
                {
                    var recordCount = Int32.Parse(LocalDBManager.Instance.GetDBSetting($"Record{DateTime.Now.Date}").Value);
                    // Same for records; a counter reset earlier today to "0" still adds "- 0 new
                    // record", since only a missing setting skips the line.
                    strProgress += recordCount < 2 ? $"\n- {recordCount} new record" : $"\n- {recordCount} new records";
                    LocalDBManager.Instance.SetDBSetting($"Record{DateTime.Now.Date}", "0");
                }

                // The whole summary becomes one bot message under the chart.
                BotList.Add(new BotModel { Question = strProgress ?? "", Type = BotType.Ques });

                if (BotList.Count >= 3)
                {
                    return;
                }

                // Read back from the app context, which FetchMainDataWithSets just saved. A null
                // value makes the Sets read below throw and sends control to the catch.
                var workouts = ((App)App.Current).UserWorkoutContexts.workouts;

                try
                {
                    // Data that already has sets is reused. Otherwise workoutLogAverage is reset
                    // to null so the next fetch is a full one, not a refresh of program info
                    // alone.
                    if (workouts.Sets != null)
                    {
                        workoutLogAverage = workouts;
                    }
                    else
                    {
                        workoutLogAverage = null;
                        await FetchMainDataWithSets();
                        workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                    }

                    if (workouts.GetUserProgramInfoResponseModel != null)
                    {
                        upi = workouts.GetUserProgramInfoResponseModel;

                        // "remain" (RemainingToLevelUp) is written only when both a recommended
                        // program and a next workout are known.
                        if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                        {
                            LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());

                            if (!string.IsNullOrEmpty(msg))
                            {
                                // The finish text's {NextWorkout} placeholder gets the next
                                // workout's label: "Done! {NextWorkout}" with label "Upper body"
                                // becomes "Done! Your next workout is Upper body."
                                BotList.Add(new BotModel { Question = msg.Replace("{NextWorkout}", "Your next workout is " + upi.NextWorkoutTemplate.Label + "."), Type = BotType.Ques });
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(msg))
                            {
                                // Without a program or next workout the placeholder is removed and
                                // the rest of the text kept.
                                BotList.Add(new BotModel { Question = msg.Replace("{NextWorkout}", ""), Type = BotType.Ques });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure above falls back to FetchMainData, which does not wait for the
                    // sets request.
                    await FetchMainData();
                    workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                }


                // The encouragement line is added only when IsSystemWorkout is stored as the
                // string "false"; a missing setting skips it.
                if (LocalDBManager.Instance.GetDBSetting("IsSystemWorkout") != null && LocalDBManager.Instance.GetDBSetting("IsSystemWorkout").Value == "false")
                {
                    await AddQuestion("Keep it up " + LocalDBManager.Instance.GetDBSetting("firstname").Value + "! It's worth it.");
                }

                // Ends with the stats flow that keeps the chat at its top and offers "View more
                // stats" and "Next workout"; the sender's Text is not read there.
                QuickStatsAutoscrollOff(new SolmeVelButton { Text = "" }, EventArgs.Empty);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Drops the cached data, saves that, and rebuilds the chat. With the cache null,
        /// StartSetup's read of workouts.Sets throws, and its catch calls FetchMainData to refill
        /// it.
        /// </summary>
        void UpdatedWorkout()
        {
            ((App)App.Current).UserWorkoutContexts.workouts = null;
            ((App)App.Current).UserWorkoutContexts.SaveContexts();
            StartSetup();
        }

        void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            CheckReachability();
        }
        /// <summary>
        /// Runs only on iOS and only while a connection is reported. It probes a fixed public
        /// address with a 5000 ms timeout and shows a short toast when that address cannot be
        /// reached.
        /// </summary>
        async void CheckReachability()
        {
            if (CrossConnectivity.Current.IsConnected && Device.RuntimePlatform.Equals("iOS"))
            {
                bool reachable = await CrossConnectivity.Current.IsReachable("https://www.google.com/", 5000);
                if (!reachable)
                {
                    CrossToastPopUp.Current.ShowToastMessage("Limited data connectivity", Plugin.Toast.Abstractions.ToastLength.Short);
                }
            }
        }

        /// <summary>
        /// Handles one-off tasks on appearing: filling the series cache, the onboarding alert and
        /// share prompt, the update notice, analytics ids and the store version check. Each block
        /// has its own catch, so one failure does not stop the rest. The return in the version
        /// block when no first name is stored ends the whole method, though, skipping the screen
        /// name, user id and store check.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                try
                {
                    // Unlike OnBeforeShow, an empty dictionary is also refilled here.
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null || CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Count == 0)
                    {
                        if (LocalDBManager.Instance.GetDBSetting("firstname") != null)
                        {
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = ((App)App.Current).WorkoutLogContext.WorkoutLogSeriesByExerciseRef;
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // The flag is cleared before anything else, so the alert and share prompt
                    // appear at most once per OK in WalkthroughPopup, even when a later step
                    // throws.
                    if (App.IsOnboarding)
                    {
                        App.IsOnboarding = false;
                        // Workouts per week start at 3 and become 4 when the stored recommended
                        // program label contains "split" in any case; "bodyweight" or "full-body"
                        // keep 3. The label is read only when all five recommended settings exist.
                        // Example: "Upper/Lower Split" gives 4.
                        var workoutsPerWeek = 3;
                        var recommedationMessage = "";
                        if (LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                           && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                           && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                           && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                           && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                        {
                            if (LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value.ToLower().Contains("split"))
                            {
                                workoutsPerWeek = 4;
                            }
                            else if (LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value.ToLower().Contains("bodyweight") || LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value.ToLower().Contains("full-body"))
                            {
                                workoutsPerWeek = 3;
                            }
                            recommedationMessage = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value;
                        }
                        // AlertAsync takes message, title and button text in that order, so the
                        // week count is the title. Age and CustomExperience must both be stored: a
                        // missing one makes .Value throw, and the catch below skips the share
                        // prompt.
                        await UserDialogs.Instance.AlertAsync($"Because you're {LocalDBManager.Instance.GetDBSetting("Age").Value} and you're {LocalDBManager.Instance.GetDBSetting("CustomExperience").Value}. ",
                           $"{workoutsPerWeek} workouts / week",
                           AppResources.GotIt);

                        ConfirmConfig UpdatedPopUp = new ConfirmConfig
                        {
                            Title = $"If you enjoyed it—share this experience?",
                            OkText = $"Share now",
                            CancelText = "Maybe later",
                        };
                        // A short pause between the two dialogs.
                        await Task.Delay(100);
                        if (await UserDialogs.Instance.ConfirmAsync(UpdatedPopUp))
                        {
                            var name = LocalDBManager.Instance.GetDBSetting("firstname")?.Value;
                            // On Android the link and subject go in a ShareTextRequest; other
                            // platforms share one text with the link on a second line. That call
                            // is not awaited, so the event below is logged while the share sheet
                            // is still open.
                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                await Share.RequestAsync(new ShareTextRequest
                                {
                                    Uri = $"https://coach.example/discount/?utm_source=app&utm_medium=share&utm_campaign=nux&utm_content={name}",
                                    Subject = $"{name} is inviting you to try SolmeVel, the app that gets you in shape faster using artificial intelligence",
                                });
                            }
                            else
                            {
                                Share.RequestAsync($"{name} is inviting you to try SolmeVel, the app that gets you in shape faster using artificial intelligence \nhttps://coach.example/discount/?utm_source=app&utm_medium=share&utm_campaign=nux&utm_content={name}");
                            }

                            // Logged when the user accepts the share prompt, whether or not
                            // anything is then shared.
                            DependencyService.Get<IFirebase>().LogEvent("shared_end_account_creation", "share");
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                //check for version update
                try
                {
                    // Without a stored first name nothing after this point runs, not even the
                    // later try blocks.
                    if (LocalDBManager.Instance.GetDBSetting("firstname") == null)
                    {
                        return;
                    }

                    // On first run the current build number (Android) or the version string from
                    // its fifth character on (other platforms) is stored. Example: a version
                    // "1.2.345" stores "345". A version string shorter than four characters makes
                    // Substring throw, ending this block.
                    if (LocalDBManager.Instance.GetDBSetting("VCode") == null)
                    {
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            LocalDBManager.Instance.SetDBSetting("VCode", VersionTracking.CurrentBuild);
                        }
                        else
                        {
                            LocalDBManager.Instance.SetDBSetting("VCode", VersionTracking.CurrentVersion.Substring(4));
                        }
                    }
                    else
                    {
                        // The stored code is parsed before it is overwritten, then compared with
                        // the current one; float.Parse uses the current culture. Example: stored
                        // "345" and current "346" show the update notice. It shows once, because
                        // the stored value now equals the current one.
                        var oldCode = float.Parse(LocalDBManager.Instance.GetDBSetting("VCode").Value);

                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            LocalDBManager.Instance.SetDBSetting("VCode", VersionTracking.CurrentBuild);
                        }
                        else
                        {
                            LocalDBManager.Instance.SetDBSetting("VCode", VersionTracking.CurrentVersion.Substring(4));
                        }

                        var newCode = float.Parse(Device.RuntimePlatform.Equals("Android") ? VersionTracking.CurrentBuild : VersionTracking.CurrentVersion.Substring(4));

                        if (newCode > oldCode)
                        {
                            ConfirmConfig UpdatedPopUp = new ConfirmConfig
                            {
                                Message = "New features every month. View what's new?",
                                Title = $"Update successful",
                                OkText = $"Release notes",
                                CancelText = AppResources.Skip,
                                OnAction = async (ok) =>
                                {
                                    if (ok)
                                    {
                                        Device.OpenUri(new Uri($"https://coach.example/timeline"));
                                    }
                                }
                            };
                            // After the pause, the notice is dropped if the app went to sleep.
                            await Task.Delay(100);

                            if (App.IsSleeping) return;
                            UserDialogs.Instance.Confirm(UpdatedPopUp);
                        }
                    }
                }
                catch (Exception ex)
                {

                }

                try
                {
                    _firebase.SetScreenName("home_page");
                    // timer_remaining is defaulted to "40" only when unset, so an existing value
                    // is kept.
                    if (LocalDBManager.Instance.GetDBSetting("timer_remaining") == null)
                    {
                        LocalDBManager.Instance.SetDBSetting("timer_remaining", "40");
                    }
                }
                catch (Exception ex)
                {

                }

                // OnBeforeShow fills the chat: the home shell calls it whenever this tab is shown.

                if (LocalDBManager.Instance.GetDBSetting("email") != null)
                {
                    // The stored email is used as the analytics user id.
                    _firebase.SetUserId(LocalDBManager.Instance.GetDBSetting("email").Value);
                }

                // The store version check runs only on iOS while connected; on Android
                // FetchMainData compares versions instead.
                if (Device.RuntimePlatform.Equals("iOS") && CrossConnectivity.Current.IsConnected)
                {
                    CheckVersion();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Asks the store plugin whether the installed version is the latest and offers the update
        /// if not; any lookup failure is ignored.
        /// </summary>
        public async void CheckVersion()
        {
            try
            {
                var isLatest = await Plugin.LatestVersion.CrossLatestVersion.Current.IsUsingLatestVersion();
                var ddd = await Plugin.LatestVersion.CrossLatestVersion.Current.GetLatestVersionNumber();

                if (!isLatest)
                {
                    AskToUpdateApp();
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// App.IsAskedLatestVersion makes this ask once while that flag stays set, even when both
        /// CheckVersion and FetchMainData trigger it. OK opens the store page; the remind-me button
        /// only closes the dialog.
        /// </summary>
        public async void AskToUpdateApp()
        {
            if (App.IsAskedLatestVersion) return;
            App.IsAskedLatestVersion = true;

            ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
            {
                Message = $"A new update is available. Update now?",
                Title = $"New update!",
                OkText = $"Update",
                CancelText = AppResources.RemindMe,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        await Plugin.LatestVersion.CrossLatestVersion.Current.OpenAppInStore();
                    }
                }
            };
            await Task.Delay(100);

            UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
        }

        /// <summary>
        /// Does nothing offline. It fetches program info, full or partial depending on
        /// workoutLogAverage, and stops before caching when no email is stored. It then stores and
        /// saves the result in the app context and fills in a program from the stored
        /// recommendation when the server sent none. Last, it starts the access check without
        /// awaiting it and awaits the sets request, so the cache is complete when this returns. All
        /// failures are swallowed.
        /// </summary>
        public async Task FetchMainDataWithSets()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var timeZone = TimeZoneInfo.Local;

                    if (workoutLogAverage != null)
                    {
                        // Only program info, last workout date and consecutive days are replaced;
                        // the sets, averages and counts already held stay.
                        var infoResp = await SolmeVelRestClient.Instance.GetUserWorkoutProgramTimeZoneInfoWithoutLoader(timeZone);
                        if (infoResp != null)
                        {
                            workoutLogAverage.GetUserProgramInfoResponseModel = infoResp.GetUserProgramInfoResponseModel;
                            workoutLogAverage.LastWorkoutDate = infoResp.LastWorkoutDate;
                            workoutLogAverage.LastConsecutiveWorkoutDays = infoResp.LastConsecutiveWorkoutDays;
                        }
                    }
                    else
                    {
                        // A full fetch replaces the object; a null result leaves workoutLogAverage
                        // null and skips the caching below.
                        var timeZoneResult = await SolmeVelRestClient.Instance.GetUserWorkoutProgramTimeZoneInfo(timeZone);

                        workoutLogAverage = timeZoneResult;
                    }

                    // Without an email the data is fetched but neither cached nor extended with
                    // sets.
                    if (LocalDBManager.Instance.GetDBSetting("email") == null)
                    {
                        return;
                    }
                    if (workoutLogAverage != null)
                    {
                        if (workoutLogAverage.GetUserProgramInfoResponseModel != null)
                        {
                            upi = workoutLogAverage.GetUserProgramInfoResponseModel;

                            if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                            {
                                LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                            }
                        }
                        ((App)App.Current).UserWorkoutContexts.workouts = workoutLogAverage;
                        ((App)App.Current).UserWorkoutContexts.SaveContexts();

                        // Fallback when the server's program info has neither a recommended
                        // program nor a next workout, and all five recommended settings are
                        // stored. Example: workout id "12", program id "3" and remaining "5" build
                        // a next template with Id 12 and a program with Id 3. Both of that
                        // program's level-up counts are 5, and "remain" is set to "5". Ids or
                        // counts that do not convert throw, and the cached server model stays.
                        if (workoutLogAverage != null && workoutLogAverage.GetUserProgramInfoResponseModel != null
                    && workoutLogAverage.GetUserProgramInfoResponseModel.RecommendedProgram == null
                    && workoutLogAverage.GetUserProgramInfoResponseModel.NextWorkoutTemplate == null
                && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                        {
                            try
                            {
                                var workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                                var programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                                upi = new GetUserProgramInfoResponseModel
                                {
                                    NextWorkoutTemplate = new WorkoutTemplateModel
                                    {
                                        Id = workoutId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value,
                                        IsSystemExercise = true
                                    },
                                    RecommendedProgram = new WorkoutTemplateGroupModel
                                    {
                                        Id = programId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                        RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                        RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                                    }
                                };

                                // The built model replaces the server one in the same cached
                                // object, which is saved again.
                                workoutLogAverage.GetUserProgramInfoResponseModel = upi;

                                ((App)App.Current).UserWorkoutContexts.workouts = workoutLogAverage;
                                ((App)App.Current).UserWorkoutContexts.SaveContexts();

                                LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                    }

                    // When App.IsV1User is false the access check is started without awaiting; its
                    // result is not used here.
                    if (!App.IsV1User)
                    {
                        CanGoFurtherWithoughtLoader();
                    }

                    // Awaited, unlike in FetchMainData, so callers can read Sets from the cache
                    // right after.
                    await WorkoutLogSets();

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Same steps as FetchMainDataWithSets, with two differences. On Android the partial
        /// refresh also compares the cached LatestVersionCode with the installed version and may
        /// ask to update. The sets request is started but not awaited, so a caller may read the
        /// cache before the sets arrive.
        /// </summary>
        public async Task FetchMainData()
        {
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var timeZone = TimeZoneInfo.Local;

                    if (workoutLogAverage != null)
                    {
                        var infoResp = await SolmeVelRestClient.Instance.GetUserWorkoutProgramTimeZoneInfoWithoutLoader(timeZone);
                        if (infoResp != null)
                        {
                            // LatestVersionCode comes from the previously cached response, not
                            // from infoResp.
                            if (Device.RuntimePlatform.Equals("Android") && workoutLogAverage.LatestVersionCode > Xamarin.Forms.DependencyService.Get<Dependencies.IVersionInfoService>().GetVersionInfo())
                            {
                                AskToUpdateApp();
                            }

                            workoutLogAverage.GetUserProgramInfoResponseModel = infoResp.GetUserProgramInfoResponseModel;
                            workoutLogAverage.LastWorkoutDate = infoResp.LastWorkoutDate;
                            workoutLogAverage.LastConsecutiveWorkoutDays = infoResp.LastConsecutiveWorkoutDays;
                        }
                    }
                    else
                    {
                        var timeZoneResult = await SolmeVelRestClient.Instance.GetUserWorkoutProgramTimeZoneInfo(timeZone);

                        workoutLogAverage = timeZoneResult;
                    }

                    if (LocalDBManager.Instance.GetDBSetting("email") == null)
                    {
                        return;
                    }
                    if (workoutLogAverage != null)
                    {
                        if (workoutLogAverage.GetUserProgramInfoResponseModel != null)
                        {
                            upi = workoutLogAverage.GetUserProgramInfoResponseModel;

                            if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                            {
                                LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                            }
                        }
                        ((App)App.Current).UserWorkoutContexts.workouts = workoutLogAverage;
                        ((App)App.Current).UserWorkoutContexts.SaveContexts();

                        if (workoutLogAverage != null && workoutLogAverage.GetUserProgramInfoResponseModel != null
                    && workoutLogAverage.GetUserProgramInfoResponseModel.RecommendedProgram == null
                    && workoutLogAverage.GetUserProgramInfoResponseModel.NextWorkoutTemplate == null
                && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                       && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                        {
                            try
                            {
                                var workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                                var programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                                upi = new GetUserProgramInfoResponseModel
                                {
                                    NextWorkoutTemplate = new WorkoutTemplateModel
                                    {
                                        Id = workoutId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value,
                                        IsSystemExercise = true
                                    },
                                    RecommendedProgram = new WorkoutTemplateGroupModel
                                    {
                                        Id = programId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                        RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                        RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                                    }
                                };

                                workoutLogAverage.GetUserProgramInfoResponseModel = upi;

                                ((App)App.Current).UserWorkoutContexts.workouts = workoutLogAverage;
                                ((App)App.Current).UserWorkoutContexts.SaveContexts();

                                LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                    }

                    if (!App.IsV1User)
                    {
                        CanGoFurtherWithoughtLoader();
                    }

                    // Not awaited: the sets fill in later and are saved to the cache when they
                    // arrive.
                    WorkoutLogSets();

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fetches the sets, averages, counts and exercise history, copies them into
        /// workoutLogAverage and saves the cache. IsLoader picks which of the two REST calls is
        /// used. It does nothing when workoutLogAverage is null, and a null response or any failure
        /// leaves the cache as it was.
        /// </summary>
        async Task WorkoutLogSets(bool IsLoader = false)
        {
            try
            {
                if (workoutLogAverage != null)
                {
                    var workoutLogAvgResp = IsLoader ? await SolmeVelRestClient.Instance.GetLogAverageWithSets() : await SolmeVelRestClient.Instance.GetLogAverageWithSetsWithoughtLoader();
                    try
                    {
                        // Fields are copied one by one into the existing object, so the program
                        // info set by the other fetch is kept.
                        workoutLogAverage.Sets = workoutLogAvgResp.Sets;
                        workoutLogAverage.SetsDate = workoutLogAvgResp.SetsDate;
                        workoutLogAverage.WorkoutCount = workoutLogAvgResp.WorkoutCount;
                        workoutLogAverage.LastMonthWorkoutCount = workoutLogAvgResp.LastMonthWorkoutCount;
                        workoutLogAverage.Averages = workoutLogAvgResp.Averages;
                        workoutLogAverage.AverageExercises = workoutLogAvgResp.AverageExercises;
                        workoutLogAverage.ExerciseCount = workoutLogAvgResp.ExerciseCount;
                        workoutLogAverage.HistoryExerciseModel = workoutLogAvgResp.HistoryExerciseModel;

                        ((App)App.Current).UserWorkoutContexts.workouts = workoutLogAverage;
                        ((App)App.Current).UserWorkoutContexts.SaveContexts();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Rebuilds the chat from the cached data and shows nothing without a stored first name.
        /// When the cache has sets and at least two strength averages, the stats come first. It
        /// then makes sure the cache is filled and may show the trial or congratulations popup.
        /// Finally it refreshes in the background and adds the greeting with the start options.
        /// </summary>
        async Task StartSetup()
        {
            try
            {
                BotList.Clear();
                stackOptions.Children.Clear();
                if (LocalDBManager.Instance.GetDBSetting("firstname") == null)
                {
                    return;
                }

                var name = LocalDBManager.Instance.GetDBSetting("firstname").Value;

                // App.IsNewUser picks Welcome or WelcomeBack, followed by the first name and "!".
                Title = (App.IsNewUser ? AppResources.Welcome : AppResources.WelcomeBack) + " " + name + "!";

                var workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                bool isProgress = false;

                try
                {
                    // isProgress is set only when the cache has sets and more than one average.
                    if (workouts != null && workouts.Sets != null)
                    {
                        workoutLogAverage = workouts;
                        if (workouts.Averages.Count > 1)
                        {
                            var curData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 1];
                            var previousData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 2];
                            var per = ((curData.Average.Kg - previousData.Average.Kg) * 100) / curData.Average.Kg;

                            var isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";

                            BotList.Clear();
                            isProgress = true;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
                // Returns when two or more chat rows exist at this point, leaving them in place.
                if (BotList.Count > 1)
                {
                    return;
                }
                if (isProgress)
                {
                    // Stats come first, with no header text. GotIt_Clicked2 with the GotIt text
                    // then adds the greeting and the options.
                    await SetStatsMessage("");
                    GotIt_Clicked2(new SolmeVelButton { Text = AppResources.GotIt }, EventArgs.Empty);
                }

                await Task.Delay(1000);

                try
                {
                    // Same choice as in FinishWorkout: cached data with sets is reused, otherwise
                    // a full FetchMainData refills the cache. A null cache makes this line throw,
                    // and the catch below fetches instead.
                    if (workouts.Sets != null)
                    {
                        workoutLogAverage = workouts;
                    }
                    else
                    {
                        workoutLogAverage = null;
                        await FetchMainData();
                        workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                    }

                    if (workouts.GetUserProgramInfoResponseModel != null)
                    {
                        upi = workouts.GetUserProgramInfoResponseModel;

                        if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                        {
                            LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                        }
                    }
                }
                catch (Exception ex)
                {
                    await FetchMainData();
                    workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                }

                // Check10Days may show a popup, and FetchMainData is started without awaiting as a
                // background refresh. GotIt_Clicked adds the greeting only when the chat is still
                // empty, so after the stats path above it just returns.
                Check10Days();
                FetchMainData();
                GotIt_Clicked(new SolmeVelButton { Text = AppResources.GotIt }, EventArgs.Empty);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows a progress snapshot. It rebuilds the program from stored recommendations when the
        /// server sent none and writes the intro. It fetches sets with the IsLoader variant when
        /// they are missing, adds a chart and starts SetStatsMessage without awaiting it.
        /// </summary>
        async void QuickStats(object sender, EventArgs args)
        {
            try
            {
                var workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                if (workouts != null && workouts.GetUserProgramInfoResponseModel != null
                   && workouts.GetUserProgramInfoResponseModel.RecommendedProgram == null
                   && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate == null
               && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                      && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                      && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                      && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                      && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                {
                    try
                    {
                        var workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                        var programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                        upi = new GetUserProgramInfoResponseModel
                        {
                            NextWorkoutTemplate = new WorkoutTemplateModel
                            {
                                Id = workoutId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value,
                                IsSystemExercise = true
                            },
                            RecommendedProgram = new WorkoutTemplateGroupModel
                            {
                                Id = programId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                            }
                        };

                        workouts.GetUserProgramInfoResponseModel = upi;

                        ((App)App.Current).UserWorkoutContexts.workouts = workouts;
                        ((App)App.Current).UserWorkoutContexts.SaveContexts();

                        LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                    }
                    catch (Exception ex)
                    {

                    }
                }

                await AddQuestion("Here's a snapshot of your recent progress:");
                await Task.Delay(1000);

                // A null cache skips the fetch; SetStatsMessage then adds nothing.
                if (workouts != null && workouts.Sets == null)
                {
                    await WorkoutLogSets(true);
                    workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                }

                BotList.Add(new BotModel { Type = BotType.Chart });

                var strProgress = "Your stats:\n";

                SetStatsMessage(strProgress);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds a chart row; failures are ignored.
        /// </summary>
        void SetReturnUserView()
        {
            try
            {
                BotList.Add(new BotModel { Type = BotType.Chart });
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Builds the stats card and the summary text from the cache, and adds nothing unless the
        /// cache has sets. With more than one average it replaces the chat with the stats card, a
        /// chart and the summary. With fewer it adds only the summary, and only when exercise
        /// history exists. It ends by calling GotIt_Clicked2 with empty text, which adds only the
        /// option buttons.
        /// </summary>
        async Task SetStatsMessage(string strProgress)
        {
            try
            {
                var statsModel = new BotModel { Type = BotType.Stats };


                var workouts = ((App)App.Current).UserWorkoutContexts.workouts;

                if (workouts != null && workouts.Sets != null)
                {
                    if (workouts.Averages.Count > 1)
                    {
                        // Averages are sorted by date, so curData is the latest and previousData
                        // the one before it.
                        var curData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 1];
                        var previousData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 2];
                        // The change is taken relative to the current average, not the previous
                        // one. 100 kg then 110 kg gives 10 × 100 / 110 ≈ 9.09, shown as " +9%"
                        // with the green up arrow. 100 then 90 gives −10 × 100 / 90 ≈ −11.1, shown
                        // as " -11%" with the red down arrow.
                        var per = ((curData.Average.Kg - previousData.Average.Kg) * 100) / curData.Average.Kg;
                        var isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                        // A zero change counts as a gain and gets "+"; a negative value carries
                        // its own minus sign.
                        if (curData.Average.Kg - previousData.Average.Kg >= 0)
                        {
                            statsModel.StrengthPerText = StringExtensions.ReplaceWithDot($" {(curData.Average.Kg - previousData.Average.Kg >= 0 ? "+" : "")}{Math.Round(per)}%");
                            statsModel.StrengthImage = $"up_arrow.png";
                            statsModel.StrengthTextColor = Color.FromHex("#5CD196");
                        }
                        else
                        {
                            statsModel.StrengthPerText = StringExtensions.ReplaceWithDot($" {(curData.Average.Kg - previousData.Average.Kg >= 0 ? "+" : "")}{Math.Round(per)}%");
                            statsModel.StrengthImage = $"down_arrow.png";
                            statsModel.StrengthTextColor = Color.FromHex("#BA1C31");
                        }


                        // Both lists are reversed in place, so the last two entries are the
                        // original first two. They are reversed back below because these lists
                        // belong to the shared cached object.
                        workouts.Sets.Reverse();
                        workouts.SetsDate.Reverse();


                        if (workouts.Sets.Count > 1)
                        {
                            var curSet = workouts.Sets[workouts.Sets.Count - 1];
                            var preSet = workouts.Sets[workouts.Sets.Count - 2];

                            try
                            {
                                // curSet is the original first entry and preSet the original
                                // second. Sets 12 then 10 in original order give (12 − 10) × 100 /
                                // 10 = 20, shown as " +20%". A previous value of 0 divides by 1
                                // instead, so 5 and 0 give 500%.
                                var perSets = ((curSet - preSet) * 100) / (preSet == 0 ? 1 : preSet);

                                if (curSet - preSet >= 0)
                                {
                                    statsModel.SetsPerText = StringExtensions.ReplaceWithDot($" {(curSet - preSet >= 0 ? "+" : "")}{Math.Round((decimal)perSets)}%");
                                    statsModel.SetsImage = $"up_arrow.png";
                                    statsModel.SetTextColor = Color.FromHex("#5CD196");
                                }
                                else
                                {
                                    statsModel.SetsPerText = StringExtensions.ReplaceWithDot($" {(curSet - preSet >= 0 ? "+" : "")}{Math.Round((decimal)perSets)}%");
                                    statsModel.SetsImage = $"down_arrow.png";
                                    statsModel.SetTextColor = Color.FromHex("#BA1C31");
                                }
                            }

                            catch (Exception ex)
                            {

                            }
                        }

                        // Restores the original order so other readers of the cache see the lists
                        // unchanged.
                        workouts.Sets.Reverse();
                        workouts.SetsDate.Reverse();
                        try
                        {
                            var historyExercise = workouts.HistoryExerciseModel;
                            if (historyExercise != null)
                            {
                                // Unit and mass follow the massunit setting read above: "kg" gives
                                // kilograms, anything else pounds.
                                var unit = isKg ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
                                var massVal = isKg ? historyExercise.TotalWeight.Kg : historyExercise.TotalWeight.Lb;

                                // One or zero completed workouts use the singular text.
                                strProgress += historyExercise.TotalWorkoutCompleted <= 1 ? $"- {historyExercise.TotalWorkoutCompleted} {AppResources.WorkoutDone}" : $"- {historyExercise.TotalWorkoutCompleted} {AppResources.WorkoutsDone}";

                                if (workouts.GetUserProgramInfoResponseModel != null)
                                {
                                    upi = workouts.GetUserProgramInfoResponseModel;

                                    if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                                    {
                                        // The level-up line appears only when the program requires
                                        // workouts to level up; one remaining uses the singular
                                        // text.
                                        if (upi.RecommendedProgram.RequiredWorkoutToLevelUp > 0)
                                        {
                                            strProgress += $"\n- {upi.RecommendedProgram.RemainingToLevelUp} {(upi.RecommendedProgram.RemainingToLevelUp < 2 ? "workout before you level up" : AppResources.WorkoutsBeforeYouLevelUp)}";
                                        }
                                        LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                                    }
                                }

                                // N0 formats with group separators and no decimals: 12345.6
                                // becomes "12,346" under an English culture.
                                strProgress += "\n- " + massVal.ToString("N0") + " " + unit + " " + AppResources.Lifted;
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        await Task.Delay(1000);
                        try
                        {
                            // creation_date holds ticks and is compared with the current UTC time;
                            // within the first 14 days a fixed line is added. A missing or
                            // non-numeric value only skips the line.
                            var createdDate = new DateTime(Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("creation_date").Value));
                            var days = (DateTime.Now.ToUniversalTime() - createdDate).TotalDays;

                            if (days <= 14)
                            {
                                strProgress += "\n- Most users like you improve 34% in 30 days";
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                        // The chat is replaced by the stats card. After this Add the count is one,
                        // so the chart follows it.
                        BotList.Clear();
                        BotList.Add(statsModel);
                        if (BotList.Count < 2)
                        {
                            BotList.Add(new BotModel { Type = BotType.Chart });
                        }

                        await AddQuestion(strProgress);

                        // Empty text makes GotIt_Clicked2 skip the greeting and show only the
                        // options. With stats, chart and summary the chat has three rows, which
                        // makes it scroll back to the top.
                        GotIt_Clicked2(new SolmeVelButton { Text = "" }, EventArgs.Empty);

                        return;
                    }

                    // Reached with one average or none: no stats card, only the summary, and only
                    // when exercise history exists.
                    try
                    {
                        var historyExercise = workouts.HistoryExerciseModel;
                        if (historyExercise != null)
                        {
                            var isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                            var unit = isKg ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
                            var massVal = isKg ? historyExercise.TotalWeight.Kg : historyExercise.TotalWeight.Lb;

                            strProgress += historyExercise.TotalWorkoutCompleted <= 1 ? $"- {historyExercise.TotalWorkoutCompleted} {AppResources.WorkoutDone}" : $"- {historyExercise.TotalWorkoutCompleted} {AppResources.WorkoutsDone}";

                            if (workouts.GetUserProgramInfoResponseModel != null)
                            {

                                if (workouts.Averages.Count > 1)
                                {
                                    BotList.Add(new BotModel { Type = BotType.Chart });
                                }
                                upi = workouts.GetUserProgramInfoResponseModel;

                                if (upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                                {
                                    if (upi.RecommendedProgram.RequiredWorkoutToLevelUp > 0)
                                    {
                                        strProgress += $"\n- {upi.RecommendedProgram.RemainingToLevelUp} {(upi.RecommendedProgram.RemainingToLevelUp < 2 ? "workout before you level up" : AppResources.WorkoutsBeforeYouLevelUp)}";
                                    }
                                    LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                                }
                            }
                            strProgress += "\n- " + massVal.ToString("N0") + " " + unit + " " + AppResources.Lifted;
                            try
                            {
                                var createdDate = new DateTime(Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("creation_date").Value));
                                var days = (DateTime.Now.ToUniversalTime() - createdDate).TotalDays;

                                if (days <= 14)
                                {
                                    strProgress += "\n- Most users like you improve 34% in 30 days";
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            await AddQuestion(strProgress);

                            GotIt_Clicked2(new SolmeVelButton { Text = "" }, EventArgs.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Even on failure the option buttons are shown.
                        GotIt_Clicked2(new SolmeVelButton { Text = "" }, EventArgs.Empty);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Like QuickStats but it keeps the chat at the top. It offers "View more stats" and "Next
        /// workout".
        /// </summary>
        async void QuickStatsAutoscrollOff(object sender, EventArgs args)
        {
            try
            {
                var workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                // Same stored-recommendation fallback as in QuickStats.
                if (workouts != null && workouts.GetUserProgramInfoResponseModel != null
                  && workouts.GetUserProgramInfoResponseModel.RecommendedProgram == null
                  && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate == null
              && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                     && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                     && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                     && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                     && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                {
                    try
                    {
                        var workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                        var programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                        upi = new GetUserProgramInfoResponseModel
                        {
                            NextWorkoutTemplate = new WorkoutTemplateModel
                            {
                                Id = workoutId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value,
                                IsSystemExercise = true
                            },
                            RecommendedProgram = new WorkoutTemplateGroupModel
                            {
                                Id = programId,
                                Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                            }
                        };

                        workouts.GetUserProgramInfoResponseModel = upi;

                        ((App)App.Current).UserWorkoutContexts.workouts = workouts;
                        ((App)App.Current).UserWorkoutContexts.SaveContexts();

                        LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                    }
                    catch (Exception ex)
                    {

                    }
                }

                if (workouts != null)
                {
                    // Missing sets are fetched with the IsLoader variant and read back from the
                    // cache.
                    if (workouts.Sets == null)
                    {
                        await WorkoutLogSets(true);
                        workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                    }
                }
                // The options are replaced by a link-style stats button and one styled "Next
                // workout" button; neither scrolls the chat.
                stackOptions.Children.Clear();

                var button = new SolmeVelButton { Text = "View more stats", TextColor = Color.FromHex("#195377"), BackgroundColor = Color.Transparent };
                button.Clicked += GotoMePage_Click;
                stackOptions.Children.Add(button);


                await AddOptionsWithoutScroll("Next workout", BtnStartTodayWorkout_Clicked);
                await Task.Delay(200);
                // After a short pause the list is scrolled to its first row so the start of the
                // chat stays in view.
                lstChats.ScrollTo(BotList.First(), ScrollToPosition.MakeVisible, false);
                lstChats.ScrollTo(BotList.First(), ScrollToPosition.End, false);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the combined profile and stats page.
        /// </summary>
        async void GotoMePage_Click(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<Screens.Me.MeCombinePage>(false);
        }

        /// <summary>
        /// Same invitation as the onboarding share prompt, with a different campaign value in the
        /// link and a separate event name. Here the share is awaited on every platform before the
        /// event is logged.
        /// </summary>
        async void BtnShareMonth_Clicked(object sender, EventArgs e)
        {
            var name = LocalDBManager.Instance.GetDBSetting("firstname")?.Value;
            if (Device.RuntimePlatform.Equals("Android"))
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = $"https://coach.example/discount/?utm_source=app&utm_medium=share&utm_campaign=home&utm_content={name}",
                    Subject = $"{name} is inviting you to try SolmeVel, the app that gets you in shape faster using artificial intelligence",
                });
            }
            else
            {
                await Share.RequestAsync($"{name} is inviting you to try SolmeVel, the app that gets you in shape faster using artificial intelligence \nhttps://coach.example/discount/?utm_source=app&utm_medium=share&utm_campaign=home&utm_content={name}");
            }

            DependencyService.Get<IFirebase>().LogEvent("shared_home_page", "share");
        }

        /// <summary>
        /// Replaces the start options with four alternatives; "Back" restores the start options
        /// without a new greeting.
        /// </summary>
        async void BtnCustomize_Clicked(object sender, EventArgs e)
        {
            stackOptions.Children.Clear();

            await AddOptions("Choose another workout", BtnChooseAnother_Clicked);
            await AddOptions("Short on time or tired today", BtnFeelingWeekShortOnTime_Clicked);
            await AddOptions("Email a human", BtnEmailAHuman_Clicked);
            await AddOptions("Back", BtnBack_Clicked);
        }

        /// <summary>
        /// Adds a greeting that comments on the last workout, then the share, start and customize
        /// options. It adds nothing when the chat already holds any row, and the greeting needs
        /// sender text equal to AppResources.GotIt. The elapsed time is first taken from the first
        /// average's date, then replaced by LastWorkoutDate when the server sent one.
        /// </summary>
        async void GotIt_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (BotList.Count >= 1)
                {
                    return;
                }
                if (((SolmeVelButton)sender).Text == AppResources.GotIt)
                {
                    var workouts = ((App)App.Current).UserWorkoutContexts.workouts;

                    var daysType = "days";
                    var lasDays = 0;
                    var lastHours = 0;
                    var lasMinutes = 0;
                    TimeSpan diff = new TimeSpan();
                    try
                    {
                        // Averages[0] is taken in list order, without sorting.
                        if (workouts.Averages.Count > 1)
                        {
                            diff = DateTime.Now.ToLocalTime().Subtract(workouts.Averages[0].Date.ToLocalTime());

                            lasDays = diff.Days;
                            lastHours = (int)diff.TotalHours;
                            lasMinutes = (int)diff.TotalMinutes;
                            daysType = diff.Days == 1 ? "day" : "days";
                        }

                        if (workouts.LastWorkoutDate.HasValue)
                        {
                            // TotalDays, TotalHours and TotalMinutes are truncated: a workout 30
                            // hours ago gives 1 day, 30 hours and 1800 minutes.
                            lasDays = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalDays;
                            lastHours = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalHours;
                            lasMinutes = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalMinutes;
                            // The unit word follows the largest whole unit. It is days when at
                            // least one day has passed, hours when under a day but at least an
                            // hour, and minutes when under an hour. A count of exactly one takes
                            // the singular.
                            if (lasDays > 0)
                            {
                                daysType = lasDays == 1 ? $"day" : $"days";
                            }
                            else if (lastHours > 0 && lastHours < 72)
                            {
                                daysType = lastHours <= 1 ? $"hour" : $"hours";
                            }
                            else if (lasMinutes < 60)
                            {
                                daysType = lasMinutes <= 1 ? $"minute" : $"minutes";
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    try
                    {
                        if (workouts.GetUserProgramInfoResponseModel != null && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate != null)
                        {
                            upi = workouts.GetUserProgramInfoResponseModel;

                            // Two or more consecutive days take priority over the time since the
                            // last workout.
                            if (workouts.LastConsecutiveWorkoutDays > 1)
                            {
                                await AddQuestion($"{AppResources.YouHaveBeenWorkingOut} {workouts.LastConsecutiveWorkoutDays} {AppResources.DaysInARowISuggestTalkingADayOffAreYouSureYouWantToWorkOutToday} Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                            }
                            else if (workouts.LastWorkoutDate.HasValue)
                            {
                                if (lasDays > 0)
                                {
                                    // Over 9 days suggests a light session, and 6 to 9 days
                                    // suggests extra sets. Below that, under 72 hours shows days
                                    // and hours, and 72 hours or more asks to train more often.
                                    if (lasDays > 9)
                                    {
                                        await AddQuestion($"{AppResources.YourLastWorkoutWas} {lasDays} {daysType} ago. Your strength may have gone down, so I may recommend a light session. Start planned workout?");
                                    }
                                    else if (lasDays > 5)
                                    {
                                        await AddQuestion($"{AppResources.YourLastWorkoutWas} {lasDays} {daysType} ago. You should be fully recovered. I may suggest extra sets. Start planned workout?");
                                    }
                                    else if (lastHours < 18)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again now... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                    else if (lastHours < 24)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. You should have recovered. Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                    else if (lastHours < 72)
                                    {
                                        // Example: 30 hours gives days = 1 and hourLeft = 6, so "1
                                        // day 6 hours".
                                        var days = lastHours / 24;
                                        var hourLeft = lastHours % 24;

                                        var value = $"{days} {(days == 1 ? "day" : "days")} {hourLeft} {(hourLeft == 1 ? "hour" : "hours")}";
                                        await AddQuestion($"Your last workout was " + value + " ago. You should have recovered. Up next is " + workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label + ".");
                                    }
                                    else
                                    {
                                        await AddQuestion($"Your last workout was {lasDays} {daysType} ago. I suggest working out a bit more often for best results. Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                }
                                else if (workouts.GetUserProgramInfoResponseModel != null && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate != null)
                                {
                                    // Under one day, under 60 minutes shows the minutes, otherwise
                                    // the whole hours. Example: 5 hours 20 minutes shows "5
                                    // hours".
                                    if (lasMinutes < 60)
                                    {
                                        await AddQuestion($"Your last workout was {lasMinutes} {daysType} ago. I'm not sure it makes sense to work out again now... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                    else
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again now... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                }
                                else
                                {
                                    if (lasMinutes < 60)
                                    {
                                        await AddQuestion($"Your last workout was {lasMinutes} {daysType} ago. I'm not sure it makes sense to work out again today... Start another workout anyway?");
                                    }
                                    else
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again today... Start another workout anyway?");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a next workout the same rules apply, but the messages ask to
                            // start a workout instead of naming one.
                            if (workouts.LastConsecutiveWorkoutDays > 1)
                            {
                                await AddQuestion($"{AppResources.YouHaveBeenWorkingOut} {workouts.LastConsecutiveWorkoutDays} {AppResources.DaysInARowISuggestTalkingADayOffAreYouSureYouWantToWorkOutToday}");
                            }
                            else if (workouts.LastWorkoutDate.HasValue)
                            {
                                // days takes lasDays when it is positive, otherwise the day part
                                // of the average-based difference.
                                var days = 0;
                                if (lasDays > 0)
                                {
                                    days = lasDays;
                                }
                                else
                                {
                                    days = diff.Days;

                                    if (lasDays > 0)
                                    {
                                        daysType = days == 1 ? $"day" : $"days";
                                    }
                                    else if (lastHours > 0 && lastHours < 72)
                                    {
                                        daysType = lastHours <= 1 ? $"hour" : $"hours";
                                    }
                                    else if (lasMinutes < 60)
                                    {
                                        daysType = lasMinutes <= 1 ? $"minute" : $"minutes";
                                    }
                                }

                                if (days > 0)
                                {
                                    if (lasDays > 9)
                                    {
                                        await AddQuestion($"{AppResources.YourLastWorkoutWas} {days} {daysType} ago. Your strength may have gone down, so I may recommend a light session. Start planned workout?");
                                    }
                                    else if (lasDays > 5)
                                    {
                                        await AddQuestion($"{AppResources.YourLastWorkoutWas} {days} {daysType} ago. You should be fully recovered. I may suggest extra sets. Start planned workout?");
                                    }
                                    else if (lastHours < 18)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again now... Start another workout anyway?");
                                    }
                                    else if (lastHours < 24)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. You should have recovered. Start planned workout?");
                                    }
                                    else if (lastHours < 72)
                                    {
                                        var daysSince = lastHours / 24;
                                        var hourLeft = lastHours % 24;

                                        var value = $"{daysSince} {(daysSince == 1 ? "day" : "days")} {hourLeft} {(hourLeft == 1 ? "hour" : "hours")}";
                                        await AddQuestion($"Your last workout was " + value + " ago. You should have recovered. Start planned workout?");
                                    }
                                    else
                                    {
                                        await AddQuestion($"Your last workout was {days} {daysType} ago. I suggest working out a bit more often for best results. Start planned workout?");
                                    }
                                }
                                else if (lasMinutes < 60)
                                {
                                    await AddQuestion($"Your last workout was {lasMinutes} {daysType} ago. I'm not sure it makes sense to work out again today... Start another workout anyway?");
                                }
                                else if (workouts.GetUserProgramInfoResponseModel != null && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate != null)
                                {
                                    await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again today... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                }
                                else
                                {
                                    await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again today... Start another workout anyway?");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }
                // An empty chat here means no message was chosen, for example with no last workout
                // date and no streak, or after a failure above. A first-workout prompt is then
                // added, naming the next workout when program and workout are both known.
                if (BotList.Count == 0)
                {
                    if (upi != null && upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                    {
                        await AddQuestion("Looks like you have not worked out yet. Your first workout is " + upi.NextWorkoutTemplate.Label + ".");
                    }
                    else
                    {
                        await AddQuestion("Looks like you have not worked out yet. Start planned workout?");
                    }
                }

                stackOptions.Children.Clear();

                // The share button is styled as a link; the start button names the next workout
                // when one is known.
                var button = new SolmeVelButton { Text = "Share 1 month free", TextColor = Color.FromHex("#195377"), BackgroundColor = Color.Transparent };
                button.Clicked += BtnShareMonth_Clicked;

                stackOptions.Children.Add(button);

                if (upi != null && upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                {
                    await AddOptions("Start workout (" + upi.NextWorkoutTemplate.Label + ")", BtnStartTodayWorkout_Clicked);
                }
                else
                {
                    await AddOptions("Start planned workout", BtnStartTodayWorkout_Clicked);
                }
                await AddOptions("Customize", BtnCustomize_Clicked);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows the start options, preceded by the greeting when the sender's Text equals
        /// AppResources.GotIt. Unlike GotIt_Clicked it does not check whether the chat already has
        /// rows. LastWorkoutDate is used when present, otherwise the first average's date gives the
        /// days. A failure in the greeting lands in the catch, which rebuilds the program from
        /// stored recommendations so the buttons can still name a workout.
        /// </summary>
        async void GotIt_Clicked2(object sender, EventArgs e)
        {
            try
            {
                stackOptions.Children.Clear();

                try
                {
                    if (((SolmeVelButton)sender).Text == AppResources.GotIt)
                    {
                        var workouts = ((App)App.Current).UserWorkoutContexts.workouts;

                        var daysType = "days";
                        var lasDays = 0;
                        var lastHours = 0;
                        var lasMinutes = 0;
                        TimeSpan diff = new TimeSpan();

                        // Same truncation and unit rules as in GotIt_Clicked: 5 hours 20 minutes
                        // gives 0 days, 5 hours and 320 minutes, with the unit "hours".
                        if (workouts.LastWorkoutDate.HasValue)
                        {
                            lasDays = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalDays;
                            lastHours = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalHours;
                            lasMinutes = (int)(DateTime.Now - workouts.LastWorkoutDate.Value.ToLocalTime()).TotalMinutes;
                            if (lasDays > 0)
                            {
                                daysType = lasDays == 1 ? $"day" : $"days";
                            }
                            else if (lastHours > 0 && lastHours < 72)
                            {
                                daysType = lastHours <= 1 ? $"hour" : $"hours";
                            }
                            else if (lasMinutes < 60)
                            {
                                daysType = lasMinutes <= 1 ? $"minute" : $"minutes";
                            }

                            var days = 0;
                            if (lasDays > 0)
                            {
                                days = lasDays;
                            }
                            else
                            {
                                days = diff.Days;

                                if (lasDays > 0)
                                {
                                    daysType = days == 1 ? $"day" : $"days";
                                }
                                else if (lastHours > 0 && lastHours < 72)
                                {
                                    daysType = lastHours <= 1 ? $"hour" : $"hours";
                                }
                                else if (lasMinutes < 60)
                                {
                                    daysType = lasMinutes <= 1 ? $"minute" : $"minutes";
                                }
                            }
                        }
                        else if (workouts.Averages.Count > 1)
                        {
                            diff = DateTime.Now.ToLocalTime().Subtract(workouts.Averages[0].Date.ToLocalTime());
                            lasDays = diff.Days;
                            daysType = diff.Days == 1 ? $"day" : $"days";
                        }

                        if (workouts.GetUserProgramInfoResponseModel != null && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate != null)
                        {
                            upi = workouts.GetUserProgramInfoResponseModel;

                            if (workouts.LastConsecutiveWorkoutDays > 1)
                            {
                                await AddQuestion($"{AppResources.YouHaveBeenWorkingOut} {workouts.LastConsecutiveWorkoutDays} {AppResources.DaysInARowISuggestTalkingADayOffAreYouSureYouWantToWorkOutToday} Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                            }
                            else if (workouts.LastWorkoutDate.HasValue)
                            {
                                // With a next workout, one day or more gives the light-session
                                // text above 9 days and the recovered text otherwise. 1 to 17
                                // hours asks whether training now makes sense, 18 to 23 hours says
                                // the user has recovered, and under one hour shows minutes.
                                if (lasDays > 0)
                                {
                                    await AddQuestion(lasDays > 9 ? $"{AppResources.YourLastWorkoutWas} {lasDays} {daysType} ago. I may recommend a light session. Start planned workout?" : $"Your last workout was {lasDays} {daysType} ago. You should have recovered. Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                }
                                else if (lastHours > 0)
                                {
                                    if (lastHours < 18)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again now... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                    else if (lastHours < 24)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. You should have recovered. Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                }
                                else
                                {
                                    await AddQuestion($"Your last workout was {lasMinutes} {daysType} ago. I'm not sure it makes sense to work out again today... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                }
                            }
                        }
                        else
                        {
                            // Without a next workout, two or more consecutive days add the streak
                            // warning.
                            if (workouts.LastConsecutiveWorkoutDays > 1)
                            {
                                await AddQuestion($"{AppResources.YouHaveBeenWorkingOut} {workouts.LastConsecutiveWorkoutDays} {AppResources.DaysInARowISuggestTalkingADayOffAreYouSureYouWantToWorkOutToday}");
                            }
                            else if (workouts.LastWorkoutDate.HasValue)
                            {
                                if (diff.Days > 0)
                                {
                                    await AddQuestion(lasDays > 9 ? $"{AppResources.YourLastWorkoutWas} {diff.Days} {daysType} ago. I may recommend a light session. Start planned workout?" : $"Your last workout was {diff.Days} {daysType} ago. You should have recovered. Start planned workout?");
                                }
                                else if (lastHours > 0)
                                {
                                    if (lastHours < 18)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. I'm not sure it makes sense to work out again today... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                    else if (lastHours < 24)
                                    {
                                        await AddQuestion($"Your last workout was {lastHours} {daysType} ago. You should have recovered. Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                    }
                                }
                                else
                                {
                                    await AddQuestion($"Your last workout was {lasMinutes} {daysType} ago. I'm not sure it makes sense to work out again today... Up next is {workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate.Label}.");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        var workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                        if (workouts != null && workouts.GetUserProgramInfoResponseModel != null
                            && workouts.GetUserProgramInfoResponseModel.RecommendedProgram == null
                            && workouts.GetUserProgramInfoResponseModel.NextWorkoutTemplate == null
                           && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null
                                  && LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null
                                  && LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null
                                  && LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null
                                  && LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                        {
                            var workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                            var programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                            upi = new GetUserProgramInfoResponseModel
                            {
                                NextWorkoutTemplate = new WorkoutTemplateModel
                                {
                                    Id = workoutId,
                                    Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value,
                                    IsSystemExercise = true
                                },
                                RecommendedProgram = new WorkoutTemplateGroupModel
                                {
                                    Id = programId,
                                    Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                    RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                    RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                                }
                            };

                            workouts.GetUserProgramInfoResponseModel = upi;

                            ((App)App.Current).UserWorkoutContexts.workouts = workouts;
                            ((App)App.Current).UserWorkoutContexts.SaveContexts();

                            LocalDBManager.Instance.SetDBSetting("remain", upi.RecommendedProgram.RemainingToLevelUp.ToString());
                        }
                    }
                    catch (Exception)
                    { 
                    }
                }

                stackOptions.Children.Clear();

                var button = new SolmeVelButton { Text = "Share 1 month free", TextColor = Color.FromHex("#195377"), BackgroundColor = Color.Transparent };
                button.Clicked += BtnShareMonth_Clicked;

                stackOptions.Children.Add(button);

                if (upi != null && upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                {
                    await AddOptions("Start workout (" + upi.NextWorkoutTemplate.Label + ")", BtnStartTodayWorkout_Clicked);
                }
                else
                {
                    await AddOptions("Start planned workout", BtnStartTodayWorkout_Clicked);
                }
                await AddOptions("Customize", BtnCustomize_Clicked);

                // Three rows is the layout SetStatsMessage leaves: stats card, chart and summary.
                // The chat is then scrolled back to its top so the card is visible.
                if (BotList.Count == 3)
                {
                    await Task.Delay(200);
                    lstChats.ScrollTo(BotList.First(), ScrollToPosition.MakeVisible, false);
                    lstChats.ScrollTo(BotList.First(), ScrollToPosition.End, false);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Echoes the sender's Text as the user's reply, then offers a shorter workout or a change
        /// of mind.
        /// </summary>
        async void BtnFeelingWeekShortOnTime_Clicked(object sender, EventArgs e)
        {
            stackOptions.Children.Clear();

            await AddAnswer(((SolmeVelButton)sender).Text);
            await AddQuestion("OK then, I suggest we take it easy (you'll do fewer sets, and your workout will be shorter). Sounds good?");

            await AddOptions("Start shorter workout", BtnQuickMode_Clicked);
            await AddOptions("I've changed my mind ", BtnChangeMyMinde_Clicked);
        }

        /// <summary>
        /// Records the reply and keeps the current QuickMode value in OlderQuickMode, first
        /// defaulting QuickMode to "false" when unset. It then sets QuickMode to "true", calls
        /// ResetReco, replaces CurrentLog's series cache with an empty dictionary and starts the
        /// planned workout.
        /// </summary>
        async void BtnQuickMode_Clicked(object sender, EventArgs e)
        {
            try
            {
                await AddAnswer(((SolmeVelButton)sender).Text);

                if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                }
                // The old value must be saved before it is overwritten, since
                // BtnChangeMyMinde_Clicked restores it: "false" becomes "true" here and "false"
                // again there.
                LocalDBManager.Instance.SetDBSetting("OlderQuickMode", LocalDBManager.Instance.GetDBSetting("QuickMode").Value);
                LocalDBManager.Instance.SetDBSetting("QuickMode", "true");
                try
                {
                    LocalDBManager.Instance.ResetReco();
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new System.Collections.Generic.Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                }
                catch (Exception ex)
                {

                }

                StartTodaysWorkout();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Answers a change of mind with a menu of start, choose, stats, email and back options. It
        /// then restores QuickMode from OlderQuickMode, calls ResetReco and empties CurrentLog's
        /// series cache.
        /// </summary>
        async void BtnChangeMyMinde_Clicked(object sender, EventArgs e)
        {
            try
            {
                stackOptions.Children.Clear();

                await AddAnswer(((SolmeVelButton)sender).Text);

                await AddQuestion("OK, what do you wanna do?");

                if (upi != null && upi.RecommendedProgram != null && upi.NextWorkoutTemplate != null)
                {
                    await AddOptions("Start workout (" + upi.NextWorkoutTemplate.Label + ")", BtnStartTodayWorkout_Clicked);
                }
                else
                {
                    await AddOptions("Start planned workout", BtnStartTodayWorkout_Clicked);
                }

                await AddOptions("Choose another workout", BtnChooseAnother_Clicked);

                await AddOptions("Check my stats", BtnCheckMyStats_Clicked);

                await AddOptions("Email a human", BtnEmailAHuman_Clicked);


                // Back from this menu leads to the customize menu, not to the start options.
                await AddOptions("Back", BtnBack2_Clicked);
                LocalDBManager.Instance.ResetReco();
                if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                }
                // When OlderQuickMode was never stored, QuickMode keeps its current value,
                // defaulted to "false" above if missing.
                if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                {
                    LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
                }

                try
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new System.Collections.Generic.Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Both start buttons lead here; sender and arguments are not used.
        /// </summary>
        async void BtnStartTodayWorkout_Clicked(object sender, EventArgs e)
        {
            StartTodaysWorkout();
        }

        /// <summary>
        /// Same flow as StartTodaysWorkout, but it opens the demo exercise page; WalkthroughPopup
        /// starts it after signup.
        /// </summary>
        async void DemoStartTodaysWorkout()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }

                var canArrive = App.IsV1UserTrial;
                if (!canArrive)
                {
                    canArrive = await CanGoFurther();
                }

                if (canArrive)
                {
                    if (upi != null)
                    {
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
                        var templateModel = upi.NextWorkoutTemplate;

                        if (upi == null || upi.NextWorkoutTemplate == null)
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }

                        if (upi.NextWorkoutTemplate.Exercises == null || upi.NextWorkoutTemplate.Exercises.Count() == 0)
                        {
                            try
                            {
                                var workoutsResult = await SolmeVelRestClient.Instance.GetUserWorkout();
                                templateModel = workoutsResult.Workouts.First(ww => ww.Id == upi.NextWorkoutTemplate.Id);
                            }
                            catch (Exception ex)
                            {
                                return;
                            }
                        }

                        if (templateModel != null)
                        {
                            CurrentLog.Instance.CurrentWorkoutTemplate = templateModel;
                            CurrentLog.Instance.WorkoutTemplateCurrentExercise = templateModel.Exercises.First();
                            CurrentLog.Instance.WorkoutStarted = true;


                            await PagesFactory.PushAsync<CyravioDemoWorkoutExercisePage>(false);
                            return;
                        }
                        else
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }
                    }
                    else
                    {
                        upi = await SolmeVelRestClient.Instance.GetUserProgramInfo();
                        if (upi != null)
                        {
                            DemoStartTodaysWorkout();
                            return;
                        }
                        else
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }
                    }
                }
                else
                {
                    await PagesFactory.PushAsync<Screens.Subscription.SubscriptionPage>(false);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Starts the planned workout. It needs a connection, then access: App.IsV1UserTrial skips
        /// the CanGoFurther check, and without access the subscription page opens. With upi known
        /// it defaults the equipment settings, resolves the template and opens the exercise page.
        /// Without upi it fetches the program and calls itself again, which repeats the connection
        /// and access checks.
        /// </summary>
        async void StartTodaysWorkout()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }

                var canArrive = App.IsV1UserTrial;
                if (!canArrive)
                {
                    canArrive = await CanGoFurther();
                }

                if (canArrive)
                {
                    if (upi != null)
                    {
                        // Equipment settings are written only when missing: Equipment gets
                        // "false", and ChinUp, Dumbbell, Plate and Pully get "true".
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
                        var templateModel = upi.NextWorkoutTemplate;

                        // A missing next workout sends the user to choose one.
                        if (upi == null || upi.NextWorkoutTemplate == null)
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }

                        // A template without exercises is replaced by the full one from the user's
                        // workout list, matched by Id. No match makes First throw, and the method
                        // returns without navigating.
                        if (upi.NextWorkoutTemplate.Exercises == null || upi.NextWorkoutTemplate.Exercises.Count() == 0)
                        {
                            try
                            {
                                var workoutsResult = await SolmeVelRestClient.Instance.GetUserWorkout();
                                templateModel = workoutsResult.Workouts.First(ww => ww.Id == upi.NextWorkoutTemplate.Id);
                            }
                            catch (Exception ex)
                            {
                                return;
                            }
                        }

                        if (templateModel != null)
                        {
                            // The workout state in CurrentLog is set before the page is pushed:
                            // the template, its first exercise and the started flag. An empty
                            // exercise list makes First throw, and the outer catch ends the method
                            // without navigating.
                            CurrentLog.Instance.CurrentWorkoutTemplate = templateModel;
                            CurrentLog.Instance.WorkoutTemplateCurrentExercise = templateModel.Exercises.First();
                            CurrentLog.Instance.WorkoutStarted = true;


                            await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>(false);
                            return;
                        }
                        else
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }
                    }
                    else
                    {
                        // Program info is fetched once; a null result opens the choose page
                        // instead of calling again.
                        upi = await SolmeVelRestClient.Instance.GetUserProgramInfo();
                        if (upi != null)
                        {
                            StartTodaysWorkout();
                            return;
                        }
                        else
                        {
                            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
                            return;
                        }
                    }
                }
                else
                {
                    await PagesFactory.PushAsync<Screens.Subscription.SubscriptionPage>(false);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the page to choose another workout.
        /// </summary>
        async void BtnChooseAnother_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
        }

        /// <summary>
        /// Opens the history page.
        /// </summary>
        async void BtnCheckMyStats_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<Screens.History.HistoryPage>(false);
        }


        /// <summary>
        /// Opens a mail link to the support address with an empty subject.
        /// </summary>
        async void BtnEmailAHuman_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri($"mailto:support@coach.example?subject="));
        }

        /// <summary>
        /// Back from the change-of-mind menu shows the customize options again.
        /// </summary>
        async void BtnBack2_Clicked(object sender, EventArgs e)
        {
            stackOptions.Children.Clear();

            BtnCustomize_Clicked(new SolmeVelButton { }, EventArgs.Empty);
        }

        /// <summary>
        /// Back from the customize menu: an empty button text makes GotIt_Clicked2 show only the
        /// start options.
        /// </summary>
        async void BtnBack_Clicked(object sender, EventArgs e)
        {
            stackOptions.Children.Clear();

            GotIt_Clicked2(new SolmeVelButton { }, EventArgs.Empty);
        }

        /// <summary>
        /// Adds a bot message and scrolls it into view. With isAnimated the 300 ms pause comes
        /// before the scroll, so callers that await it add messages one at a time. Scrolling first
        /// with MakeVisible and then with End brings the whole last row into view.
        /// </summary>
        async Task AddQuestion(string question, bool isAnimated = true)
        {
            BotList.Add(new BotModel { Question = question, Type = BotType.Ques });
            if (isAnimated)
                await Task.Delay(300);
            lstChats.ScrollTo(BotList.Last(), ScrollToPosition.MakeVisible, false);
            lstChats.ScrollTo(BotList.Last(), ScrollToPosition.End, false);
        }

        /// <summary>
        /// Adds the user's reply. Here the scroll comes first and the 300 ms pause after, so the
        /// next bot message follows with a delay.
        /// </summary>
        async Task AddAnswer(string answer)
        {
            BotList.Add(new BotModel { Answer = answer, Type = BotType.Ans });
            lstChats.ScrollTo(BotList.Last(), ScrollToPosition.MakeVisible, false);
            lstChats.ScrollTo(BotList.Last(), ScrollToPosition.End, false);
            await Task.Delay(300);
        }

        /// <summary>
        /// Appends one option: a gradient panel (45° on Android, 90° elsewhere) under a button in
        /// the same grid. SetDefaultButtonStyle overrides the black-on-white colours set here with
        /// white text on a transparent background, so the gradient shows through. Options
        /// accumulate, so callers clear stackOptions first to replace them. Nothing in it is
        /// awaited, so it completes at once.
        /// </summary>
        async Task<SolmeVelButton> AddOptions(string title, EventHandler handler)
        {
            Grid gridMain = new Grid();
            var bgrView = new PancakeView { BackgroundGradientAngle = Xamarin.Forms.Device.RuntimePlatform.Equals(Device.Android) ? 45 : 90, CornerRadius = 0, BackgroundGradientEndColor = Color.FromHex("#195276"), BackgroundGradientStartColor = Color.FromHex("#0C2432"), HeightRequest = 55, Margin = new Thickness(25f, 5f) };
            gridMain.Children.Add(bgrView);

            var btn = new SolmeVelButton { Text = title, TextColor = Color.Black, BackgroundColor = Color.White };
            btn.Clicked += handler;
            SetDefaultButtonStyle(btn);

            gridMain.Children.Add(btn);

            stackOptions.Children.Add(gridMain);

            // BotList.Last needs at least one row, so the scroll is skipped on an empty chat.
            if (BotList.Count > 0)
            {
                lstChats.ScrollTo(BotList.Last(), ScrollToPosition.MakeVisible, false);
                lstChats.ScrollTo(BotList.Last(), ScrollToPosition.End, false);
            }

            return btn;
        }

        /// <summary>
        /// Same button as AddOptions but without scrolling, so the chat position set by the caller
        /// stays.
        /// </summary>
        async Task<SolmeVelButton> AddOptionsWithoutScroll(string title, EventHandler handler)
        {
            Grid gridMain = new Grid();
            var bgrView = new PancakeView { BackgroundGradientAngle = Xamarin.Forms.Device.RuntimePlatform.Equals(Device.Android) ? 45 : 90, CornerRadius = 0, BackgroundGradientEndColor = Color.FromHex("#195276"), BackgroundGradientStartColor = Color.FromHex("#0C2432"), HeightRequest = 55, Margin = new Thickness(25f, 5f) };
            gridMain.Children.Add(bgrView);

            var btn = new SolmeVelButton { Text = title, TextColor = Color.Black, BackgroundColor = Color.White };
            btn.Clicked += handler;
            SetDefaultButtonStyle(btn);

            gridMain.Children.Add(btn);

            stackOptions.Children.Add(gridMain);

            return btn;
        }

        /// <summary>
        /// Default option look: bold white text on a transparent, borderless background, 50 high,
        /// with margins of 25 at the sides and 5 above and below.
        /// </summary>
        void SetDefaultButtonStyle(Button btn)
        {
            btn.BackgroundColor = Color.Transparent;
            btn.BorderWidth = 2;
            btn.CornerRadius = 5;
            btn.Margin = new Thickness(25f, 5f, 25f, 5f);
            btn.FontAttributes = FontAttributes.Bold;
            btn.BorderColor = Color.Transparent;
            btn.TextColor = Color.White;
            btn.HeightRequest = 50;
        }

        /// <summary>
        /// Black bold text on white with the same size and margins as the default style.
        /// </summary>
        void SetEmphasisButtonStyle(Button btn)
        {
            btn.TextColor = Color.Black;
            btn.BackgroundColor = Color.White;
            btn.Margin = new Thickness(25f, 5f, 25f, 5f);
            btn.HeightRequest = 50;
            btn.BorderWidth = 2;
            btn.CornerRadius = 5;
            btn.FontAttributes = FontAttributes.Bold;
        }

        /// <summary>
        /// Returning true cancels the default back navigation. The exit question runs on the main
        /// thread, and Yes closes the app through IKillAppService.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(
              AppResources.Exit,
              AppResources.AreYouSureYouWantToExit,
              AppResources.Yes,
              AppResources.No
                ))
                {
                    DependencyService.Get<Dependencies.IKillAppService>().ExitApp();
                }
            });
            return true;
        }

        /// <summary>
        /// Shows a rating or trial popup depending on the days since creation_date, stored as ticks
        /// and compared with UTC now. CongratulationsPopup stores the date of the last showing, so
        /// a popup appears at most once a day. Days 10 to 14 show the rating panel to users with
        /// access and a trial popup to others; later days may show a monthly congratulations panel.
        /// Any failure is ignored.
        /// </summary>
        async void Check10Days()
        {
            try
            {
                if (LocalDBManager.Instance.GetDBSetting("creation_date") == null)
                {
                    return;
                }



                var createdDate = new DateTime(Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("creation_date").Value));

                // The stored date string is parsed with Convert.ToDateTime in the current culture
                // and compared with today's date.
                if (LocalDBManager.Instance.GetDBSetting("CongratulationsPopup") != null && Convert.ToDateTime(LocalDBManager.Instance.GetDBSetting("CongratulationsPopup").Value).Date == DateTime.Now.Date)
                {
                    return;
                }

                var totaldays = (DateTime.Now.ToUniversalTime() - createdDate).TotalDays;



                // Days are truncated: 10.9 days counts as 10, so the window runs from day 10
                // through day 14 inclusive.
                if (((int)totaldays) >= 10 && ((int)totaldays) <= 14)
                {
                    // Stored before either popup is chosen, so both kinds count for today.
                    LocalDBManager.Instance.SetDBSetting("CongratulationsPopup", DateTime.Now.Date.ToString());

                    // With access, the in-page rating panel is shown with the number of days.
                    if (await CanGoFurtherWithoughtLoader())
                    {
                        LblCongTitle.Text = $"{AppResources.GreatYouHaveBeenWorkingOutFor} {(int)totaldays} {AppResources.Days}. {AppResources.HowsYourExperienceWithSolmeVel}";
                        CongPopupStack.IsVisible = true;
                        return;
                    }

                    var workouts = ((App)App.Current).UserWorkoutContexts.workouts;
                    var popTitle = AppResources.GotItExclamation;
                    // The trial message counts down to day 14: on day 11 it says 3 days remain.
                    var popMessage = $"{AppResources.GreatYourFreeTrialEndsIn} {14 - (int)totaldays} {AppResources.Days}. {AppResources.WouldYouLikeToLearnMoreAboutSigningUp}";
                    var ok = AppResources.LearnMore;
                    try
                    {
                        if (workouts != null && workouts.Sets != null)
                        {
                            workoutLogAverage = workouts;
                            if (workouts.Averages.Count > 1)
                            {
                                var curData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 1];
                                var previousData = workouts.Averages.OrderBy(a => a.Date).ToList()[workouts.Averages.Count - 2];
                                // Same relative change as in SetStatsMessage. A rise shows "You
                                // have improved N%" and a drop "Your change is N%"; equal averages
                                // keep the default trial text.
                                var per = ((curData.Average.Kg - previousData.Average.Kg) * 100) / curData.Average.Kg;
                                var isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";

                                if (curData.Average.Kg - previousData.Average.Kg > 0)
                                {
                                    popTitle = $"You have improved {Math.Round(per)}%";
                                    popMessage = $"Most users like you improve 34% in 30 days. Your trial ends in {14 - (int)totaldays} days. Sign up to continue improving fast?";
                                    ok = "Sign up";
                                }
                                else if (curData.Average.Kg - previousData.Average.Kg < 0)
                                {
                                    popTitle = $"Your change is {Math.Round(per)}%";
                                    popMessage = $"Most users like you improve 34% in 30 days. Your trial ends in {14 - (int)totaldays} days. Sign up to continue improving fast?";
                                    ok = "Sign up";
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    ConfirmConfig UpdatedPopUp = new ConfirmConfig
                    {
                        Title = popTitle,
                        Message = popMessage,
                        OkText = ok,
                        CancelText = AppResources.Cancel,
                        OnAction = async (ok_) =>
                        {
                            if (ok_)
                            {
                                await PagesFactory.PushAsync<SolmeVel.Screens.Subscription.SubscriptionPage>(false);
                            }
                        }
                    };
                    // OK opens the subscription page.
                    UserDialogs.Instance.Confirm(UpdatedPopUp);
                }
                else
                {
                    // Under 10 days nothing is shown.
                    if (((int)totaldays) < 10)
                    {
                        return;
                    }
                    else
                    {
                        // No monthly panel on the UTC calendar date of creation.
                        if (DateTime.Now.ToUniversalTime().Date == createdDate.Date)
                        {
                            return;
                        }
                        // Two cases show the panel. In the first, a month has passed since the
                        // last congratulations panel and at least two workouts were logged last
                        // month. In the second, the panel was already opened today, more than one
                        // calendar month has passed since creation, and the same workout count
                        // holds. A null workoutLogAverage makes this throw, and the catch ends the
                        // method.
                        if ((Config.LastOpenCongratsPopupDate.AddMonths(1) < DateTime.Now && workoutLogAverage.LastMonthWorkoutCount >= 2) || (Config.LastOpenCongratsPopupDate == DateTime.Now.Date && GetMonthDifference(createdDate.Date, DateTime.Now.Date) > 1 && workoutLogAverage.LastMonthWorkoutCount >= 2))
                        {
                            Config.LastOpenCongratsPopupDate = DateTime.Now.Date;
                            // Months count calendar months, ignoring days; one month uses the
                            // singular text.
                            var months = GetMonthDifference(createdDate.Date, DateTime.Now.Date);

                            CongPopupStack.IsVisible = true;
                            var mnthText = months == 1 ? $"1 {AppResources.Month}" : $"{months} {AppResources.months}";

                            LblCongTitle.Text = $"{AppResources.CongYouHaveBeenWorkingOutFor} {mnthText}. {AppResources.HowsYourExperienceWithSolmeVel}";
                            LocalDBManager.Instance.SetDBSetting("CongratulationsPopup", DateTime.Now.Date.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Counts the calendar-month boundaries between the dates, ignoring days, as a non-negative
        /// number. The last day of one month and the first of the next give 1. November of one year
        /// to February of the next give 12 × (−1) + 11 − 2 = −3, returned as 3.
        /// </summary>
        int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            int monthsApart = 12 * (startDate.Year - endDate.Year) + startDate.Month - endDate.Month;
            return Math.Abs(monthsApart);
        }

        /// <summary>
        /// Hides the panel. Users who have not rated yet are asked to rate, and Yes leads to
        /// YesAction_Tapped. Others are asked to invite a friend by mail with both store links.
        /// </summary>
        void GreatAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;
            if (!Config.RateAlreadyGiven)
            {
                ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
                {
                    Title = $"{AppResources.GreatExclamation}",
                    Message = AppResources.RateUsOnStore,
                    OkText = $"{AppResources.Yes}",
                    CancelText = $"{AppResources.MaybeLater}",
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            YesAction_Tapped(sender, e);
                        }
                    }
                };
                UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
            }
            else
            {
                ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
                {
                    Title = $"{AppResources.GreatExclamation}",
                    Message = AppResources.InviteAFriendToTrySolmeVelForFree,
                    OkText = $"{AppResources.Yes}",
                    CancelText = $"{AppResources.MaybeLater}",
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            openInviteMail(AppResources.GreatNewWorkoutApp,
                            $"Check out this new workout app...\n\niPhone download: https://itunes.apple.com/app/idAPP_STORE_ID?mt=8\n\nAndroid: https://play.google.com/store/apps/details?id=PLAY_STORE_PACKAGE_ID&hl=en");
                        }
                    }
                };
                UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
            }
        }

        /// <summary>
        /// Logs the middling rating, hides the panel and offers an email with a fixed subject.
        /// </summary>
        void GoodAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;

            _firebase.LogEvent("rating_good", "Good, but could be improved");
            ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
            {
                Title = $"{AppResources.SendUsAQuickEmail}",
                Message = $"{AppResources.WeBelieveYourExperienceShouldBeSolidHowCanWeImprove}",
                OkText = $"{AppResources.SendEmail}",
                CancelText = $"{AppResources.Cancel}",
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        openMail("Suggestions to improve for SolmeVel");
                    }
                }
            };
            UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
        }

        /// <summary>
        /// Logs the bad rating, hides the panel and offers an email with a fixed subject.
        /// </summary>
        void BadAction_Tapped(object sender, EventArgs e)
        {
            CongPopupStack.IsVisible = false;

            _firebase.LogEvent("rating_bad", "Bad");
            ConfirmConfig ShowWelcomePopUp2 = new ConfirmConfig
            {
                Title = $"{AppResources.BadSorryToHearThat}",
                Message = $"{AppResources.WeBelieveYourExperienceShouldBeSolidSendQuickEmailHowCanWeImprove}",
                OkText = $"{AppResources.SendEmail}",
                CancelText = $"{AppResources.Cancel}",
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        openMail("Bad experience with SolmeVel");
                    }
                }
            };
            UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
        }

        /// <summary>
        /// Opens the mail app addressed to support, with the given subject appended to the link.
        /// </summary>
        void openMail(string subject)
        {
            Device.OpenUri(new Uri("mailto:support@coach.example?subject=" + subject));
        }

        /// <summary>
        /// Opens a mail with no recipient; failures, such as a URI the constructor rejects, are
        /// ignored.
        /// </summary>
        void openInviteMail(string subject, string body = "")
        {
            try
            {
                Device.OpenUri(new Uri($"mailto:?subject={subject}&body={body}"));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Logs the rating and marks it given before opening the store. Android tries the market
        /// scheme and falls back to the web store page on failure; other platforms try the App
        /// Store scheme, then its web page.
        /// </summary>
        void YesAction_Tapped(object sender, EventArgs e)
        {
            _firebase.LogEvent("rating_great", "Great!");
            Config.RateAlreadyGiven = true;
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                try
                {
                    Device.OpenUri(new Uri("market://details?id=PLAY_STORE_PACKAGE_ID"));
                }
                catch (Exception ex)
                {
                    Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=PLAY_STORE_PACKAGE_ID&hl=en_IN"));
                }
            }
            else
            {
                try
                {
                    Device.OpenUri(new Uri("itms-apps://itunes.apple.com/app/idAPP_STORE_ID"));
                }
                catch (Exception ex)
                {
                    Device.OpenUri(new Uri("https://itunes.apple.com/us/app/idAPP_STORE_ID?mt=8"));
                }
            }
        }

        /// <summary>
        /// Only logs the event.
        /// </summary>
        void MayBeLater_Tapped(object sender, EventArgs e)
        {
            _firebase.LogEvent("rating_maybe_later", "Great!");
        }

        /// <summary>
        /// Logs and marks the rating as given, so GreatAction_Tapped offers the invite instead of
        /// the rating request.
        /// </summary>
        void AlreadyGiven_Tapped(object sender, EventArgs e)
        {
            _firebase.LogEvent("rating_already_given", "Great!");
            Config.RateAlreadyGiven = true;
        }
    }
}
