/*
 * Ends the active workout and moves the exercise list to a chosen set on this workout page.
 * FinishWorkout_Tapped needs a connection: it resets the per-exercise "workout{id}exercise{id}"
 * flags in LocalDBManager and saves the workout through SolmeVelRestClient. It stores the returned
 * level and shows a popup when that level rose by exactly one, then clears the session state in
 * CurrentLog and pops to the root page. ScrollTo and PopupUpdate act only on ExerciseListView and
 * post their UI work to the main thread, with short delays between refresh and scroll steps.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;
using SolmeVel.Resx;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using SolmeVelWebApiSharedModel;
using System.ComponentModel;
using System.Linq;
using Acr.UserDialogs;
using SolmeVel;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using SolmeVel.Layout;
using SolmeVel.Message;
using Plugin.Connectivity;
using Plugin.Settings;
using Console = System.Console;
using SolmeVel.Helpers;
using Application = Xamarin.Forms.Application;


namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
		/// <summary>
		/// Most failures inside are swallowed by local catches so the finish can go on; anything
		/// that reaches the outer catch is logged and shown to the user as a connection error.
		/// </summary>
		async void FinishWorkout_Tapped(object sender, System.EventArgs e)
		{
            try
            {
                // Returns before any local setting is touched, so tapping while offline leaves the
                // workout's progress flags and session state as they were.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }
                try
                {
                    // Each shown exercise item's done flag is reset to "false" so that the next
                    // run of this template starts with no exercise marked as finished.
                    foreach (var el in exerciseItems)
                    {
                        LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, el.Id), "false");
                    }
                }
                catch(Exception ex)
                {

                }
                try
                {
                    // A saved OlderQuickMode value is copied back into QuickMode and then cleared,
                    // so the restore happens once per stored value.
                    if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                    {
                        LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
                        LocalDBManager.Instance.SetDBSetting("OlderQuickMode", null);
                    }
                }
                catch(Exception ex)
                {

                }
                // GetDBSetting returns null for a missing key, so the counter is seeded with "1"
                // before it is read.
                if (LocalDBManager.Instance.GetDBSetting("FinishWorkoutCounter") == null)
                {
                    LocalDBManager.Instance.SetDBSetting("FinishWorkoutCounter", "1");
                }
                if (!string.IsNullOrEmpty(LocalDBManager.Instance.GetDBSetting("FinishWorkoutCounter").Value))
                {
                    // A stored value that is not numeric makes int.Parse throw, which lands in the
                    // outer catch. With a stored value of 6, the event "Finish_workout_6" is
                    // logged and 7 is written back; values of 5 or less are neither logged nor
                    // changed here.
                    var counterWorkout = int.Parse(LocalDBManager.Instance.GetDBSetting("FinishWorkoutCounter").Value);
                    if (counterWorkout > 5)
                    {
                        _firebase.LogEvent($"Finish_workout_{counterWorkout}", $"{counterWorkout}");
                        counterWorkout++;
                        LocalDBManager.Instance.SetDBSetting("FinishWorkoutCounter", $"{counterWorkout}");
                    }
                }
                foreach (var exerciceModel in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                {
                    LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, exerciceModel.Id), "false");
                }
                try
                {
                    // When the group's RequiredWorkoutToLevelUp equals 999, the flags are reset
                    // and the page pops to root right away, so the server save, level handling and
                    // session clearing below do not run.
                    if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp == 999)
                    {
                        foreach (var exerciceModel in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                        {
                            LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, exerciceModel.Id), "false");
                        }
                        await PagesFactory.PopToRootAsync();
                        return;
                    }
                }
                catch (Exception ex)
                {

                }
                GetUserProgramInfoResponseModel data = null;
                // The template Id is read here, before CurrentWorkoutTemplate is set to null
                // further down. A null result is allowed: the ?. check skips all level handling.
                data = await SolmeVelRestClient.Instance.SaveGetWorkoutInfo(CurrentLog.Instance.CurrentWorkoutTemplate.Id);
                if (data?.RecommendedProgram != null)
                {
                    if (data.RecommendedProgram.Level != null)
                    {
                        if (LocalDBManager.Instance.GetDBSetting("WorkoutLevel") != null && LocalDBManager.Instance.GetDBSetting("WorkoutLevel").Value != null)
                        {
                            // A popup appears only when the recommended level is exactly one above
                            // the stored level. For example, with a stored 2, a recommendation of
                            // 3 shows a popup, while a recommendation of 4 shows none but is still
                            // saved below.
                            if (data.RecommendedProgram.Level > int.Parse(LocalDBManager.Instance.GetDBSetting("WorkoutLevel").Value) && (data.RecommendedProgram.Level == (int.Parse(LocalDBManager.Instance.GetDBSetting("WorkoutLevel").Value) + 1)))
                            {
                                // Programs whose label contains "bodyweight" get their own level
                                // 2–4 texts; levels 5–7 share the same texts for every program.
                                if (data.RecommendedProgram.Label.ToLower().Contains("bodyweight") && (data.RecommendedProgram.Level == 2))
                                {
                                    MakePopup("Congratulations—you have reached level 2!", "Your program now includes new and harder exercises.", AppResources.GotIt, AppResources.LearnMore, true, "https://workout-coach.example/level-up");
                                }
                                if (data.RecommendedProgram.Label.ToLower().Contains("bodyweight") && (data.RecommendedProgram.Level == 3))
                                {
                                    MakePopup("Congratulations—you have reached level 3!", "Your program now includes new and harder exercises.", AppResources.GotIt, AppResources.LearnMore, true, "https://workout-coach.example/level-up");
                                }
                                if (data.RecommendedProgram.Label.ToLower().Contains("bodyweight") && (data.RecommendedProgram.Level == 4))
                                {
                                    MakePopup("Congratulations—you have reached level 4!", "Your program now includes new and harder exercises.", AppResources.GotIt, AppResources.LearnMore, true, "https://workout-coach.example/level-up");
                                }
                                else if (data.RecommendedProgram.Level == 2 && !data.RecommendedProgram.Label.ToLower().Contains("bodyweight"))
                                {
                                    MakePopup("Congratulations—you have reached level 2!", "Your program now includes A/B workouts with new exercises in rotation.", AppResources.GotIt, AppResources.LearnMore, true, "https://workout-coach.example/faster-progress/#3");
                                }
                                if (data.RecommendedProgram.Level == 3 && !data.RecommendedProgram.Label.ToLower().Contains("bodyweight"))
                                {
                                    MakePopup("Congratulations—you have reached level 3!", "Your program now includes A/B/C workouts with new exercises in rotation.", AppResources.GotIt, AppResources.LearnMore, true, "https://workout-coach.example/faster-progress/#3");
                                }
                                if (data.RecommendedProgram.Level == 4 && !data.RecommendedProgram.Label.ToLower().Contains("bodyweight"))
                                {
                                    MakePopup("Congratulations—you have reached level 4!", "Your program now includes easy workouts to help you recover.", AppResources.GotIt, AppResources.LearnMore, true, "http://workout-coach.example/easy");
                                }
                                if (data.RecommendedProgram.Level == 5)
                                {
                                    MakePopup("Congratulations—you have reached level 5!", "Your program now includes A/B easy workouts to help you recover.", AppResources.GotIt, AppResources.LearnMore, true, "http://workout-coach.example/easy");
                                }
                                if (data.RecommendedProgram.Level == 6)
                                {
                                    MakePopup("Congratulations—you have reached level 6!", "Your program now includes A/B/C easy workouts to help you recover.", AppResources.GotIt, AppResources.LearnMore, true, "http://workout-coach.example/easy");
                                }
                                if (data.RecommendedProgram.Level == 7)
                                {
                                    MakePopup("Congratulations—you have reached level 7!", "Your program now includes A/B/C medium workouts to prep you for new records on your normal workouts.", AppResources.GotIt, AppResources.LearnMore, true, "http://workout-coach.example/easy");
                                }
                            }
                        }
                        // Runs whenever the recommended level is non-null, including the first
                        // time, when no level is stored yet and so no popup was shown.
                        LocalDBManager.Instance.SetDBSetting("WorkoutLevel", data.RecommendedProgram.Level.ToString());
                    }
                }
                // These values are written before the template reference is cleared, because they
                // read its label, Id and system flag.
                LocalDBManager.Instance.SetDBSetting("last_workout_label", CurrentLog.Instance.CurrentWorkoutTemplate.Label);
                LocalDBManager.Instance.SetDBSetting("lastDoneProgram", CurrentLog.Instance.CurrentWorkoutTemplate.Id.ToString());
                LocalDBManager.Instance.SetDBSetting("IsSystemWorkout", CurrentLog.Instance.CurrentWorkoutTemplate.IsSystemExercise ? "true" : "false");
                foreach (var exerciceModel in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                {
                    // The series cache is created lazily so the Remove below always has a
                    // dictionary to work on.
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                    {
                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                    }
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(exerciceModel.Id))
                    {
                        // Drops the exercise's cached set series so a later run of the same
                        // exercise does not reuse this session's sets.
                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(exerciceModel.Id);
                    }
                    LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, exerciceModel.Id), "false");
                    try
                    {
                        // If this exercise was swapped for another within this workout, the target
                        // exercise's done flag is also reset and the target is removed from
                        // FinishedExercices. A null TargetExerciseId makes .Value throw, which the
                        // local catch absorbs and which skips only this exercise's swap cleanup.
                        if (((App)Application.Current).SwapExericesContexts.Swaps.Any(c=>c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.SourceExerciseId == exerciceModel.Id))
                        {
                            var targetExerciseId = ((App)Application.Current).SwapExericesContexts.Swaps.First(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.SourceExerciseId == exerciceModel.Id).TargetExerciseId.Value;
                            var exo = (Application.Current as App)?.FinishedExercices.FirstOrDefault(x=>x.Id == targetExerciseId);
                            if(exo != null)
                            {
                                LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, targetExerciseId), "false");
                                (Application.Current as App)?.FinishedExercices.Remove(exo);
                            }
                        }
                    }
                    catch(Exception ex)
                    {

                    }
                }
                // Clearing the session must come after every step that reads
                // CurrentWorkoutTemplate; moving it earlier would make those reads throw and land
                // in the outer catch.
                CurrentLog.Instance.CurrentWorkoutTemplate = null;
                CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
                CurrentLog.Instance.WorkoutStarted = false;
                var firstname = LocalDBManager.Instance.GetDBSetting("firstname").Value;

                string popUpMessage = "";
                try
                {
                    // Built only when the server reports a positive RemainingToLevelUp, otherwise
                    // an empty message is sent. A value of 1 ends the sentence with "workout." and
                    // 3 uses AppResources.WorkoutsFullStop. The doubled braces put a literal
                    // {NextWorkout} token into the text.
                    if (data != null && data.RecommendedProgram != null && data.RecommendedProgram.RemainingToLevelUp > 0)
                    {
                        popUpMessage +=
                            $"Well done! {AppResources.YouAre1WorkoutCloserToNewExercisesYourProgramWillLevelUpIn} {data.RecommendedProgram.RemainingToLevelUp} {(data.RecommendedProgram.RemainingToLevelUp > 1 ? AppResources.WorkoutsFullStop : "workout.")} I suggest at least 24 hours for recovery. You can take time off now :) {{NextWorkout}}";
                    }

                    // The message goes out before navigation so that subscribers get it while the
                    // pages are still being popped.
                    MessagingCenter.Send(new FinishWorkoutMessage() { PopupMessage = popUpMessage }, "FinishWorkoutMessage");
                    await PagesFactory.PopToRootAsync();
                    // On Android, when the first page in the navigation stack is the
                    // MainTabbedPage, its first tab is selected after the pop.
                    if (Application.Current.MainPage.Navigation.NavigationStack.First() is MainTabbedPage mainTabbedPage && Device.RuntimePlatform.Equals("Android"))
                    {
                        mainTabbedPage.SelectedItem = mainTabbedPage.Children[0];
                    }
                }
                catch(Exception ex)
                {
                    // Any failure while building the message or navigating still pops to root, so
                    // the finished workout page does not stay open.
                    await PagesFactory.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                // Also reached when SaveGetWorkoutInfo throws; the error is recorded with App
                // Center Crashes before the alert is shown.
                Crashes.TrackError(ex);
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }

        /// <summary>
        /// Returns at once for a null set. The try only covers scheduling the work; exceptions
        /// thrown later inside the main-thread lambda are not caught by it.
        /// </summary>
        public async void ScrollTo(WorkoutLogSerieModelRef set, ExerciseWorkSetsModel m)
        {
            try
            {
                if (set == null) return;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Android also selects the row so the target set is highlighted, while other
                    // platforms only scroll.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        ExerciseListView.SelectedItem = set;
                    }
                    // Scrolls to End first and then, after 200 ms, to MakeVisible, so the list
                    // settles on the set after the first animated scroll.
                    ExerciseListView.ScrollTo(set, ScrollToPosition.End, true);
                    await Task.Delay(200);
                    ExerciseListView.ScrollTo(set, ScrollToPosition.MakeVisible, true);
                });
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Waits 200 ms, refreshes the list, then moves it to the first set of setList within
        /// exercise m. Android and iOS use different position schemes.
        /// </summary>
        async void PopupUpdate(List<WorkoutLogSerieModelRef> setList, ExerciseWorkSetsModel m)
        {
            await Task.Delay(200);
            Device.BeginInvokeOnMainThread(() =>
            {
                // Begin and End refresh back to back make the list redraw without leaving the
                // refresh indicator showing.
                ExerciseListView.BeginRefresh();
                ExerciseListView.EndRefresh();
            });
            Device.BeginInvokeOnMainThread(async () =>
            {
                // An empty setList skips all scrolling, so only the refresh above takes effect.
                if (setList.Count > 0)
                {
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        ExerciseListView.ScrollTo(setList.First(), ScrollToPosition.Start, false);
                    }
                    // Counts the flattened rows above m: each earlier exercise adds one header row
                    // plus its Count of sets. For example, with exercises of 3 and 2 sets before
                    // m, the total is (1+3)+(1+2)=7.
                    var ccount = 0;
                    foreach (var exo in exerciseItems)
                    {
                        if (exo == m)
                        {
                            break;
                        }
                        ccount++;
                        ccount += exo.Count;
                    }
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        // iOS uses the group index of m in exerciseItems rather than the flattened
                        // row count.
                        ExerciseListView.ItemPosition = exerciseItems.IndexOf(m);
                        // IsScrolled is flipped rather than set, so its value changes on every
                        // call, including repeated calls with the same position.
                        ExerciseListView.IsScrolled = !ExerciseListView.IsScrolled;
                        ExerciseListView.ScrollTo(setList.First(), ScrollToPosition.Start, false);
                    }
                    else
                    {
                        // Android uses the flattened row count computed above as the item
                        // position.
                        ExerciseListView.ItemPosition = ccount;
                        ExerciseListView.IsScrolled = !ExerciseListView.IsScrolled;
                    }
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        // On iOS a background task waits another 200 ms and then posts a second
                        // refresh to the main thread, after the scroll above has been issued.
                        Task.Factory.StartNew(async () =>
                        {
                            await Task.Delay(200);
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ExerciseListView.BeginRefresh();
                                ExerciseListView.EndRefresh();
                            });
                        });
                    }

                }
            });
        }
    }
}
