/*
 * Shows a localized onboarding question with three answer buttons and moves to the next onboarding
 * screen on a click.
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
    public partial class OnBoardingManBodySkinny : SolmeVelPage
    {
        public OnBoardingManBodySkinny()
        {
            HasSlideMenu = false;
            InitializeComponent();
            ToolbarItems.Clear();

            // Sets the texts once now, because the subscription below only runs on later language
            // changes.
            RefreshLocalized();
            // Re-reads all five resource strings whenever a "LocalizeUpdated" message arrives, so
            // the visible text follows the new language.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });

        }

        void RefreshLocalized()
        {
            LblSkinneyMenOften.Text = AppResources.SkinnyMenOften;
            LblHaveAHardTimeGaining.Text = AppResources.HaveAHardTimeGainingWeightSomeSayIEatConstantlyAndWorkMyButtOff;
            BtnYesIHaveAHardTime.Text = AppResources.YesIHaveAHardTimeGaining;
            BtnNoIdontHaveHardTime.Text = AppResources.NoIDontHaveAHardTime;
            BtnNotSureINeverLiftedBefore.Text = AppResources.NotSureIveNeverLiftedBefore;
        }

        /// <summary>
        /// The sender is ignored, so every control wired to this handler opens the same next page.
        /// </summary>
        void SkinnyClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingManBodySkinny2>();
        }
    }

}
