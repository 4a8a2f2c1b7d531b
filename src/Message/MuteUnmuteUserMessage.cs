namespace SolmeVel.Message
{
    // Sent under "MuteUnmuteUserMessage" from a chat row: IsMuted tells whether the user with
    // UserId is muted now (so the receiver unmutes) or not (so it mutes).
    public class MuteUnmuteUserMessage
    {
        public bool IsMuted { get; set; }

        public string UserId { get; set; }
    }
}
