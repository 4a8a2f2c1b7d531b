// Placeholder for ExerciseSettingsPage of the exercises area (Screens/Exercises/ExerciseSettingsPage.xaml.cs), which is kept out of the build until
// that area brings it in: the workout pages route to it. The csproj builds this file only while
// that page is kept out; it shows the page's name and goes back with the phone's back button.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Exercises
{
    public class ExerciseSettingsPage : SolmeVelPage
    {
        public ExerciseSettingsPage()
        {
            Title = "ExerciseSettingsPage";
            Content = new Label { Text = "This page is not in this build yet." };
        }
    }
}
