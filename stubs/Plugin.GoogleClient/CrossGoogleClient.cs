// Stand-in for the Plugin.GoogleClient package (Google sign-in), which is not served here. The app
// imports Plugin.GoogleClient and Plugin.GoogleClient.Shared but calls nothing yet; the stand-in is
// a sign-in service whose login always reports that Google sign-in is not available (cancelled).
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public enum GoogleActionStatus { Canceled }

    public class GoogleResponse
    {
        public GoogleActionStatus Status { get; set; }
        public string Message { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        public static GoogleClientService Current { get; } = new GoogleClientService();
    }

    public class GoogleClientService
    {
        public Task<GoogleResponse> LoginAsync() => Task.FromResult(new GoogleResponse
        {
            Status = GoogleActionStatus.Canceled,
            Message = "Google sign-in is not available on this phone."
        });
    }
}
