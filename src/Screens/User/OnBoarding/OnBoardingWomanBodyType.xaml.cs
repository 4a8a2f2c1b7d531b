/*
 * Shows an onboarding page where the user picks one of three body types, and each button pushes
 * its own follow-up page. All visible text comes from localized resources. It is set once at
 * construction and set again whenever a "LocalizeUpdated" language message arrives.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Resx;
using SolmeVel.Helpers;
using SolmeVel.Message;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnBoardingWomanBodyType : SolmeVel.Layout.SolmeVelPage
    {
        public OnBoardingWomanBodyType()
        {
            InitializeComponent();

            HasSlideMenu = false;
            this.ToolbarItems.Clear();

            RefreshLocalized();
            // Re-running the assignment lets the labels already on screen switch language without
            // rebuilding the page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });
        }

        /// <summary>
        /// Each string is read from AppResources at call time, so every call picks up the currently
        /// selected language.
        /// </summary>
        private void RefreshLocalized()
        {
            LblWoman.Text = AppResources.Woman;
            LblBodyType.Text = AppResources.PleaseTellMeAboutYourBodyType;

            btnThin.Text = AppResources.Thin;
            BtnMidSize.Text = AppResources.Midsize;
            BtnFullFigured.Text = AppResources.FullFigured;
        }

        void ThinClicked(object sender , System.EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingWomanBodyThin>(false);
        }
        void MidsizeClicked(object sender , System.EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingWomanBodyMidsize>(false);
        }
        void FullFClicked(object sender , System.EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingWomanBodyFullF>(false);
        }
    }
}
