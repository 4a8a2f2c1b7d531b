/*
 * Collects the user's first name during onboarding and then moves on to the welcome page. The
 * constructor makes the terms and privacy labels tappable, so each opens its web page. It fills
 * all visible text from the localized resources, and fills it again whenever a "LocalizeUpdated"
 * language-change message arrives. Tapping Next saves the name and a default style to local
 * settings. It then sets flags for the welcome pop-up and account creation before navigating.
 */
using System;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage10Firtname : SolmeVelPage
    {
        public OnboardingPage10Firtname() : base()
        {
            InitializeComponent();

            // Turns the slide menu flag off and empties the toolbar, so this onboarding step shows
            // no toolbar items.
            HasSlideMenu = false;
            ToolbarItems.Clear();

            TapGestureRecognizer termsTapGesture = new TapGestureRecognizer();
            termsTapGesture.Tapped += (s, e) =>
            {
                  Device.OpenUri(new Uri("http://training.example/news/terms/"));
            };
            TermsOfUse.GestureRecognizers.Add(termsTapGesture);


            TapGestureRecognizer privacyTapGesture = new TapGestureRecognizer();
            privacyTapGesture.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("http://training.example/news/privacy/"));
            };
            PrivacyPolicy.GestureRecognizers.Add(privacyTapGesture);
            // Called once here so the labels have text on first display; the subscription below
            // only re-runs it after a later language change.
            RefreshLocalized();

            MessagingCenter.Subscribe<LanguageChangeMessage>(
               this,
               "LocalizeUpdated",
               (obj) =>
               {
                   // Make updates to UI here
                   RefreshLocalized();
               });
        }

        private void RefreshLocalized()
        {
            LblNewRecord.Text = AppResources.NewRecord;
            LblYouHaveSetA.Text = AppResources.YouHaveSetA;
            LblPleaseEnterfirstname.Text = AppResources.PleaseEnterYourFirstnameSoICan;
            LblAnd.Text = AppResources.And;
            ByContinueAgree.Text = AppResources.ByContinuingYouAgreeToOur;
            PrivacyPolicy.Text = AppResources.PrivacyPolicy;
            TermsOfUse.Text = AppResources.TermsOfUseLower;
            FirstnameEntry.Placeholder = AppResources.TapToEnterYourFirstName;
            BtnNext.Text = AppResources.Next;
        }


        async void NextClicked(object sender, EventArgs e)
        {
            // A null or empty entry makes the button do nothing, with no message shown. A name
            // made only of spaces still passes this check.
            if (!String.IsNullOrEmpty(FirstnameEntry.Text))
            {

                LocalDBManager.Instance.SetDBSetting("firstname", FirstnameEntry.Text);
                // The style is fixed to "RestPause" at this step, whatever was stored before.
                LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");


                // Both flags are set before the push, so they are already in place when
                // WelcomePage is created.
                CurrentLog.Instance.ShowWelcomePopUp = true;
                App app = Application.Current as App;
                app.displayCreateNewAccount = false;
                await PagesFactory.PushAsync<WelcomePage>(false);
            }

        }
    }
}
