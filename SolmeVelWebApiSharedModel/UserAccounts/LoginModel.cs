/*
 * Carries the username and password that a login request sends.
 */
namespace SolmeVelWebApiSharedModel.UserAccounts
{
    public class LoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
