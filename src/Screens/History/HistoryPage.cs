/*
 * Lists each exercise from the user's stats as a bold heading, followed by one line per recent
 * session with its sets in kg or lbs. Every showing clears the stack and refetches from the
 * server, so nothing carries over between visits.
 */
using System;
using System.Globalization;
using System.Linq;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Screens.History
{
    // The user's history: each exercise logged, with its sessions (newest first) and their sets,
    // in the user's unit. The home pages open it ("Check my stats", the dashboard's history link).
    public class HistoryPage : SolmeVelPage
    {
        readonly StackLayout historyStack = new StackLayout { Padding = new Thickness(20, 10) };

        public HistoryPage()
        {
            Title = AppResources.History;
            Content = new ScrollView { Content = historyStack };
        }

        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            historyStack.Children.Clear();
            // Any value other than "kg", or a missing setting, means pounds.
            var isKg = LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg";
            var stats = await SolmeVelRestClient.Instance.GetUserWorkoutLogAverageWithUserStats();
            // Null stats, a null exercise list or an empty one all show the single prompt and
            // stop.
            if (stats?.AllExercises == null || stats.AllExercises.Count == 0)
            {
                historyStack.Children.Add(new Label { Text = AppResources.TryaWorkoutToSee });
                return;
            }
            foreach (var exercise in stats.AllExercises)
            {
                historyStack.Children.Add(new Label { Text = exercise.Label, FontAttributes = FontAttributes.Bold });
                // A failed fetch for one exercise adds an error line under its heading and moves
                // on to the next exercise.
                try
                {
                    foreach (var session in await SolmeVelRestClient.Instance.GetLastExerciseHistory(exercise.Id))
                    {
                        var sets = session.Exercises.SelectMany(e => e.Sets).ToList();
                        // Sessions without sets are skipped, and the date shown comes from the
                        // first set, as in "Mar 5: 8 x 60 kg, 6 x 62.5 kg".
                        if (sets.Count == 0)
                            continue;
                        historyStack.Children.Add(new Label
                        {
                            Text = $"{sets[0].LogDate.ToLocalTime():MMM d}: " + string.Join(", ", sets.Select(s => $"{s.Reps} x {(isKg ? s.Weight.Kg : s.Weight.Lb).ToString("0.##", CultureInfo.InvariantCulture)} {(isKg ? "kg" : "lbs")}"))
                        });
                    }
                }
                catch (Exception)
                {
                    historyStack.Children.Add(new Label { Text = AppResources.PleaseCheckInternetConnection });
                }
            }
        }
    }
}
