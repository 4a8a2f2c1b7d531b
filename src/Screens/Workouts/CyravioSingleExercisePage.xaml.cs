/*
 * Runs a single-exercise workout screen in Xamarin.Forms. The screen shows a list of exercises,
 * each holding its sets. Saving a set either finishes the exercise or moves to the next unfinished
 * set, opens a rest-timer popup and writes the workout log back to the app context. Set events
 * arrive as MessagingCenter messages that OnAppearing subscribes to, and they are sent on to
 * handlers such as SaveSetMessageTapped and UpdateSetTitleMessageTapped. When a set is logged with
 * RIR 0, the later sets of that exercise lose about 10% of their weight or reps, and the popup
 * text and App.PCWeight are refreshed for the next set. State is shared through
 * CurrentLog.Instance, through LocalDBManager settings, and through the popup field that both
 * handlers use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SolmeVel.Layout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Constants;
using System.Globalization;
using SegmentedControl.FormsPlugin.Abstractions;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using OxyPlot.Series;
using static SolmeVel.App;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using Plugin.Connectivity;
using Console = System.Console;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Reacts to a logged set by retitling the following set and, when models.RIR is 0,
        /// lightening every later set of the same exercise. The exercise list is scanned for the
        /// collection holding models. An exception inside one collection is swallowed, and the scan
        /// moves on to the next collection.
        /// </summary>
        void UpdateSetTitleMessageTapped(WorkoutLogSerieModelRef models)
        {
            foreach (var item in exerciseItems)
            {
                try
                {
                    if (item.Contains(models))
                    {
                        var IsPopupOpened = false;

                        // index is the logged set's position, and the next set is index + 1, which
                        // must exist before its title is set. For example, logging the last of 4
                        // sets gives index 3, and Count 4 is not greater than 4, so nothing is
                        // retitled.
                        var index = item.IndexOf(models);
                        if (item.Count > index + 1)
                        {
                            var serie = ((WorkoutLogSerieModelRef) item[index + 1]);

                            serie.SetTitle = models.RIR == 0 ? "OK, that was hard. Now do:" : "Got it! Now do:";
                        }

                        // On the second side of a unilateral exercise only the title changes. The
                        // continue jumps to the next collection, so no weight or rep reduction is
                        // applied.
                        if (item.IsUnilateral && !item.IsFirstSide)
                        {
                            continue;
                        }

                        // PYRAMID
                        if (models.RIR == 0 && !item.IsBodyweight)
                        {
                            // For non-pyramid exercises, every set after the logged one is
                            // recomputed in kilograms, including finished and warm-up sets.
                            if (!item.IsPyramid)
                            {
                                for (var i = index + 1; i < item.Count; i++)
                                {
                                    // The target is 90% of the current kilogram weight, rounded by
                                    // RoundToNearestIncrement using the exercise increment (1 when
                                    // none is set) and its min and max. For example, 60 kg gives
                                    // 60 − 6 = 54 before rounding.
                                    var s = ((WorkoutLogSerieModelRef) item[i]);

                                    // RECALCULTATE 10% LESS
                                    var newWeight = RecoComputation.RoundToNearestIncrement(
                                            s.Weight.Kg - s.Weight.Kg*(decimal).1,
                                            item.RecoModel.Increments == null
                                                ? 1 : item.RecoModel.Increments.Kg,
                                            item.RecoModel.Min?.Kg, item.RecoModel.Max?.Kg);   

                                    // RECALCULTATE INCREMENTS
                                    if (RecoComputation.RoundToNearestIncrement(
                                            s.Weight.Kg, item.RecoModel.Increments == null
                                                ? 1 : item.RecoModel.Increments.Kg,
                                            item.RecoModel.Min?.Kg, item.RecoModel.Max?.Kg) == newWeight
                                        && i == index + 1)
                                    {
                                        // If rounding the unchanged weight lands on the same value
                                        // as the 10% target, lowering the weight would change
                                        // nothing, so this flag switches to removing a rep
                                        // instead. It can only be raised on the first following
                                        // set and is never reset, so once raised, every later set
                                        // also loses a rep rather than weight.
                                        IsPopupOpened = true;
                                    }

                                    // Reps drop by one but never below 1, so a 1-rep set stays at
                                    // 1.
                                    if (IsPopupOpened)
                                    {
                                        ((WorkoutLogSerieModelRef) item[i]).Reps -= ((WorkoutLogSerieModelRef) item[i]).Reps > 1 ? 1 :0;
                                    }
                                   
                                    else
                                    {
                                        ((WorkoutLogSerieModelRef) item[i]).Weight = new MultiUnityWeight(newWeight, "kg", true);
                                    }

                                    // Only the set right after the logged one drives the timer
                                    // popup. Its text reads reps, weight to two places and the
                                    // unit from the massunit setting, for example "8 x 54.00 kg ".
                                    if (i == index+1)
                                    {
                                        popup?.SetTimerRepsSets(String.Format("{2} x {0:0.00} {1} ", s.WeightDouble,
                                            LocalDBManager.Instance?.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", s.Reps).ReplaceWithDot());
                                        
                                        // TIMER
                                        App.PCWeight = App.PCWeight = 
                                            Convert.ToDecimal(s.WeightDouble, CultureInfo.InvariantCulture);

                                        // PCWeight is stored before WeightCalculateAgain is
                                        // called, so the popup recalculates from the next set's
                                        // weight.
                                        popup?.WeightCalculateAgain();
                                    }
                                }
                            }

                            else
                            {
                                // For pyramid exercises, finished, warm-up and first work sets are
                                // left alone, and the 10% cut is taken in the unit chosen by the
                                // massunit setting. In pounds the increment first goes through
                                // TruncateDecimal.
                                for (var i = index + 1; i < item.Count; i++)
                                {
                                    var s = ((WorkoutLogSerieModelRef) item[i]);

                                    if (s.IsFinished)
                                    {
                                        continue;
                                    }

                                    if (s.IsWarmups || s.IsFirstWorkSet)
                                    {
                                        continue;
                                    }

                                    // RECALCULTATE - PYRAMID

                                    var isKg = (LocalDBManager.Instance?.GetDBSetting("massunit")
                                                    .Value == "kg");

                                    // RECALCULTATE 10% LESS
                                    var newWeight = RecoComputation.RoundToNearestIncrement(
                                            isKg
                                                ? s.Weight.Kg - s.Weight.Kg*(decimal).1
                                                : s.Weight.Lb - s.Weight.Lb*(decimal).1,
                                            item.RecoModel.Increments == null
                                                ? 1
                                                : isKg
                                                    ? item.RecoModel.Increments.Kg
                                                    : TruncateDecimal(item.RecoModel.Increments.Lb, 5),
                                            isKg
                                                ? item.RecoModel.Min?.Kg
                                                : item.RecoModel.Min?.Lb,
                                            isKg
                                                ? item.RecoModel.Max?.Kg
                                                : item.RecoModel.Max?.Lb);

                                    // The rounded target is wrapped with the same unit it was
                                    // computed in, so a pound result is not read as kilograms.
                                    var newWeightUnit = new MultiUnityWeight(newWeight,
                                        isKg ? "kg" : "lb", true);

                                    // RECALCULTATE INCREMENTS
                                    if ((isKg
                                            ? s.Weight.Kg
                                            : s.Weight.Lb) == newWeight
                                        && i == index + 1)
                                    {
                                        // Unlike the non-pyramid branch, the current weight is
                                        // compared with the target without rounding. If the set at
                                        // index + 1 is skipped above, none of the index + 1 checks
                                        // run, so neither the rep fallback nor the popup update is
                                        // triggered from it.
                                        IsPopupOpened = true;
                                    }

                                    if (IsPopupOpened)
                                    {
                                        ((WorkoutLogSerieModelRef) item[i]).Reps -= ((WorkoutLogSerieModelRef) item[i]).Reps > 1 ? 1 : 0;
                                    }

                                    else
                                    {
                                        ((WorkoutLogSerieModelRef) item[i]).Weight = newWeightUnit;
                                    }

                                    // The popup text and PCWeight are refreshed only from the set
                                    // directly after the logged one.
                                    if (i == index + 1)
                                    {
                                        popup?.SetTimerRepsSets(String.Format("{2} x {0:0.00} {1} ", s.WeightDouble
                                            , LocalDBManager.Instance?.GetDBSetting("massunit").Value == "kg"
                                                ? "kg"
                                                : "lbs", s.Reps).ReplaceWithDot());
                                    }

                                    // TIMER
                                    if (i == index + 1)
                                    {
                                        App.PCWeight = App.PCWeight =
                                            Convert.ToDecimal(s.WeightDouble, CultureInfo.InvariantCulture);

                                        popup?.WeightCalculateAgain();
                                    }
                                }
                            }
                        }

                        else if (models.RIR == 0 && item.IsBodyweight)
                        {
                            // RECALCULTATE REPS -10%

                            for (var i = index + 1; i < item.Count; i++)
                            {
                                var s = ((WorkoutLogSerieModelRef) item[i]);

                                // Bodyweight sets lose 10% of their reps, rounded down. 12 becomes
                                // 10 (from 10.8), 5 becomes 4, and 1 gives 0, which the clamp
                                // below raises back to 1.
                                var newReps = (int)Math.Floor((decimal)s.Reps - (decimal)s.Reps * (decimal).1);

                                if (newReps < 1)
                                {
                                    newReps = 1;
                                }

                                ((WorkoutLogSerieModelRef) item[i]).Reps = newReps;

                                if (i == index + 1)
                                {
                                    // The label for the next bodyweight set depends on its Id:
                                    // 16508 shows "Fast", 16897 to 16907 and 14279 show "Bands",
                                    // and anything else shows "Body". Reps always come first, for
                                    // example "10 x Body ".
                                    if (s.Id == 16508 /*mobility*/)
                                    {
                                        popup?.SetTimerRepsSets(String.Format("{1} x {0} ", "Fast", s.Reps)
                                            .ReplaceWithDot());
                                    }
                                    else if ((s.Id >= 16897 && s.Id <= 16907) || (s.Id == 14279)) // RESISTANCE BAND
                                    {
                                        popup?.SetTimerRepsSets(String.Format("{0} x {1} ", s.Reps, "Bands")
                                            .ReplaceWithDot());
                                    }
                                    else
                                    {
                                        popup?.SetTimerRepsSets(String.Format("{1} x {0} ", "Body",
                                            s.Reps).ReplaceWithDot());
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                   
                }
            }
        }

        /// <summary>
        /// Estimates a one-rep max as weight × (1 + 0.0333 × reps), the Epley estimate. For
        /// example, 100 kg for 10 reps gives 100 × 0.333 + 100 = 133.3. Zero reps returns the
        /// weight itself, and zero weight returns 0, which SaveSetMessageTapped checks before
        /// computing its percentage.
        /// </summary>
        public decimal ComputeOneRM(decimal weight, int reps)
        {
            decimal BF = (decimal) (.0333 * reps) * weight + weight;

            return BF;
        }

        /// <summary>
        /// Posts to the main thread because it touches the list view. The set is marked active if
        /// it is not already, and the list scrolls to it in both cases. Failures are swallowed.
        /// </summary>
        async void ScrollToActiveSet(WorkoutLogSerieModelRef set, ExerciseWorkSetsModel m)
        {
            Device.BeginInvokeOnMainThread(() =>
            { 
                try
                {
                    if (set.IsActive == false)
                    {
                        set.IsActive = true;
                        ExerciseListView.ScrollTo(set, ScrollToPosition.MakeVisible, true);
                    }

                    else
                    {
                        ExerciseListView.ScrollTo(set, ScrollToPosition.MakeVisible, true);
                    }
                }
                catch (Exception e)
                {
                } 
                    
                
            });
        }

        /// <summary>
        /// Handles a saved set. It either finishes the whole exercise, or activates the next
        /// unfinished set and opens the rest-timer popup, and then saves the workout log.
        /// </summary>
        void SaveSetMessageTapped(WorkoutLogSerieModelRef models, bool IsFinished)
        {
            // An open context menu is closed before the list changes under it.
            if (contextMenuStack != null)
            {
                HideContextButton();
            }          

            // CHANGES WEIGHT / REPS

            if (Device.RuntimePlatform.Equals("Android"))
            {
                // On Android, IsCellUpdated is flipped here and again after the loop, so each
                // Android call flips it twice while other platforms flip it once.
                ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
            }

            foreach (var item in exerciseItems)
            {
                if (item.Contains(models))
                {
                    if (IsFinished)
                    {
                        // Finishing passes the whole exercise to Finished_Clicked and returns at
                        // once, so none of the timer, scrolling or saving below runs.
                        Finished_Clicked(item);
                        return;
                    }

                    // After the last set of a unilateral exercise's first side, control goes back
                    // to the first set for the second side. That set's weight goes to
                    // App.PCWeight, and the set is made active and scrolled to.
                    if (models.IsLastSet && models.IsUnilateral && models.IsFirstSide)
                    {
                        var fSerie = ((WorkoutLogSerieModelRef)item.First());
                        App.PCWeight = Convert.ToDecimal(fSerie.WeightDouble, CultureInfo.InvariantCulture);
                        try
                        {
                            // timer_fullscreen defaults to "true" when it has never been stored.
                            if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen") == null)
                            {
                                LocalDBManager.Instance.SetDBSetting("timer_fullscreen", "true");
                            }

                            fSerie.IsActive = true;
                            ExerciseListView.ScrollTo(fSerie, ScrollToPosition.MakeVisible, true);
                        }
                        catch (Exception e)
                        {
                            
                        }

                        if (item.Count > 1)
                        {
                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                var index = item.IndexOf(models);

                                // On Android, when the exercise has more than one set, the set
                                // before the saved one is also scrolled to. Index 0 or 1 maps to
                                // the saved set itself; for example, index 4 scrolls to 3, while
                                // index 1 stays at 1.
                                var previousSet = ((WorkoutLogSerieModelRef) item[index > 1 ? index - 1 : index]);

                                ScrollToActiveSet(previousSet, item);
                            }
                        }

                        ScrollToActiveSet(models, item);
                    }

                    // The loop below looks for the first unfinished set not yet marked IsNext.
                    // Unfinished sets already marked next are passed over, and the loop stops
                    // after handling one set. The flag stays true only if every set is finished.
                    bool areAllSetsFinished = true;
                    foreach (WorkoutLogSerieModelRef serie in item)
                    {
                        if (!serie.IsFinished)
                        {
                            areAllSetsFinished = false;
                            if (!serie.IsNext)
                            {
                                serie.IsNext = true;                                   

                                App.PCWeight = Convert.ToDecimal(serie.WeightDouble, CultureInfo.InvariantCulture);
                                try
                                {
                                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("timer_fullscreen", "true");
                                    }

                                    // The timer popup is built and pushed only when
                                    // timer_fullscreen reads "true". Otherwise the set is still
                                    // activated and scrolled to.
                                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true")
                                    {
                                        // A new popup replaces the field, which
                                        // UpdateSetTitleMessageTapped later updates. It resumes
                                        // from the stored timer_remaining value.
                                        popup = new TimerPopup(item.IsPlate);
                                        popup.RemainingSeconds = LocalDBManager.Instance.GetDBSetting("timer_remaining").Value;
                                        popup.popupTitle = "";

                                        // Bodyweight sets show a word instead of a weight, chosen
                                        // by Id as in UpdateSetTitleMessageTapped, except that Id
                                        // 16508 shows "Brisk" for warm-ups. Weighted sets show
                                        // something like "8 x 54.00 kg".
                                        if (serie.IsBodyweight)
                                        {
                                            if (serie.Id == 16508 /*mobility*/)
                                            {
                                                popup?.SetTimerRepsSets(String.Format("{0} x {1} ", serie.Reps, serie.IsWarmups ? "Brisk" : "Fast").ReplaceWithDot());
                                            }
                                            else if ((serie.Id >= 16897 && serie.Id <= 16907)
                                                    || (serie.Id == 14279)) // RESISTANCE BAND
                                            {
                                                popup?.SetTimerRepsSets(String.Format("{0} x {1} ", serie.Reps, "Bands").ReplaceWithDot());
                                            }
                                            else
                                            {
                                                popup?.SetTimerRepsSets(String.Format("{0} x Body ", serie.Reps).ReplaceWithDot());
                                            }
                                        }
                                        else
                                        {
                                            popup?.SetTimerRepsSets(String.Format("{2} x {0:0.00} {1}", serie.WeightDouble,
                                                LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg"
                                                    ? "kg"
                                                    : "lbs", serie.Reps).ReplaceWithDot());
                                        }

                                        popup.SetTimerText();

                                        // For the first work set, today's planned set is compared
                                        // with the recommendation's stored first work set. Both
                                        // weights are converted to kilograms through
                                        // MultiUnityWeight before ComputeOneRM, so the percentage
                                        // does not depend on the display unit.
                                        if (serie.IsFirstWorkSet)
                                        {
                                            if (item.RecoModel != null)
                                            {
                                                if (item.RecoModel.FirstWorkSetWeight != null)
                                                {
                                                    var isKg = (LocalDBManager.Instance?.GetDBSetting("massunit")
                                                        .Value == "kg");

                                                    var oneRMYesterday = ComputeOneRM(
                                                        new MultiUnityWeight((isKg
                                                            ? item.RecoModel.FirstWorkSetWeight.Kg
                                                            : item.RecoModel.FirstWorkSetWeight.Lb),
                                                            (isKg
                                                                ? "kg"
                                                                : "lb"), true).Kg,
                                                        item.RecoModel.FirstWorkSetReps);

                                                    var oneRMToday = ComputeOneRM(
                                                        new MultiUnityWeight(isKg
                                                                ? serie.Weight.Kg
                                                                : serie.Weight.Lb,
                                                            (isKg
                                                                ? "kg"
                                                                : "lb"), true).Kg,
                                                        serie.Reps);

                                                    // The "Last time" weight is rounded to two places in
                                                    // the display unit, or replaced by the same words as
                                                    // above for bodyweight sets.
                                                    string lastWeightRepsData =
                                                        $"{Math.Round((isKg ? item.RecoModel.FirstWorkSetWeight.Kg : item.RecoModel.FirstWorkSetWeight.Lb), 2)} {(isKg ? "kg" : "lbs")}";

                                                    if (serie.IsBodyweight)
                                                    {
                                                        lastWeightRepsData = "Body";

                                                        if (serie.Id == 16508 /*mobility*/)
                                                        {
                                                            lastWeightRepsData = "Fast";
                                                        }

                                                        if ((serie.Id >= 16897 && serie.Id <= 16907)
                                                            || (serie.Id == 14279)) // RESISTANCE BAND
                                                        {
                                                            lastWeightRepsData = "Bands";
                                                        }
                                                    }

                                                    // The difference is divided by today's estimate, not
                                                    // the earlier one. For example, 133.3 earlier and
                                                    // 136.6325 today (102.5 kg x 10) gives 3.3325 × 100
                                                    // / 136.6325 ≈ "+2.44%:". A zero estimate today
                                                    // skips the text, which avoids dividing by zero.
                                                    if (oneRMToday != 0)
                                                    {
                                                        var PercentualDifference = (oneRMToday - oneRMYesterday) *
                                                                                   100 /
                                                                                   oneRMToday;

                                                        popup.SetLastTimeText(
                                                            $"{(PercentualDifference >= 0 ? "+" : "")}{PercentualDifference:0.00}%:",
                                                            ($"Last time: {item.RecoModel.FirstWorkSetReps} x {lastWeightRepsData}"));
                                                    }
                                                }
                                            }
                                        }

                                        // For time-based exercises, the set's Reps value is passed
                                        // on as the string timeRemain, and TimerBased records
                                        // which mode this set uses.
                                        if (item.IsTimeBased)
                                        {
                                            timeRemain = Convert.ToString(serie.Reps);
                                            TimerBased = true;
                                        }
                                        else
                                        {
                                            TimerBased = false;
                                        }

                                        // The push is not awaited, so the code below runs while
                                        // the popup opens.
                                        Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
                                    }

                                    serie.IsActive = true;

                                    ExerciseListView.ScrollTo(serie, ScrollToPosition.MakeVisible, true);
                                }
                                catch (Exception e)
                                {
                                }

                                // iOS scrolls to the same set a second time, outside the try
                                // block.
                                if (Device.RuntimePlatform.Equals("iOS"))
                                {
                                    ExerciseListView.ScrollTo(serie, ScrollToPosition.MakeVisible, true);
                                }

                                break;
                            }
                        }
                    }

                    // The finish prompt appears only when every set is done and the item is not on
                    // its first side, so the first side of a unilateral exercise never triggers
                    // it. Confirming calls SaveSerie for the exercise.
                    if ((areAllSetsFinished) && !item.IsFirstSide)
                    {
                        var ShowWelcomePopUp2 = new ConfirmConfig()
                        {
                            Title = "All sets done—finish exercise?",
                            OkText = "Finish exercise",
                            CancelText = AppResources.Cancel,
                            OnAction = async ok =>
                            {
                                if (ok == true)
                                {
                                    SaveSerie(item);
                                }
                            }
                        };

                        UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
                    }
                }
                else
                {
                    // Exercises that do not hold the saved set have all their sets deactivated.
                    foreach (WorkoutLogSerieModelRef serie in item)
                    {
                        serie.IsActive = false;
                    }
                }
            }

            // IsCellUpdated is flipped after the state changes above so the list cells are
            // updated.
            ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;

            // The shared CurrentLog series dictionary is assigned to the app's WorkoutLogContext
            // and saved, so the new state of the sets outlives the page. Save failures are
            // swallowed.
            try
            {
                ((App)App.Current).WorkoutLogContext.WorkoutLogSeriesByExerciseRef = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef;
                ((App)App.Current).WorkoutLogContext.SaveContexts();
            }
            catch (Exception e)
            {
            }

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // fix bug UIView Bad Parent Fix for ios
                Device.BeginInvokeOnMainThread(() =>
                {
                    ExerciseListView.BeginRefresh();
                    ExerciseListView.EndRefresh();
                });
            }
        }

        /// <summary>
        /// Marks CurrentLog as coming from an exercise and reloads the list. It then records
        /// today's first visit under a key built from today's date, writing the current Ticks only
        /// when the entry is missing or null, so later visits on the same day keep the first value.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            CurrentLog.Instance.IsFromExercise = true;
            await UpdateExerciseList();

            if (LocalDBManager.Instance.GetDBSetting($"Time{DateTime.Now.Date}") == null 
                ||  LocalDBManager.Instance.GetDBSetting($"Time{DateTime.Now.Date}")?.Value == null)
            {
                LocalDBManager.Instance.SetDBSetting($"Time{DateTime.Now.Date}",
                    $"{DateTime.Now.Ticks}");
            }
        }
        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears isAppear, hides the keyboard and removes the message subscriptions listed
            // here, so those messages stop reaching the page while it is hidden.
            isAppear = false;
            try
            {
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception e)
            {
            }

            MessagingCenter.Unsubscribe<SaveSetMessage>(this, "SaveSetMessage");
            MessagingCenter.Unsubscribe<UpdateSetTitleMessage>(this, "UpdateSetTitleMessage");
            MessagingCenter.Unsubscribe<DeleteSetMessage>(this, "DeleteSetMessage");
            MessagingCenter.Unsubscribe<CellUpdateMessage>(this, "CellUpdateMessage");
            MessagingCenter.Unsubscribe<WeightRepsUpdatedMessage>(this, "WeightRepsUpdatedMessage");
            MessagingCenter.Unsubscribe<AddSetMessage>(this, "AddSetMessage");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _firebase.SetScreenName("cyravio_workout_single_exercise");

            // Each message name is sent to one handler on this page, with the message's model and
            // values as arguments.
            MessagingCenter.Subscribe<SaveSetMessage>(this, "SaveSetMessage", obj =>
            {
                SaveSetMessageTapped(obj.model, obj.IsFinishExercise);
            });

            MessagingCenter.Subscribe<UpdateSetTitleMessage>(this, "UpdateSetTitleMessage", obj =>
            {
                UpdateSetTitleMessageTapped(obj.model);

            });

            MessagingCenter.Subscribe<DeleteSetMessage>(this, "DeleteSetMessage", obj =>
            {
                DeleteSetMessageTapped(obj.model);
            });

            MessagingCenter.Subscribe<OneRMChangedMessage>(this, "OneRMChangedMessage", obj =>
            {
                UpdateOneRM(obj.model, obj.Weight, obj.Reps);
            });

            MessagingCenter.Subscribe<CellUpdateMessage>(this, "CellUpdateMessage", obj =>
            {
                ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
            });

            MessagingCenter.Subscribe<WeightRepsUpdatedMessage>(this, "WeightRepsUpdatedMessage", obj =>
            {
                UpdateWeoghtRepsMessageTapped(obj.model);
            });

            MessagingCenter.Subscribe<AddSetMessage>(this, "AddSetMessage", obj =>
            {
                AddSetMessageTapped(obj.model);
            });

            try
            {
                isAppear = true;
                // ResignedField on the side menu runs as a task that is not awaited, so the page
                // does not wait for it.
                Task.Factory.StartNew(async () =>
                {
                    ((RightSideMasterPage)SlideMenu).ResignedField();
                });
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception e)
            {
            }
           
            // When the navigation stack starts at MePage, the page only offers a workout change
            // and returns. That skips the settings reload, the welcome prompt and the ItemsSource
            // assignment below.
            if (this.Navigation.NavigationStack.First() is Me.MePage)
            {
                ChangeWorkout();

                return;
            }

            if (IsSettingsChanged)
            {
                try
                {
                    // IsSettingsChanged is cleared before prompting, so the reload offer appears
                    // once per settings change.
                    IsSettingsChanged = false;

                    var ShowWelcomePopUp2 = new ConfirmConfig()
                    {
                        Message = $"Reload {CurrentLog.Instance.WorkoutTemplateCurrentExercise.Label}?",
                        Title = "Settings changed",
                        OkText = "Reload",
                        CancelText = AppResources.Cancel,
                        OnAction = async ok =>
                        {
                            if (ok == true)
                            {
                                // On reload, the matching exercise loses its recommendation and
                                // cached sets, and the timer stops. The NbRepsGeneratedTime
                                // entries for both Normal and RestPause are set back by one day
                                // before CellHeaderTapped runs.
                                var item = exerciseItems.Where(x => x.Id ==
                                                                    CurrentLog.Instance.WorkoutTemplateCurrentExercise
                                                                        .Id).FirstOrDefault();
                                if (item != null)
                                {
                                    item.RecoModel = null;

                                    Timer.Instance.StopTimer();

                                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                                    {
                                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef =
                                            new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                                    }

                                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(item.Id)
                                    )
                                    {
                                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(item.Id);
                                        item.Clear();

                                        try
                                        {
                                            LocalDBManager.Instance.SetDBReco(("NbRepsGeneratedTime" + item.Id.ToString() + "Normal"), DateTime.Now.AddDays(-1).ToString());
                                            LocalDBManager.Instance.SetDBReco(("NbRepsGeneratedTime" + item.Id.ToString() + "RestPause"), DateTime.Now.AddDays(-1).ToString());
                                        }
                                        catch (Exception e)
                                        {
                                            
                                        }
                                        item.RecoModel = null;
                                    }

                                    // CellHeaderTapped receives a new Button whose BindingContext
                                    // is the exercise, with null event arguments.
                                    Button btn = new Button();
                                    btn.BindingContext = item;
                                    CellHeaderTapped(btn, null);
                                }
                            }
                        }
                    };

                    await Task.Delay(100);

                    UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
                }
                catch (Exception e)
                {
                }
            }

            // A locally added exercise triggers one more list reload, and the flag is reset so it
            // happens only once.
            if (CurrentLog.Instance.IsAddingExerciseLocally)
            {
                await UpdateExerciseList();
                CurrentLog.Instance.IsAddingExerciseLocally = false;
            }

            // The welcome prompt appears at most once per app run, guarded by App.IsWelcomePopup2,
            // until it is accepted. "Got it" stores Config.ShowWelcomePopUp2 as true so it never
            // returns, while the other button leaves it false so a later run asks again. The early
            // return also skips the swap context reset and the ItemsSource assignment below.
            if (!Config.ShowWelcomePopUp2)
            {
                if (App.IsWelcomePopup2)
                {
                    return;
                }

                App.IsWelcomePopup2 = true;

                var ShowWelcomePopUp2 = new ConfirmConfig()
                {
                    Message = AppResources.ShowWelcomePopUp2Messagge,
                    Title = AppResources.ShowWelcomePopUp2Title,
                    OkText = AppResources.GotIt,
                    CancelText = AppResources.RemindMe,
                    OnAction = async ok =>
                    {
                        if (ok == true)
                        {
                            Config.ShowWelcomePopUp2 = true;
                        }

                        else
                        {
                            Config.ShowWelcomePopUp2 = false;
                        }
                    }
                };

                await Task.Delay(100);

                UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
            }

            // DESTROY SWAP CONTEXT
            try
            {
                // Any swap context left in CurrentLog is dropped each time this point is reached.
                if (CurrentLog.Instance.SwapContext != null)
                {
                    CurrentLog.Instance.SwapContext = null;
                }
            }
            catch (Exception e)
            {

            }

            // The list is rebound to exerciseItems last, after any reload above.
            ExerciseListView.ItemsSource = exerciseItems;
        }

        /// <summary>
        /// Asks whether to switch to the current workout template. Confirming runs ChangingWorkout,
        /// and cancelling pops this page off the navigation stack.
        /// </summary>
        private async void ChangeWorkout()
        {
            var ShowWelcomePopUp2 = new ConfirmConfig()
            {
                Message = $"Change program and do {CurrentLog.Instance.CurrentWorkoutTemplate.Label} next?",
                Title = "",
                OkText = "Select workout",
                CancelText = AppResources.Cancel,
                OnAction = async ok =>
                {
                    if (ok == true)
                    {
                        ChangingWorkout();
                    }

                    else
                    {
                        await PagesFactory.PopAsync();
                    }
                }
            };

            UserDialogs.Instance.Confirm(ShowWelcomePopUp2);
        }
    }
}
