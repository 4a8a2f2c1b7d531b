namespace SolmeVel.Message
{
    // Sent under "UnLoadChatMessage" to make the chat views let go of their channels.
    public class UnLoadChatMessage
    {
    }
}
