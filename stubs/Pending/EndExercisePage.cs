// Placeholder for EndExercisePage of the exercises area (Screens/Exercises/EndExercisePage.xaml.cs), which is kept out of the build until
// that area brings it in: the workout pages route to it. The csproj builds this file only while
// that page is kept out; it shows the page's name and goes back with the phone's back button.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Exercises
{
    public class EndExercisePage : SolmeVelPage
    {
        public EndExercisePage()
        {
            Title = "EndExercisePage";
            Content = new Label { Text = "This page is not in this build yet." };
        }
    }
}
