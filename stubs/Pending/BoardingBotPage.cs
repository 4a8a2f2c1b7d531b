// A placeholder for BoardingBotPage (area "Onboarding") while its own files are kept out of the
// build, so that the route to it can be taken: the end of the demo workout's exercise opens it.
// src/SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
    public class BoardingBotPage : SolmeVelPage
    {
        public BoardingBotPage()
        {
            Title = "BoardingBotPage";
            Content = new Label { Text = "This page is not in this build yet." };
        }
    }
}
