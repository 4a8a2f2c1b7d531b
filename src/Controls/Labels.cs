using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The chat's labels; on the phones they are drawn with the app's own text renderer (the
    // light blue one in the user's own messages).
    public class ExtendedLabel : Label
    {
    }

    public class ExtendedLightBlueLabel : Label
    {
    }
}
