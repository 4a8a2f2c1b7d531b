/*
 * Onboarding page that asks for the user's weight increment, restricts the entry to a number with
 * at most two decimals, and saves it as the "workout_increments" setting before moving to the next
 * page. Its labels are set once in the constructor and again whenever a "LocalizeUpdated" message
 * arrives.
 */
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace SolmeVel.Screens.User.OnBoarding
{
    public partial class OnboardingPage6Increments : SolmeVelPage
    {

        public OnboardingPage6Increments()
        {
            InitializeComponent();

            UnitEntry.TextChanged += UnitEntry_TextChanged;
            UnitEntry.Keyboard = Device.RuntimePlatform.Equals(Device.Android) ? Keyboard.Telephone : Keyboard.Numeric;

            RefreshLocalized();

            ToolbarItems.Clear();

            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            LblWhatWeightIncrementsDoYouUse.Text = AppResources.WhatWeightIncrementsDoYouUse;
            LblIfYouNotSureEnter1YouCan.Text = AppResources.IfYouAreNotSureEnter1YouCanChangeLater;
            BtnSave.Text = AppResources.Save;
            UnitEntry.Placeholder = AppResources.TapToEnterYourIncrements;
        }

        async void NextClicked(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(UnitEntry.Text))
            {
                double increments;
                // Commas become dots so "2,5" parses as 2.5 under the invariant culture; a failed
                // parse leaves increments at 0.
                double.TryParse(UnitEntry.Text.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out increments);
                // The zero check turns away both an entered 0 and unparsable text.
                if (!String.IsNullOrEmpty(increments.ToString()) && !increments.ToString().Equals("0"))
                {
                    // Stored with the invariant culture, so 2.5 is always saved as "2.5".
                    LocalDBManager.Instance.SetDBSetting("workout_increments", increments.ToString(CultureInfo.InvariantCulture));
                    Helpers.PagesFactory.PushAsync<OnboardingPage7MassUnit>(false);
                }
            }
        }

        private void UnitEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing "2.555" fails the two-decimal pattern, so the last character is dropped,
            // leaving "2.55"; setting Text raises this handler again for a fresh check.
            if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$", RegexOptions.Singleline, TimeSpan.FromMilliseconds(250)) && !String.IsNullOrEmpty(e.NewTextValue)) 
            { 
                UnitEntry.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }
    }
}
