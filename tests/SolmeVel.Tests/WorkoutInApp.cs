// In-app steps for the workout in progress, run through PhoneHandle.RunInApp.
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using SolmeVel.Helpers;
using SolmeVel.Screens.Workouts;
using Xamarin.Forms;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        // What the home page's "Start workout" does (MainAIPage.StartTodaysWorkout; HomeTests taps
        // it), in short: behind the connection and trial checks, today's workout from the server
        // becomes CurrentLog's workout and the workout page is shown. The settings onboarding leaves
        // on the phone are written first when missing (a user who signs in skips it), with the rest
        // timer home stores when it is shown.
        public static Task StartTodaysWorkout(Phone.Phone phone) => Start<CyravioChooseYourWorkoutExercisePage>();

        // The same for the demo workout the end of onboarding opens ("View program").
        public static Task StartTheDemoWorkout(Phone.Phone phone) => Start<CyravioDemoWorkoutExercisePage>();

        // The exercise library (the slide menu's "Exercises"), with the settings these workouts are
        // trained with.
        public static Task OpenTheExerciseLibraryWithTheseSettings(Phone.Phone phone) => Start<Screens.Exercises.AllExercisePage>();

        // The finished workout reached the server: its sets, and the program moved on to its next
        // workout with one workout less before level-up.
        public static async Task TheWorkoutIsSavedAndTheProgramMovedOn(Phone.Phone phone)
        {
            var squat = (await SolmeVelRestClient.Instance.GetLastExerciseHistory(221)).First().Exercises.Single().Sets;
            Assert.Contains(squat, s => s.IsWarmups && s.Reps == 7 && s.Weight.Kg == 30);
            Assert.Contains(squat, s => !s.IsWarmups && s.Reps == 8 && s.Weight.Kg == 62.5m);
            var program = await SolmeVelRestClient.Instance.GetUserProgramInfo();
            Assert.Equal("[Gym] Full-Body B", program.NextWorkoutTemplate.Label);
            Assert.Equal(3, program.RecommendedProgram.RemainingToLevelUp);
            Assert.Null(CurrentLog.Instance.CurrentWorkoutTemplate);
        }

        // Bench Press trained on its own reached the server: its warm-up of 6 x 25 kg.
        public static async Task BenchPressIsOnTheServer(Phone.Phone phone)
        {
            var sets = (await SolmeVelRestClient.Instance.GetLastExerciseHistory(201)).First().Exercises.Single().Sets;
            Assert.Contains(sets, s => s.IsWarmups && s.Reps == 6 && s.Weight.Kg == 25);
        }

        // Bench Press was last trained 12 days ago, Barbell Row 6 days ago.
        public static async Task BenchPressTwelveAndBarbellRowSixDaysAgo(Phone.Phone phone)
        {
            SolmeVelWebApiSharedModel.WorkoutLogSerieModel Set(long exercise, int days) => new SolmeVelWebApiSharedModel.WorkoutLogSerieModel
            {
                Exercice = new SolmeVelWebApiSharedModel.ExerciceModel { Id = exercise },
                Reps = 8,
                Weight = new SolmeVelWebApiSharedModel.MultiUnityWeight(100, "kg"),
                LogDate = System.DateTime.UtcNow.AddDays(-days)
            };
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(new System.Collections.Generic.List<SolmeVelWebApiSharedModel.WorkoutLogSerieModel> { Set(201, 12), Set(201, 12), Set(211, 6), Set(211, 6) })).Result);
        }

        // The tips the workout page shows once (today's workout, saving sets) were seen before.
        public static Task TipsAlreadySeen(Phone.Phone phone)
        {
            Config.ShowWelcomePopUp2 = true;
            Config.ShowWelcomePopUp4 = true;
            return Task.CompletedTask;
        }

        static async Task Start<TPage>(bool push = true) where TPage : Page, new()
        {
            var db = LocalDBManager.Instance;
            void Default(string key, string value)
            {
                if (db.GetDBSetting(key) == null)
                    db.SetDBSetting(key, value);
            }
            Default("email", Service.Settings.Settings.User.Email);
            Default("firstname", "Ana");
            Default("massunit", "kg");
            // These workouts are trained with normal sets and no back-off set.
            db.SetDBSetting("SetStyle", "Normal");
            db.SetDBSetting("BackOffSet", "false");
            await SolmeVelRestClient.Instance.SetUserBackOffSet(new SolmeVelWebApiSharedModel.UserInfosModel { IsBackOffSet = false });
            await SolmeVelRestClient.Instance.SetUserSetStyle(new SolmeVelWebApiSharedModel.UserInfosModel { IsNormalSet = true });
            Default("QuickMode", "false");
            Default("timer_remaining", "40");

            Assert.True(CrossConnectivity.Current.IsConnected);
            Assert.True(App.IsV1UserTrial || await new CountingPage().CanGoFurther());
            var upi = await SolmeVelRestClient.Instance.GetUserProgramInfo();
            var workout = upi.NextWorkoutTemplate;
            if (workout.Exercises == null || workout.Exercises.Count == 0)
                workout = (await SolmeVelRestClient.Instance.GetUserWorkout()).Workouts.First(w => w.Id == workout.Id);
            CurrentLog.Instance.CurrentWorkoutTemplate = workout;
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = workout.Exercises.First();
            CurrentLog.Instance.WorkoutStarted = true;
            if (push)
                await PagesFactory.PushAsync<TPage>(false);
        }
    }
}
