/*
 * Fills the page's stats, program and chart from a workout-log-average response, and deletes
 * history entries (whole logs, exercises, single sets) on the server and then in the local
 * historyModel collection. LoadDefaultChartOfflineAvailable first renders cached data, either the
 * App-level workouts or the page's mainWorkoutLog, then fetches a fresh response, stores it in
 * mainWorkoutLog and renders again. UpdateProgramStats writes the program, workout and level
 * labels and saves the remaining-workout count under the "remain" setting. Each delete handler
 * changes historyModel only when the server call reports success. Local removal cascades from set
 * to statistic row, then to exercise, then to the whole log once nothing of that scope remains.
 */
using System;
using Plugin.Connectivity;
using System.Linq;
using Xamarin.Forms;
using XFShapeView;
using System.Collections.Generic;
using Acr.UserDialogs;
using SolmeVel.Screens.History;
using SolmeVelWebApiSharedModel;
using SolmeVel.Layout;
using SolmeVel.Resx;
using OxyPlot;
using OxyPlot.Xamarin.Forms;
using Newtonsoft.Json;
using FFImageLoading;
using FFImageLoading.Transformations;
using System.Net.Http;
using Xamarin.Essentials;

namespace SolmeVel.Screens.Me
{    
    public partial class MeCombinePage : SolmeVelPage
    {          
        /// <summary>
        /// Renders in two passes: cached data first, then a fresh server response, so labels and
        /// chart are drawn up to twice per call.
        /// </summary>
        private async void LoadDefaultChartOfflineAvailable() {
            var workoutLogAverage = ((App)Application.Current).UserWorkoutContexts.workouts;
            // Only while mainWorkoutLog is still null is the App-level cache used; after the first
            // fetch below, later calls take the else branch.
            if (mainWorkoutLog == null)
            {
                // Cached data is shown only if it has Sets; otherwise the first drawing waits for
                // the server response.
                if (workoutLogAverage != null && workoutLogAverage.Sets != null)
                {
                    GetDefaultChartAsync(workoutLogAverage);
                    try
                    {
                        UpdateProgramStats(workoutLogAverage);

                        var getUserWorkoutStats = workoutLogAverage.HistoryExerciseModel;
                        if (getUserWorkoutStats != null)
                        {
                            // Any stored "massunit" value other than "kg" selects pounds.
                            bool useKgUnit2 = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                            string unit2 = useKgUnit2 ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
                            lblWorkoutsDone.IsVisible = true;
                            lblLiftedCount.IsVisible = true;
                            decimal totalWeight = useKgUnit2 ? getUserWorkoutStats.TotalWeight.Kg : getUserWorkoutStats.TotalWeight.Lb;
                            // A count of 0 or 1 takes the WorkoutDone resource and 2 or more takes
                            // WorkoutsDone, e.g. 3 gives "3 " followed by the WorkoutsDone text.
                            lblWorkoutsDone.Text = getUserWorkoutStats.TotalWorkoutCompleted <= 1 ? string.Format("{0} {1}", getUserWorkoutStats.TotalWorkoutCompleted, AppResources.WorkoutDone) : string.Format("{0} {1}", getUserWorkoutStats.TotalWorkoutCompleted, AppResources.WorkoutsDone);
                            // "N0" rounds to a whole number with group separators, e.g. 12345.6
                            // becomes "12,346" under an English culture.
                            lblLiftedCount.Text = totalWeight.ToString("N0") + " " + unit2 + " " + AppResources.Lifted;
                        }
                    }
                    catch (Exception w)
                    {
                    }
                }
            }
            else {
                GetDefaultChartAsync(mainWorkoutLog);
            }
            // The request variant with a loader is used only when the App holds no cached
            // workouts; with a cache the variant without a loader is used.
            var getUserWorkoutLogAverage = (workoutLogAverage == null) ? await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithUserStats() : await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithUserStatsWithoutLoader();
            // Storing the response here means the next call renders it from the else branch
            // without consulting the App cache.
            mainWorkoutLog = getUserWorkoutLogAverage;
            // Not wrapped here, but UpdateProgramStats catches its own exceptions.
            UpdateProgramStats(mainWorkoutLog);

            try
            {
                var getUserWorkoutStats = mainWorkoutLog.HistoryExerciseModel;
                if (getUserWorkoutStats != null)
                {
                    bool useKgUnit = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                    string unit = useKgUnit ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
                    lblWorkoutsDone.IsVisible = true;
                    lblLiftedCount.IsVisible = true;
                    decimal totalWeight = useKgUnit ? getUserWorkoutStats.TotalWeight.Kg : getUserWorkoutStats.TotalWeight.Lb;
                    lblWorkoutsDone.Text = getUserWorkoutStats.TotalWorkoutCompleted <= 1 ? string.Format("{0} {1}", getUserWorkoutStats.TotalWorkoutCompleted, AppResources.WorkoutDone) : string.Format("{0} {1}", getUserWorkoutStats.TotalWorkoutCompleted, AppResources.WorkoutsDone);
                    lblLiftedCount.Text = totalWeight.ToString("N0") + " " + unit + " " + AppResources.Lifted;
                }
            }
            catch (Exception e)
            {
            }
            // GetDefaultChartAsync is async void and is not awaited, so this drawing can overlap
            // one started above.
            GetDefaultChartAsync(mainWorkoutLog);
        }

