using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // A grid that the phones shrink while the keyboard is up, so its bottom row stays in sight.
    public class KeyboardView : Grid
    {
    }
}
