/*
 * Builds the rows shown under an exercise when it is opened as the next exercise, and collapses
 * them when it is opened again. A recommendation is restored from the local cache while its time
 * stamp is still ahead of now; otherwise it is fetched from the web API. It is then adjusted for
 * pyramid, deload, challenge, light-session and extra-set choices, which are kept in
 * LocalDBManager under keys made from the exercise id and the set style. The result is saved with
 * a stamp one day ahead, registered in CurrentLog.Instance.RecommendationsByExercise and turned
 * into warm-up, work and pause rows. Those rows go into the model and into
 * CurrentLog.Instance.WorkoutLogSeriesByExerciseRef, from which a later call puts them back
 * without building them again. Every exception is swallowed, so a failure part way through stops
 * the method silently with whatever state it had reached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVel.Layout.SolmeVelPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// m is both the exercise and, through its Collection&lt;WorkoutLogSerieModel&gt; base, the
        /// rows shown under it. sessionDays is used as the number of days since the exercise or its
        /// body part was last done. Above 9 makes a light session, and 5 to 9 offers an extra set.
        /// A null value does neither, because every comparison with a null int? is false.
        /// </summary>
        private async Task FetchReco(ExerciseWorkSetsModel m, int? sessionDays = null)
        {
            // The catch at the end swallows everything, including a failed web API call or a
            // stored date that does not parse, so callers never see an exception from this method.
            try
            {
                // Only a model flagged as the next exercise gets rows; for any other model only
                // the iOS refresh at the end runs.
                if (m.IsNextExercise)
                {
                    // A missing current workout template throws inside the try and leaves
                    // workoutId null, and the request then sends it as null.
                    long? workoutId = null;
                    try
                    {
                        workoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                    }
                    catch (Exception)
                    {
                    }
                    // A call on an already expanded exercise collapses it: the shown rows are
                    // cleared and nothing is fetched. The copy kept in
                    // WorkoutLogSeriesByExerciseRef is not touched, so the next call can put the
                    // same rows back.
                    if (((Collection<WorkoutLogSerieModel>)m).Count > 0)
                    {
                        ((Collection<WorkoutLogSerieModel>)m).Clear();
                        return;
                    }
                    // The set style is part of every key below, so each SetStyle value gives the
                    // exercise its own cached recommendation, stamp, deload and challenge state.
                    // For example, exercise 42 under style Normal uses
                    // "NbRepsGeneratedTime42Normal" and "Reco42Normal".
                    string setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                    string exId = string.Format("{0}", m.Id);
                    string generatedTimeKey = "NbRepsGeneratedTime" + exId + setStyle;
                    string recoKey = "Reco" + exId + setStyle;
                    // lastTime holds the expiry that the end of a build writes, one day after that
                    // build; null means nothing is stored under this key.
                    DBReco lastTime = LocalDBManager.Instance.GetDBReco(generatedTimeKey);
                    // Created on first use, because the per-exercise row cache can start out null.
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                    {
                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                    }
                    // Once the stamp has passed, the kept rows are dropped, as the next exercise's
                    // prefetch drops them (FetchNextExerciseBackgroundData), and with the page's
                    // recommendation, as Reload drops it, so the web API's answer builds them again below.
                    try
                    {
                        if (!string.IsNullOrEmpty(lastTime?.Value) && Convert.ToDateTime(lastTime.Value) <= DateTime.Now)
                        {
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                            m.RecoModel = null;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The kept rows put back without a recommendation; they stay once one is fetched.
                    ObservableCollection<WorkoutLogSerieModelRef> keptSets = null;
                    // Kept rows are reused rather than rebuilt, so state held on those row
                    // objects, such as IsFinished, survives collapsing and reopening the exercise.
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                    {
                        ObservableCollection<WorkoutLogSerieModelRef> sets = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[m.Id];
                        // While the stored stamp is still ahead of now, the saved recommendation
                        // is restored and its IsDeload flag is cleared. A deload then comes back
                        // only through the stored deload choice further down, not as a new prompt.
                        if (m.RecoModel == null && lastTime != null)
                        {
                            try
                            {
                                string generatedTime = LocalDBManager.Instance.GetDBReco(generatedTimeKey).Value;
                                if (!string.IsNullOrEmpty(generatedTime) && Convert.ToDateTime(generatedTime) > DateTime.Now)
                                {
                                    RecommendationModel cachedReco = RecoContext.GetReco(recoKey);
                                    if (cachedReco != null)
                                    {
                                        m.RecoModel = cachedReco;
                                        m.RecoModel.IsDeload = false;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // With a recommendation, the kept rows are shown as they are and the
                        // method returns at the snap below, so none of the pyramid, deload or
                        // challenge adjustments run again. Registering the recommendation by
                        // exercise id keeps it available as it would be after a fresh build.
                        if (m.RecoModel != null)
                        {
                            m.IsPyramid = m.RecoModel.IsPyramid;
                            if (CurrentLog.Instance.ExerciseLog == null)
                            {
                                CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
                            }
                            CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);
                            if (CurrentLog.Instance.RecommendationsByExercise.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id))
                            {
                                CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id] = m.RecoModel;
                            }
                            else
                            {
                                CurrentLog.Instance.RecommendationsByExercise.Add(CurrentLog.Instance.ExerciseLog.Exercice.Id, m.RecoModel);
                            }
                        }
                        // The cached row objects themselves are added back, so a change made to a
                        // shown row is seen through the cache as well.
                        foreach (WorkoutLogSerieModelRef cachedSet in sets)
                        {
                            ((Collection<WorkoutLogSerieModel>)m).Add(cachedSet);
                        }
                        // For a unilateral exercise with no finished kept row, the side-one alert
                        // is shown again. StartNew only queues the alert on the main thread, so
                        // the await ends without waiting for it to be dismissed.
                        if (m.IsUnilateral)
                        {
                            if (!sets.Any(x => x.IsFinished))
                            {
                                m.IsFirstSide = true;
                                AlertConfig sideAlert = new AlertConfig() { Title = "Side 1", Message = "Do all sets for side 1.", OkText = "Side 1" };
                                await Task.Factory.StartNew(() =>
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        UserDialogs.Instance.Alert(sideAlert);
                                    });
                                });
                            }
                        }
                        // On iOS only, the list first scrolls to the first kept row.
                        if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                        {
                            this.ExerciseListView.ScrollTo(sets.First(), Xamarin.Forms.ScrollToPosition.Start, true);
                        }
                        // The 300 ms wait runs on every platform, before the kept rows are snapped
                        // to or the fetch continues.
                        await Task.Delay(300);
                        if (m.RecoModel != null)
                        {
                            this.ScrollToSnap(sets.ToList(), m);
                            return;
                        }
                        // keptSets tells the check after the fetch to snap to these rows instead
                        // of building new ones.
                        keptSets = sets;
                    }

                    // Reached when no rows were kept, or when kept rows had no recommendation. The
                    // same stamp check restores the saved recommendation, so the web API is called
                    // only when the stamp has passed or nothing was saved.
                    if (lastTime != null)
                    {
                        try
                        {
                            string generatedTime = LocalDBManager.Instance.GetDBReco(generatedTimeKey).Value;
                            if (!string.IsNullOrEmpty(generatedTime) && Convert.ToDateTime(generatedTime) > DateTime.Now)
                            {
                                RecommendationModel cachedReco = RecoContext.GetReco(recoKey);
                                if (cachedReco != null)
                                {
                                    m.RecoModel = cachedReco;
                                    m.RecoModel.IsDeload = false;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // When this exercise replaced another in the current workout, the replaced
                    // exercise's id is sent with the request. First throws when no matching swap
                    // exists, and Value throws when the source id is null; either way
                    // swappedExerciseId stays null.
                    long? swappedExerciseId = null;
                    try
                    {
                        if (m.IsSwapTarget)
                        {
                            SwapExerciseContext swap = ((App)Xamarin.Forms.Application.Current).SwapExericesContexts.Swaps.First(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.TargetExerciseId == m.Id);
                            swappedExerciseId = swap.SourceExerciseId.Value;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // IsPyramid gets a default of "false" so that reading its Value in the
                    // endpoint choice below cannot fail on a missing setting.
                    if (LocalDBManager.Instance.GetDBSetting("IsPyramid") == null)
                    {
                        LocalDBManager.Instance.SetDBSetting("IsPyramid", "false");
                    }

                    if (m.RecoModel == null)
                    {
                        // LightSessionDays is sent only above 9 days; for 9 or fewer, or for a
                        // null sessionDays, it stays null.
                        GetRecommendationForExerciseModel request = new GetRecommendationForExerciseModel()
                        {
                            Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                            ExerciseId = m.Id,
                            IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true",
                            LightSessionDays = sessionDays > 9 ? sessionDays : null,
                            WorkoutId = workoutId,
                            SwapedExId = swappedExerciseId
                        };
                        // With style Normal, or for exercise id 16508 under any style, the
                        // normal-sets endpoint is used. The exception is a bodyweight exercise
                        // other than 16508, which goes to the rest-pause endpoint when the
                        // IsPyramid setting is "true". Every other style uses the rest-pause
                        // endpoint.
                        if (setStyle == "Normal" || m.Id == 16508L)
                        {
                            if (LocalDBManager.Instance.GetDBSetting("IsPyramid").Value == "true" && m.IsBodyweight && m.Id != 16508L)
                            {
                                m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExerciseWithoutDeload(request);
                            }
                            else
                            {
                                m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationNormalRIRForExerciseWithoutDeload(request);
                            }
                        }
                        else
                        {
                            m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExerciseWithoutDeload(request);
                        }
                    }

                    // A null answer skips everything below, leaving the exercise with no rows.
                    if (m.RecoModel != null)
                    {
                        // Set on every pass, including for a cached recommendation, so it follows
                        // this call's sessionDays; a null sessionDays gives false.
                        m.RecoModel.IsLightSession = sessionDays > 9;
                        // _isAskedforLightSession is used once: it cancels a challenge and is then
                        // reset. A deload day also cancels any challenge.
                        if (m.RecoModel.IsDeload || this._isAskedforLightSession)
                        {
                            m.RecoModel.IsMaxChallenge = false;
                            this._isAskedforLightSession = false;
                        }
                        // A bodyweight exercise never gets a pyramid, whatever the web API
                        // returns.
                        if (m.IsBodyweight)
                        {
                            m.RecoModel.IsPyramid = false;
                        }
                        // A pyramid needs room to drop weight. It is dropped when one increment is
                        // at least the weight, when there are no increments and the weight is 2 kg
                        // or less, or when the minimum is at least the weight. For example, 2.5 kg
                        // increments with a 2.5 kg weight end the pyramid.
                        if (m.RecoModel.IsPyramid)
                        {
                            if ((m.RecoModel.Increments != null && m.RecoModel.Increments.Kg >= m.RecoModel.Weight.Kg)
                                || (m.RecoModel.Increments == null && m.RecoModel.Weight.Kg <= 2m)
                                || (m.RecoModel.Min != null && m.RecoModel.Min.Kg >= m.RecoModel.Weight.Kg))
                            {
                                m.RecoModel.IsPyramid = false;
                                m.IsPyramid = false;
                                // Normal sets are then turned into rest-pause: every set but one
                                // becomes a pause, and each pause gets about a third of the reps.
                                // Series 4 with 12 reps gives 1 set and 3 pauses of 4 reps. 5 reps
                                // gives Ceiling(5/3) = 2, while 7 reps uses integer division, 7 /
                                // 3 = 2.
                                if (m.RecoModel.IsNormalSets)
                                {
                                    m.IsNormalSets = false;
                                    m.RecoModel.IsNormalSets = false;
                                    m.RecoModel.NbPauses = m.RecoModel.Series - 1;
                                    m.RecoModel.Series = 1;
                                    m.RecoModel.NbRepsPauses = m.RecoModel.Reps <= 5 ? (int)Math.Ceiling(m.RecoModel.Reps / 3m) : m.RecoModel.Reps / 3;
                                }
                            }
                            else
                            {
                                m.IsPyramid = true;
                                // A kept pyramid on rest-pause moves its sets into the pause
                                // count, so all its rows come from the pause loop. For example,
                                // Series 1 with 3 pauses becomes Series 0 with 4 pauses.
                                if (!m.RecoModel.IsNormalSets)
                                {
                                    m.RecoModel.NbPauses = m.RecoModel.NbPauses + m.RecoModel.Series;
                                    m.RecoModel.Series = 0;
                                }
                            }
                        }
                        // Rep counts are held at 1 or more, so a zero or negative count from the
                        // web API still builds a usable row.
                        if (m.RecoModel.Reps <= 0)
                        {
                            m.RecoModel.Reps = 1;
                        }
                        if (m.RecoModel.NbRepsPauses <= 0)
                        {
                            m.RecoModel.NbRepsPauses = 1;
                        }
                        // The recommendation is saved before the deload, challenge and extra-set
                        // changes below; those are applied again on each pass from their own
                        // stored keys or prompts. The stamp moves one day ahead on every pass,
                        // including one that restored the recommendation from the cache, so each
                        // such use extends its life.
                        RecoContext.SaveContexts(recoKey, m.RecoModel);
                        LocalDBManager.Instance.SetDBReco(generatedTimeKey, DateTime.Now.AddDays(1d).ToString());

                        string deloadKey = "RReps" + exId + setStyle + "Deload";
                        string challengeRecoKey = "RReps" + exId + setStyle + "challenge";
                        // A deload the user already accepted is stored as "deload" and applied
                        // again without asking. RecommendationInKg becomes 90% of the weight (80
                        // kg gives 72 kg), and then the deload helper for the set type runs.
                        // Setting IsLightSession to true keeps the prompt below from showing.
                        if (LocalDBManager.Instance.GetDBReco(deloadKey) != null && LocalDBManager.Instance.GetDBReco(deloadKey).Value == "deload")
                        {
                            m.RecoModel.IsDeload = true;
                            m.RecoModel.RecommendationInKg = m.RecoModel.Weight.Kg - m.RecoModel.Weight.Kg * 0.1m;
                            if (m.RecoModel.IsNormalSets)
                            {
                                m.RecoModel = RecoComputation.GetNormalDeload(m.RecoModel);
                            }
                            else
                            {
                                m.RecoModel = RecoComputation.GetRestPauseDeload(m.RecoModel);
                            }
                            m.RecoModel.IsLightSession = true;
                            m.RecoModel.IsMaxChallenge = false;
                        }
                        // Only a deload flagged by the web API and not yet applied is offered; a
                        // light session skips it. OneRMPercentage is shown as a percent with two
                        // decimals, so 0.035 gives "3.50%".
                        if (m.RecoModel.IsDeload && !m.RecoModel.IsLightSession)
                        {
                            string percentage = string.Format("{0:0.00}%", m.RecoModel.OneRMPercentage * 100m);
                            ConfirmConfig deloadConfig = new ConfirmConfig();
                            deloadConfig.Title = "Deload?";
                            deloadConfig.Message = "Your 1RM has gone down " + percentage + " last time you did " + m.Label.ToLower() + ". Deload to recover?";
                            deloadConfig.OkText = "Deload";
                            deloadConfig.CancelText = AppResources.Cancel;
                            // Accepting stores the choice, so later passes apply it without
                            // asking. Declining clears IsDeload and saves the recommendation again
                            // without it.
                            if (await UserDialogs.Instance.ConfirmAsync(deloadConfig))
                            {
                                LocalDBManager.Instance.SetDBReco(deloadKey, "deload");
                                if (m.RecoModel.IsNormalSets)
                                {
                                    m.RecoModel = RecoComputation.GetNormalDeload(m.RecoModel);
                                }
                                else
                                {
                                    m.RecoModel = RecoComputation.GetRestPauseDeload(m.RecoModel);
                                }
                            }
                            else
                            {
                                m.RecoModel.IsDeload = false;
                                RecoContext.SaveContexts(recoKey, m.RecoModel);
                            }
                        }
                        // Read after the deload helpers have replaced m.RecoModel, and before the
                        // rows copy the value into each row.
                        m.IsNormalSets = m.RecoModel.IsNormalSets;
                        string headerTitle = "";
                        string headerImage = "";
                        // An accepted challenge, stored as "max", raises reps and pause reps by
                        // 10% rounded up on every pass; for example, 8 reps become Ceiling(8.8) =
                        // 9. Clearing IsMaxChallenge keeps the challenge from being offered again.
                        if (LocalDBManager.Instance.GetDBReco(challengeRecoKey) != null && LocalDBManager.Instance.GetDBReco(challengeRecoKey).Value == "max")
                        {
                            m.RecoModel.Reps = (int)Math.Ceiling(m.RecoModel.Reps + m.RecoModel.Reps * 0.1m);
                            m.RecoModel.NbRepsPauses = (int)Math.Ceiling(m.RecoModel.NbRepsPauses + m.RecoModel.NbRepsPauses * 0.1m);
                            m.RecoModel.IsMaxChallenge = false;
                        }
                        try
                        {
                            // The setting "{workout id}Challenge{body part id}" holding the body
                            // part id shows that a challenge was already accepted for this body
                            // part in this workout, so no new one is offered. With no current
                            // workout template this throws and is ignored.
                            string challengeSettingKey = string.Format("{0}Challenge{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, m.BodyPartId);
                            if (LocalDBManager.Instance.GetDBSetting(challengeSettingKey) != null && LocalDBManager.Instance.GetDBSetting(challengeSettingKey).Value == string.Format("{0}", m.BodyPartId))
                            {
                                m.RecoModel.IsMaxChallenge = false;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        // On acceptance the reps rise as for a stored challenge, the body part is
                        // marked as above and an analytics event is logged. If the template lookup
                        // throws, only the marking is skipped. Declining clears the challenge,
                        // saves the recommendation, blanks the stored challenge and sets
                        // timer_autoset to "true" only if that setting is missing.
                        if (m.RecoModel.IsMaxChallenge)
                        {
                            ConfirmConfig challengeConfig = new ConfirmConfig() { Title = "Challenge time!", Message = "Are you ready to set a new record on your " + m.Label + "?", OkText = AppResources.GiveMeAChallenge, CancelText = AppResources.Cancel };
                            if (await UserDialogs.Instance.ConfirmAsync(challengeConfig))
                            {
                                LocalDBManager.Instance.SetDBReco(challengeRecoKey, "max");
                                try
                                {
                                    m.RecoModel.Reps = (int)Math.Ceiling(m.RecoModel.Reps + m.RecoModel.Reps * 0.1m);
                                    m.RecoModel.NbRepsPauses = (int)Math.Ceiling(m.RecoModel.NbRepsPauses + m.RecoModel.NbRepsPauses * 0.1m);
                                    LocalDBManager.Instance.SetDBSetting(string.Format("{0}Challenge{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, m.BodyPartId), string.Format("{0}", m.BodyPartId));
                                }
                                catch (Exception)
                                {
                                }
                                _firebase.LogEvent("challenge_time", "Yes");
                            }
                            else
                            {
                                m.RecoModel.IsMaxChallenge = false;
                                RecoContext.SaveContexts(recoKey, m.RecoModel);
                                LocalDBManager.Instance.SetDBReco(challengeRecoKey, "");
                                if (LocalDBManager.Instance.GetDBSetting("timer_autoset") == null)
                                {
                                    LocalDBManager.Instance.SetDBSetting("timer_autoset", "true");
                                }
                            }
                        }
                        // Between 5 and 9 days, one more set is offered. It is added to Series
                        // when there are no pauses and to NbPauses otherwise, so it joins the kind
                        // of row the recommendation builds. Body part id 1 uses the exercise label
                        // instead of a body part name.
                        if (sessionDays >= 5 && sessionDays <= 9)
                        {
                            string bodyPartName = m.BodyPartId == 1L ? "" : AppThemeConstants.GetBodyPartName(m.BodyPartId);
                            ConfirmConfig extraSetConfig = new ConfirmConfig();
                            extraSetConfig.Message = string.Format("{0} {1} {2} {3} {4}", AppResources.TheLastTimeYouDid, !string.IsNullOrEmpty(bodyPartName) ? bodyPartName : m.Label, AppResources.was, sessionDays, AppResources.DaysAgoYouShouldBeFullyRecoveredDoExtraSet);
                            extraSetConfig.OkText = "+1 set";
                            extraSetConfig.CancelText = AppResources.Cancel;
                            if (await UserDialogs.Instance.ConfirmAsync(extraSetConfig))
                            {
                                if (m.RecoModel.NbPauses == 0)
                                {
                                    m.RecoModel.Series += 1;
                                }
                                else
                                {
                                    m.RecoModel.NbPauses += 1;
                                }
                            }
                        }
                        // Registers the final recommendation by exercise id, replacing any earlier
                        // one for that id.
                        if (CurrentLog.Instance.ExerciseLog == null)
                        {
                            CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
                        }
                        CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);
                        if (CurrentLog.Instance.RecommendationsByExercise.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id))
                        {
                            CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id] = m.RecoModel;
                        }
                        else
                        {
                            CurrentLog.Instance.RecommendationsByExercise.Add(CurrentLog.Instance.ExerciseLog.Exercice.Id, m.RecoModel);
                        }
                        // Header text and image go only on the first row. A light session sets its
                        // header first, and a deload overrides it and records RecoDeload "true". A
                        // challenge, whether accepted just now or stored earlier under
                        // challengeRecoKey, gives the challenge header. Otherwise the
                        // light-session header stays.
                        if (sessionDays > 9)
                        {
                            headerTitle = "This a light session";
                            headerImage = "orange.png";
                        }
                        else
                        {
                            headerImage = "";
                        }
                        if (m.RecoModel.IsDeload)
                        {
                            LocalDBManager.Instance.SetDBSetting("RecoDeload", "true");
                            headerTitle = AppResources.AttentionTodayIsADeload;
                            headerImage = "orange.png";
                        }
                        else if (m.RecoModel.IsMaxChallenge)
                        {
                            LocalDBManager.Instance.SetDBSetting("RecoDeload", "false");
                            headerTitle = "Today is a challenge";
                            headerImage = "done2.png";
                        }
                        else
                        {
                            LocalDBManager.Instance.SetDBSetting("RecoDeload", "false");
                            if (LocalDBManager.Instance.GetDBReco(challengeRecoKey) != null && LocalDBManager.Instance.GetDBReco(challengeRecoKey).Value == "max")
                            {
                                headerTitle = "Today is a challenge";
                                headerImage = "done2.png";
                            }
                        }
                        // Rows present here were not built by this pass. Kept rows that were put
                        // back stay, are snapped to, and nothing new is built. Rows that appeared
                        // while this method awaited, with none kept by this call, are cleared
                        // instead.
                        if (((Collection<WorkoutLogSerieModel>)m).Count > 0)
                        {
                            if (keptSets != null)
                            {
                                this.ScrollToSnap(keptSets.ToList(), m);
                                return;
                            }
                            ((Collection<WorkoutLogSerieModel>)m).Clear();
                            return;
                        }

                        // Rows are built in display order: warm-ups, then work sets, then pause
                        // sets. SetNo is numbered provisionally here and rewritten with the total
                        // at the end.
                        List<WorkoutLogSerieModelRef> setList = new List<WorkoutLogSerieModelRef>();
                        if (m.IsUnilateral)
                        {
                            m.IsFirstSide = true;
                        }
                        // Without increments the step is 1 kg. atLeastOneIncrement replaces any
                        // weight under 1 kg with the increment passed through
                        // RoundToNearestIncrement with the minimum and maximum. For example, a 0.5
                        // kg warm-up with 2.5 kg increments gets a weight derived from 2.5 kg.
                        decimal increment = m.RecoModel.Increments == null ? 1m : m.RecoModel.Increments.Kg;
                        decimal? minimumKg = m.RecoModel.Min?.Kg;
                        decimal? maximumKg = m.RecoModel.Max?.Kg;
                        Func<MultiUnityWeight, MultiUnityWeight> atLeastOneIncrement = weight => weight.Kg < 1m
                            ? new MultiUnityWeight(RecoComputation.RoundToNearestIncrement(increment, increment, minimumKg, maximumKg), "kg", true)
                            : weight;

                        // Only the first warm-up carries the header, the work timer for a timed
                        // exercise and the opening title; the last one is marked IsLastWarmupSet.
                        if (m.RecoModel.WarmUpsList.Count > 0)
                        {
                            for (int index = 0; index < m.RecoModel.WarmUpsList.Count; index++)
                            {
                                WorkoutLogSerieModelRef warmUp = new WorkoutLogSerieModelRef();
                                warmUp.Id = m.Id;
                                warmUp.Weight = atLeastOneIncrement(m.RecoModel.WarmUpsList[index].WarmUpWeightSet);
                                warmUp.IsWarmups = true;
                                warmUp.Reps = m.RecoModel.WarmUpsList[index].WarmUpReps;
                                warmUp.SetNo = string.Format("SET {0}", setList.Count + 1);
                                warmUp.IsLastWarmupSet = index == m.RecoModel.WarmUpsList.Count - 1;
                                warmUp.IsHeaderCell = index == 0;
                                warmUp.ShowWorkTimer = index == 0 && m.IsTimeBased;
                                warmUp.HeaderImage = headerImage;
                                warmUp.HeaderTitle = headerTitle;
                                warmUp.ExerciseName = m.Label;
                                warmUp.Increments = m.RecoModel.Increments;
                                warmUp.SetTitle = index == 0 ? "Let's warm up:" : "";
                                warmUp.IsTimeBased = m.IsTimeBased;
                                warmUp.IsUnilateral = m.IsUnilateral;
                                warmUp.IsBodyweight = m.IsBodyweight;
                                warmUp.IsNormalset = m.IsNormalSets;
                                setList.Add(warmUp);
                            }
                            // Checked right after the warm-ups, so it applies only with two or
                            // more warm-ups; the first row's title is rewritten later anyway.
                            if (setList.Count > 1)
                            {
                                setList.Last().SetTitle = "Last warm-up set:";
                            }
                        }

                        // hasWorkSets tells the pause loop whether it must supply the first work
                        // set. It stays false when Series is 0, as in a rest-pause pyramid.
                        bool hasWorkSets = false;
                        for (int index = 0; index < m.RecoModel.Series; index++)
                        {
                            hasWorkSets = true;
                            WorkoutLogSerieModelRef workSet = new WorkoutLogSerieModelRef();
                            workSet.Id = m.Id;
                            workSet.Weight = atLeastOneIncrement(m.RecoModel.Weight);
                            workSet.IsWarmups = false;
                            workSet.Reps = m.RecoModel.Reps;
                            workSet.SetNo = string.Format("SET {0}", setList.Count + 1);
                            workSet.ExerciseName = m.Label;
                            workSet.IsFirstWorkSet = index == 0;
                            workSet.Increments = m.RecoModel.Increments;
                            workSet.SetTitle = index == 0 ? "1st work set—you got this:" : "All right! Now let's try:";
                            workSet.IsTimeBased = m.IsTimeBased;
                            workSet.IsUnilateral = m.IsUnilateral;
                            workSet.IsBodyweight = m.IsBodyweight;
                            workSet.IsNormalset = m.IsNormalSets;
                            // The first work set is compared with the last session. Both weights
                            // are rebuilt from the user's unit into kg, so ComputeOneRM always
                            // gets kilograms. Progress is the change as a share of the new 1RM:
                            // last 100 and new 105 give 5 × 100 / 105 = 4.76, shown as "+4.76%". A
                            // new 1RM of zero keeps the plain title.
                            if (index == 0 && m.RecoModel.FirstWorkSetWeight != null)
                            {
                                bool isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                                string lastWeight = string.Format("{0} {1}", Math.Round(isKg ? m.RecoModel.FirstWorkSetWeight.Kg : m.RecoModel.FirstWorkSetWeight.Lb, 2), isKg ? "kg" : "lbs");
                                if (m.RecoModel.IsBodyweight)
                                {
                                    lastWeight = "body";
                                }
                                decimal lastOneRM = ComputeOneRM(new MultiUnityWeight(isKg ? m.RecoModel.FirstWorkSetWeight.Kg : m.RecoModel.FirstWorkSetWeight.Lb, isKg ? "kg" : "lb", true).Kg, m.RecoModel.FirstWorkSetReps);
                                decimal newOneRM = ComputeOneRM(new MultiUnityWeight(isKg ? m.RecoModel.Weight.Kg : m.RecoModel.Weight.Lb, isKg ? "kg" : "lb", true).Kg, workSet.Reps);
                                if (newOneRM != 0m)
                                {
                                    decimal progress = (newOneRM - lastOneRM) * 100m / newOneRM;
                                    workSet.SetTitle = string.Format("Last time: {0} x {1}—for {2}{3:0.00}%, do:", m.RecoModel.FirstWorkSetReps, lastWeight, progress >= 0m ? "+" : "", progress);
                                }
                            }
                            // Pyramid sets after the first add reps and lose 10% per step from the
                            // recommended weight, not from the previous row. With 8 reps and 100
                            // kg, the second set gets 8 + 2 = 10 reps and 90 kg, and the third
                            // gets 10 + 3 = 13 reps and 80 kg, each weight then rounded to the
                            // increment.
                            if (index > 0 && m.RecoModel.IsPyramid)
                            {
                                workSet.Reps = setList.Last().Reps + index + 1;
                                decimal pyramidWeight = RecoComputation.RoundToNearestIncrement(workSet.Weight.Kg - workSet.Weight.Kg * (index * 0.1m), increment, minimumKg, maximumKg);
                                workSet.Weight = new MultiUnityWeight(pyramidWeight, "kg", true);
                            }
                            // With no warm-ups, the first work set becomes the header cell.
                            if (setList.Count == 0)
                            {
                                workSet.IsHeaderCell = true;
                                workSet.ShowWorkTimer = m.IsTimeBased;
                                workSet.HeaderImage = headerImage;
                                workSet.HeaderTitle = headerTitle;
                            }
                            setList.Add(workSet);
                        }

                        // Pause rows use the recommended weight and NbRepsPauses reps.
                        for (int index = 0; index < m.RecoModel.NbPauses; index++)
                        {
                            WorkoutLogSerieModelRef pauseSet = new WorkoutLogSerieModelRef();
                            pauseSet.Id = m.Id;
                            pauseSet.Weight = atLeastOneIncrement(m.RecoModel.Weight);
                            pauseSet.IsWarmups = false;
                            pauseSet.Reps = m.RecoModel.NbRepsPauses;
                            pauseSet.SetNo = string.Format("SET {0}", setList.Count + 1);
                            pauseSet.ExerciseName = m.Label;
                            pauseSet.Increments = m.RecoModel.Increments;
                            pauseSet.SetTitle = "All right! Now let's try:";
                            pauseSet.IsTimeBased = m.IsTimeBased;
                            pauseSet.IsUnilateral = m.IsUnilateral;
                            pauseSet.IsBodyweight = m.IsBodyweight;
                            pauseSet.IsNormalset = m.IsNormalSets;
                            // When Series is 0, the first pause row stands in as the first work
                            // set and takes its title.
                            if (!hasWorkSets && index == 0)
                            {
                                pauseSet.IsFirstWorkSet = true;
                                pauseSet.SetTitle = "1st work set—you got this:";
                            }
                            // This title gives the time since the last log in whole local days: 0
                            // gives "Today", 1 gives "1 day ago", 3 gives "3 days ago". When the
                            // new 1RM is not zero, it is replaced by the same progress title as a
                            // work set gets.
                            if (!hasWorkSets && index == 0 && m.RecoModel.FirstWorkSetWeight != null)
                            {
                                bool isKg = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                                string lastWeight = string.Format("{0} {1}", Math.Round(isKg ? m.RecoModel.FirstWorkSetWeight.Kg : m.RecoModel.FirstWorkSetWeight.Lb, 2), isKg ? "kg" : "lbs");
                                int daysSinceLastLog = 0;
                                if (m.RecoModel.LastLogDate.HasValue)
                                {
                                    daysSinceLastLog = (DateTime.Now - m.RecoModel.LastLogDate.Value.ToLocalTime()).Days;
                                }
                                string lastLogText = daysSinceLastLog == 0
                                    ? "Today"
                                    : daysSinceLastLog == 1 ? "1 day ago" : string.Format("{0} days ago", daysSinceLastLog);
                                if (m.RecoModel.IsBodyweight)
                                {
                                    lastWeight = "body";
                                }
                                pauseSet.SetTitle = string.Format("{0}: {1} x {2}—let's try:", lastLogText, m.RecoModel.FirstWorkSetReps, lastWeight);
                                decimal lastOneRM = ComputeOneRM(new MultiUnityWeight(isKg ? m.RecoModel.FirstWorkSetWeight.Kg : m.RecoModel.FirstWorkSetWeight.Lb, isKg ? "kg" : "lb", true).Kg, m.RecoModel.FirstWorkSetReps);
                                decimal newOneRM = ComputeOneRM(new MultiUnityWeight(isKg ? m.RecoModel.Weight.Kg : m.RecoModel.Weight.Lb, isKg ? "kg" : "lb", true).Kg, pauseSet.Reps);
                                if (newOneRM != 0m)
                                {
                                    decimal progress = (newOneRM - lastOneRM) * 100m / newOneRM;
                                    pauseSet.SetTitle = string.Format("Last time: {0} x {1}—for {2}{3:0.00}%, do:", m.RecoModel.FirstWorkSetReps, lastWeight, progress >= 0m ? "+" : "", progress);
                                }
                            }
                            // Same pyramid steps as for work sets. In a rest-pause pyramid every
                            // row comes from this loop, so the first pause row keeps the
                            // recommended reps and weight.
                            if (index > 0 && m.RecoModel.IsPyramid)
                            {
                                pauseSet.Reps = setList.Last().Reps + index + 1;
                                decimal pyramidWeight = RecoComputation.RoundToNearestIncrement(pauseSet.Weight.Kg - pauseSet.Weight.Kg * (index * 0.1m), increment, minimumKg, maximumKg);
                                pauseSet.Weight = new MultiUnityWeight(pyramidWeight, "kg", true);
                            }
                            if (setList.Count == 0)
                            {
                                pauseSet.IsHeaderCell = true;
                                pauseSet.ShowWorkTimer = m.IsTimeBased;
                                pauseSet.HeaderImage = headerImage;
                                pauseSet.HeaderTitle = headerTitle;
                            }
                            setList.Add(pauseSet);
                        }

                        // Counts every row that is not a warm-up, work and pause rows alike; 2
                        // warm-ups, 1 set and 3 pauses give 6 − 2 = 4.
                        int workSetCount = setList.Count - m.RecoModel.WarmUpsList.Count;
                        // With more than two such rows, the last one becomes a back-off set,
                        // unless the exercise is bodyweight, a pyramid, or has no back-off weight.
                        // Its reps grow by Ceiling(reps × 1.1), so 5 reps become 5 + 6 = 11. The
                        // row before it is marked as leading into the back-off set.
                        if (workSetCount > 2 && !m.IsBodyweight && m.RecoModel.BackOffSetWeight != null && !m.RecoModel.IsPyramid)
                        {
                            WorkoutLogSerieModelRef lastSet = setList.Last();
                            lastSet.Reps = (int)(lastSet.Reps + Math.Ceiling(lastSet.Reps * 1.1));
                            lastSet.IsBackOffSet = true;
                            lastSet.Weight = atLeastOneIncrement(m.RecoModel.BackOffSetWeight);
                            setList[setList.Count - 2].IsNextBackOffSet = true;
                        }
                        // Closing titles: with four or more rows the last two are relabelled, and
                        // with three only the last one is.
                        if (workSetCount > 3)
                        {
                            setList[setList.Count - 2].SetTitle = "Almost done—keep it up!";
                            setList.Last().SetTitle = "Last set—you can do this!";
                        }
                        else if (workSetCount > 2)
                        {
                            setList.Last().SetTitle = "Last set—you can do this!";
                        }
                        // A first warm-up row takes a summary of counts; 2 warm-ups and 4 other
                        // rows give "2 warm-ups, 4 work sets—let's warm up:", and a single warm-up
                        // uses the singular.
                        if (setList.First().IsWarmups)
                        {
                            int warmUpCount = setList.Count(l => l.IsWarmups);
                            string warmUpLabel = warmUpCount < 2 ? "warm-up" : "warm-ups";
                            setList.First().SetTitle = string.Format("{0} {1}, {2} work sets—let's warm up:", warmUpCount, warmUpLabel, setList.Count(l => !l.IsWarmups));
                        }
                        if (!setList.Any(x => x.IsNext) && setList.Count > 0)
                        {
                            setList.First().IsNext = true;
                        }
                        // The last row is flagged as the end of the exercise and, on the first
                        // side of a unilateral exercise, as the end of side one.
                        if (setList.Count > 0)
                        {
                            setList.Last().IsLastSet = true;
                            if (m.IsFirstSide)
                            {
                                setList.Last().IsFirstSide = true;
                            }
                        }
                        // Final numbering with the total, so the third of seven rows reads "SET
                        // 3/7".
                        for (int index = 0; index < setList.Count; index++)
                        {
                            setList[index].SetNo = string.Format("SET {0}/{1}", index + 1, setList.Count);
                        }
                        foreach (WorkoutLogSerieModelRef set in setList)
                        {
                            ((Collection<WorkoutLogSerieModel>)m).Add(set);
                        }
                        // Toggled rather than set, so its value changes on every build whatever it
                        // was before.
                        ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                        // The cache gets a new collection over the same row objects. A change to a
                        // row shows in both, but adding or removing rows in one does not touch the
                        // other.
                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                        {
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[m.Id] = new ObservableCollection<WorkoutLogSerieModelRef>(setList);
                        }
                        else
                        {
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Add(m.Id, new ObservableCollection<WorkoutLogSerieModelRef>(setList));
                        }
                        if (m.RecoModel.IsDeload)
                        {
                            LocalDBManager.Instance.SetDBSetting("RecoDeload", "true");
                        }
                        else
                        {
                            LocalDBManager.Instance.SetDBSetting("RecoDeload", "false");
                        }
                        // Snapping is queued on the main thread and not awaited.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            if (setList.Count > 0)
                            {
                                this.ScrollToSnap(setList, m);
                            }
                        });
                        // The side-one alert is shown once per model here, because IsPopup stays
                        // true afterwards; the kept-rows path above does not check IsPopup.
                        if (m.IsFirstSide && !m.IsPopup)
                        {
                            AlertConfig sideAlert = new AlertConfig() { Title = "Side 1", Message = "Do all sets for side 1.", OkText = "Side 1" };
                            await Task.Factory.StartNew(() =>
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    UserDialogs.Instance.Alert(sideAlert);
                                });
                            });
                            m.IsPopup = true;
                        }
                        // The welcome message shows at most once per run, guarded by
                        // App.IsWelcomePopup4. It comes back on later runs until the OK button is
                        // chosen, because OnAction stores the choice in Config.ShowWelcomePopUp4
                        // and the cancel button leaves it false.
                        if (!Config.ShowWelcomePopUp4)
                        {
                            if (App.IsWelcomePopup4)
                            {
                                return;
                            }
                            App.IsWelcomePopup4 = true;
                            ConfirmConfig welcomePopUp = new ConfirmConfig()
                            {
                                Message = AppResources.ShowWelcomePopUp4Message,
                                Title = AppResources.ShowWelcomePopUp4Title,
                                OkText = AppResources.GotIt,
                                CancelText = AppResources.RemindMe,
                                OnAction = ok =>
                                {
                                    Config.ShowWelcomePopUp4 = ok;
                                }
                            };
                            await Task.Delay(100);
                            UserDialogs.Instance.Confirm(welcomePopUp);
                        }
                    }
                }
                // On iOS, a begin and end refresh of the list view is queued on the main thread
                // after any pass that does not return early, including for exercises that are not
                // the next one.
                if (Xamarin.Forms.Device.RuntimePlatform.Equals("iOS"))
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ExerciseListView.BeginRefresh();
                        this.ExerciseListView.EndRefresh();
                    });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
