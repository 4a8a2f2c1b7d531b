using Xamarin.Forms;

namespace SolmeVel.Constants
{
    public static class AppThemeConstants
    {
        public static Color TextColorBlack = Color.FromHex("#000000");
        public static Color BlueColor = Color.FromHex("#195377");
        public static Color DefaultColor = Color.FromHex("#F2F2F2");
        public static Color OffBlackColor = Color.FromHex("#333333");
    }
}
