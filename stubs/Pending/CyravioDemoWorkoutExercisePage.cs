// A placeholder for the demo workout shown at the end of onboarding (Screens/Workouts, area "The
// workout in progress") while its own files are kept out of the build. SolmeVel.csproj drops this
// file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    public class CyravioDemoWorkoutExercisePage : SolmeVelPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Content = new Label { Text = CurrentLog.Instance.CurrentWorkoutTemplate?.Label };
        }
    }
}
