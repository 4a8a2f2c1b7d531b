using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The charts' scroll view; on the phones it also zooms with two fingers.
    public class ZoomableScrollview : ScrollView
    {
    }
}
