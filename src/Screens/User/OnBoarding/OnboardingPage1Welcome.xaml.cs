/*
 * Runs the first onboarding screen. It makes sure an app language setting exists, defaulting to
 * "en", then applies it as the locale and fills every label from the localized resources. From
 * here the user picks a gender, which opens a body-type page, or goes on to the existing-account
 * page. The constructor wires the two link taps and subscribes to "LocalizeUpdated", so the text
 * refreshes whenever a language change is broadcast. OnBeforeShow then sets the locale and text
 * each time the page is about to appear.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Localize;
using SolmeVel.Message;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingPage1Welcome : SolmeVelPage
    {

        public OnboardingPage1Welcome()
        {
            this.HasSlideMenu = false;
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // This defaults to English because RefreshLocalized and setLocale read the setting's
            // Value directly and would fail on a missing entry.
            if (LocalDBManager.Instance.GetDBSetting("AppLanguage") == null)
            {
                LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
            }
            // The subscription is keyed to this page, so any LanguageChangeMessage sent as
            // "LocalizeUpdated" relabels it, including the one setLocale sends.
            MessagingCenter.Subscribe(this, "LocalizeUpdated", (LanguageChangeMessage obj) => {

                this.RefreshLocalized();
            });

            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, e) => {
                Device.OpenUri(new Uri("http://fitnessapp.example/news/terms/"));
            };
            TermsOfUse.GestureRecognizers.Add(tapGesture);

            var tapGestureBtn = new TapGestureRecognizer();
            tapGestureBtn.Tapped += (s, e) => {
                Device.OpenUri(new Uri("http://fitnessapp.example/news/privacy/"));
            };
            PrivacyPolicy.GestureRecognizers.Add(tapGestureBtn);

            // This sets the stored background image and tells listeners to reload it.
            LocalDBManager.Instance.SetDBSetting("BackgroundImage", "SolmeVelLogo.png");
            MessagingCenter.Send(this, "BackgroundImageUpdated");
        }

        /// <summary>
        /// Returning true consumes the back press, so the hardware back button cannot leave this
        /// screen.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        public override void OnBeforeShow()
        {
            base.OnBeforeShow();

            // This check repeats the constructor's because the two calls below also read the
            // setting's Value.
            if (LocalDBManager.Instance.GetDBSetting("AppLanguage") == null)
            {
                LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
            }
            RefreshLocalized();
            // setLocale applies the culture and refreshes again, so the labels end up in the
            // stored language.
            setLocale();
        }
        private void RefreshLocalized()
        {
            // This looks up the stored code among the app languages; with no match, the flag and
            // button keep their old values while the labels still update.
            var language = Helpers.Languages.GetAppLanguages().Where(x => x.LanguageCode.Equals(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value)).FirstOrDefault();
            if (language != null)
            {
                FlagImage.Source = language.FlagImage;
                BtnChangeLanguage.Text = language.LanguageName;
            }

            // AppResources strings follow the current culture that setLocale set.
            LblWelcomeTo.Text = Resx.AppResources.WelcomeTo;
            LblSolmeVel.Text = Resx.AppResources.DrMuslce;
            LblIHelpYou.Text = Resx.AppResources.IHelpYouTransformYourBody;
            LblByLift.Text = Resx.AppResources.ByLiftingWeightsUsingScience;
            LblSmartProgram.Text = Resx.AppResources.AndASmartProgramThatLevels;
            LblUpWithYou.Text = Resx.AppResources.UpWithYouAutomatically;
            LblHelpMeCustomize.Text = Resx.AppResources.HelpMeCustomizeYourProgramAreYouA;
            BtnMan.Text = Resx.AppResources.Man;
            BtnWoman.Text = Resx.AppResources.Woman;
            BtnAlreadyHaveanAccount.Text = Resx.AppResources.AlreadyHaveAnAccount;
            LblByContinue.Text = Resx.AppResources.ByContinuingYouAgreeToOur;
            TermsOfUse.Text = Resx.AppResources.TermsOfUse;
            LblAnd.Text = Resx.AppResources.And;
            PrivacyPolicy.Text = Resx.AppResources.PrivacyPolicy;
        }

        void ManClicked(object sender, EventArgs e)
        {
            // The chosen gender is stored in the local settings before the matching body-type page
            // is pushed.
            LocalDBManager.Instance.SetDBSetting("gender", "Man");
            PagesFactory.PushAsync<OnBoardingManBodyType>(false);
        }

        void WomanClicked(object sender, EventArgs e)
        {
            LocalDBManager.Instance.SetDBSetting("gender", "Woman");
            PagesFactory.PushAsync<OnBoardingWomanBodyType>(false);
        }

        async void AlreadyHaveAccountClicked(object sender, EventArgs e)
        {
            ((App)App.Current).displayCreateNewAccount = true;
            await PagesFactory.PushAsync<WelcomePage>(false);
        }

        private void setLocale()
        {

            // With no platform ILocalize implementation, nothing is changed or broadcast here.
            var localize = DependencyService.Get<ILocalize>();
            if (localize != null)
            {
                localize.SetLocale(new CultureInfo(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value));
                // This broadcast also reaches this page's own subscription, so RefreshLocalized
                // runs once through the message and once more below.
                MessagingCenter.Send(new LanguageChangeMessage(), "LocalizeUpdated");
                RefreshLocalized();
            }
        }

        private void ChangeLanguage_Tapped(object sender, EventArgs e)
        {
            // The language page runs OnBeforeShow by hand and is then shown modally on the main
            // thread.
            Device.BeginInvokeOnMainThread(() => {
                var languageView = new LanguagesPage();
                languageView.OnBeforeShow();
                Navigation.PushModalAsync(languageView);
            });

        }
    }
}
