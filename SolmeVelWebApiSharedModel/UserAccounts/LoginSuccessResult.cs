using System;

namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class LoginSuccessResult
    {
        public string access_token { get; set; }
        public string userName { get; set; }
        // What the app keeps of the account at sign-in: the first name, the mass unit ("kg" or
        // "lb") and when the account was created (UTC).
        public string firstName { get; set; }
        public string massUnit { get; set; }
        public DateTime creationDate { get; set; }
    }
}
