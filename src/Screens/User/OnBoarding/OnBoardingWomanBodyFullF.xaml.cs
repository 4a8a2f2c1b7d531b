/*
 * Shows one onboarding question with localized label and button text, and opens the
 * OnBoardingWomanBodyFullF2 page when FullFClicked runs; the text is set once at construction and
 * again on every language change message.
 */
using System;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
	public partial class OnBoardingWomanBodyFullF : SolmeVelPage
    {
        public OnBoardingWomanBodyFullF()
        {
            InitializeComponent();
            HasSlideMenu = false;

            ToolbarItems.Clear();

            RefreshLocalized();

            // Subscribing with this page as the subscriber lets already-visible text switch
            // language without rebuilding the page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        /// <summary>
        /// Assigns all four text values from AppResources, so it can safely run repeatedly.
        /// </summary>
        void RefreshLocalized()
        {
            LblFullFiguredOften.Text = AppResources.FullFiguredOften;
            LblHaveAHardTimeLosingWeightLookingAFood.Text = AppResources.HaveAHardTimeLosingWeightGetFatLookingAtFood;
            BtnYesICanGainWeightEasily.Text = AppResources.YesICanGainWeightEasily;
            NoIDontGainWeightEasily.Text = AppResources.NoIDontGainWeightThatEasily;
        }

        void FullFClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingWomanBodyFullF2>(false);
        }
	}
}
