using SolmeVel.Model;

namespace SolmeVel.Service.Settings
{
    // The settings and the user restored at start; a restored user is signed in.
    public static class Settings
    {
        public static MyMobileSettings MobileSettings { get; private set; }
        public static MyMobileUser User { get; set; }
        public static bool IsLogin => User != null;

        public static void SetSettings(MyMobileSettings settings)
        {
            MobileSettings = settings;
        }
    }
}
