/*
 * Logs sets for the exercise held in CurrentLog. The constructor wires the weight and reps stepper
 * buttons and entries, adds the plate-calculator and timer toolbar items, and hooks superset
 * navigation, the shared timer's done event and language-change messages. OnBeforeShow runs before
 * each display. It binds the list to the exercise's series collection in CurrentLog, creating and
 * registering one if needed, and loads the recommended weight and reps. It then picks the weight
 * step, and a delayed background task prompts unilateral exercises with no logged sets to start
 * with side 1. ButtonSkip_Clicked stops the timer and rebuilds the timer toolbar item.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.Exercises;
using SolmeVel.Screens.Workouts;
using SolmeVel.Views;
using FFImageLoading.Transformations;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SolmeVelWebApiSharedModel;
using Plugin.Connectivity;
using Plugin.Settings;
using Plugin.Toast;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Exercises
{
    public partial class SaveSetPage : SolmeVelPage
    {
        /// <summary>
        /// Holds the same collection object that is stored in
        /// CurrentLog.Instance.WorkoutLogSeriesByExercise for the current exercise, so both see the
        /// same series.
        /// </summary>
        ObservableCollection<WorkoutLogSerieModelEx> workoutLogSerieModel;
        ObservableCollection<WorkoutLogSerieModelEx> Side1SetworkoutLogSerieModel;

        decimal currentWeight;
        int currentReps;

        /// <summary>
        /// Default step when the page is built: 1 for kg, 2.5 for any other unit. OnBeforeShow
        /// recomputes it on every show.
        /// </summary>
        decimal weightStep = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? 1 : (decimal)2.5;
        private int? RIR = 0;

        TimerPopup popup;
        string TimerEntry = LocalDBManager.Instance.GetDBSetting("timer_remaining").Value;
      
        string timeRemain = "0";
       
        /// <summary>
        /// Set to true only by the delayed task in OnBeforeShow, for a unilateral exercise with no
        /// logged series while isSecondSide is not true.
        /// </summary>
        bool isFirstSide;
        bool isSecondSide;
        bool TimerBased;

        public SaveSetPage()
        {
            InitializeComponent();
            // Each row of the set list is built by LoadSetItemTemplate.
            SetListView.ItemTemplate = new DataTemplate(LoadSetItemTemplate);

            RefreshLocalized();

            WeightLess.Clicked += WeightLess_Clicked;
            WeightMore.Clicked += WeightMore_Clicked;

            RepsLess.Clicked += RepsLess_Clicked;
            RepsMore.Clicked += RepsMore_Clicked;

            WeightEntry.TextChanged += WeightEntry_TextChanged;
            RepsEntry.TextChanged += RepsEntry_TextChanged;

            FinishedButton.Clicked += Finished_Clicked;

            // Android gets the telephone keyboard and other platforms the numeric one.
            WeightEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? (Keyboard.Telephone) : (Keyboard.Numeric);

            // A stopped timer shows only the stopwatch icon. A running timer shows its remaining
            // time with no icon. Tapping either runs SlideTimerAction.
            timerToolbarItem = new ToolbarItem(Timer.Instance.State == "STOPPED" ? "" : Timer.Instance.Remaining.ToString(), Timer.Instance.State == "STOPPED" ? "stopwatch.png" : "", SlideTimerAction, Xamarin.Forms.ToolbarItemOrder.Secondary, 0);
            ToolbarItems.Add(timerToolbarItem);
            ToolbarItem plateCalcToolbarItem = new ToolbarItem("", "plate.png", ShowPlateCalculater, Xamarin.Forms.ToolbarItemOrder.Secondary, 0);
            // Inserted at index 0 so the timer item stays last, which ButtonSkip_Clicked relies on
            // when it removes the last item.
            ToolbarItems.Insert(0, plateCalcToolbarItem);

            // The first tap shows an explanation dialog while the flag is false. Either answer
            // then sets the rest time and navigates, just as later taps do.
            SupersetButton.Clicked += async (sender, e) =>
            {
                if (Config.Superset_warning_shown == false)
                {
                    var options = new ConfirmConfig
                    {
                        Message = AppResources.ASuperSetIsWhenYouAlternateSetsOfDifferentExercisesYourSets,
                        Title = AppResources.WhatIsASuperset,
                        OkText = AppResources.Ok,
                        CancelText = AppResources.RemindMe,
                        OnAction = async (ok) =>
                        {
                            // OK stores the flag so later taps skip the dialog. "Remind me" keeps
                            // it false, so the dialog appears again next time.
                            if (ok)
                            {
                                Config.Superset_warning_shown = true;
                            }
                            else
                            {
                                Config.Superset_warning_shown = false;
                            }

                            // Rest time is requested with the second argument true here, while
                            // OnBeforeShow passes false for the same exercise.
                            Timer.Instance.Remaining = CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, true, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false);
                            //to next
                            if (CurrentLog.Instance.WorkoutStarted)
                            {
                                // A started workout goes to the workout exercise chooser,
                                // otherwise to the general exercise chooser.
                                await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>();
                            }
                            else
                            {
                                await PagesFactory.PushAsync<ChooseSolmeVelOrCustomExercisePage>();
                            }
                        }
                    };

                    // Confirm does not wait for the answer. Navigation happens in OnAction, so the
                    // return keeps the code below from navigating a second time.
                    UserDialogs.Instance.Confirm(options);
                    return;

                }

                Timer.Instance.Remaining = CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, true, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false);
                //to next
                if (CurrentLog.Instance.WorkoutStarted)
                {
                    await PagesFactory.PushAsync<CyravioChooseYourWorkoutExercisePage>();
                }
                else
                {
                    await PagesFactory.PushAsync<ChooseSolmeVelOrCustomExercisePage>();
                }
            };
            Timer.Instance.OnTimerDone += OnTimerDone;
            // Relabels the page whenever a "LocalizeUpdated" language message arrives.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            try
            {
                LblWeight.Text = AppResources.Weight + ":";
                bool isTimeBased = CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased;
                // Time-based exercises count seconds, so the reps label reads "Secs:".
                LblReps.Text = isTimeBased ? "Secs:" : AppResources.Reps + ":";
                SaveSet.Text = AppResources.Saveset;


                SupersetButton.Text = "SS";
                FinishedButton.Text = AppResources.FinishExercise;
            }
            catch (Exception e)
            {

            }
        }

        public override void OnBeforeShow()
        {
            base.OnBeforeShow();

            try
            {
                bool isTimeBased = CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased;
                // Label changes are posted to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    FinishedButton.Text = AppResources.FinishExercise;
                    LblReps.Text = isTimeBased ? "Secs:" : AppResources.Reps + ":";

                });


                // Cleared on every show, while isSecondSide is left as it was.
                isFirstSide = false;
                // If either plate list is missing, both default lists are written, replacing the
                // one that existed.
                if (LocalDBManager.Instance.GetDBSetting("PlatesKg") == null || LocalDBManager.Instance.GetDBSetting("PlatesLb") == null)
                {
                    String kgPlates = "25_20_True|20_20_True|15_20_True|10_20_True|5_20_True|2.5_20_True|1.25_20_True";
                    LocalDBManager.Instance.SetDBSetting("PlatesKg", kgPlates);
                    String lbPlates = "45_20_True|35_20_True|25_20_True|10_20_True|5_20_True|2.5_20_True";
                    LocalDBManager.Instance.SetDBSetting("PlatesLb", lbPlates);
                }

                // Counts shows up to a cap of 2, and only while App.IsPlatePopup is false.
                if (Config.ShowPlateCalculatorPopup < 2 && !App.IsPlatePopup)
                {
                    Config.ShowPlateCalculatorPopup++;
                }

                if (CurrentLog.Instance.WorkoutLogSeriesByExercise.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id))
                {
                    workoutLogSerieModel = CurrentLog.Instance.WorkoutLogSeriesByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id];
                    // Exactly three logged series for this exercise stores "true" under
                    // ComputeRpReps.
                    if (workoutLogSerieModel.Count == 3)
                    {
                        LocalDBManager.Instance.SetDBSetting("ComputeRpReps", "true");
                    }
                }
                else
                {
                    // Registers the new empty collection under the exercise id so later shows
                    // reuse it.
                    workoutLogSerieModel = new ObservableCollection<WorkoutLogSerieModelEx>();
                    CurrentLog.Instance.WorkoutLogSeriesByExercise.Add(CurrentLog.Instance.ExerciseLog.Exercice.Id, workoutLogSerieModel);
                }


                Title = CurrentLog.Instance.ExerciseLog.Exercice.Label;

                SetListView.ItemsSource = workoutLogSerieModel;


                // The recommendation's Kg or Lb value is chosen by the mass unit setting and
                // passed with an increment of 1 for kg or 2.5 for lb.
                currentWeight = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Kg, 1) : RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Lb, (decimal)2.5);
                currentReps = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Reps;

                // Weight is formatted with two decimals, so 22.5 is shown with the digits 22 and
                // 50.
                WeightEntry.Text = string.Format("{0:0.00}", currentWeight).ReplaceWithDot();
                RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();

                // Rest seconds become a TimeSpan shown as minutes and seconds, e.g. 90 gives
                // "01:30".
                TimeSpan span = new TimeSpan(0, 0, CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false));
                var TimerEntry = span.ToString(@"mm\:ss");

                // Step precedence: the recommendation's own increments, then the stored
                // workout_increments setting, then the unit default.
                if ((LocalDBManager.Instance.GetDBSetting("workout_increments") != null) || (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Increments != null))
                {
                    if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Increments != null)
                    {

                        MultiUnityWeight units = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Increments;
                        weightStep = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? units.Kg : units.Lb;

                    }
                    else
                    {
                        // The stored increment is parsed with the invariant culture and treated as
                        // kg. MultiUnityWeight then supplies the Lb value used when the unit is
                        // lb.
                        MultiUnityWeight units = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_increments").Value.ReplaceWithDot(), CultureInfo.InvariantCulture), "kg", true);
                        weightStep = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? units.Kg : units.Lb;
                    }
                }
                else
                {
                    weightStep = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? 1 : (decimal)2.5;
                }

            }
            catch (Exception e1)
            {
                // The stack trace is sent with the error to App Center. Execution then continues
                // to ResetButtons and UpdateTopLabels.
                Dictionary<string, string> properties = new Dictionary<string, string>
                {
                    { "SaveSet_OnBeforeShow", e1.StackTrace ?? ""},
                };
                Crashes.TrackError(e1, properties);
            }
            ResetButtons();
            UpdateTopLabels();

            try
            {
                // Waits 100 ms on a background task before checking the side state. UI changes
                // inside it go through BeginInvokeOnMainThread.
                Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(100);
                    // A unilateral exercise with no series yet asks the user to do side 1 first,
                    // unless the second side is already flagged. Any other case restores the
                    // normal finish label.
                    if (CurrentLog.Instance.ExerciseLog.Exercice.IsUnilateral && workoutLogSerieModel.Count == 0)
                    {
                        if (isSecondSide != true)
                        {
                            isFirstSide = true;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                AlertConfig config = new AlertConfig()
                                {
                                    Title = "Do all sets for side 1 now",
                                    OkText = AppResources.Ok
                                };
                                FinishedButton.Text = "Finish side 1"; UserDialogs.Instance.Alert(config);

                            });

                        }
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            FinishedButton.Text = AppResources.FinishExercise;
                        });
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Brings the navigation bar back and stops the shared timer.
        /// </summary>
        async void ButtonSkip_Clicked(object sender, EventArgs e)
        {
            NavigationPage.SetHasNavigationBar(this, true);
            await Timer.Instance.StopTimer();

            // Drops the last toolbar item, which the constructor made the timer, and adds a fresh
            // stopwatch-only item in its place.
            if (this.ToolbarItems.Count > 0)
            {

                this.ToolbarItems.RemoveAt(this.ToolbarItems.Count - 1);
                timerToolbarItem = new ToolbarItem("", "stopwatch.png", SlideTimerAction, Xamarin.Forms.ToolbarItemOrder.Secondary, 0);
                ToolbarItems.Add(timerToolbarItem);



            }
        }



    }

}
