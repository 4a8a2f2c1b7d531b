// A placeholder for the workout in progress (Screens/Workouts, area "The workout in progress")
// while its own files are kept out of the build: it names the workout the home page started
// (CurrentLog). src/SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    public class CyravioChooseYourWorkoutExercisePage : SolmeVelPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content = new Label { Text = CurrentLog.Instance.CurrentWorkoutTemplate?.Label };
        }
    }
}
