// In-app steps and checks of the home tests (HomeTests.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Settings;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVel.Model;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {

        /// <summary>
        /// Steps and checks that the home tests run inside the app through RunInApp. Steps write
        /// state the way the app would: sets on the server, local settings, the stored user, the
        /// store's subscription flag and messages to home. Checks assert which page is on top and
        /// what the current log holds. Set and CreatedDaysAgo build the shared pieces: every set is
        /// 8 reps, and the account's creation date is stored as UTC ticks so that a step can place
        /// the account inside or past its trial. The tests start a new phone after steps that
        /// change the creation date or the stored user.
        /// </summary>
        static WorkoutLogSerieModel Set(long exerciseId, decimal kg, DateTime at) =>
            new WorkoutLogSerieModel { Exercice = new ExerciceModel { Id = exerciseId }, Reps = 8, Weight = new MultiUnityWeight(kg, "kg"), LogDate = at };

        /// <summary>
        /// Ticks are written with the invariant culture so that they parse back with long.Parse. 20
        /// days puts the account past the 14-day trial, and 11 keeps it inside.
        /// </summary>
        static void CreatedDaysAgo(int days) =>
            LocalDBManager.Instance.SetDBSetting("creation_date", DateTime.UtcNow.AddDays(-days).Ticks.ToString(CultureInfo.InvariantCulture));

        // Two workouts of overhead press (exercise 231), 8 days apart, saved on the server; the
        // workout page then tells home its workouts changed.
        public static async Task LogTwoWorkoutsAWeekApart(Phone.Phone phone)
        {
            // Both 40 kg sets are dated 8 days back and the three 45 kg sets one hour back. Home's
            // figures therefore come out as 2 then 3 work sets, 2×40×8 + 3×45×8 = 1,720 kg lifted,
            // and a last workout 1 hour ago.
            var sets = new List<WorkoutLogSerieModel> { Set(231, 40, DateTime.UtcNow.AddDays(-8)), Set(231, 40, DateTime.UtcNow.AddDays(-8)) };
            sets.AddRange(Enumerable.Range(0, 3).Select(i => Set(231, 45, DateTime.UtcNow.AddHours(-1))));
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(sets)).Result);
            // Sent only after the server call succeeds, so home finds the new sets when it
            // reloads.
            MessagingCenter.Send(new UpdatedWorkoutMessage(), "UpdatedWorkoutMessage");
        }

        // The end of a workout, as the workout page does it: the sets reach the server, the program
        // moves on, today's counters are kept, home is told and shown.
        public static async Task FinishTheFirstWorkout(Phone.Phone phone)
        {
            // Three 60 kg sets of exercise 221, the exercise that TodaysWorkoutIsOpen expects
            // first, with LogDate left at its default. The expected max strength of 76 matches 60
            // × (1 + 8/30), just as 50.67 and 57 match 40 and 45 kg.
            var sets = Enumerable.Range(0, 3).Select(i => Set(221, 60, default)).ToList();
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(sets)).Result);
            // Its RemainingToLevelUp goes into the message, and the test expects 3, one fewer than
            // the 4 shown before any workout.
            var info = await SolmeVelRestClient.Instance.SaveGetWorkoutInfo(108);
            // The keys embed DateTime.Now.Date in the current culture, so they name today's local
            // counters. A start time 25 minutes back, with the next two keys, is summed up as 25
            // minutes, 1 exercise and 3 work sets.
            LocalDBManager.Instance.SetDBSetting($"Time{DateTime.Now.Date}", DateTime.Now.AddMinutes(-25).Ticks.ToString(CultureInfo.InvariantCulture));
            LocalDBManager.Instance.SetDBSetting($"Exercises{DateTime.Now.Date}", "1");
            LocalDBManager.Instance.SetDBSetting($"Sets{DateTime.Now.Date}", "3");
            // The doubled braces leave a literal {NextWorkout} in the text, and home replaces it
            // with the next workout's name.
            MessagingCenter.Send(new FinishWorkoutMessage { PopupMessage = $"Well done! Your program will level up in {info.RecommendedProgram.RemainingToLevelUp} workouts. {{NextWorkout}}" }, "FinishWorkoutMessage");
            // Popping to the root brings home to the front, as finishing on the workout page does.
            await PagesFactory.PopToRootAsync();
        }

        public static Task OutOfTheTrial(Phone.Phone phone)
        {
            CreatedDaysAgo(20);
            return Task.CompletedTask;
        }

        public static Task SubscribedInTheStore(Phone.Phone phone)
        {
            phone.Billing.SetSubscribedForTest(true);
            return Task.CompletedTask;
        }

        // A user of the Space_Glow provider (the home shell shows them the dashboard), on day 11
        // of the trial.
        public static Task ADashboardUserOnDay11(Phone.Phone phone)
        {
            // The user is read, changed and written back as JSON under UserKey, so a phone started
            // afterwards gets the dashboard for this provider.
            var user = Service.Settings.Settings.User;
            user.EmailProvider = ProviderEmail.Space_Glow.EmailProvider;
            CrossSettings.Current.AddOrUpdateValue(SettingsConst.UserKey, JsonConvert.SerializeObject(user));
            CreatedDaysAgo(11);
            return Task.CompletedTask;
        }

        public static Task TodaysWorkoutIsOpen(Phone.Phone phone)
        {
            // WorkoutStarted shows that the start went through, not just that the page opened.
            Assert.IsType<Screens.Workouts.CyravioChooseYourWorkoutExercisePage>(Top);
            Assert.Equal("[Gym] Full-Body A", CurrentLog.Instance.CurrentWorkoutTemplate.Label);
            Assert.Equal(221, CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id);
            Assert.True(CurrentLog.Instance.WorkoutStarted);
            return Task.CompletedTask;
        }

        public static Task AShorterWorkoutIsOpen(Phone.Phone phone)
        {
            Assert.IsType<Screens.Workouts.CyravioChooseYourWorkoutExercisePage>(Top);
            // GetDBSetting returns null for an unset key, so .Value also fails this check when the
            // shorter start never wrote these settings.
            Assert.Equal("true", LocalDBManager.Instance.GetDBSetting("QuickMode").Value);
            Assert.Equal("false", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
            return Task.CompletedTask;
        }

        public static Task TheSubscriptionPageIsOpen(Phone.Phone phone)
        {
            Assert.IsType<Screens.Subscription.SubscriptionPage>(Top);
            // Null here means no workout was loaded behind the subscription page.
            Assert.Null(CurrentLog.Instance.CurrentWorkoutTemplate);
            return Task.CompletedTask;
        }
    }
}
