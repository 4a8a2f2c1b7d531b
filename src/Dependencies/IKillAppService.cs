/*
 * Lets shared code ask the platform to close the app.
 */
namespace SolmeVel.Dependencies
{
    public interface IKillAppService
    {
        void ExitApp();
    }
}
