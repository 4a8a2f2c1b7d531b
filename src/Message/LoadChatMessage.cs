namespace SolmeVel.Message
{
    // Sent under "LoadChatMessage" to make the chat views load; IsFromLogin first clears what a
    // previous user left in them.
    public class LoadChatMessage
    {
        public bool IsFromLogin { get; set; }
    }
}
