namespace SolmeVel.Constants
{
    // The chat's fixed names.
    public static class ChatConstants
    {
        // The coach's account: the other member of each user's 1:1 support channel, the one who
        // sees every support conversation in the inbox and who may mute users in the group chat.
        public const string CoachEmail = "coach@example.com";
    }
}
