using System.Threading.Tasks;

namespace SolmeVel.Dependencies
{
    // Facebook on the phone: the end of an exercise shares a new record with it.
    public interface IFacebookManager
    {
        // Signs in; the signed-in user's name, or null when the sign-in failed.
        Task<string> Login();

        // Shares the text with a link.
        void ShareText(string text, string url);
    }
}
