using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Acr.UserDialogs;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Screens.History;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Me
{
    // What the pieces of the Me page use and none of them defines: the switch between the charts
    // and the logs (scChartLogs), and the logs list (historyModel): the user's logged workouts,
    // newest first, each with its exercises and their sets, loaded once per show (isHistoryLoaded).
    public partial class MeCombinePage : SolmeVelPage
    {
        void ChartLogs_ValueChanged(object sender, SegmentedControl.FormsPlugin.Abstractions.ValueChangedEventArgs e)
        {
            var logs = e.NewValue == 1;
            ChartStack.IsVisible = !logs;
            LblTimeFrame.IsVisible = !logs;
            PickerStack.IsVisible = !logs;
            LogsStack.IsVisible = logs;
            // Back on the charts, they are drawn again from the server, after what the logs deleted.
            if (!logs)
                LoadDefaultChartOfflineAvailable();
            else if (!isHistoryLoaded)
                LoadHistory();
        }

        async void LoadHistory()
        {
            isHistoryLoaded = true;
            historyModel.Clear();
            HistoryListView.ItemsSource = historyModel;
            bool useKgUnit = LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg";
            string unit = useKgUnit ? AppResources.Kg.ToLower() : AppResources.Lbs.ToLower();
            try
            {
                var stats = await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithUserStats();
                if (stats == null)
                    throw new InvalidOperationException("No statistics.");
                // Each exercise's sessions, gathered by the workout log they belong to.
                var sessions = new List<(ExerciceModel Exercise, List<WorkoutLogSerieModel> Sets, long WorkoutLogId)>();
                foreach (var exercise in stats.AllExercises ?? new List<ExerciceModel>())
                    foreach (var session in await SolmeVelRestClient.Instance.GetLastExerciseHistory(exercise.Id))
                        sessions.Add((exercise, session.Exercises.SelectMany(x => x.Sets).ToList(), session.WorkoutLogId));
                foreach (var log in sessions.Where(s => s.Sets.Count > 0).GroupBy(s => s.WorkoutLogId).OrderByDescending(g => g.Key))
                {
                    historyModel.Add(new HistoryItem { ItemType = HistoryItemType.DateType, WorkoutLogId = log.Key, DateHr = log.Min(s => s.Sets[0].LogDate).ToLocalTime() });
                    foreach (var session in log.OrderBy(s => s.Sets[0].LogDate))
                    {
                        historyModel.Add(new HistoryItem { ItemType = HistoryItemType.ExerciseType, WorkoutLogId = log.Key, ExerciseId = session.Exercise.Id, ExerciseName = session.Exercise.Label });
                        foreach (var set in session.Sets)
                            historyModel.Add(new HistoryItem
                            {
                                ItemType = HistoryItemType.SetType,
                                WorkoutLogId = log.Key,
                                ExerciseId = session.Exercise.Id,
                                Model = set,
                                DateHr = set.LogDate.ToLocalTime(),
                                Reps = set.Reps,
                                Weight = (useKgUnit ? set.Weight.Kg : set.Weight.Lb).ToString("0.##", CultureInfo.InvariantCulture) + " " + unit
                            });
                    }
                }
            }
            catch (Exception)
            {
                isHistoryLoaded = false;
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }
    }
}
