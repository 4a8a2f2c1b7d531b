/*
 * Onboarding page that asks a man's body type. It fills its labels and buttons from localized
 * resources, and refreshes them whenever a language-change message arrives. Each of the three
 * buttons pushes its matching follow-up page.
 */
using System;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Message;
using SolmeVel.Helpers;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
	public partial class OnBoardingManBodyType : SolmeVelPage
	{
		public OnBoardingManBodyType()
		{
			InitializeComponent();
            HasSlideMenu = false;
            ToolbarItems.Clear();
            // Run once here so the texts are set before any language-change message arrives.
            RefreshLocalized();
            // The page itself is the subscriber, so every LocalizeUpdated message reapplies the
            // texts without rebuilding the page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });
        }

        void RefreshLocalized()
        {
            LblMan.Text = AppResources.Man;
            LblBodyType.Text = AppResources.WhatsYourBodyType;
            BtnBig.Text = AppResources.Big;
            BtnSkinny.Text = AppResources.Skinny;
            BtnMidSize.Text = AppResources.Midsize;
        }

        void SkinnyClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingManBodySkinny>(false);
        }

        void MidsizeClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingManBodyMidsize>(false);
        }

        void BigClicked(object sender, EventArgs e)
        {
            PagesFactory.PushAsync<OnBoardingManBodyBig>(false);
        }
	}
}
