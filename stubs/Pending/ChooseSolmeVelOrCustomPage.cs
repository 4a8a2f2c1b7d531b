// A placeholder for the page that chooses a program or workout (Screens/Workouts, area "Programs
// and workouts") while its own files are kept out of the build. src/SolmeVel.csproj drops this file
// once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    public class ChooseSolmeVelOrCustomPage : SolmeVelPage
    {
        public ChooseSolmeVelOrCustomPage()
        {
            Content = new Label { Text = "Choose a workout" };
        }
    }
}
