using System;

namespace SolmeVel.Model
{
    // The signed-in user, kept on the phone under SettingsConst.UserKey.
    public class MyMobileUser : ICloneable
    {
        public string Email { get; set; }
        public string EmailProvider { get; set; }
        // What the web API gave at sign-in to call it as this user.
        public string AccessToken { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
