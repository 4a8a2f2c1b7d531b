using System;
using SolmeVel.Resx;
using System.Globalization;
using SolmeVel.Constants;
using SolmeVel.Service;
using SolmeVel.View;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using SolmeVel.Model;
using SolmeVelWebApiSharedModel.UserAccounts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public App()
        {
            // Crash reporting starts first so that failures while restoring settings or the user
            // are reported.
            AppCenter.Start("android=APP_CENTER_SECRET_PLACEHOLDER", typeof(Crashes));
            // Every error report is processed, with none filtered out.
            Crashes.ShouldProcessErrorReport = report => true;
            Crashes.ProcessErrorReportStarted = () => { Console.WriteLine("Crashes.ProcessErrorReportStarted()"); };
            Crashes.GetErrorAttachments = (report) =>
            {
                Console.WriteLine($"Crashes.GetErrorAttachments({report})");
                // Returning null sends reports without attachments.
                return null;
            };
            Crashes.SendingErrorReport += (sender, e) =>
            {
                Console.WriteLine("Crashes.SendingErrorReport");
            };
            Crashes.SentErrorReport += (sender, e) =>
            {
                Console.WriteLine("Crashes.SentErrorReport");
            };
            Crashes.FailedToSendErrorReport += (sender, e) =>
            {
                Console.WriteLine("Crashes.FailedToSendErrorReport");
            };

            // Culture is set before InitializeComponent because the App.xaml button styles take
            // their Text from the Translate extension, which reads this culture. A missing
            // language key falls back to "en".
            var culture = new CultureInfo(CrossSettings.Current.GetValueOrDefault(SettingsConst.LanguageKey, "en"));
            TranslateExtension.Culture = culture;

            if (CrossSettings.Current.Contains(SettingsConst.SettingsKey))
            {
                var settings = CrossSettings.Current.GetValueOrDefault(SettingsConst.SettingsKey, SettingsConst.SettingsDefaultValue);
                Service.Settings.Settings.SetSettings(Newtonsoft.Json.JsonConvert.DeserializeObject<MyMobileSettings>(settings));
            }

            if (CrossSettings.Current.Contains(SettingsConst.UserKey))
            {
                var userSettings = CrossSettings.Current.GetValueOrDefault(SettingsConst.UserKey, SettingsConst.UserKeyValue);
                // Restoring the user also tags later crash reports with the user's email.
                Service.Settings.Settings.User = (MyMobileUser)Newtonsoft.Json.JsonConvert.DeserializeObject<MyMobileUser>(userSettings).Clone();
                AppCenter.SetUserId(Service.Settings.Settings.User.Email);
            }

            // Resources are built here, so any culture change after this line would not reach the
            // style texts.
            InitializeComponent();

            if (!Service.Settings.Settings.IsLogin)
            {
                ShowLogin();
            }
            else
            {
                ShowHome();
            }

        }

        // The signed-in user's home, at the start, after signing in (LoginPage.SignIn) and for the
        // welcome page's new account. The chat home is built first: its load runs the trial check
        // that sets App.IsV1UserTrial.
        public void ShowHome()
        {
            MainPage = new MainHomePage();

            // Users of this email provider get the home page built with true instead; the replaced
            // chat home hears the app's messages no more.
            if (Service.Settings.Settings.User.EmailProvider == ProviderEmail.Space_Glow.EmailProvider)
            {
                Helpers.PagesFactory.Drop(MainPage);
                MainPage = new MainHomePage(true);
            }
        }

        // The login page of a first start, when no user is signed in.
        void ShowLogin()
        {
            // Starts as not OK so that a throwing lookup still leads to the normal login page.
            SolmeVelWebApiSharedModel.WebApiResult<Person> pers_result =  new SolmeVelWebApiSharedModel.WebApiResult<Person>() { Ok = false, ErrorMessage = ""};
            try
            {
                var searchLast4 = new SolmeVelWebApiSharedModel.SearchLast4 { Email = "jane.doe@example.com", Last4 =9991, Test =true };
                pers_result = SolmeVel.Service.SolmeVelWebApi.UserAccounts.UserAccountsGetPersonLast4(searchLast4);
            }
            catch (Exception ex)
            {
                //if error, then user will have to login using social logins
                Crashes.TrackError(ex, SolmeVelWebApiSharedModel.Tools.Consts.AppCenterAttachment("UserAccountsGetPersonLast4", new { Searh ="jane.doe@example.com" }));
                pers_result.Ok = false;
                pers_result.ErrorMessage = ex.Message;
            }
            // Only a successful lookup offers fingerprint login; any failure shows the login
            // page inside a NavigationPage.
            if(pers_result.Ok)
            {
                MainPage = new LoginWithFingerpringPage();
            }
            else
            {
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        // Logs out: forgets the signed-in user and what the phone keeps of the account (the kept
        // user, the local settings and database, the saved contexts), disconnects the chat and
        // shows the login page as at a first start; the pages of the shell it drops hear no more.
        public void LogOut()
        {
            Helpers.PagesFactory.Drop(MainPage);
            Service.Settings.Settings.User = null;
            CrossSettings.Current.Remove(SettingsConst.UserKey);
            LocalDBManager.Instance.Clear();
            UserWorkoutContexts.workouts = null;
            WorkoutLogContext.WorkoutLogSeriesByExerciseRef.Clear();
            SwapExericesContexts.Swaps.Clear();
            WorkoutListContexts.WorkoutsByExercise.Clear();
            foreach (var context in new SavedContext[] { UserWorkoutContexts, WorkoutLogContext, SwapExericesContexts, WorkoutListContexts })
                context.SaveContexts();
            FinishedExercices.Clear();
            IsV1User = IsV1UserTrial = IsNewUser = IsNewFirstTime = false;
            SendBird.SendBirdClient.Disconnect(() => { });
            ShowLogin();
        }
    }
}
