using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The app's list; on the phones it is drawn without the platform's selection colour.
    public class SolmeVelListView : ListView
    {
    }
}
