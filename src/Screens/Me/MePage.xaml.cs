/*
 * A Xamarin.Forms page that sets its title when built and again on each "LocalizeUpdated"
 * LanguageChangeMessage, sends an UpdateMeMessage whenever OnBeforeShow runs, and asks for
 * confirmation before exiting the app through IKillAppService on a back press.
 */
using System;
using SolmeVel.Dependencies;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Model;
using SolmeVel.Resx;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Plugin.Settings.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MePage : SolmeVelPage, IActiveAware
    {
        bool _isActive;
        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // IsActiveChanged fires only on a real change, so setting the same value twice
                // raises nothing.
                if (_isActive != value)
                {
                    _isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public MePage()
        {
            InitializeComponent();
            RefreshLocalized();

            // The subscription is registered against this page instance, and each message reruns
            // RefreshLocalized.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });

        }

        void RefreshLocalized()
        {
            this.Title = "Hello";
        }
   

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();

            MessagingCenter.Send(new UpdateMeMessage(), "UpdateMeMessage");

           
        }

        protected override bool OnBackButtonPressed()
        {
            // OnBackButtonPressed must return synchronously, so the awaited dialog is queued on
            // the main thread and runs after the method has returned.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("Exit", "Are you sure you want to exit?", AppResources.Yes, AppResources.No);

                if (result)
                {
                    DependencyService.Get<IKillAppService>().ExitApp();
                }
            });
            // Returning true consumes the back press, so a "No" answer leaves the page where it
            // is.
            return true;
        }
    }
}
