using Xamarin.Forms;

namespace SolmeVel.Layout
{
    // The app's text fields and note editor; on the phones they are drawn without the platform's
    // underline and border.
    public class DrEntry : Entry
    {
    }

    public class SolmeVelEntry : Entry
    {
    }

    public class SolmeVelEditor : Editor
    {
    }
}
