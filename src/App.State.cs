using System.Collections.Generic;
using System.Threading.Tasks;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;

namespace SolmeVel
{
    // What the rest of the app reads and sets on App: the state of this run and what is kept
    // between runs.
    public partial class App
    {
        public static new App Current => (App)Application.Current;

        public UserWorkoutContext UserWorkoutContexts { get; } = SavedContext.Load<UserWorkoutContext>();
        public WorkoutLogContext WorkoutLogContext { get; } = SavedContext.Load<WorkoutLogContext>();
        public SwapExerciseContexts SwapExericesContexts { get; } = SavedContext.Load<SwapExerciseContexts>();
        public WorkoutListContext WorkoutListContexts { get; } = SavedContext.Load<WorkoutListContext>();
        public List<ExerciceModel> FinishedExercices { get; } = new List<ExerciceModel>();
        public bool displayCreateNewAccount { get; set; }

        // Set by the trial check (SolmeVelPage.CanGoFurther): a paying user, and one who may go
        // on (paying or in the 14-day trial).
        public static bool IsV1User { get; set; }
        public static bool IsV1UserTrial { get; set; }

        public static bool IsNewUser { get; set; }
        public static bool IsNewFirstTime { get; set; }
        public static bool IsOnboarding { get; set; }
        public static bool IsSleeping { get; set; }
        public static bool IsTakeTimeOff { get; set; }
        public static bool IsWelcomeBack { get; set; }
        public static bool IsWelcomePopup2 { get; set; }
        public static bool IsWelcomePopup3 { get; set; }
        public static bool IsWelcomePopup4 { get; set; }
        public static bool IsWelcomePopup5 { get; set; }
        public static bool IsFeaturedPopup { get; set; }
        public static bool IsSurprisePopup { get; set; }
        public static bool IsResizeScreen { get; set; }
        public static bool IsAddExercisesPopUp { get; set; }
        public static bool IsAskedLatestVersion { get; set; }
        public static bool IsFromNotificaion { get; set; }
        public static bool IsPlatePopup { get; set; }
        public static bool ShowEasyExercisePopUp { get; set; }
        public static List<string> MutedUserList { get; set; } = new List<string>();
        public static decimal PCWeight { get; set; }
        public static int globalTime { get; set; }
        public static long WorkoutId { get; set; }
        public static int BodypartId { get; set; }
        public static int Days { get; set; }

        // What the app tells of the user's training besides the web API's calls (AppApi).
        public static AppApi Api { get; } = new AppApi();

        // Shows page on the app's navigation stack, over the home shell.
        public static async Task SetMainPage(Page page)
        {
            var navigation = Current.MainPage.Navigation;
            await navigation.PopToRootAsync(false);
            await navigation.PushAsync(page, false);
        }

        protected override void OnSleep() => IsSleeping = true;

        protected override void OnResume() => IsSleeping = false;
    }
}
