using System.Globalization;

namespace SolmeVel.Localize
{
    // The phone's language, from DependencyService (the phone registers it): the app's texts and
    // formats follow the culture set here.
    public interface ILocalize
    {
        void SetLocale(CultureInfo ci);
    }
}
