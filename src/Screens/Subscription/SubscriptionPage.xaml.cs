/*
 * Drives a subscription sales page: the constructor wires static links, platform-specific restore
 * and the two buy buttons, and subscribes to messages that forward purchase records to the server.
 * Each time the page is about to show, OnBeforeShow resets the layout and then picks one of four
 * states: earlier-version user, monthly subscriber, yearly subscriber, or no purchase. The first
 * three states reuse the monthly button as an "already have access" button that opens MainAIPage.
 * The no-purchase state fills both buy buttons with store labels. RefreshLocalized sets the
 * translatable texts and runs again whenever a LocalizeUpdated message arrives.
 */
using System;
using Xamarin.Forms;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Dependencies;
using SolmeVel.Message;
using SolmeVel.Helpers;
using SolmeVel.Screens.User;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Subscription
{
    public partial class SubscriptionPage : SolmeVelPage
    {
        public SubscriptionPage()
        {
            InitializeComponent();

            // A purchase message with a null model is ignored; otherwise the model is stamped with
            // the stored email and sent to the server.
            MessagingCenter.Subscribe<SubscriptionModel>(this, "SubscriptionPurchaseMessage", (obj) => {

                if (obj == null)
                {
                    return;
                }

                UpdateSubscriptionData(obj);
            });

            // Same as the handler above, but it calls the server variant that only adds the record
            // when none exists yet.
            MessagingCenter.Subscribe<SubscriptionModel>(this, "SubscriptionPurchaseIfNotExistMessage", (obj) => {

                if (obj == null)
                {
                    return;
                }

                AddSubscriptionDataIfNotExist(obj);
            });

            EmailSupportButton.Clicked += (sender, e) =>
            {
                Device.OpenUri(new System.Uri("mailto:support@fitness-coach.example?subject=Subscription%20question"));
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            tapGestureRecognizer.Tapped += (s, e) => { Device.OpenUri(new System.Uri("http://fitness-coach.example/news/terms/")); };
            TermsOfUse.GestureRecognizers.Add(tapGestureRecognizer);

            var tapGestureRecognizer1 = new TapGestureRecognizer();
            tapGestureRecognizer1.NumberOfTapsRequired = 1;
            tapGestureRecognizer1.Tapped += (s, e) => { Device.OpenUri(new System.Uri("http://fitness-coach.example/news/privacy/")); };
            PrivacyPolicy.GestureRecognizers.Add(tapGestureRecognizer1);
            // Shown here by default, and hidden later by HideTermsOfUseLables once OnBeforeShow
            // finds the user already has access.
            SignUpLabelLine3.IsVisible = true;
            SignUpLabelLine4.IsVisible = true;

            // Only iOS makes the restore button visible and attaches its handler, so on Android it
            // keeps whatever visibility the markup gives it.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    RestorePurchaseButton.IsVisible = true;
                    RestorePurchaseButton.Clicked += (sender, e) =>
                    {
                        DependencyService.Get<ISolmeVelSubcription>().RestorePurchases();
                    };

                    break;

            }
            RefreshLocalized();
            // Add event handlers for buttons
            BuyMonthlyAccessButton.Clicked += BuyMonthlyAccessButton_Clicked;
            BuyYearlyAccessButton.Clicked += BuyYearlyAccessButton_Clicked;

            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        void RefreshLocalized()
        {
            SignUpLabelLine1.Text = "Get a smart coach 24/7 for less than";
            SignUpLabelLine2.Text = "1 session with a personal trainer";

            GridTips.IsVisible = true;
            SignUpLabelHeading.IsVisible = true;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    SignUpLabelLine3.Text = AppResources.OnceYouConfirmYourSubscriptionPurchase;
                    SignUpLabelLine4.Text = AppResources.OnceYourSubscriptionIsActiveYourITunesAccountWill;

                    break;

                case Device.Android:
                    SignUpLabelLine3.Text = AppResources.ByTappingContinueYourPaymentWillBeChargedToYourGooglePlayAccount;
                    SignUpLabelLine4.Text = AppResources.YourSubscriptionWillRenewAutomatically;
                    break;

            }

            EmailSupportButton.Text = AppResources.EmailSupport;
            RestorePurchaseButton.Text = AppResources.RestorePurchase;
            TermsOfUse.Text = AppResources.TermsOfUse;
            PrivacyPolicy.Text = AppResources.PrivacyPolicy;
        }

        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();

            // Make all buttons invisible
            BuyMonthlyAccessButton.IsVisible = false;
            BuyYearlyAccessButton.IsVisible = false;

            GridTips.IsVisible = true;
            SignUpLabelHeading.IsVisible = true;
            SignUpLabelLine1.IsVisible = true;
            SignUpLabelLine2.IsVisible = true;

            SignUpLabelLine1.Text = "Get a smart coach 24/7 for less than";
            SignUpLabelLine2.Text = "1 session with a personal trainer";

            DependencyService.Get<IFirebase>().SetScreenName("subscription_page");

            // The server check runs before the local purchase checks, so an earlier-version user
            // sees "already have access" even with no store purchase.
            BooleanModel v1User = await SolmeVelRestClient.Instance.IsV1User();

            bool v1user = false;

            // A null reply counts as "not an earlier-version user", and the code goes on to the
            // store checks.
            if (v1User != null)
            {
                v1user = v1User.Result;
            }

            if (v1user)
            {
                // Show user already have acccess since the user is a V1 user
                GridTips.IsVisible = false;
                SignUpLabelHeading.IsVisible = false;

                BuyMonthlyAccessButton.IsVisible = true;
                BuyMonthlyAccessButton.Text = AppResources.YouAlreadyHaveAccess;
                SignUpLabelLine1.IsVisible = false;
                SignUpLabelLine2.Text = AppResources.ThankYou;
                HideTermsOfUseLables();

                // The monthly buy button already has BuyMonthlyAccessButton_Clicked from the
                // constructor, so in this state a tap raises that handler too, not just this
                // navigation.
                BuyMonthlyAccessButton.Clicked += async (object sender, EventArgs e) =>
                {
                    await PagesFactory.PushAsync<MainAIPage>(false);
                };
            }
            else if (DependencyService.Get<ISolmeVelSubcription>().IsMonthlyAccessPuchased())
            {
                // Show user already have acccess since then user has monthly access
                SignUpLabelLine1.IsVisible = false;
                GridTips.IsVisible = false;
                SignUpLabelHeading.IsVisible = false;
                SignUpLabelLine2.Text = AppResources.ThankYou;
                BuyMonthlyAccessButton.IsVisible = true;
                BuyMonthlyAccessButton.Text = AppResources.YouAlreadyHaveAccess;

                BuyMonthlyAccessButton.Clicked += async (object sender, EventArgs e) =>
                {
                    await PagesFactory.PushAsync<MainAIPage>(false);
                };

                HideTermsOfUseLables();
            }
            else if (DependencyService.Get<ISolmeVelSubcription>().IsYearlyAccessPuchased())
            {
                // Show user already have acccess since then user has a yearly access
                SignUpLabelLine1.IsVisible = false;
                GridTips.IsVisible = false;
                SignUpLabelHeading.IsVisible = false;
                SignUpLabelLine2.Text = AppResources.ThankYou;
                // The yearly state also uses the monthly button for the access message, and the
                // yearly button stays hidden from the reset above.
                BuyMonthlyAccessButton.IsVisible = true;
                BuyMonthlyAccessButton.Text = AppResources.YouAlreadyHaveAccess;

                BuyMonthlyAccessButton.Clicked += async (object sender, EventArgs e) =>
                {
                    await PagesFactory.PushAsync<MainAIPage>(false);
                };

                HideTermsOfUseLables();
            }
            else
            {
                // No previously purchased
                DependencyService.Get<ISolmeVelSubcription>().OnMonthlyAccessPurchased += async () =>
                {
                    await PagesFactory.PushAsync<MainAIPage>(false);
                };

                DependencyService.Get<ISolmeVelSubcription>().OnYearlyAccessPurchased += async () =>
                {
                    await PagesFactory.PushAsync<MainAIPage>(false);
                };

                // Show the buttons
                BuyMonthlyAccessButton.IsVisible = true;
                BuyYearlyAccessButton.IsVisible = true;

                string monthlyText = await DependencyService.Get<ISolmeVelSubcription>().GetMonthlyButtonLabel();
                // Translate
                monthlyText = monthlyText.Replace("Sign up monthly", AppResources.SignUpMonthly);
                monthlyText = monthlyText.Replace("month", AppResources.Month);
                BuyMonthlyAccessButton.Text = monthlyText;

                string annualText = await DependencyService.Get<ISolmeVelSubcription>().GetYearlyButtonLabel();
                // Translate
                annualText = annualText.Replace("year", AppResources.Year);
                annualText = annualText.Replace("Sign up annual", AppResources.SignUpAnnual);
                BuyYearlyAccessButton.Text = annualText;
            }
        }

        /// <summary>
        /// Starts the monthly store purchase. Navigation happens only through the
        /// OnMonthlyAccessPurchased handler attached in OnBeforeShow's no-purchase branch.
        /// </summary>
        async void BuyMonthlyAccessButton_Clicked(object sender, EventArgs e)
        {
            await DependencyService.Get<ISolmeVelSubcription>().BuyMonthlyAccess();
        }

        async void BuyYearlyAccessButton_Clicked(object sender, EventArgs e)
        {
            await DependencyService.Get<ISolmeVelSubcription>().BuyYearlyAccess();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Hides the two store notice lines, which only matter while a purchase is still possible.
        /// </summary>
        void HideTermsOfUseLables()
        {
            SignUpLabelLine3.IsVisible = false;
            SignUpLabelLine4.IsVisible = false;
        }

        /// <summary>
        /// Used for the SubscriptionPurchaseMessage message. The email saved in local settings is
        /// written into the model before it is sent, so the server can link the record to the
        /// signed-in user.
        /// </summary>
        private async void UpdateSubscriptionData(SubscriptionModel subscription)
        {
            try
            {
                StringModel email = LocalDBManager.Instance.GetDBSetting("email");

                // If the setting lookup returns null, reading Value throws here. The catch below
                // then ends the method and nothing is sent.
                subscription.Email = email.Value;

                // Any failure during the server call is also caught and discarded, so the caller
                // gets no error and no retry.
                await SolmeVelRestClient.Instance.SubscriptionDetail(subscription);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Like UpdateSubscriptionData, but used for SubscriptionPurchaseIfNotExistMessage. It
        /// calls the server endpoint that only stores the subscription when no record exists, and
        /// it handles a missing email and errors the same way.
        /// </summary>
        private async void AddSubscriptionDataIfNotExist(SubscriptionModel subscription)
        {

            try
            {
                StringModel email = LocalDBManager.Instance.GetDBSetting("email");

                subscription.Email = email.Value;

                await SolmeVelRestClient.Instance.SubscriptionDetailIfNotExist(subscription);
            }
            catch (Exception)
            {

            }
        }

    }
}
