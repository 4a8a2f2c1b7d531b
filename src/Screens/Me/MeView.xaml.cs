using Xamarin.Forms;

namespace SolmeVel.Screens.Me
{
    public partial class MeView : ContentView
    {
    }
}
