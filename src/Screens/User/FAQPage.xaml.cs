/*
 * Shows a help page with three contact options: two open the mail composer and one opens a support
 * chat with the coach. For the chat, a channel URL already cached on this page instance is reused
 * directly. Otherwise the page connects to SendBird with the stored email and, once the connection
 * is made, creates a group channel with the coach. The channel's URL is cached and placed in the
 * shared CurrentLog before SupportPage is pushed. Callback work that touches the UI is run on the
 * main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using System.Runtime.CompilerServices;
using Microsoft.AppCenter.Crashes;
using SendBird;
using System.Collections.Generic;
using Acr.UserDialogs;

namespace SolmeVel.Screens.User
{
    public partial class FAQPage : SolmeVelPage
    {
        /// <summary>
        /// Stays empty until a channel is created on this page instance; once it is set, later chat
        /// taps skip the connect step.
        /// </summary>
        string supportUrl = "";

        public FAQPage()
        {
            InitializeComponent();
			Title = "Help";
            // Initialises the client so the Connect call in OneonOnePlan_Tapped can run.
            SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reports the screen name each time the page appears.
            DependencyService.Get<IFirebase>().SetScreenName("faq_page");
        }

        async void MealPlan_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("mailto:support@liftcoach.example?subject=I would like a meal plan"));
        }

        async void OneonOnePlan_Tapped(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(supportUrl))
            {
                // The channel URL goes to SupportPage through the shared CurrentLog instance.
                CurrentLog.Instance.ChannelUrl = supportUrl;
                await PagesFactory.PushAsync<SupportPage>();
            }
            else
            {
                // The loading dialog stays up until a callback hides it on failure or after the
                // channel is created.
                UserDialogs.Instance.ShowLoading("Connecting...");
                // The stored email is used as the SendBird user id, and Connect_Handler continues
                // the flow.
                SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
            }
        }

        async void SupportMail_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("mailto:support@liftcoach.example?subject="));
        }

        private void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            // A connection error only dismisses the loading dialog and shows no message.
            if (e != null)
            {    // Error!
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
                return;
            }

            if (user != null)
            {
                // An empty nickname is set from the stored first name, and without a first name
                // the flow stops before any channel is created.
                if (String.IsNullOrEmpty(user.Nickname))
                {
                    if (LocalDBManager.Instance.GetDBSetting("firstname") != null)
                        SendBirdClient.UpdateCurrentUserInfo(LocalDBManager.Instance.GetDBSetting("firstname").Value, null, UserInfo_UpdateHandler);
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
                        return;
                    }
                }

                List<string> userIds = new List<string>();
                userIds.Add(ChatConstants.CoachEmail);

                // The true argument is SendBird's distinct flag, which reuses an existing channel
                // with the same members.
                GroupChannel.CreateChannelWithUserIds(userIds, true, "Support", null, null, HandleGroupChannelCreateHandler);
            }
        }

        /// <summary>
        /// Both the error and the success case simply return, so the nickname update does not
        /// change the flow.
        /// </summary>
        private void UserInfo_UpdateHandler(SendBirdException e)
        {
            if (e != null)
            {
                // Error!
                return;
            }
        }

        private async void HandleGroupChannelCreateHandler(GroupChannel channel, SendBirdException e)
        {
            if (e != null)
            {
                // Error!
                Device.BeginInvokeOnMainThread(() => UserDialogs.Instance.HideLoading());
                return;
            }

            // Caching the URL, hiding the loading dialog and pushing the page all happen together
            // on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {

                supportUrl = channel.Url;
                UserDialogs.Instance.HideLoading();
                CurrentLog.Instance.ChannelUrl = channel.Url;
                await PagesFactory.PushAsync<SupportPage>();
            });
        }
    }
}
