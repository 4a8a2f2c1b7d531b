namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class LoginSuccessResult
    {
        public string access_token { get; set; }
        public string userName { get; set; }
        public string firstName { get; set; }
    }
}
