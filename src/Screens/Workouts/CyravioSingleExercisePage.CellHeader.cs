/*
 * Expands or collapses an exercise's set list when its header cell is tapped, and rebuilds the
 * sets it shows. A second tap on an open header clears its sets. A finished exercise is rebuilt
 * from its last logged history, with titles and numbering set on each set. An unfinished one goes
 * through FetchReco or RunExercise, after a server check that may offer a light session when the
 * exercise has not been trained for more than nine days. The sets are cached in
 * CurrentLog.Instance.WorkoutLogSeriesByExerciseRef, keyed by exercise id, and App.Days and
 * App.BodypartId carry the light-session choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Plugin.Connectivity;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Async void handler, so the UI event returns at the first await and any exception outside
        /// the try blocks is not seen by the caller. Work is split by the tapped model's
        /// IsNextExercise and IsFinished flags.
        /// </summary>
        async void CellHeaderTapped(object sender, EventArgs e)
        {
            // Reset on every tap and set to true only when the user declines the light-session
            // dialog below.
            _isAskedforLightSession = false;
            // With no connection the handler alerts and returns before any model or cached state
            // is touched.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                return;
            }
            // Closes any open context menu before the list changes under it.
            if (contextMenuStack != null)
            {
                HideContextButton();
            }
            // The tapped header's BindingContext is the exercise group, and its sets are added to
            // or cleared from this model.
            var m = (ExerciseWorkSetsModel)((BindableObject)sender).BindingContext;
            try
            {
                // Overwrites the stored "challenge" reps recommendation for this exercise and the
                // current SetStyle. If either lookup throws, the exception is swallowed and the
                // tap goes on.
                var app_type = LocalDBManager.Instance.GetDBSetting("SetStyle").Value; LocalDBManager.Instance.SetDBReco("RReps" + m.Id.ToString() + app_type + "challenge", "");
            }
            catch (Exception ex)
            {

            }
            // A second tap on an open header with sets in it collapses it. An open header that has
            // no sets falls through and loads again.
            if (m.IsNextExercise && m.Count > 0)
            {
                m.Clear();
                m.IsNextExercise = false;
                return;
            }

            m.IsNextExercise = true;
            // A finished exercise shows its last logged sets rather than a new recommendation.
            if (m.IsFinished == true)
            {
                try
                {
                    var setList = new List<WorkoutLogSerieModelRef>();
                    List<HistoryModel> HisItem = null;
                    HisItem = await SolmeVelRestClient.Instance.GetLastExerciseHistory(m.Id);
                    // Only the first history entry and its first exercise are used, with sets
                    // sorted by LogDate. If the history is empty nothing is added, but
                    // IsNextExercise stays true.
                    if (HisItem.Count > 0)
                    {
                        var exe_Item = HisItem.First().Exercises[0].Sets.OrderBy(x => x.LogDate).ToList();
                        var warmupsSets = exe_Item.Where(l => l.IsWarmups == true).ToList();
                        for (int w = 0; w < warmupsSets.Count; w++)
                        {

                            // Each warm-up gets a provisional "SET n" number, and the first one
                            // becomes the header cell. The number is replaced by "SET n/total" at
                            // the end.
                            setList.Add(new WorkoutLogSerieModelRef()
                            {
                                Weight = warmupsSets[w].Weight,
                                IsWarmups = warmupsSets[w].IsWarmups,
                                Reps = warmupsSets[w].Reps,
                                SetNo = string.Format("SET {0}", setList.Count + 1),
                                IsLastWarmupSet = (w == warmupsSets.Where(l => l.IsWarmups == true).ToList().Count - 1 ? true : false),
                                IsHeaderCell = (w == 0 ? true : false),
                                HeaderImage = "",
                                HeaderTitle = "",
                                ExerciseName = m.Label,
                                SetTitle = ((w == 0) ? "Let's warm up:" : ""),
                                IsFinished = true,
                                IsExerciseFinished = true,
                                Id = exe_Item[w].Id,
                                IsTimeBased = m.IsTimeBased,
                                IsBodyweight = m.IsBodyweight,
                                IsNormalset = m.IsNormalSets
                            });
                        }

                        // The last warm-up is retitled only when there are two or more. A single
                        // warm-up keeps "Let's warm up:", which the summary title below overwrites
                        // anyway.
                        if (setList.Count > 1)
                            setList.Last().SetTitle = "Last warm-up set:";

                        var workSets = exe_Item.Where(l => l.IsWarmups == false).ToList();
                        for (int w = 0; w < workSets.Count; w++)
                        {
                            var btn = new WorkoutLogSerieModelRef()
                            {
                                Weight = workSets[w].Weight,
                                IsWarmups = workSets[w].IsWarmups,
                                Reps = workSets[w].Reps,
                                SetNo = string.Format("SET {0}", setList.Count + 1),
                                ExerciseName = m.Label,
                                IsFirstWorkSet = (w == 0 ? true : false),
                                SetTitle = (w == 0 ? "1st work set—you got this:" : "All right! Now let's try:"),
                                IsFinished = true,
                                IsExerciseFinished = true,
                                Id = workSets[w].Id,
                                IsTimeBased = m.IsTimeBased,
                                IsBodyweight = m.IsBodyweight,
                                IsNormalset = m.IsNormalSets
                            };
                            // The first work set becomes the header cell only when no warm-up came
                            // before it.
                            if (setList.Count == 0)
                            {
                                btn.IsHeaderCell = true;
                                btn.HeaderImage = "";
                                btn.HeaderTitle = "";
                            }
                            setList.Add(btn);

                        }
                        // Total minus warm-ups is the number of work sets. For example, 2 warm-ups
                        // and 4 work sets give 6 - 2 = 4 > 3, so the second-to-last and last sets
                        // both get closing titles. With 3 work sets only the last is retitled, and
                        // with 2 or fewer neither is.
                        if (setList.Count - exe_Item.Where(l => l.IsWarmups == true).ToList().Count > 3)
                        {
                            setList[setList.Count - 2].SetTitle = "Almost done—keep it up!";
                            setList.Last().SetTitle = "Last set—you can do this!";
                        }
                        else if (setList.Count - exe_Item.Where(l => l.IsWarmups == true).ToList().Count > 2)
                        {
                            setList.Last().SetTitle = "Last set—you can do this!";
                        }

                        // When the list opens with a warm-up, the first title becomes a summary.
                        // For example, 2 warm-ups and 3 work sets give "2 warm-ups, 3 work
                        // sets—let's warm up:", and a single warm-up uses "warm-up".
                        if (setList.First().IsWarmups)
                        {
                            var warmup_smutiple = (setList.Where(l => l.IsWarmups == true).ToList().Count < 2 ? "warm-up" : "warm-ups");

                            setList.First().SetTitle = string.Format("{0} {1}, {2} work sets—let's warm up:", setList.Where(l => l.IsWarmups == true).ToList().Count, warmup_smutiple, setList.Where(l => l.IsWarmups == false).ToList().Count);

                        }

                        if (setList.Count > 0)
                            setList.Last().IsLastSet = true;

                        for (int x = 0; x < setList.Count; x++)
                        {

                            // Final numbering uses the full count. For example, the second of five
                            // sets reads "SET 2/5".
                            setList[x].SetNo = string.Format("SET {0}/{1}", x + 1, setList.Count);

                        }


                        // The sets are added only after every title and flag is final, so each
                        // cell is bound to finished values.
                        foreach (var item in setList)
                        {
                            m.Add(item);

                        }
                        // The flag is toggled, not assigned, so its value changes after every
                        // rebuild whatever it was before.
                        ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                        // Any cached set list for this exercise is replaced by a new collection
                        // built from setList.
                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                        {
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef[m.Id] = new System.Collections.ObjectModel.ObservableCollection<WorkoutLogSerieModelRef>(setList);
                        }
                        else
                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Add(m.Id, new System.Collections.ObjectModel.ObservableCollection<WorkoutLogSerieModelRef>(setList));

                    }
                }
                catch (Exception ex) { }


            }
            else
            {
                // A model that already holds a recommendation goes straight to FetchReco with no
                // day count and skips the server check.
                if (m.RecoModel != null)
                    FetchReco(m, null);
                else
                {

                    // A null reply leads to FetchReco without days. A new exercise is started with
                    // RunExercise. Any other reply goes through the recency check below.
                    var isnewexe = await SolmeVelRestClient.Instance.IsNewExerciseWithSessionInfo(new ExerciceModel() { Id = m.Id });
                    if (isnewexe != null)
                    {
                        if (!isnewexe.IsNewExercise)
                        {
                            try
                            {
                                var lastLogDate = isnewexe.LastLogDate;
                                int? days = null;

                                // Fills in default settings when they are missing: "RestPause" for
                                // SetStyle and "false" for QuickMode.
                                if (LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
                                    LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
                                if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                                    LocalDBManager.Instance.SetDBSetting("QuickMode", "false");

                                var bodyPart = "";
                                // The body part name is used only in the dialog text. An id with
                                // no case here leaves bodyPart empty, so the message falls back to
                                // the exercise label.
                                if (m.BodyPartId != null)
                                {
                                    switch (m.BodyPartId)
                                    {
                                        case 2:
                                            bodyPart = "Shoulders";
                                            break;
                                        case 3:
                                            bodyPart = "Chest";
                                            break;
                                        case 4:
                                            bodyPart = "Back";
                                            break;
                                        case 5:
                                            bodyPart = "Biceps";
                                            break;
                                        case 6:
                                            bodyPart = "Triceps";
                                            break;
                                        case 7:
                                            bodyPart = "Abs";
                                            break;
                                        case 8:
                                            bodyPart = "Legs";
                                            break;
                                        case 9:
                                            bodyPart = "Calves";
                                            break;
                                        case 10:
                                            bodyPart = "Neck";
                                            break;
                                        case 11:
                                            bodyPart = "Forearm";
                                            break;
                                    }
                                }
                                // Created only when missing. The exercise is always set to the
                                // tapped one, so the dialog text can read Exercice.Label.
                                if (CurrentLog.Instance.ExerciseLog == null)
                                {
                                    CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
                                }
                                CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);
                                if (lastLogDate != null)
                                {
                                    // The cast truncates, so 9.8 days counts as 9. Gaps of 5 to 9
                                    // days pass the day count to FetchReco without asking. Gaps
                                    // under 5 days leave days null.
                                    var dayCount = (int)(DateTime.Now - lastLogDate.Value).TotalDays;
                                    if (dayCount >= 5 && dayCount <= 9)
                                    {
                                        days = dayCount;
                                    }

                                    if (dayCount > 9)
                                    {
                                        // The message names the body part when one is known, and
                                        // otherwise the exercise label set just above.
                                        var options = new ConfirmConfig()
                                        {
                                            Title = "Light session?",
                                            Message = (!string.IsNullOrEmpty(bodyPart) ? string.Format("The last time you trained {0} was {1} {2}", bodyPart.ToLower(), dayCount, AppResources.DaysAgoDoALightSessionToRecover) : string.Format("{0} {1} {2} {3} {4}", "The last time you trained", CurrentLog.Instance.ExerciseLog.Exercice.Label, AppResources.was, dayCount, AppResources.DaysAgoDoALightSessionToRecover)),
                                            OkText = AppResources.LightSession,
                                            CancelText = AppResources.Cancel
                                        };
                                        try
                                        {
                                            // Both generated-time entries are dated one day back,
                                            // for the Normal and the RestPause keys. They are
                                            // keyed by
                                            // CurrentLog.Instance.WorkoutTemplateCurrentExercise,
                                            // not by the tapped model.
                                            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
                                            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                        // Accepting the dialog makes FetchReco plan a light
                                        // session from the day count. Declining leaves days null.
                                        if (await UserDialogs.Instance.ConfirmAsync(options))
                                        {
                                            // The day count is capped, so a 73-day gap is stored
                                            // and passed on as 50.
                                            if (dayCount > 50)
                                                dayCount = 50;
                                            
                                            days = dayCount;
                                            // A null BodyPartId is stored as the type's default
                                            // value.
                                            App.BodypartId = (int)CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId.GetValueOrDefault();
                                            App.Days = dayCount;

                                            // The cache dictionary is created when it is null, so
                                            // the lookup below does not fail on a fresh log.
                                            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                                                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, System.Collections.ObjectModel.ObservableCollection<WorkoutLogSerieModelRef>>();

                                            // Dropping the cached sets and RecoModel for this
                                            // exercise makes FetchReco build new ones from the
                                            // light-session days.
                                            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                                            {
                                                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                                                m.RecoModel = null;
                                            }
                                        }
                                        else
                                        {
                                            // Declining clears App.Days to 0 and also drops any
                                            // cached sets and RecoModel, so a normal
                                            // recommendation is fetched.
                                            _isAskedforLightSession = true;
                                            days = null;
                                            App.Days = 0;
                                            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                                            {
                                                CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                                                m.RecoModel = null;
                                            }
                                        }
                                    }
                                }

                                // days is null for gaps under 5 days or a declined dialog, the
                                // actual count for 5 to 9 days, and the capped count when the user
                                // accepts. Exceptions from this whole branch are swallowed.
                                await FetchReco(m, days);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else
                        {

                            // A new exercise has no history to build a recommendation from, so it
                            // is started directly.
                            RunExercise(m);
                        }
                    }
                    else
                    {
                        // With no session info from the server, a recommendation is fetched
                        // without a day count.
                        await FetchReco(m, null);
                    }
                }
            }
        }
    }
}
