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
        // The account's settings as the app last sent them (the reps range and the equipment
        // have calls of their own), its gender ("Man" or "Woman") and its email provider (null
        // for none).
        public UserInfosModel settings { get; set; }
        public int repsMinimum { get; set; }
        public int repsMaximum { get; set; }
        public EquipmentModel equipment { get; set; }
        public string gender { get; set; }
        public string emailProvider { get; set; }
    }
}
