/*
 * Builds the set-entry screen's text from the exercise's recommendation and the sets logged so
 * far: the weight and reps entries, the two instruction labels DoLabel and DoLabel2, and the timer
 * popup line. UpdateTopLabels picks a branch by comparing the number of sets in
 * workoutLogSerieModel with the number of warm-ups. The branches cover warm-ups, the first work
 * set, the second work set (which may show a dialog before calling hsu), and the third to seventh
 * work sets. Later checks then apply side-one values for unilateral exercises and the almost-done
 * and all-done messages. Weight and reps live in the page fields currentWeight and currentReps
 * between calls, and the persisted ComputeRpReps setting carries a flag from the first work set's
 * call to the second's.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Xamarin.Essentials;
using SolmeVel.Constants;
using Rg.Plugins.Popup.Services;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Plugin.Connectivity;

namespace SolmeVel.Screens.Exercises
{
    public partial class SaveSetPage : SolmeVel.Layout.SolmeVelPage
    {

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. Off Android the
        /// second-work-set branch awaits DisplayAlert, and every step after that dialog, including
        /// reattaching the weight handler, runs only once the user answers.
        /// </summary>
        async void UpdateTopLabels()
        {

            // Detached so the programmatic Text writes below do not fire WeightEntry_TextChanged.
            // It is reattached as the final step, so if any step throws before then, the handler
            // stays detached.
            WeightEntry.TextChanged -= WeightEntry_TextChanged;
            // Start at zero and stay zero unless the warm-up or first-work-set branch assigns
            // them.
            decimal newWeight = new decimal();
            int newReps = 0;
            // Shows the stored values first; a matching branch below overwrites them. A count past
            // the seventh work set that is not a second-side set leaves these values in place.
            WeightEntry.Text = string.Format("{0:0.00}", currentWeight).ReplaceWithDot();
            RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();
            // The result of GetRecommendationRestTime is used as seconds and formatted as minutes
            // and seconds, so 90 becomes 01:30. The hours part is not shown, so 3700 would show
            // 01:40. Work sets use this string, while warm-ups use fixed rest times instead.
            string restTime = new System.TimeSpan(0, 0, CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false,
                CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false)).ToString(@"mm\:ss");

            // reco is looked up once here, yet many later lines repeat the same lookup by the
            // current exercise id.
            var reco = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id];
            // Warm-up branch: the number of logged sets is the index of the warm-up to do now. For
            // example, with three warm-ups and one set logged it reads WarmUpsList[1]. The Count >
            // 0 test keeps an empty list out of this branch.
            if (reco.WarmUpsList.Count > 0 && workoutLogSerieModel.Count < reco.WarmUpsList.Count)
            {
                // The warm-up weight passes through RoundDownToNearestIncrement with an increment
                // of 1 when the massunit setting is kg, and 2.5 for any other value.
                newWeight = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? RoundDownToNearestIncrement(reco.WarmUpsList[workoutLogSerieModel.Count].WarmUpWeightSet.Kg, 1M)
                : RoundDownToNearestIncrement(reco.WarmUpsList[workoutLogSerieModel.Count].WarmUpWeightSet.Lb, 2.5M);
                newReps = reco.WarmUpsList[workoutLogSerieModel.Count].WarmUpReps;
                // Stores the warm-up values in the page fields, so later calls and the work-set
                // branches start from them.
                currentWeight = newWeight;
                currentReps = newReps;
                WeightEntry.Text = string.Format("{0:0.00}", currentWeight).ReplaceWithDot();
                RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();

                RIR = null;
                // Sets left counts the remaining warm-ups plus Series plus NbPauses. With 2
                // warm-ups, none logged, Series 3 and NbPauses 1, this shows 6.
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}", reco.WarmUpsList.Count - workoutLogSerieModel.Count + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series +
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses,
                    AppResources.SetsLeftLift, newWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", newReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();


                decimal WeightNext = new decimal();
                int RepsNext = 0;


                // Preview of the following set: the next warm-up if one remains after this one,
                // otherwise the recommended working weight and reps, rounded the same way.
                if (reco.WarmUpsList.Count > workoutLogSerieModel.Count + 1)
                {
                    WeightNext = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? RoundDownToNearestIncrement(reco.WarmUpsList[workoutLogSerieModel.Count + 1].WarmUpWeightSet.Kg, 1M)
                   : RoundDownToNearestIncrement(reco.WarmUpsList[workoutLogSerieModel.Count + 1].WarmUpWeightSet.Lb, 2.5M);
                    RepsNext = reco.WarmUpsList[workoutLogSerieModel.Count + 1].WarmUpReps;
                }
                else
                {
                    WeightNext = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Kg, 1M)
                  : RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Lb, 2.5M);
                    RepsNext = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Reps;
                }

                // Unlike the work-set branches, this popup text carries no mass unit.
                popup?.SetTimerRepsSets(string.Format("{0:0.00} x {1} ", currentWeight, currentReps).ReplaceWithDot());

                // Rest before the next set is fixed here rather than taken from restTime: 00:55
                // after the last warm-up, otherwise 00:30 for a bodyweight recommendation and
                // 00:40 for any other.
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(),
                    reco.WarmUpsList.Count - 1 == workoutLogSerieModel.Count ? "00:55" : CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight ? "00:30" : "00:40"
                     , AppResources.Lift, WeightNext, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", RepsNext,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                // True only for the last warm-up, since this branch already requires Count to be
                // below WarmUpsList.Count; together these leave Count equal to WarmUpsList.Count -
                // 1.
                if (reco.WarmUpsList.Count <= workoutLogSerieModel.Count + 1)
                {
                    var SetStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                    var exerciseId = string.Format("{0}", CurrentLog.Instance.ExerciseLog.Exercice.Id);
                    // The reco key joins RReps, the exercise id, the SetStyle setting and
                    // challenge. The null test runs first, and && short-circuits, so Value is read
                    // only when the reco exists. When it holds max, the preview shows max in place
                    // of a rep count.
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + SetStyle + "challenge") != null &&
                    LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + SetStyle + "challenge").Value == "max")
                    {
                        // Inside this block the first rest-time test is always true, so the rest
                        // shown is 00:55. The weight shown is currentWeight, the warm-up weight
                        // just set, not WeightNext.
                        DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(),
                        reco.WarmUpsList.Count - 1 == workoutLogSerieModel.Count ? "00:55" : CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight ? "00:40" : "00:55"
                        , AppResources.Lift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", AppResources.maxLowecase,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                    }
                }
            }
            // First work set: every warm-up is logged. No branch changes workoutLogSerieModel, so
            // at most one of the count branches from the warm-ups through the seventh work set
            // matches in a call.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count)
            {




                // Working weight, rounded with the same kg and lb increments as the warm-ups.
                newWeight = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Kg, 1M)
                    : RoundDownToNearestIncrement(CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Weight.Lb, 2.5M);
                newReps = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Reps;

                // The preview reps for the next set are a third of the working reps by integer
                // division, so 10 gives 3. When IsNormalSets is true, the full recommended reps
                // are kept instead.
                int RepsNext = newReps / 3;
                if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets)
                {
                    RepsNext = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Reps;
                }

                currentWeight = newWeight;
                currentReps = newReps;
                WeightEntry.Text = string.Format("{0:0.00}", currentWeight).ReplaceWithDot();
                RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();

                // Sets left here is Series + NbPauses, since no work set has been logged yet.
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series +
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses,
                    AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();

                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());
                // Same challenge reco key as in the warm-up branch. When it holds max, DoLabel and
                // the popup show max instead of currentReps, but DoLabel2 below still previews
                // RepsNext.
                var SetStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                var exerciseId = string.Format("{0}", CurrentLog.Instance.ExerciseLog.Exercice.Id);
                if (LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + SetStyle + "challenge") != null &&
                    LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + SetStyle + "challenge").Value == "max")
                {
                    DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                       CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series +
                       CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses,
                       AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", AppResources.maxLowecase,
                       CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();

                    popup?.SetTimerRepsSets(string.Format("{0:0.00} x {1} {2}", currentWeight, AppResources.maxLowecase, CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot());
                }
                // Clamps the preview to at least 1. For example, working reps of 2 give 2 / 3 = 0,
                // which is shown as 1.
                RepsNext = RepsNext == 0 ? 1 : RepsNext;
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime
                    , AppResources.Lift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", RepsNext,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();

                // With a single rep, the plural unit text is swapped for the singular.
                // string.Replace changes every occurrence of that text in the label, not only the
                // unit.
                if (RepsNext == 1)
                {
                    DoLabel2.Text =
                        DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time).ReplaceWithDot();
                }
                RIR = null;
                // Persisted flag that the next call reads when the second work set is up. It makes
                // the divide-by-three step happen once.
                LocalDBManager.Instance.SetDBSetting("ComputeRpReps", "true");
            }
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 1)// next reco
            {
                // Consumes the flag set at the first work set. Whatever currentReps holds is
                // divided by 3 with integer division, and the flag is cleared so a repeated call
                // does not divide again. For example, 12 becomes 4.
                if (LocalDBManager.Instance.GetDBSetting("ComputeRpReps").Value == "true")
                {
                    currentReps = currentReps / 3;
                    LocalDBManager.Instance.SetDBSetting("ComputeRpReps", "false");
                }
                // IsNormalSets replaces the reduced value with the recommended reps, whether or
                // not the division ran.
                if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets)
                {
                    currentReps = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Reps;
                }
                // Keeps the rep count at least 1, so 2 reduced to 0 is shown and entered as 1.
                currentReps = currentReps == 0 ? 1 : currentReps;


                RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();
                // Sets left drops by one for each work set logged: Series + NbPauses - 1 here, - 2
                // at the third, and down to - 6 at the seventh.
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                 CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 1,
                 AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                 CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());

                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                // Singular unit text for one rep, applied to both labels.
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                }


                // When Config.ShowExplainRIRPopUp is false, a dialog is shown and either answer
                // sets the flag and calls hsu. Ok sets it true; RemindMe sets it false, so the
                // dialog appears again at the next second work set. When the flag is already true,
                // hsu is called directly.
                if (!Config.ShowExplainRIRPopUp)
                {
                    // The Android path uses the callback-based Confirm without awaiting it, so the
                    // remaining steps of this method go on before the user answers. Other
                    // platforms await DisplayAlert instead.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        // The ?. on the firstname setting means a missing setting gives null,
                        // which string.Format prints as empty text in the title.
                        Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig()
                        {
                            Message = AppResources.NowPleaseTellMeHowHardThatWas,
                            Title = string.Format("{0} {1}!", AppResources.WellDone, LocalDBManager.Instance.GetDBSetting("firstname")?.Value),
                            OkText = AppResources.Ok,
                            CancelText = AppResources.RemindMe,
                            OnAction = async (ok) =>
                            {
                                if (ok)
                                {
                                    Config.ShowExplainRIRPopUp = true;
                                    hsu();
                                }
                                else
                                {
                                    Config.ShowExplainRIRPopUp = false;
                                    hsu();
                                }
                            }

                        });
                    }
                    else
                    {
                        // DisplayAlert returns true for the accept button, passed here as Ok, and
                        // false for the cancel button, passed as RemindMe.
                        if (await DisplayAlert(string.Format("{0} {1}!", AppResources.WellDone, LocalDBManager.Instance.GetDBSetting("firstname")?.Value),
                            AppResources.NowPleaseTellMeHowHardThatWas, AppResources.Ok, AppResources.RemindMe))
                        {
                            Config.ShowExplainRIRPopUp = true;
                            hsu();
                        }
                        else
                        {
                            Config.ShowExplainRIRPopUp = false;
                            hsu();
                        }
                    }
                }
                else
                {
                    hsu();
                }

            }
            // The third to seventh work sets share one pattern. They show the currentWeight and
            // currentReps left by earlier calls, and restTime as the rest.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 2)// 3rd
            {
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                  CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 2,
                  AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                   CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());

                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time).ReplaceWithDot();
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time).ReplaceWithDot();
                }

            }
            // Fourth work set: Series + NbPauses - 3 sets left, so Series 4 with NbPauses 1 shows
            // 2.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 3)// 4th
            {
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                  CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 3,
                  AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                   CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                }

            }
            // Fifth work set. Past the seventh, no branch rewrites the labels, so they keep their
            // previous text unless the checks below replace it.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 4)// 5th
            {
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                  CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 4,
                  AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                }

            }
            // Sixth work set, with five subtracted from Series + NbPauses.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 5)// 6th
            {
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                  CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 5,
                  AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                   CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                }

            }
            // Seventh work set, the last count with its own branch.
            if (workoutLogSerieModel.Count == reco.WarmUpsList.Count + 6)// 7th
            {
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                  CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses - 6,
                  AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                   CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                    currentReps).ReplaceWithDot());
                DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(), restTime, AppResources.Lift,
                    currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                if (currentReps == 1)
                {
                    DoLabel.Text = DoLabel.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                    DoLabel2.Text = DoLabel2.Text.Replace(CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "sec" : AppResources.time);
                }
            }
            // Second side of a unilateral exercise: the side-one set at the same index supplies
            // weight and reps, overriding whatever a branch above wrote. Requiring side one to
            // hold more sets than this side has logged keeps that index in range.
            if (CurrentLog.Instance.ExerciseLog.Exercice.IsUnilateral && isSecondSide &&
                Side1SetworkoutLogSerieModel != null && Side1SetworkoutLogSerieModel.Count > 0 && Side1SetworkoutLogSerieModel.Count > workoutLogSerieModel.Count)
            {
                // The side-one weight is copied as stored, without RoundDownToNearestIncrement.
                currentWeight = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? Side1SetworkoutLogSerieModel[workoutLogSerieModel.Count].Weight.Kg
                    : Side1SetworkoutLogSerieModel[workoutLogSerieModel.Count].Weight.Lb;
                currentReps = Side1SetworkoutLogSerieModel[workoutLogSerieModel.Count].Reps;
                WeightEntry.Text = string.Format("{0:0.00}", currentWeight).ReplaceWithDot();
                RepsEntry.Text = string.Format("{0}", currentReps).ReplaceWithDot();
                // Sets left is counted from side one, so 4 side-one sets with 1 logged on this
                // side shows 3.
                DoLabel.Text = string.Format("{0} {1} {2:0.00} {3} {4} {5}",
                    Side1SetworkoutLogSerieModel.Count - workoutLogSerieModel.Count,
                   AppResources.SetsLeftLift, currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", currentReps,
                    CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                popup?.SetTimerRepsSets(string.Format("{0:0.00} {1} x {2}", currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                   currentReps).ReplaceWithDot());
                if (workoutLogSerieModel.Count > Side1SetworkoutLogSerieModel.Count)
                {
                    DoLabel2.Text = string.Format("{0} {1}—{2} {3:0.00} {4} {5} {6}", AppResources.Rest.FirstCharToUpper(),
                        reco.WarmUpsList.Count - 1 == workoutLogSerieModel.Count ? "00:55" : CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight ? "00:30" : "00:40"
                         , AppResources.Lift, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? Side1SetworkoutLogSerieModel[Side1SetworkoutLogSerieModel.Count].Weight.Kg
                            : Side1SetworkoutLogSerieModel[Side1SetworkoutLogSerieModel.Count].Weight.Lb,
                        LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs",
                        Side1SetworkoutLogSerieModel[Side1SetworkoutLogSerieModel.Count].Reps,
                        CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased ? "secs" : AppResources.times).ReplaceWithDot();
                }
            }
            // Almost done when one set remains. With 2 warm-ups, Series 3 and NbPauses 1, the
            // threshold is 5 logged sets. It runs after every branch above, so it overrides their
            // text. It is also true when all sets are done, but the next check then replaces both
            // labels again.
            if (workoutLogSerieModel.Count >= reco.WarmUpsList.Count - 1 + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series +
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses)//Almost done
            {
                // Swaps the plural sets text for the singular in whatever DoLabel currently holds.
                DoLabel.Text = DoLabel.Text.Replace(AppResources.Sets, AppResources.set);
                DoLabel2.Text = string.Format(AppResources.AlmostDoneYouCanDoThis);
            }
            // All done at 6 logged sets in the same example. Both labels are replaced and
            // ChangeButtonsEmphasis runs; on every other call ResetButtons runs instead.
            if (workoutLogSerieModel.Count >= reco.WarmUpsList.Count + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series +
                    CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses)//All Done ask for congrats!
            {
                DoLabel.Text = string.Format(AppResources.AllSetsDoneCongrats);
                DoLabel2.Text = string.Format(AppResources.TapFinishExerciseToContinue);
                ChangeButtonsEmphasis();
            }
            else
            {
                ResetButtons();
            }

            // Reattached only after the last Text write, so none of the updates above reach
            // WeightEntry_TextChanged.
            WeightEntry.TextChanged += WeightEntry_TextChanged;
        }
    }
}
