using System.Threading.Tasks;
using SolmeVel.Helpers;
using Xamarin.Forms;

namespace SolmeVel
{
    // App.Api: what the app tells of the user's training besides the web API's calls.
    public class AppApi
    {
        // An exercise was finished: the analytics hear of it, to ask the user for feedback.
        public Task SendFeedbackAlert()
        {
            DependencyService.Get<IFirebase>()?.LogEvent("feedback_alert", "exercise_finished");
            return Task.CompletedTask;
        }
    }
}
