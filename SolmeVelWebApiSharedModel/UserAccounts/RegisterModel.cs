namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class RegisterModel
    {
        public string Firstname { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public int Last4 { get; set; }
        // The onboarding's answer ("Man" or "Woman") and the account's email provider (null for none).
        public string Gender { get; set; }
        public string EmailProvider { get; set; }
    }
}
