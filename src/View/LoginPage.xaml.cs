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
using SolmeVelWebApiSharedModel;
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
            KeepSettings(result.Result);
            ((App)Application.Current).ShowHome();
        }

        // Keeps the signed-in user the way App restores it, and what the pages read of the
        // account in the local settings. The new account of the welcome page is kept this way too.
        public static void KeepUser(LoginSuccessResult account)
        {
            var user = new MyMobileUser { Email = account.userName, EmailProvider = account.emailProvider, AccessToken = account.access_token };
            Service.Settings.Settings.User = user;
            CrossSettings.Current.AddOrUpdateValue(SettingsConst.UserKey, JsonConvert.SerializeObject(user));
            AppCenter.SetUserId(user.Email);
            // What the pages read of the account from the local settings.
            LocalDBManager.Instance.SetDBSetting("email", account.userName);
            LocalDBManager.Instance.SetDBSetting("firstname", account.firstName);
            LocalDBManager.Instance.SetDBSetting("massunit", account.massUnit);
            LocalDBManager.Instance.SetDBSetting("creation_date", account.creationDate.ToUniversalTime().Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture));
            LocalDBManager.Instance.SetDBSetting("gender", account.gender);
        }

        // The account's settings as the web API holds them (as the app last sent them), in the
        // local settings the pages read; what it holds none of is left to the pages' defaults.
        // A new account of the welcome page sends its onboarding's answers instead.
        static void KeepSettings(LoginSuccessResult account)
        {
            var db = LocalDBManager.Instance;
            var settings = account.settings;
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            var range = $"{account.repsMinimum}-{account.repsMaximum}";
            db.SetDBSetting("reprange", range == "5-12" ? "BuildMuscle" : range == "8-15" ? "BuildMuscleBurnFat" : range == "12-20" ? "FatBurning" : "Custom");
            db.SetDBSetting("repsminimum", account.repsMinimum.ToString(invariant));
            db.SetDBSetting("repsmaximum", account.repsMaximum.ToString(invariant));
            // True normal sets, false rest-pause, null pyramid (kept as normal sets).
            db.SetDBSetting("SetStyle", settings.IsNormalSet == false ? "RestPause" : "Normal");
            db.SetDBSetting("IsPyramid", Text(settings.IsNormalSet == null));
            // Counts and weights (in kg): an entry left empty is no setting.
            if (settings.SetCount != null)
                db.SetDBSetting("WorkSetCount", settings.SetCount.Value.ToString(invariant));
            if (settings.WarmupsValue != null)
                db.SetDBSetting("warmups", settings.WarmupsValue.Value.ToString(invariant));
            if (settings.Increments != null)
                db.SetDBSetting("workout_increments", settings.Increments.Kg.ToString(invariant));
            if (settings.Max != null)
                db.SetDBSetting("workout_max", settings.Max.Kg.ToString(invariant));
            if (settings.Min != null)
                db.SetDBSetting("workout_min", settings.Min.Kg.ToString(invariant));
            if (settings.IsBackOffSet != null)
                db.SetDBSetting("BackOffSet", Text(settings.IsBackOffSet.Value));
            db.SetDBSetting("QuickMode", Text(settings.IsQuickMode));
            db.SetDBSetting("Cardio", Text(settings.IsCardio));
            KeepEquipment(account.equipment);
        }

        static string Text(bool value) => value ? "true" : "false";

        // The equipment the account trains with, in the local settings the pages read.
        public static void KeepEquipment(EquipmentModel equipment)
        {
            var db = LocalDBManager.Instance;
            db.SetDBSetting("Equipment", Text(equipment.IsEquipmentEnabled));
            db.SetDBSetting("ChinUp", Text(equipment.IsChinUpBarEnabled));
            db.SetDBSetting("Dumbbell", Text(equipment.IsDumbbellEnabled));
            db.SetDBSetting("Plate", Text(equipment.IsPlateEnabled));
            db.SetDBSetting("Pully", Text(equipment.IsPullyEnabled));
        }
    }
}
