using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Settings;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Model;
using SolmeVel.Resx;
using SolmeVel.Screens.User.OnBoarding;
using SolmeVel.Service;
using SolmeVelWebApiSharedModel.UserAccounts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.View
{
    // Signs in with email and password, keeps the user the way App restores it, then shows home.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            await SignIn(this, EmailEntry.Text?.Trim(), PasswordEntry.Text);
        }

        // A new user answers the onboarding's questions, which end in creating the account.
        async void CreateAccountButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<OnboardingPage1Welcome>();
        }

        // Signs in with email and password, keeps the user, then shows home; the page tells the
        // user why not. The onboarding's welcome page signs in this way too.
        public static async Task SignIn(Page page, string email, string password)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                await page.DisplayAlert(AppResources.Error, AppResources.EmailPasswordEmptyError, AppResources.Ok);
                return;
            }
            SolmeVelWebApiSharedModel.WebApiResult<LoginSuccessResult> result;
            try
            {
                result = await Task.Run(() => SolmeVelWebApi.UserAccounts.UserAccountsLogin(new LoginModel { Username = email, Password = password }));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, SolmeVelWebApiSharedModel.Tools.Consts.AppCenterAttachment("UserAccountsLogin", new { Username = email }));
                await page.DisplayAlert(AppResources.UnableToLogIn, AppResources.PleaseCheckInternetConnection, AppResources.Ok);
                return;
            }
            if (!result.Ok)
            {
                await page.DisplayAlert(AppResources.UnableToLogIn, AppResources.EmailAndPasswordDoNotMatch, AppResources.Ok);
                return;
            }
            KeepUser(result.Result);
            Application.Current.MainPage = new MainHomePage();
        }

        // Keeps the signed-in user the way App restores it, and what the pages read of the
        // account in the local settings. The new account of the welcome page is kept this way too.
        public static void KeepUser(LoginSuccessResult account)
        {
            var user = new MyMobileUser { Email = account.userName, AccessToken = account.access_token };
            Service.Settings.Settings.User = user;
            CrossSettings.Current.AddOrUpdateValue(SettingsConst.UserKey, JsonConvert.SerializeObject(user));
            AppCenter.SetUserId(user.Email);
            // What the pages read of the account from the local settings.
            LocalDBManager.Instance.SetDBSetting("email", account.userName);
            LocalDBManager.Instance.SetDBSetting("firstname", account.firstName);
            LocalDBManager.Instance.SetDBSetting("massunit", account.massUnit);
            LocalDBManager.Instance.SetDBSetting("creation_date", account.creationDate.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (LocalDBManager.Instance.GetDBSetting("reprange") == null)
            {
                LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
                LocalDBManager.Instance.SetDBSetting("repsminimum", "5");
                LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
            }
        }
    }
}
