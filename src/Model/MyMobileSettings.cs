namespace SolmeVel.Model
{
    // The app's settings kept on the phone under SettingsConst.SettingsKey.
    public class MyMobileSettings
    {
    }
}
