namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class RegisterModel
    {
        public string Firstname { get; set; }
        public string EmailAddress { get; set; }
        public string Password { get; set; }
        public int Last4 { get; set; }
    }
}
