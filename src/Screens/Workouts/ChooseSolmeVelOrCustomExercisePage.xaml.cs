/*
 * Shows two buttons that push ChooseYourSolmeVelExercisePage or ChooseYourCustomExercisePage, with
 * title and button texts taken from AppResources and reapplied whenever "LocalizeUpdated" is sent.
 * When the back button is pressed on the navigation root, it asks to exit the app instead of
 * navigating.
 */
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Screens.Exercises;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSolmeVelOrCustomExercisePage : SolmeVelPage
    {
        public ChooseSolmeVelOrCustomExercisePage()
        {
            InitializeComponent();
            RefreshLocalized();

            SolmeVelExercisesButton.Clicked += (async (sender, e) => await PagesFactory.PushAsync<ChooseYourSolmeVelExercisePage>());
            CustomExercisesButton.Clicked += (async (sender, e) => await PagesFactory.PushAsync<ChooseYourCustomExercisePage>());

            // Reapplies the texts so an open page follows a language change without being rebuilt.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        private void RefreshLocalized()
        {
            Title = AppResources.ChooseExercises;
            SolmeVelExercisesButton.Text = AppResources.TorroRia;
            CustomExercisesButton.Text = AppResources.Custom;
        }

        protected override bool OnBackButtonPressed()
        {
            // A stack count of one means this page is the root, so default back handling would
            // leave it.
            if (PagesFactory.GetNavigation(false).Navigation.NavigationStack.Count == 1)
            {
                // OnBackButtonPressed must return at once, so the dialog is awaited in a posted
                // callback.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var result = await this.DisplayAlert(AppResources.Exit, AppResources.AreYouSureYouWantToExit, AppResources.Yes, AppResources.No);

                    if (result)
                    {
                        DependencyService.Get<Dependencies.IKillAppService>().ExitApp();
                    }
                });

                // Returning true consumes the back press while the dialog decides.
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
