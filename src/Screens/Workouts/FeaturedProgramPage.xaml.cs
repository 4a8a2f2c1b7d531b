/*
 * Shows the user's featured workout program groups in a list and routes a tap on one of them. Each
 * time the page appears, it fetches the groups from the REST client, sorts them by Label and
 * copies them into an observable collection that is bound to the list. Tapping a group with a real
 * Id stores it on CurrentLog and opens the template chooser, while Id -1 opens the PIN lock page
 * instead. A one-time surprise-code prompt can also appear, and the title is re-localized whenever
 * the language changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SolmeVel.Message;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using Rg.Plugins.Popup.Services;
using SolmeVel.Layout;
using SolmeVelWebApiSharedModel;
using SolmeVel.Resx;

namespace SolmeVel.Screens.Workouts
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FeaturedProgramPage : SolmeVelPage
	{
        List<WorkoutTemplateGroupModel> workoutGroups;

        public ObservableCollection<WorkoutTemplateGroupModel> workoutOrderItems = new ObservableCollection<WorkoutTemplateGroupModel>();

        public FeaturedProgramPage()
		{
			InitializeComponent();

            lstProgram.ItemTapped += LstProgram_ItemTapped;
            RefreshLocalized();

            // Keeps the title in sync when a LanguageChangeMessage is sent under
            // "LocalizeUpdated", without rebuilding the page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => { RefreshLocalized(); });
        }

        void RefreshLocalized()
        {
            Title = AppResources.ChoosePrograms;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IFirebase>().SetScreenName($"{"featured_program_page".ToString()}");
            App.IsFeaturedPopup = false;
            var workoutGroupResponse = await SolmeVelRestClient.Instance.GetUserFeaturedProgramGroup();
            try
            {
                // If the response or its WorkoutOrders is null, the exception lands in the empty
                // catch and the list keeps its previous contents.
                workoutGroups = workoutGroupResponse.WorkoutOrders.OrderBy(o => o.Label).ToList();
                UpdateList();

                if (!Config.SurprisePopup)
                {
                    if (App.IsSurprisePopup)
                        return;
                    // The flag is set before the prompt is shown, so appearing again does not
                    // prompt again, even after "Remind me".
                    App.IsSurprisePopup = true;

                    ConfirmConfig prompt = new ConfirmConfig
                    {
                        Title = "",
                        Message = AppResources.TryCodeForSurprise,
                        OkText = AppResources.GotIt,
                        CancelText = AppResources.RemindMe,
                        OnAction = (ok) =>
                        {
                            // Only "Got it" persists Config.SurprisePopup; "Remind me" leaves it
                            // false, so the prompt returns once App.IsSurprisePopup is cleared.
                            if (ok)
                                Config.SurprisePopup = true;
                        }
                    };
                    var result = UserDialogs.Instance.Confirm(prompt);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Update the list with workout Templates
        /// </summary>
        void UpdateList()
        {
            // The same collection is cleared and refilled, so repeated OnAppearing calls never
            // duplicate entries.
            workoutOrderItems.Clear();
            foreach (WorkoutTemplateGroupModel wtg in workoutGroups)
            {
                workoutOrderItems.Add(wtg);
            }

            lstProgram.ItemsSource = workoutOrderItems;
        }

        async void NewUnlockTapped(object sender, EventArgs args)
        {
            // Opens the same PIN lock page that a tapped entry with Id -1 opens.
            await PagesFactory.PushAsync<PinLockPage>(false);
        }

        async void LstProgram_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is WorkoutTemplateGroupModel)
            {
                if (((WorkoutTemplateGroupModel)e.Item).Id != -1)
                {
                    // The tapped group is shared through the CurrentLog singleton before
                    // navigating.
                    CurrentLog.Instance.CurrentWorkoutTemplateGroup = (WorkoutTemplateGroupModel)e.Item;
                    await PagesFactory.PushAsync<ChooseYourWorkoutTemplateInGroup>(false);
                }
                else
                {
                    await PagesFactory.PushAsync<PinLockPage>(false);
                }
            }
        }
    }
}
