// Part of the phone stand-in: the platform services the app asks DependencyService for.
using System;
using System.Threading.Tasks;
using SolmeVel;
using SolmeVel.Dependencies;
using SolmeVel.Helpers;
using SolmeVel.Localize;

namespace Phone
{
    // The app store. This phone has no store account: no subscription is active and a purchase
    // can't be made. Only a test's own call to SetSubscribedForTest changes what it answers.
    public class Billing : ISolmeVelSubcription
    {
        readonly Phone phone;
        bool subscribed;

        public Billing(Phone phone) => this.phone = phone;

        public void SetSubscribedForTest(bool value) => subscribed = value;

        public bool IsActiveSubscriptions() => subscribed;
        public bool IsMonthlyAccessPuchased() => subscribed;
        public bool IsYearlyAccessPuchased() => false;
        public Task<string> GetMonthlyButtonLabel() => Task.FromResult("Sign up monthly");
        public Task<string> GetYearlyButtonLabel() => Task.FromResult("Sign up annual");

        public Task BuyMonthlyAccess() => Refuse();
        public Task BuyYearlyAccess() => Refuse();
        public void RestorePurchases() => phone.Notice("[store: no purchase to restore]");

        Task Refuse()
        {
            phone.Notice("[store: purchases are not available on this phone]");
            return Task.CompletedTask;
        }

        public event Action OnMonthlyAccessPurchased;
        public event Action OnYearlyAccessPurchased;
    }

    // Analytics: the events are shown, nothing is sent.
    class Firebase : IFirebase
    {
        readonly Phone phone;
        public Firebase(Phone phone) => this.phone = phone;
        public void SetScreenName(string screenName) => Console.Error.WriteLine($"[analytics] screen {screenName}");
        public void LogEvent(string name, string value) => phone.Notice($"[analytics] {name} {value}");
        public void SetUserId(string userId) => Console.Error.WriteLine($"[analytics] user {userId}");
    }

    // Facebook: the phone's user is signed in; what the app shares is shown, nothing is posted.
    class Facebook : IFacebookManager
    {
        readonly Phone phone;
        public Facebook(Phone phone) => this.phone = phone;
        public Task<string> Login() => Task.FromResult("phone user");
        public void ShareText(string text, string url) => phone.Notice($"[facebook: shared \"{text}\" {url}]");
    }

    class VersionInfo : IVersionInfoService
    {
        // The version code of the app installed on this phone.
        public const int Code = 1;
        public int GetVersionInfo() => Code;
    }

    class KillApp : IKillAppService
    {
        readonly Phone phone;
        public KillApp(Phone phone) => this.phone = phone;
        public void ExitApp() => phone.End("[the app closed itself]");
    }

    // The phone's language: the app's main thread takes the culture the app chooses.
    class Localize : ILocalize
    {
        public void SetLocale(System.Globalization.CultureInfo ci)
        {
            System.Globalization.CultureInfo.CurrentCulture = ci;
            System.Globalization.CultureInfo.CurrentUICulture = ci;
        }
    }

    class Keyboard : IKeyboardHelper
    {
        public void HideKeyboard()
        {
        }
    }
}
