using System;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Settings;
using SolmeVel.Constants;
using SolmeVel.Model;
using SolmeVel.Resx;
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
            var email = EmailEntry.Text?.Trim();
            var password = PasswordEntry.Text;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                await DisplayAlert(AppResources.Error, AppResources.EmailPasswordEmptyError, AppResources.Ok);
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
                await DisplayAlert(AppResources.UnableToLogIn, AppResources.PleaseCheckInternetConnection, AppResources.Ok);
                return;
            }
            if (!result.Ok)
            {
                await DisplayAlert(AppResources.UnableToLogIn, AppResources.EmailAndPasswordDoNotMatch, AppResources.Ok);
                return;
            }
            var user = new MyMobileUser { Email = result.Result.userName, AccessToken = result.Result.access_token };
            Service.Settings.Settings.User = user;
            CrossSettings.Current.AddOrUpdateValue(SettingsConst.UserKey, JsonConvert.SerializeObject(user));
            AppCenter.SetUserId(user.Email);
            // What the pages read of the account from the local settings.
            LocalDBManager.Instance.SetDBSetting("email", result.Result.userName);
            LocalDBManager.Instance.SetDBSetting("firstname", result.Result.firstName);
            LocalDBManager.Instance.SetDBSetting("massunit", result.Result.massUnit);
            LocalDBManager.Instance.SetDBSetting("creation_date", result.Result.creationDate.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (LocalDBManager.Instance.GetDBSetting("reprange") == null)
            {
                LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
                LocalDBManager.Instance.SetDBSetting("repsminimum", "5");
                LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
            }
            Application.Current.MainPage = new MainHomePage();
        }
    }
}
