/*
 * Menu page that sends the user to the SolmeVel, featured or custom workout flows. The constructor
 * wires the three button handlers, sets the localized texts, and re-applies them whenever a
 * "LocalizeUpdated" language message arrives. The SolmeVel and custom buttons first check
 * connectivity and the V1 trial flag and may push the subscription page instead. On the root of
 * the navigation stack, the back button asks for confirmation before exiting the app.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVel.Helpers;
using SolmeVel.Dependencies;
using Plugin.Connectivity;
using SolmeVel.Screens.Subscription;


namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseSolmeVelOrCustomPage : SolmeVelPage
    {
        public ChooseSolmeVelOrCustomPage()
        {
            InitializeComponent();

            SolmeVelWorkoutsButton.Clicked += SolmeVelWorkoutsButton_Clicked;
            FeaturedWorkoutsButton.Clicked += FeaturedWorkoutsButton_Clicked;
            CustomWorkoutsButton.Clicked += CustomWorkoutsButton_Clicked;

            RefreshLocalized();

            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
        }

        void RefreshLocalized()
        {
            Title = AppResources.ChooseWorkout;
            SolmeVelWorkoutsButton.Text = AppResources.DrMuslce;
            CustomWorkoutsButton.Text = AppResources.Custom;
            FeaturedWorkoutsButton.Text = AppResources.Featured;
        }

        private async void FeaturedWorkoutsButton_Clicked(object sender, EventArgs e)
        {
            await PagesFactory.PushAsync<FeaturedProgramPage>();
        }

        private async void SolmeVelWorkoutsButton_Clicked(object sender, EventArgs e)
        {

            // Online users who are not V1 trial users go to SubscriptionPage; offline users or V1
            // trial users reach ChooseGymOrHome directly. The return stops a second page from also
            // being pushed.
            if (CrossConnectivity.Current.IsConnected && !App.IsV1UserTrial)
            {
                await PagesFactory.PushAsync<SubscriptionPage>();
                return;
            }

            await PagesFactory.PushAsync<ChooseGymOrHome>();
        }

        private async void CustomWorkoutsButton_Clicked(object sender, EventArgs e)
        {
            // Same gate as the SolmeVel button, leading to ChooseYourCustomWorkoutPage when it
            // does not apply.
            if (CrossConnectivity.Current.IsConnected && !App.IsV1UserTrial)
            {
                await PagesFactory.PushAsync<SubscriptionPage>();
                return;
            }

            await PagesFactory.PushAsync<ChooseYourCustomWorkoutPage>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including returns from pushed pages, so the screen name is
            // set each time.
            DependencyService.Get<IFirebase>().SetScreenName("choose_solmevel_or_custom_page");
        }

        protected override bool OnBackButtonPressed()
        {
            // A count of 1 means this page is the stack root, where the default back action would
            // leave the app.
            if (PagesFactory.GetNavigation().Navigation.NavigationStack.Count == 1)
            {
                // The override must return synchronously, so the awaited alert runs in a
                // dispatched callback while true consumes the back press.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await DisplayAlert(AppResources.Exit, AppResources.AreYouSureYouWantToExit, AppResources.Yes, AppResources.No))
                    {
                        var ss = DependencyService.Get<IKillAppService>();
                        ss.ExitApp();
                    }
                });

                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

    }
}
