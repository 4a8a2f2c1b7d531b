namespace SolmeVel.Message
{
    // Sent under "SignupFinishMessage" when a new account is set up; the home page shows its walkthrough.
    public class SignupFinishMessage
    {
    }
}
