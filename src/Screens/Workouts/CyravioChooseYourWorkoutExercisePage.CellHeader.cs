/*
 * Handles a tap on an exercise's header cell in the workout list by collapsing or loading that
 * exercise's set rows. A second tap on an exercise that is already expanded empties its rows.
 * Otherwise the exercise is marked as next, and its rows come from one of several paths. A
 * finished exercise is rebuilt from the sets of its last logged session. An exercise with a
 * recommendation model goes to FetchReco, a new one to RunExercise, and one done before gets a day
 * count, possibly via a light-session prompt, that is passed to FetchReco. State is shared through
 * CurrentLog.Instance.WorkoutLogSeriesByExerciseRef, keyed by exercise Id, and through
 * App.WorkoutId, App.BodypartId and App.Days, which carry an accepted light session over to later
 * taps.
 */
using SolmeVel.Layout;
using SolmeVelWebApiSharedModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Acr.UserDialogs;
using Xamarin;
using Plugin.Toast;
using SolmeVel.Helpers;
using Plugin.Settings;
using Plugin.LatestVersion;
using SolmeVel.Resx;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The outer catch swallows every exception, so a failing tap keeps whatever changes it
        /// made before the failure. Being async void, the handler cannot be awaited by the caller.
        /// </summary>
        async void CellHeaderTapped(object sender, EventArgs e)
        {
            try
            {
                // Reset on every tap; in this handler only the cancel branch of the light-session
                // prompt sets it to true, so it reflects the answer given during the most recent
                // tap.
                _isAskedforLightSession = false;
                // Checked before the tapped model is touched, so an offline tap changes nothing in
                // the list.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
                    return;
                }
                if (contextMenuStack != null)
                {
                    HideContextButton();
                }
                var itemsEx = exerciseItems.Where(x => x.IsNextExercise).FirstOrDefault();

                // The tapped view's BindingContext is the exercise group; a group with Id 0 is
                // ignored before any stored recommendation is cleared.
                ExerciseWorkSetsModel m = (ExerciseWorkSetsModel)((BindableObject)sender).BindingContext;
                if (m.Id == 0)
                    return;

                //added on 191120 to remove reco if that exercise had any reco
                try
                {
                    // Clears the stored challenge reps for this exercise under the current set
                    // style; if the SetStyle setting is absent, reading Value throws and the empty
                    // catch skips the clear.
                    string style = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                    LocalDBManager.Instance.SetDBReco("RReps" + m.Id + style + "challenge", "");
                }
                catch (Exception)
                {
                }

                // Toggle: an exercise that is already next and has rows is collapsed by emptying
                // it and clearing the flag; one that is next but empty falls through and loads
                // again.
                if (m.IsNextExercise)
                {
                    if (m.Count > 0)
                    {
                        m.Clear();
                        m.IsNextExercise = false;
                        return;
                    }
                }
                // Set before any loading, so the flag stays on even when a branch below returns
                // early, for example offline or with no history.
                m.IsNextExercise = true;

                if (m.IsFinished)
                {
                    //finished excercise
                    try
                    {
                        if (!CrossConnectivity.Current.IsConnected)
                        {
                            await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
                            return;
                        }
                        var setList = new List<WorkoutLogSerieModelRef>();
                        // Only the newest history entry is used, taking its first exercise's sets
                        // sorted by LogDate; an empty history adds no rows and leaves the exercise
                        // expanded and empty, and a missing exercise or set list throws into the
                        // catch below.
                        List<HistoryModel> his = await SolmeVelRestClient.Instance.GetLastExerciseHistory(m.Id);
                        if (his.Count > 0)
                        {

                            var prevWorkout = his.First().Exercises[0].Sets.OrderBy(x => x.LogDate).ToList();
                            List<WorkoutLogSerieModel> prevWarmPs = prevWorkout.Where(l => l.IsWarmups == true).ToList();
                            for (int i = 0; i < prevWarmPs.Count; i++)
                            {
                                // Warm-up rows come first; the first becomes the header cell with
                                // the opening title, and IsLastWarmupSet marks the final warm-up.
                                // SetNo here is provisional and is rewritten once the total is
                                // known.
                                setList.Add(
                                new WorkoutLogSerieModelRef
                                {
                                    Weight = prevWarmPs[i].Weight,
                                    IsWarmups = prevWarmPs[i].IsWarmups,
                                    Reps = prevWarmPs[i].Reps,
                                    SetNo = "SET " + (setList.Count + 1),
                                    IsLastWarmupSet = i == (prevWarmPs.ToList().Where(l => l.IsWarmups == true).ToList().Count - 1) ? true : false,
                                    IsHeaderCell = i == 0 ? true : false,
                                    HeaderImage = "",
                                    HeaderTitle = "",
                                    ExerciseName = m.Label,
                                    SetTitle = i == 0 ? "Let's warm up:" : "",
                                    IsFinished = true,
                                    IsExerciseFinished = true,
                                    Id = prevWorkout[i].Id,
                                    IsTimeBased = m.IsTimeBased,
                                    IsBodyweight = m.IsBodyweight,
                                    IsNormalset = m.IsNormalSets,
                                });
                            }
                            // The list holds only warm-ups at this point, so this retitles the
                            // last one only when there are at least two; a single warm-up is left
                            // for the summary title set below.
                            if (setList.Count > 1)
                                setList.Last().SetTitle = "Last warm-up set:";

                            List<WorkoutLogSerieModel> prevNormalSeries = prevWorkout.Where(l => l.IsWarmups == false).ToList();
                            for (int i = 0; i < prevNormalSeries.Count; i++)
                            {
                                // Work-set rows: the first gets the first-set title and the rest a
                                // generic one, which the end-of-exercise titles below may replace.
                                var newitem = new WorkoutLogSerieModelRef
                                {
                                    Weight = prevNormalSeries[i].Weight,
                                    IsWarmups = prevNormalSeries[i].IsWarmups,
                                    Reps = prevNormalSeries[i].Reps,
                                    SetNo = "SET " + (setList.Count + 1),
                                    IsFirstWorkSet = i == 0 ? true : false,
                                    ExerciseName = m.Label,
                                    SetTitle = i == 0 ? "1st work set—you got this:" : "All right! Now let's try:",
                                    IsFinished = true,
                                    IsExerciseFinished = true,
                                    Id = prevNormalSeries[i].Id,
                                    IsTimeBased = m.IsTimeBased,
                                    IsBodyweight = m.IsBodyweight,
                                    IsNormalset = m.IsNormalSets,
                                };
                                // With no warm-ups, the first work set becomes the header cell
                                // instead.
                                if (setList.Count == 0)
                                {
                                    newitem.IsHeaderCell = true;
                                    newitem.HeaderImage = "";
                                    newitem.HeaderTitle = "";
                                }
                                setList.Add(newitem);
                            }

                            // The difference is the number of work sets. For example, 2 warm-ups
                            // and 4 work sets give 6 - 2 = 4 > 3, so row 5 becomes 'Almost done'
                            // and row 6 'Last set'. With exactly 3 work sets only the last row is
                            // retitled, and with 1 or 2 the titles stay as built.
                            if (setList.Count - prevWorkout.Where(l => l.IsWarmups == true).ToList().Count > 3)
                            {
                                setList[setList.Count - 2].SetTitle = "Almost done—keep it up!";
                                setList.Last().SetTitle = "Last set—you can do this!";
                            }
                            else
                            if (setList.Count - prevWorkout.Where(l => l.IsWarmups == true).ToList().Count > 2)
                                setList.Last().SetTitle = "Last set—you can do this!";

                            // When the list starts with a warm-up, its title becomes a summary, so
                            // 1 warm-up and 3 work sets read '1 warm-up, 3 work sets—let's warm
                            // up:'.
                            if (setList.First().IsWarmups)
                            {
                                string su = prevWarmPs.Count < 2 ? "warm-up" : "warm-ups";
                                setList.First().SetTitle = prevWarmPs.Count + " " + su + ", " + (setList.Where(l => l.IsWarmups == false).ToList().Count) + " work sets—let's warm up:";
                            }
                            if (setList.Count > 0)
                                setList.Last().IsLastSet = true;

                            // Renumbers every row as position over total, for example 'SET 2/6',
                            // replacing the provisional numbers.
                            for (int i = 0; i < setList.Count; i++)
                            {
                                setList[i].SetNo = String.Format("SET {0}/{1}", (i + 1), setList.Count);
                            }

                            foreach (var item in setList)
                            {
                                m.Add(item);
                            }
                            // Flipping the flag instead of assigning a fixed value means it
                            // changes on every call, so anything watching it sees a change each
                            // time rows are added.
                            ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;

                            // The same rows are cached per exercise Id, replacing any earlier
                            // entry; the new ObservableCollection copies the list, so m and the
                            // cache are separate collections of the same row objects.
                            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                            {
                                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[m.Id] = new ObservableCollection<WorkoutLogSerieModelRef>(setList);
                            }
                            else
                            {
                                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Add(m.Id, new ObservableCollection<WorkoutLogSerieModelRef>(setList));
                            }
                            ScrollToSnap(setList, m);
                        }
                        // Finished exercises never reach the recommendation path, whether loading
                        // succeeded, found no history or threw.
                        return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }


                //is done before but not finished
                if (m.RecoModel != null)
                {
                    // An exercise that already has a recommendation model skips the server check
                    // below.
                    FetchReco(m);
                    return;
                }
                // Asks the server whether this exercise was logged before and when; a null answer
                // falls through to the plain FetchReco at the end.
                var a = await SolmeVelRestClient.Instance.IsNewExerciseWithSessionInfo(new ExerciceModel { Id = m.Id });
                if (a != null)
                {
                    if (!a.IsNewExercise)
                    {
                        try
                        {
                            var lastLogDate = a.LastLogDate;
                            int? daysCount = null;

                            // Defaults are written only when missing, so later reads of SetStyle
                            // and QuickMode find a value.
                            if (LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
                            {
                                LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
                            }

                            if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                            {
                                LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                            }

                            string bodypart = "";
                            // The body part name is used only in the prompt text; Id 1, or any Id
                            // outside 2–11, leaves it empty, which switches the message to use the
                            // exercise label.
                            switch (m.BodyPartId)
                            {
                                case 1:
                                    break;
                                case 2:
                                    bodypart = "Shoulders";
                                    break;
                                case 3:
                                    bodypart = "Chest";
                                    break;
                                case 4:
                                    bodypart = "Back";
                                    break;
                                case 5:
                                    bodypart = "Biceps";
                                    break;
                                case 6:
                                    bodypart = "Triceps";
                                    break;
                                case 7:
                                    bodypart = "Abs";
                                    break;
                                case 8:
                                    bodypart = "Legs";
                                    break;
                                case 9:
                                    bodypart = "Calves";
                                    break;
                                case 10:
                                    bodypart = "Neck";
                                    break;
                                case 11:
                                    bodypart = "Forearm";
                                    break;
                            }

                            if (lastLogDate != null)
                            {
                                // Whole days since the last log, truncated, so 9.9 days counts as
                                // 9. A gap of 5 to 9 days becomes daysCount without asking, a gap
                                // under 5 leaves it null, and a gap over 9 shows the light-session
                                // prompt.
                                int days = (int)(DateTime.Now - lastLogDate.Value).TotalDays;

                                if (days >= 5 && days <= 9)
                                {
                                    daysCount = days;
                                }
                                else
                                if (days > 9)
                                {
                                    // For example, a chest exercise last logged 12 days ago reads
                                    // 'The last time you trained chest was 12 ' followed by the
                                    // DaysAgoDoALightSessionToRecover resource.
                                    ConfirmConfig cm = new ConfirmConfig
                                    {
                                        Title = "Light session?",
                                        Message = !String.IsNullOrEmpty(bodypart) ? "The last time you trained " + bodypart.ToLower() + " was " + days + " " + AppResources.DaysAgoDoALightSessionToRecover : "The last time you trained " + m.Label + " " + AppResources.was + " " + days + " " + AppResources.DaysAgoDoALightSessionToRecover,
                                        OkText = AppResources.LightSession,
                                        CancelText = AppResources.Cancel,
                                    };


                                    try
                                    {
                                        // Written for both the Normal and RestPause keys of this
                                        // exercise, before the user answers, as the current time
                                        // minus one day; failures are ignored.
                                        LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + m.Id + "Normal", DateTime.Now.AddDays(-1) + "");
                                        LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + m.Id + "RestPause", DateTime.Now.AddDays(-1) + "");
                                    }
                                    catch (Exception)
                                    {
                                    }


                                    // A fresh ExerciseLog holding this exercise is set before the
                                    // dialog, so the accept branch can read its body part from it.
                                    CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
                                    CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);

                                    // Accepting caps the days at 50, so 73 becomes 50.
                                    if (await UserDialogs.Instance.ConfirmAsync(cm))
                                    {
                                        //is ok
                                        if (days > 50)
                                            days = 50;

                                        daysCount = days;

                                        // Records the workout template, body part and days on App,
                                        // so the check further down can reuse this light session
                                        // for later taps on exercises of the same body part in
                                        // this template.
                                        App.WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                                        App.BodypartId = (int)CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId.GetValueOrDefault();
                                        App.Days = days;

                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();

                                        // Cached rows and the RecoModel for this exercise are
                                        // dropped whichever answer is given.
                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                                        {
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                                            m.RecoModel = null;
                                        }

                                    }
                                    else
                                    {
                                        // Declining clears daysCount and sets App.Days to 0, so
                                        // the reuse check below cannot apply to this or later taps
                                        // until a light session is accepted again.
                                        _isAskedforLightSession = true;
                                        daysCount = null;
                                        App.Days = 0;
                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();

                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                                        {
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                                            m.RecoModel = null;
                                        }

                                    }
                                }

                            }

                            try
                            {
                                // Applies an accepted light session: when the stored template and
                                // body part match and the stored days exceed 9, that count
                                // replaces whatever was computed above, even for a gap under 5
                                // days. An exception, such as a null current template, leaves
                                // daysCount unchanged.
                                if (App.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id)
                                    if (App.BodypartId == m.BodyPartId && App.Days > 9)
                                        daysCount = App.Days;

                            }
                            catch (Exception)
                            {
                            }

                            // daysCount is still null here unless the gap was 5 to 9 days, a light
                            // session was accepted, or an earlier one was carried over.
                            await FetchReco(m, daysCount);
                            return;
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // A new exercise skips recommendations and goes straight to RunExercise.
                        if (m.Id != 0)
                            RunExercise(m);

                        return;
                    }
                }

                // Reached only when the server answer was null, because both branches for a
                // non-null answer return.
                await FetchReco(m);


            }
            catch (Exception)
            {
            }
            return;
        }

    }
}
