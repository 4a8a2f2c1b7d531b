using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The app's button; on the phones it is drawn by the app's own renderer.
    public class SolmeVelButton : Button
    {
    }
}
