using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Service;
using SolmeVel.View;
using SolmeVelWebApiSharedModel;
using SolmeVelWebApiSharedModel.UserAccounts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    // The end of the onboarding: the new user's account is created with an email and a password,
    // its settings and program on the server are the answers kept in the local settings, and home
    // opens for the new user.
    // Reached from "Already have an account?" (App.displayCreateNewAccount), it signs in instead
    // and offers to create a new account.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomePage : SolmeVelPage
    {
        public WelcomePage()
        {
            InitializeComponent();
            HasSlideMenu = false;
            ToolbarItems.Clear();

            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        bool SignsIn => ((App)Application.Current).displayCreateNewAccount;

        // The same page serves both ways in: the flag is read each time it is shown.
        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
            RefreshLocalized();
        }

        void RefreshLocalized()
        {
            LblWelcome.Text = SignsIn ? AppResources.LogInWithEmail : AppResources.CreateAccountWithWmail;
            EmailEntry.Placeholder = AppResources.TapToEnterYourEmail;
            PasswordEntry.Placeholder = SignsIn ? AppResources.TapToEnterYourPassword : AppResources.TapToCreateYourPassword;
            BtnContinue.Text = SignsIn ? AppResources.LogIn : AppResources.CreateAccount;
            BtnCreateNewAccount.Text = AppResources.CreateNewAccount;
            BtnCreateNewAccount.IsVisible = SignsIn;
        }

        // Back to the onboarding's first question.
        async void CreateNewAccountClicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<OnboardingPage1Welcome>(false);
        }

        async void ContinueClicked(object sender, EventArgs e)
        {
            var email = EmailEntry.Text?.Trim();
            var password = PasswordEntry.Text;
            if (SignsIn)
            {
                await LoginPage.SignIn(this, email, password);
                return;
            }
            var db = LocalDBManager.Instance;
            WebApiResult<LoginSuccessResult> result;
            try
            {
                result = await Task.Run(() => SolmeVelWebApi.UserAccounts.UserAccountsRegister(new RegisterModel { Firstname = db.GetDBSetting("firstname")?.Value, EmailAddress = email, Password = password, Gender = db.GetDBSetting("gender")?.Value }));
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, SolmeVelWebApiSharedModel.Tools.Consts.AppCenterAttachment("UserAccountsRegister", new { EmailAddress = email }));
                await DisplayAlert(AppResources.Error, AppResources.PleaseCheckInternetConnection, AppResources.Ok);
                return;
            }
            if (!result.Ok)
            {
                await DisplayAlert(AppResources.Error, result.ErrorMessage, AppResources.Ok);
                return;
            }
            // Keeping the user writes the server's unit: the one chosen is read first.
            var massunit = db.GetDBSetting("massunit")?.Value;
            LoginPage.KeepUser(result.Result);
            try
            {
                await SendAnswers(massunit);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex, SolmeVelWebApiSharedModel.Tools.Consts.AppCenterAttachment("SendAnswers", new { EmailAddress = email }));
            }
            App.IsNewUser = App.IsNewFirstTime = true;
            ((App)Application.Current).ShowHome();
            // Set by the first-name page: the home page shows its walkthrough to the new user.
            if (CurrentLog.Instance.ShowWelcomePopUp)
                MessagingCenter.Send(new SignupFinishMessage(), "SignupFinishMessage");
        }

        // The onboarding's answers become the account's settings, on the phone and on the server.
        static async Task SendAnswers(string massunit)
        {
            var db = LocalDBManager.Instance;
            var client = SolmeVelRestClient.Instance;
            db.SetDBSetting("massunit", massunit);
            await client.SetUserMassUnit(new UserInfosModel { MassUnit = massunit });
            await client.SetRepsMinimum(new SingleIntegerModel { IntValue = int.Parse(db.GetDBSetting("repsminimum").Value, CultureInfo.InvariantCulture) });
            await client.SetRepsMaximum(new SingleIntegerModel { IntValue = int.Parse(db.GetDBSetting("repsmaximum").Value, CultureInfo.InvariantCulture) });
            await client.SetUserSetStyle(new UserInfosModel { IsNormalSet = db.GetDBSetting("SetStyle")?.Value == "Normal" });

            // Entered in the unit chosen next; the settings pages read it in kg.
            var increments = db.GetDBSetting("workout_increments")?.Value;
            if (increments != null)
            {
                var weight = new MultiUnityWeight(Convert.ToDecimal(increments.Replace(",", "."), CultureInfo.InvariantCulture), massunit, true);
                db.SetDBSetting("workout_increments", weight.Kg.ToString(CultureInfo.InvariantCulture));
                await client.SetUserIncrements(new UserInfosModel { Increments = weight });
            }

            // The place gives the equipment: a gym has all of it (no filter), a home gym all but a
            // pulley, bodyweight only none.
            var place = db.GetDBSetting("workout_place")?.Value;
            var equipment = new EquipmentModel
            {
                IsEquipmentEnabled = place != "gym",
                IsChinUpBarEnabled = place != "homeBodyweightOnly",
                IsDumbbellEnabled = place != "homeBodyweightOnly",
                IsPlateEnabled = place != "homeBodyweightOnly",
                IsPullyEnabled = place == "gym"
            };
            LoginPage.KeepEquipment(equipment);
            await client.SetUserEquipmentSettings(equipment);

            // The program page's suggestion: its first workout is next, which puts the account on
            // that program; the app keeps the program and workout the server then holds.
            await client.SaveWorkoutV2(long.Parse(db.GetDBSetting("recommendedWorkoutId").Value, CultureInfo.InvariantCulture));
            var info = await client.GetUserProgramInfo();
            db.SetDBSetting("recommendedWorkoutId", info.NextWorkoutTemplate.Id.ToString(CultureInfo.InvariantCulture));
            db.SetDBSetting("recommendedWorkoutLabel", info.NextWorkoutTemplate.Label);
            db.SetDBSetting("recommendedProgramId", info.RecommendedProgram.Id.ToString(CultureInfo.InvariantCulture));
            db.SetDBSetting("recommendedProgramLabel", info.RecommendedProgram.Label);
            db.SetDBSetting("recommendedRemainingWorkout", info.RecommendedProgram.RemainingToLevelUp.ToString(CultureInfo.InvariantCulture));
        }
    }
}
