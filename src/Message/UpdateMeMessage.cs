namespace SolmeVel.Message
{
    // Sent under "UpdateMeMessage" when the user's data changed; receivers reload it.
    public class UpdateMeMessage
    {
    }
}
