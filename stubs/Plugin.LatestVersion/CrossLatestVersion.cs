// Stand-in for the Xam.Plugin.LatestVersion package (asks the app store for the app's latest
// version), which is not served here: there is no store, so the installed version is the latest.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.LatestVersion
{
    public static class CrossLatestVersion
    {
        public static LatestVersionService Current { get; } = new LatestVersionService();
    }

    public class LatestVersionService
    {
        public Task<bool> IsUsingLatestVersion() => Task.FromResult(true);

        // The installed version: the running app's assembly version.
        public Task<string> GetLatestVersionNumber() =>
            Task.FromResult(Application.Current?.GetType().Assembly.GetName().Version?.ToString());

        // There is no store to open.
        public Task OpenAppInStore() => Task.CompletedTask;
    }
}
