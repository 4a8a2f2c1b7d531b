// A placeholder for the Me page (Screens/Me, area "Me: progress, history and program") while its
// own files are kept out of the build: the home chat's "View more stats" opens it.
// src/SolmeVel.csproj drops this file once the page is in.
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Me
{
    public class MeCombinePage : SolmeVelPage
    {
        public MeCombinePage()
        {
            Content = new Label { Text = "Me" };
        }
    }
}
