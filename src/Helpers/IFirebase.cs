namespace SolmeVel.Helpers
{
    // Analytics, from DependencyService (the phone registers it).
    public interface IFirebase
    {
        void SetScreenName(string screenName);

        void LogEvent(string name, string value);

        void SetUserId(string userId);
    }
}
