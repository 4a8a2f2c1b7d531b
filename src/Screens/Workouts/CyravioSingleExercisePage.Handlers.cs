/*
 * Event handlers for a single-exercise workout screen: finishing an exercise's sets (with a second
 * pass for unilateral exercises), saving the workout, scrolling the set list, and opening the
 * plate calculator, timer and video pages. The handlers share state through the CurrentLog
 * singleton and LocalDBManager settings, and send edited sets to the server through
 * SolmeVelRestClient. exerciseItems holds grouped models whose elements are set rows.
 * ExerciseListView is told to refresh or scroll by flipping its IsCellUpdated or IsScrolled flags.
 * Finishing the workout clears CurrentLog's template state before the user is returned to the root
 * page.
 */
namespace SolmeVel.Screens.Workouts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Acr.UserDialogs;
    using SolmeVel.Constants;
    using SolmeVel.Helpers;
    using SolmeVel.Layout;
    using SolmeVel.Message;
    using SolmeVel.Resx;
    using SolmeVel.Views;
    using SolmeVelWebApiSharedModel;
    using Rg.Plugins.Popup.Services;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Each group is an ExerciseWorkSetsModel that enumerates its set rows; ScrollToSnap walks
        /// this list in order to work out flat row positions.
        /// </summary>
        public ObservableCollection<ExerciseWorkSetsModel> exerciseItems { get; set; }

        /// <summary>
        /// Full-screen timer popup, built when a unilateral exercise switches sides while the timer
        /// is running; it is held in a field so it outlives the handler call.
        /// </summary>
        TimerPopup popup;

        StackLayout contextMenuStack;

        /// <summary>
        /// Set to false when the side-switch timer popup is pushed.
        /// </summary>
        bool TimerBased;

        /// <summary>
        /// Restores quick mode first. Then either ends a local adaptive program by marking each
        /// exercise's "workout"+Id setting "false" and popping to root, or saves the template on
        /// the server, records the last workout, clears CurrentLog and shows an alert whose OK
        /// returns to root. Most steps sit in their own try/catch so a failure in one does not stop
        /// the next.
        /// </summary>
        private async void ChangingWorkout()
        {
            // Reset quickmode to its last value
            try
            {
                // OlderQuickMode is copied back into QuickMode and then cleared, so a second call
                // finds it null and leaves QuickMode unchanged.
                if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                {
                    LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
                    LocalDBManager.Instance.SetDBSetting("OlderQuickMode", null);
                }
            }
            catch (Exception)
            {
            }

            // Save checking for local adaptative program
            try
            {
                // When RequiredWorkoutToLevelUp equals 999, the server save and the alert below
                // are skipped entirely because of the early return.
                if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp == 999)
                {
                    foreach (var ewm in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                    {
                        LocalDBManager.Instance.SetDBSetting("workout" + ewm.Id, "false");
                    }

                    await PagesFactory.PopToRootAsync(false);

                    return;
                }
            }
            catch (Exception)
            {

            }

            // Save workout
            var saveResponse = await SolmeVelRestClient.Instance.SaveWorkoutV2(CurrentLog.Instance.CurrentWorkoutTemplate.Id);
            try
            {
                // UpdatedWorkoutMessage is broadcast only when the server reports success, but the
                // last-workout label and id settings are written either way.
                if (saveResponse.Result)
                {
                    MessagingCenter.Send(new UpdatedWorkoutMessage(), "UpdatedWorkoutMessage");
                }
                LocalDBManager.Instance.SetDBSetting("last_workout_label", CurrentLog.Instance.CurrentWorkoutTemplate.Label); // save for later use to show the last done workout.
                LocalDBManager.Instance.SetDBSetting("lastDoneProgram", CurrentLog.Instance.CurrentWorkoutTemplate.Id.ToString()); 
            }
            catch (Exception)
            {

            }

            // The label is captured before CurrentWorkoutTemplate is set to null, because the
            // alert text still needs it afterwards.
            string workoutLabel = CurrentLog.Instance.CurrentWorkoutTemplate.Label;
            CurrentLog.Instance.CurrentWorkoutTemplate = null;
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
            CurrentLog.Instance.WorkoutStarted = false;

            string firstname = LocalDBManager.Instance.GetDBSetting("firstname").Value;
            try
            {
                var Alert = new AlertConfig
                {
                    Title = AppResources.GotIt + " " + firstname + "!",
                    Message = "Your next workout will be " + workoutLabel + ".",
                    OkText = AppResources.Ok
                };

                // Navigation waits until the user dismisses the alert; if building or showing it
                // throws, the catch pops to root directly so the page is not left open.
                Alert.OnAction += async delegate
                {
                    await PagesFactory.PopToRootAsync(false);
                };

                UserDialogs.Instance.Alert(Alert);
            }
            catch (Exception)
            {
                await PagesFactory.PopToRootAsync(false);
            }
        }

        /// <summary>
        /// Handles three cases in order: the first click on a unilateral exercise resets its sets
        /// for side two; an already finished group sends each set to the server; anything else asks
        /// for confirmation and then calls SaveSerie.
        /// </summary>
        private async void Finished_Clicked(ExerciseWorkSetsModel model)
        {
            // First check if unilateral and first time clicked. 
            if (model.IsFirstSide && model.IsUnilateral)
            {
                // Clearing IsFirstSide means the next click on this exercise skips this branch.
                model.IsFirstSide = false;

                // Setup the sets to do start.
                var setList = new List<WorkoutLogSerieModelRef>();
                // Every set row is reset to an unfinished, inactive state and collected into
                // setList, which drives the scrolling below.
                foreach (WorkoutLogSerieModelRef m in model)
                {
                    m.IsFirstSide = false;
                    m.IsFinished = false;
                    m.IsNext = false;
                    m.IsActive = false;
                    m.IsEditing = false;
                    setList.Add(m);
                }
                // The first set becomes both next and active, so side two starts from the top of
                // the group.
                var first = (WorkoutLogSerieModelRef)model.First();
                first.IsNext = true;
                first.IsActive = true;

                // PC
                App.PCWeight = Convert.ToDecimal(first.WeightDouble, CultureInfo.InvariantCulture);


                // The flag is flipped rather than set, so its value changes on every call and the
                // list sees a property change each time.
                ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;

                // timer_autoset defaults to "true" when it has never been stored, so the check
                // below can read Value without meeting a null setting.
                if (LocalDBManager.Instance.GetDBSetting("timer_autoset") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("timer_autoset", "true");
                }
                if (LocalDBManager.Instance.GetDBSetting("timer_autoset").Value == "true")
                {                
                    // The popup is shown only when timer_fullscreen is "true" and the timer State
                    // is "RUNNING". Its text comes from the first set: for example, 8 reps at 60.5
                    // gives "8 x 60.50 kg" before ReplaceWithDot. Any massunit other than "kg"
                    // shows "lbs".
                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true" && Timer.Instance.State == "RUNNING")
                    {
                        popup = new TimerPopup(model.IsPlate);
                        popup.RemainingSeconds = Convert.ToString(Timer.Instance.Remaining);
                        popup.popupTitle = "";
                        if (first.IsBodyweight)
                        {
                            popup?.SetTimerRepsSets((first.Reps + " x Body ").ReplaceWithDot());
                            popup?.SetReadyForTitle();
                        }
                        else
                        {
                            popup?.SetTimerRepsSets($"{first.Reps} x {first.WeightDouble:0.00} {(LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs")}".ReplaceWithDot());
                            popup?.SetReadyForTitle();
                        }

                        popup.SetTimerText();
                        TimerBased = false;

                        PopupNavigation.Instance.PushAsync(popup, true);
                    }
                }
                else
                {
                    // With auto-set turned off, the current App.globalTime is stored as
                    // timer_remaining instead.
                    LocalDBManager.Instance.SetDBSetting("timer_remaining", App.globalTime.ToString());
                }

                var Alert = new AlertConfig
                {
                    Title = "Well done! Now do all sets for side 2",
                    OkText = AppResources.Ok
                };

                // ScrollToSnap queues its work on the main thread, so it runs after this handler
                // has reset the rows.
                ScrollToSnap(setList, model);

                // Go to the next item if on android
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    // Hack : IOS needs to refresh item otherwise the scroll will not be smooth.
                    setList.First().IsSizeChanged = !setList.First().IsSizeChanged;
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {

                        ExerciseListView.ScrollTo(setList.First(), ScrollToPosition.Start, false);
                    });
                }

                // The side-two alert is skipped whenever timer_fullscreen is "true", even when no
                // popup was pushed because the timer was not running.
                if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value != "true")
                {
                    UserDialogs.Instance.Alert(Alert);
                }

                return;
            }

            // All sets for both side done.
            if (model.IsFinished)
            {
                // Each set is sent separately and awaited in turn; the group stops being the next
                // exercise only after every call has returned.
                foreach (WorkoutLogSerieModelRef workoutLogSerie in model)
                {
                    WorkoutLogSerieModel w = new WorkoutLogSerieModel();
                    w.Id = workoutLogSerie.Id;
                    w.Reps = workoutLogSerie.Reps;
                    w.Weight = workoutLogSerie.Weight;
                    w.Exercice = GetExerciseModel(model);

                    await SolmeVelRestClient.Instance.EditWorkoutLogSeries(w);
                }

                model.IsNextExercise = false;

                ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                return;
            }

            // Ifall man klickar finished i exercise helt oberoende av om det är klart eller ej...
            ConfirmConfig confirm = new ConfirmConfig
            {
                Title = "Finish and save " + model.Label + "?",
                OkText = "Finish and save",
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    // Saving happens only on OK; Cancel leaves the model untouched.
                    if (ok)
                    {
                        SaveSerie(model);
                    }
                }
            };

            UserDialogs.Instance.Confirm(confirm);
        }

        /// <summary>
        /// Computes the flat list position of group m. Each earlier group counts one row for its
        /// header plus its set count, so groups of 3 and 4 sets before m give (1+3)+(1+4)=9. iOS
        /// uses the group index instead. Flipping IsScrolled asks the list to scroll there. An
        /// empty setList does nothing.
        /// </summary>
        private void ScrollToSnap(List<WorkoutLogSerieModelRef> setList, ExerciseWorkSetsModel m)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (setList.Count > 0)
                {
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        ExerciseListView.ScrollTo(setList.First(), ScrollToPosition.Start, true);
                    }

                    int position = 0;
                    foreach (ExerciseWorkSetsModel e in exerciseItems)
                    {
                        if (e == m)
                        {
                            break;
                        }
                        else
                        {
                           position++;
                           position += e.Count;
                        }
                    }

                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        ExerciseListView.ItemPosition = exerciseItems.IndexOf(m);
                    }
                    else
                    {
                        ExerciseListView.ItemPosition = position;
                    }
                    
                    ExerciseListView.IsScrolled = !ExerciseListView.IsScrolled;
                }
            });
        }

        /// <summary>
        /// Uses the same per-set server update as the finished branch of Finished_Clicked, then
        /// marks the group as no longer next and refreshes the cells.
        /// </summary>
        private async void PushToDataServer(ExerciseWorkSetsModel model)
        {
            foreach (WorkoutLogSerieModelRef workoutLogSerie in model)
            {
                WorkoutLogSerieModel w = new WorkoutLogSerieModel();
                w.Id = workoutLogSerie.Id;
                w.Reps = workoutLogSerie.Reps;
                w.Weight = workoutLogSerie.Weight;
                w.Exercice = GetExerciseModel(model);

                await SolmeVelRestClient.Instance.EditWorkoutLogSeries(w);
            }

            model.IsNextExercise = false;

            ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
        }

        private async void SaveWorkoutButton_Clicked(object sender, EventArgs e)
        {
            ConfirmConfig confirm = new ConfirmConfig
            {
                Message = AppResources.AreYouSureYouAreFinishedAndWantToSaveTodaysWorkout,
                Title = AppResources.FinishAndSaveWorkoutQuestion,
                OkText = AppResources.FinishAndSave,
                CancelText = AppResources.Cancel,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        // SavingExcercise runs only after the user confirms; Cancel does nothing.
                        SavingExcercise();
                    }
                }
            };

            UserDialogs.Instance.Confirm(confirm);
        }

        private async void SavingExcercise()
        {
            // Remove timer soon to be expired.
            Timer.Instance.CancelRunningTimer();
            // The running timer is cancelled before the save call, so a pending timer does not
            // fire after the workout is saved.
            SaveToCyravioApi();
        }

        private async void PlateTapped(object sender, EventArgs e)
        {
            try
            {
                // A failure to hide the keyboard is ignored, so the popup still opens.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {

            }
            
            // The calculator starts from App.PCWeight, which the side switch above sets from the
            // first set's weight.
            CurrentLog.Instance.CurrentWeight = App.PCWeight;
            PlateCalculatorPopup plateCalculatorPopup = new PlateCalculatorPopup();
            await PopupNavigation.Instance.PushAsync(plateCalculatorPopup, true);
        }

        private async void TimerTapped(object sender, EventArgs e)
        {
            SlideTimerAction();
        }

        private async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception)
            {

            }

            // Taps on a group header are ignored; a set row opens the context menu only when it is
            // the next set or already finished.
            if (!(e.Item is ExerciseWorkSetsModel))
            {
                WorkoutLogSerieModelRef model = GetWorkoutLogSerieModelFromListViewItem(e);
                if (model.IsNext || model.IsFinished)
                {
                    ContextMenu(model);
                }
            }
        }

        private async void PicktorialTapped(object sender, EventArgs e)
        {
            // Any open context menu is hidden before leaving for the video page.
            if (contextMenuStack != null)
            {
                HideContextButton();
            }

            ExerciseWorkSetsModel model = (ExerciseWorkSetsModel)((BindableObject)sender).BindingContext;
            // VideoExercise is set on CurrentLog before the push so the video page can read it;
            // groups without a VideoUrl do not navigate.
            if (!string.IsNullOrEmpty(model.VideoUrl))
            {
                CurrentLog.Instance.VideoExercise = GetExerciseModel(model);
                await PagesFactory.PushAsync<ExerciseVideoPage>(false);
            }
        }
    }
}
