// In-app steps for the exercises: what onboarding leaves, and what the server holds.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVel.Screens.Exercises;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        // The trial check the home page runs as it loads (the gender the chart page reads is the
        // account's, kept at sign-in as onboarding keeps it).
        public static Task OnboardedAndChecked(Phone.Phone phone) => new CountingPage().CanGoFurther();

        // Bench Press was trained 6 days ago (8 x 40 kg) and 3 days ago (8 x 42.5 kg).
        public static Task BenchPressTrainedTwiceBefore(Phone.Phone phone) => Logged(201, (6, 40m), (3, 42.5m));

        // Sets logged on earlier days: 2 sets of 8 reps at the weight, per day.
        static async Task Logged(long exercise, params (int daysAgo, decimal kg)[] days)
        {
            var sets = new List<WorkoutLogSerieModel>();
            foreach (var (daysAgo, kg) in days)
                for (int i = 0; i < 2; i++)
                    sets.Add(new WorkoutLogSerieModel { Exercice = new ExerciceModel { Id = exercise }, Reps = 8, Weight = new MultiUnityWeight(kg, "kg"), LogDate = DateTime.UtcNow.AddDays(-daysAgo) });
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(sets)).Result);
        }

        // The rest after a set is over: the timer's countdown ends at its next second.
        public static Task TheRestIsOver(Phone.Phone phone)
        {
            Timer.Instance.Remaining = 1;
            return Task.CompletedTask;
        }

        // The tips of the exercise, chart, set and end pages, the plate calculator's and the explanation of
        // the reps in reserve were seen before.
        public static Task ExerciseTipsSeen(Phone.Phone phone)
        {
            Config.ShowWelcomePopUp2 = Config.ShowWelcomePopUp3 = Config.ShowWelcomePopUp4 = Config.ShowWelcomePopUp5 = Config.ShowExplainRIRPopUp = true;
            Config.ShowPlateCalculatorPopup = 3;
            return Task.CompletedTask;
        }

        // Bench Press was trained 6 days ago (8 x 60 kg) and 3 days ago (8 x 62.5 kg).
        public static Task BenchPressTrainedHeavierBefore(Phone.Phone phone) => Logged(201, (6, 60m), (3, 62.5m));

        // Squat was trained 2 days ago (8 x 60 kg).
        public static Task SquatTrainedBefore(Phone.Phone phone) => Logged(221, (2, 60m));
    }
}