        /// <summary>
        /// Writes program labels from the response, falling back to recommendation values saved in
        /// local settings when the response lacks a program or next workout; every exception is
        /// swallowed.
        /// </summary>
        private void UpdateProgramStats(GetUserWorkoutLogAverageResponse getUserWorkoutLogAverage) {
            try
            {
                // Offline, the method returns before touching any label, so earlier text stays.
                if (!CrossConnectivity.Current.IsConnected) return;
                var getUserProgramInfo = getUserWorkoutLogAverage.GetUserProgramInfoResponseModel;
                if (getUserProgramInfo != null)
                {
                    // Both the program and the next workout template must be present; if either is
                    // missing, the fallback path runs.
                    if (getUserProgramInfo.RecommendedProgram != null && getUserProgramInfo.NextWorkoutTemplate != null) {
                        lblProgram.Text = AppResources.Program + ": " + getUserProgramInfo.RecommendedProgram.Label;
                        lblLevel.Text = string.Format("{0} workouts before level up", getUserProgramInfo.RecommendedProgram.RemainingToLevelUp);
                        lblWorkout.Text = "Next workout: " + getUserProgramInfo.NextWorkoutTemplate.Label;
                        // The level line is shown only for a system workout or a featured program
                        // and hidden otherwise.
                        if (getUserProgramInfo.NextWorkoutTemplate.IsSystemExercise || getUserProgramInfo.RecommendedProgram.IsFeaturedProgram)
                        {
                            lblLevel.IsVisible = true;
                        }
                        else
                        {
                            lblLevel.IsVisible = false;
                        }
                        LocalDBManager.Instance.SetDBSetting("remain", getUserProgramInfo.RecommendedProgram.RemainingToLevelUp.ToString());
                    }
                    else {
                        lblProgram.Text = AppResources.YourProgramNotSetUp?? "";
                        lblWorkout.Text = AppResources.TodaysWorkoutNotSetUp?? "";

                        // The local fallback is used only when all five recommendation settings
                        // exist.
                        if (LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId") != null &&
                            LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel") != null &&
                            LocalDBManager.Instance.GetDBSetting("recommendedProgramId") != null &&
                            LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel") != null &&
                            LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout") != null)
                        {
                            try
                            {
                                // Convert.ToInt64 and Convert.ToInt32 throw on non-numeric setting
                                // values; the catch then leaves the "not set up" texts in place.
                                long workoutId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedWorkoutId").Value);
                                long programId = Convert.ToInt64(LocalDBManager.Instance.GetDBSetting("recommendedProgramId").Value);

                                // RequiredWorkoutToLevelUp is filled from the same stored
                                // remaining count as RemainingToLevelUp.
                                getUserProgramInfo = new GetUserProgramInfoResponseModel()
                                {
                                    NextWorkoutTemplate = new WorkoutTemplateModel()
                                    {
                                        Id = workoutId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedWorkoutLabel").Value
                                    },
                                    RecommendedProgram = new WorkoutTemplateGroupModel()
                                    {
                                        Id = programId,
                                        Label = LocalDBManager.Instance.GetDBSetting("recommendedProgramLabel").Value,
                                        RemainingToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value),
                                        RequiredWorkoutToLevelUp = Convert.ToInt32(LocalDBManager.Instance.GetDBSetting("recommendedRemainingWorkout").Value)
                                    }
                                };
                                lblProgram.Text = AppResources.Program + ": " + getUserProgramInfo.RecommendedProgram.Label;
                                lblWorkout.Text = "Next workout: " + getUserProgramInfo.NextWorkoutTemplate.Label;
                                lblLevel.Text = string.Format("{0} workouts before level up", getUserProgramInfo.RecommendedProgram.RemainingToLevelUp);
                            }
                            catch (Exception e)
                            {
                            }
                        }
                        // When the fallback did not run, getUserProgramInfo is still the server
                        // model, whose RecommendedProgram may be null, hence this check.
                        if (getUserProgramInfo.RecommendedProgram != null)
                        {
                            LocalDBManager.Instance.SetDBSetting("remain", getUserProgramInfo.RecommendedProgram.RemainingToLevelUp.ToString());
                        }
                    }
                }
                else
                {
                    // With no program info at all the level text is cleared as well, unlike the
                    // branch above.
                    lblProgram.Text = AppResources.YourProgramNotSetUp ?? "";
                    lblWorkout.Text = AppResources.TodaysWorkoutNotSetUp ?? "";
                    lblLevel.Text = "";
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Wraps ShowChart in an async void method that swallows its exceptions, so callers cannot
        /// await the drawing or see failures.
        /// </summary>
        async void GetDefaultChartAsync(GetUserWorkoutLogAverageResponse workoutLogAverage) {            
            try
            {
                await ShowChart(workoutLogAverage);
            }
            catch (Exception e) {                
            }
        }

        void RemoveWorkoutLog(long workoutLogId)
        {
            // Matches are copied first because removing from historyModel while enumerating the
            // Where query would break the enumeration.
            List<HistoryItem> list = new List<HistoryItem>();
            foreach (var h in historyModel.Where(h => h.WorkoutLogId == workoutLogId))
            {
                list.Add(h);
            }
            foreach(var h in list)
            {
                historyModel.Remove(h);
            }
        }

        public async void OnDeleteWorkoutLogClicked(object sender, EventArgs e)
        {
            // Assumes the sender is a Button whose CommandParameter is a HistoryItem with a
            // WorkoutLogId; a null id throws on .Value.
            var btn = (Button)sender;
            var history = (HistoryItem)btn.CommandParameter;
            var response = await SolmeVelRestClient.Instance.DeleteWorkoutLog(new DeleteWorkoutLogExerciseModel()
            {
                WorkoutLogId = history.WorkoutLogId.Value,
            });
            // The local rows change only when the server reports success; otherwise the list stays
            // as it was.
            if (response.Result)
            {
                RemoveWorkoutLog(history.WorkoutLogId.Value);
            }
        }

        void RemoveWorkoutLogExercise(long workoutLogId, long exerciseId)
        {
            List<HistoryItem> list = new List<HistoryItem>();
            // Removes only the rows of this exercise within this log, leaving rows of the same
            // exercise in other logs.
            foreach (var h in historyModel.Where(h => h.WorkoutLogId == workoutLogId && h.ExerciseId == exerciseId))
            {
                list.Add(h);
            }
            foreach (var h in list)
            {
                historyModel.Remove(h);
            }
            // If no row of the log with an ExerciseId remains, the log's other rows go too.
            // Example: log 7 has exercises 3 and 5; deleting 3 keeps the log, and deleting 5
            // afterwards removes every log 7 row.
            if (historyModel.Where(h => h.WorkoutLogId == workoutLogId && h.ExerciseId != null).Count() == 0) {
                RemoveWorkoutLog(workoutLogId);
            }
        }

        public async void OnDeleteWorkoutLogExerciseClicked(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            var history = (HistoryItem)btn.CommandParameter;
            // The item's ExerciseId is sent as WorkoutLogExerciseId, and both ids must be
            // non-null.
            var response = await SolmeVelRestClient.Instance.DeleteUserWorkoutLogExercise(new DeleteWorkoutLogExerciseModel()
            {                
                WorkoutLogId = history.WorkoutLogId.Value,
                WorkoutLogExerciseId = history.ExerciseId.Value
            });
            if (response.Result)
            {
                RemoveWorkoutLogExercise(history.WorkoutLogId.Value, history.ExerciseId.Value);
            }
        }

        /// <summary>
        /// After the set is removed, with no set of this exercise left in the log, its statistic
        /// row (if any) and then the whole exercise are removed.
        /// </summary>
        void RemoveWorkoutLogSerie(HistoryItem hi) {
            historyModel.Remove(hi);
            // Only SetType rows count here, so a remaining statistic row does not keep the
            // exercise alive.
            if (historyModel.Where(h => h.WorkoutLogId == hi.WorkoutLogId && h.ExerciseId == hi.ExerciseId &&
            h.ItemType == HistoryItemType.SetType).Count() == 0) {
                var statistic = historyModel.FirstOrDefault(s => s.WorkoutLogId == hi.WorkoutLogId && s.ExerciseId == hi.ExerciseId &&
                    s.ItemType == HistoryItemType.StatisticType);
                if (statistic != null) {
                    historyModel.Remove(statistic);
                }                
                // Removes any remaining rows of the exercise and, through the check in
                // RemoveWorkoutLogExercise, the whole log when it was the log's last exercise.
                RemoveWorkoutLogExercise(hi.WorkoutLogId.Value, hi.ExerciseId.Value);
            }
        }

        public async void OnDeleteWorkoutLogSerieClicked(object sender, EventArgs e)
        {
            var btn = (Button)sender;
            var history = (HistoryItem)btn.CommandParameter;
            // The item's Model must be a WorkoutLogSerieModel; any other type makes the cast throw
            // before the request is sent.
            var response = await SolmeVelRestClient.Instance.DeleteWorkoutLogSeries((WorkoutLogSerieModel)history.Model);
            if (response.Result)
            {
                RemoveWorkoutLogSerie(history);
            }
        }
    }
}
