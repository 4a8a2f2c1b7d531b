namespace SolmeVel.Dependencies
{
    public interface IVersionInfoService
    {
        // The installed app's version code.
        int GetVersionInfo();
    }
}
