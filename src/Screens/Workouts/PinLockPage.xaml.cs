/*
 * Runs a six-digit unlock-code keypad. Digit buttons append to a string capped at six characters,
 * the eraser drops the last one, and UpdateText redraws six labels, showing each entered character
 * and a dot for each empty slot. Submitting sends the code to the REST client: on success the page
 * pops, otherwise the server's message is shown. The code is cleared on appearing and after each
 * submission.
 */
using SolmeVel.Resx;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinLockPage : SolmeVelPage
    {
        /// <summary>
        /// Digits typed so far; the guard in BtnDigit_Clicked keeps its length between 0 and 6.
        /// </summary>
        private string enteredText = "";
        /// <summary>
        /// Maps keys "l0" to "l5" onto the six display labels, so UpdateText can reach a slot by
        /// its index.
        /// </summary>
        private Dictionary<string, Label> lDict = new Dictionary<string, Label>();

        public PinLockPage()
        {
            InitializeComponent();
            this.ToolbarItems.Clear();
            NavigationPage.SetBackButtonTitle(this, "");
            BtnErase.Image = "backspace_white.png";
            lDict["l0"] = Lbl0;
            lDict["l1"] = Lbl1;
            lDict["l2"] = Lbl2;
            lDict["l3"] = Lbl3;
            lDict["l4"] = Lbl4;
            lDict["l5"] = Lbl5;
            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
                {
                    RefreshLocalized();
                }
            );
        }

        private void RefreshLocalized()
        {
            Title = AppResources.UnlockCode;
            LblUnlockCode.Text = AppResources.EnterUnlockCode;
            LblInvalidCode.Text = AppResources.InvalidCode;
            ConfirmCode.Text = AppResources.UnlockProgram;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IFirebase>().SetScreenName("pin_lock_page");
            // Clearing here means each return to the page starts with an empty code.
            enteredText = "";
            UpdateText();
        }

        private async void BtnDigit_Clicked(Object sender, EventArgs e)
        {
            // A seventh character would make UpdateText look up "l6", which is not in the
            // dictionary.
            if (enteredText.Length >= 6) return;
            LblInvalidCode.IsVisible = false;
            enteredText += ((Button)sender).Text;
            UpdateText();
        }

        private void Eraser_Clicked(Object sender, EventArgs e)
        {
            // Without this guard, Remove(-1) would throw on an empty string.
            if (enteredText.Length == 0) return;
            enteredText = enteredText.Remove(enteredText.Length - 1);
            UpdateText();
        }

        private void UpdateText()
        {
            // For "123", l0 to l2 show 1, 2 and 3, and l3 to l5 show dots.
            int it = 0;
            foreach (char k in enteredText.ToCharArray())
            {
                lDict[String.Format("l{0}", it)].Text = k.ToString();
                it++;
            }
            for (int i = it; i < 6; i++)
                lDict[String.Format("l{0}", i)].Text = "•";
        }

        private async void UnlockProgram_Clicked(Object sender, EventArgs e)
        {
            if (enteredText.Length < 6) return;
            UnlockCodeResponseModel result =
                await SolmeVelRestClient.Instance.IsValidFeatureProgramCodeV2(new FeaturedProgramModel
                {
                    UnlockCode = enteredText
                });
            try
            {
                if (result.Status)
                {
                    LblInvalidCode.IsVisible = false;
                    await PagesFactory.PopAsync(false);
                }
                else
                {
                    // The server message replaces the localized text until RefreshLocalized runs
                    // again.
                    LblInvalidCode.Text = result.Message;
                    LblInvalidCode.IsVisible = true;
                }
            }
            catch (Exception) { }
            // Cleared after either outcome, so a failed attempt starts fresh.
            enteredText = "";
            UpdateText();
        }
    }
}
