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
        // What the home page's "Start workout" does (MainAIPage.StartTodaysWorkout), until the home
        // page is in the build: behind the connection and trial checks, today's workout from the
        // server becomes CurrentLog's workout and the workout page is shown. The settings sign-in
        // and onboarding leave on the phone are written first when missing (nothing in this build
        // writes them yet), with the rest timer home stores when it is shown.
        public static Task StartTodaysWorkout(Phone.Phone phone) => Start<CyravioChooseYourWorkoutExercisePage>();

        // The same for the demo workout the end of onboarding opens ("View program").
        public static Task StartTheDemoWorkout(Phone.Phone phone) => Start<CyravioDemoWorkoutExercisePage>();

        // What the exercise library does when an exercise is tapped (AllExercisesView), until it is
        // in the build: the exercise (Bench Press) is shown on its own.
        public static async Task TrainBenchPressOnItsOwn(Phone.Phone phone)
        {
            await Start<CyravioSingleExercisePage>(push: false);
            CurrentLog.Instance.IsFromExercise = true;
            CurrentLog.Instance.CurrentExercise = (await SolmeVelRestClient.Instance.GetExercise(new SolmeVelWebApiSharedModel.GetExerciseRequest { ExerciseId = 201 }));
            await PagesFactory.PushAsync<CyravioSingleExercisePage>(false);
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
            Default("SetStyle", "Normal");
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
