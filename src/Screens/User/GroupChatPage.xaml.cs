/*
 * Connects the user to a SendBird chat session each time the page appears, using the stored email
 * as the user id, and shows an open-channel message feed with paging. The session is closed again
 * when the page disappears. OnAppearing calls Connect, and Connect_Handler then picks the toolbar
 * item and calls LoadData. LoadData requests a distinct support group channel, whose URL lands in
 * supportUrl, and queries open channels. OpenChannelList_Handler enters the first channel and
 * calls GetMessages, which fills messageList in pages of 25. Incoming and sent messages are
 * inserted at index 0, so the front of the list is the newest end. IsLoading and IsLoadMore gate
 * paging, and IsOpenChannelRetried limits failure retries to one per appearance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Newtonsoft.Json;
using SendBird;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Acr.UserDialogs;

namespace SolmeVel.Screens.User
{
    public partial class GroupChatPage : SolmeVelPage
    {
        /// <summary>
        /// Taken from the first channel of the open channel list. The send handler does nothing
        /// while this is still null.
        /// </summary>
        private OpenChannel openChannel;
        /// <summary>
        /// URL of the support group channel, set by HandleGroupChannelCreateHandler. It is copied
        /// into CurrentLog.Instance.ChannelUrl just before SupportPage is pushed.
        /// </summary>
        string supportUrl = "";
        /// <summary>
        /// True while a GetMessages request is in flight. Handle_ItemAppearing skips paging while
        /// it is set.
        /// </summary>
        bool IsLoading = false;
        /// <summary>
        /// Set by Handle_ItemAppearing before it requests an older page. It blocks further page
        /// requests until GetMessages clears it.
        /// </summary>
        bool IsLoadMore = false;
        /// <summary>
        /// Reset in OnAppearing and set by LoadDataAgainOnce.
        /// </summary>
        bool IsOpenChannelRetried = false;
        /// <summary>
        /// Created when the first channel is picked. Each Load call on the same query continues
        /// further back in the channel history.
        /// </summary>
        private PreviousMessageListQuery mPrevMessageListQuery;
        public ObservableCollection<SolmeVel.Helpers.Messages> groupChannelsList = new ObservableCollection<SolmeVel.Helpers.Messages>();
        /// <summary>
        /// Bound to lstChats by GetMessages and the send callback. Index 0 holds the newest
        /// message, and the last item is the oldest one loaded so far.
        /// </summary>
        public ObservableCollection<SolmeVel.Helpers.Messages> messageList = new ObservableCollection<SolmeVel.Helpers.Messages>();
        /// <summary>
        /// Built once in the constructor. NewBindingContextChanged swaps in this item or
        /// groupChatItem.
        /// </summary>
        public ToolbarItem timerToolbarItem;
        public ToolbarItem groupChatItem;

        public GroupChatPage()
        {
            InitializeComponent();

            // Must run before OnAppearing calls SendBirdClient.Connect.
            SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += BtnSendTapGestureRecognizer_Tapped;

            // Tapping this item calls SlideTimerAction, which opens the support or inbox page.
            timerToolbarItem = new ToolbarItem("1:1 support", "", SlideTimerAction, ToolbarItemOrder.Primary, 0);
            groupChatItem = new ToolbarItem("Group chat", "", GroupChatAction, ToolbarItemOrder.Primary, 0);
        }

        /// <summary>
        /// Shows exactly one toolbar item. V1 users and the coach account get the 1:1 support item,
        /// and everyone else gets the group chat item. It is called from the SendBird connect
        /// callback, after OnAppearing has confirmed a stored email.
        /// </summary>
        void NewBindingContextChanged()
        {
            if (App.IsV1User || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                try
                {
                    // Toolbar changes are pushed to the UI thread because the caller runs inside a
                    // SendBird callback.
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        this.ToolbarItems.Clear();
                        this.ToolbarItems.Add(timerToolbarItem);
                    }));
                }
                catch (Exception e) { }
            }
            else
            {
                try
                {
                    Device.BeginInvokeOnMainThread(new Action(() =>
                    {
                        this.ToolbarItems.Clear();
                        this.ToolbarItems.Add(groupChatItem);
                    }));
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// <para>Slides the timer action.</para>
        /// </summary>
        public void SlideTimerAction()
        {
            // Passes a null sender, which Support_Tapped does not use.
            this.Support_Tapped(null, EventArgs.Empty);
        }

        /// <summary>
        /// <para>Opens the group chat.</para>
        /// </summary>
        public async void GroupChatAction()
        {
            // Pushes a fresh instance of this same page type.
            await PagesFactory.PushAsync<GroupChatPage>(false);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Because the session closes here, every appearance reconnects and reloads the history
            // from scratch.
            SendBirdClient.Disconnect(() => { });
        }

        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Resets the paging and retry flags for each appearance.
            IsLoadMore = false;
            IsOpenChannelRetried = false;

            // With no stored email the method returns before the lists are cleared or the loader
            // is shown.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                return;
            }

            // Emptying messageList makes OpenChannelList_Handler take its first-load path, which
            // picks a channel and builds a new query.
            this.groupChannelsList.Clear();
            this.messageList.Clear();

            // Not awaited, so the subscription check runs alongside the connection.
            this.CheckIsV1();

            // The loader is shown only when online. GetMessages hides it, as do the error paths of
            // the connect, channel-create, list and enter callbacks.
            if (messageList.Count == 0 && CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.ShowLoading();
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    // The alert is not awaited. The method returns without connecting, so no
                    // channel or history is loaded.
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }

                // The stored email is used as the SendBird user id. Connect_Handler receives the
                // result.
                SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Shows the NotPurchased control when CanGoFurtherWithoughtLoader returns false.
        /// </summary>
        async void CheckIsV1()
        {
            NotPurchased.IsVisible = !(await this.CanGoFurtherWithoughtLoader());
        }

        /// <summary>
        /// OK opens the support chat for supportUrl, and Cancel opens the subscription page.
        /// </summary>
        void NotPurchased_Clicked(object sender, EventArgs e)
        {
            var config = new ConfirmConfig()
            {
                Title = "",
                Message = AppResources.GroupChatIsPayingSubscribeOnly,
                OkText = AppResources.FreeOnSupport,
                CancelText = AppResources.SignUptoUnlock,
                OnAction = async (bool ok) =>
                {
                    if (ok)
                    {
                        CurrentLog.Instance.ChannelUrl = supportUrl;
                        await PagesFactory.PushAsync<SupportPage>(false);
                    }
                    else
                    {
                        await PagesFactory.PushAsync<Subscription.SubscriptionPage>(false);
                    }
                }
            };

            UserDialogs.Instance.Confirm(config);
        }

        void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            // The toolbar is set before the error check, so it is updated even when the connection
            // failed.
            NewBindingContextChanged();

            if (e != null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            if (user != null)
            {
                if (string.IsNullOrEmpty(user.Nickname))
                {
                    // A user with no nickname and no stored first name stops here, so LoadData
                    // never runs and messages are not loaded.
                    if (LocalDBManager.Instance.GetDBSetting("firstname") == null)
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    // LoadData below does not wait for this update. UserInfo_UpdateHandler does
                    // nothing with the result.
                    SendBirdClient.UpdateCurrentUserInfo(LocalDBManager.Instance.GetDBSetting("firstname").Value, null, UserInfo_UpdateHandler);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Users who are not V1 get a preview prompt. Choosing Sign up opens the
                    // subscription page, and Preview just closes the dialog.
                    if (!App.IsV1User)
                    {
                        var config = new ConfirmConfig()
                        {
                            Title = "",
                            Message = "Welcome to group chat! Sign up to unlock or continue preview.",
                            OkText = "Preview",
                            CancelText = "Sign up",
                            OnAction = async (bool ok) =>
                            {
                                if (!ok)
                                {
                                    await PagesFactory.PushAsync<Subscription.SubscriptionPage>(false);
                                }
                            }
                        };

                        UserDialogs.Instance.Confirm(config);
                    }
                });


                // Not awaited. The push token registration below proceeds right away.
                LoadData();

                // With no registered device token, push registration is skipped.
                if (string.IsNullOrEmpty(Config.RegisteredDeviceToken))
                {
                    return;
                }

                try
                {
                    // Android registers an FCM token, and every other platform registers an APNS
                    // token.
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        SendBirdClient.RegisterFCMPushTokenForCurrentUser(Config.RegisteredDeviceToken, (SendBirdClient.PushTokenRegistrationStatus status, SendBirdException e1) =>
                        {
                            if (e1 != null)
                            {
                                return;
                            }
                        });
                    }
                    else
                    {
                        SendBirdClient.RegisterAPNSPushTokenForCurrentUser(Config.RegisteredDeviceToken, (SendBirdClient.PushTokenRegistrationStatus status, SendBirdException e1) =>
                        {
                            if (e1 != null)
                            {
                                return;
                            }
                        });
                    }
                }
                catch (Exception e1) { }
            }
        }

        /// <summary>
        /// Runs once per connection and again through LoadDataAgainOnce after a list or enter
        /// failure. Exceptions are swallowed, so a failure here leaves the loader showing.
        /// </summary>
        async void LoadData()
        {
            try
            {
                SendBirdClient.ChannelHandler channelHandler = new SendBirdClient.ChannelHandler
                {
                    OnMessageReceived = (baseChannel, baseMessage) =>
                    {
                        if (LocalDBManager.Instance.GetDBSetting("email") == null)
                        {
                            return;
                        }

                        // Only UserMessage instances are shown, and other message kinds are
                        // dropped.
                        UserMessage userMessage = baseMessage as UserMessage;
                        if (userMessage == null)
                        {
                            return;
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Live messages go to index 0, the newest end of the list.
                            this.messageList.Insert(0, new SolmeVel.Helpers.Messages()
                            {
                                Message = userMessage.Message,
                                ProfileUrl = userMessage.Sender.ProfileUrl,
                                Nickname = userMessage.Sender.Nickname,
                                UserId = userMessage.Sender.UserId,
                                CreatedAt = userMessage.CreatedAt
                            });
                        });
                    },
                };

                // Passing true asks SendBird for a distinct channel, so the user and coach keep
                // reusing one channel. The callback stores its URL.
                GroupChannel.CreateChannelWithUserIds(new List<string>() { ChatConstants.CoachEmail }, true, "Support", null, null, HandleGroupChannelCreateHandler);

                // When groupChannelsList holds exactly one item, the method returns before the
                // handler is registered and before the open channel query runs.
                if (groupChannelsList.Count == 1)
                {
                    return;
                }
                var supportChat = new SolmeVel.Helpers.Messages()
                {
                    Message = AppResources.TapHereFor11Chat,
                    Nickname = AppResources.ChatWithSupport,
                    CreatedDate = DateTime.Now,
                    ChatType = ChannelType.Group,
                    UserId = "support@mail.example"
                };

                Device.BeginInvokeOnMainThread(() =>
                {
                    var value = AppThemeConstants.RandomColor;
                });

                SendBirdClient.AddChannelHandler("OpenChannel", /* MUST be unique. */ channelHandler);
                // Fetches the first page of open channels. The result goes to
                // OpenChannelList_Handler.
                OpenChannel.CreateOpenChannelListQuery().Next(OpenChannelList_Handler);
            }
            catch (Exception e) { }
        }


        /// <summary>
        /// Non-coach users open SupportPage for the support channel URL. The coach account opens
        /// InboxPage.
        /// </summary>
        private async void Support_Tapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    CurrentLog.Instance.ChannelUrl = supportUrl;
                    await PagesFactory.PushAsync<SupportPage>(false);
                }
                else
                {
                    await PagesFactory.PushAsync<InboxPage>(false);
                }
            });
        }

        private void UserInfo_UpdateHandler(SendBirdException e)
        {
            if (e != null)
            {
                return;
            }
        }

        /// <summary>
        /// On error the loader is hidden and supportUrl keeps its previous value.
        /// </summary>
        void HandleGroupChannelCreateHandler(GroupChannel channel, SendBirdException e)
        {
            if (e != null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            supportUrl = channel.Url;
            // After a notification launch this jumps straight to the support chat. The flag is
            // cleared so later appearances do not redirect again.
            if (App.IsFromNotificaion)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    this.Support_Tapped(null, EventArgs.Empty);
                    App.IsFromNotificaion = false;
                });
            }
        }

        /// <summary>
        /// Only items whose ChatType is Group navigate, using the same coach and non-coach split as
        /// Support_Tapped. Other items do nothing.
        /// </summary>
        private async void LstView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                var item = (Helpers.Messages)e.Item;
                if (item.ChatType == ChannelType.Group)
                {
                    CurrentLog.Instance.ChannelUrl = supportUrl;
                    await PagesFactory.PushAsync<SupportPage>(false);
                }
            }
            else
            {
                var item = (Helpers.Messages)e.Item;
                if (item.ChatType == ChannelType.Group)
                {
                    await PagesFactory.PushAsync<InboxPage>(false);
                }
            }
        }

        private void OpenChannelList_Handler(List<OpenChannel> channels, SendBirdException ex)
        {
            // Any failure here or on entering the channel hides the loader and runs LoadData
            // again, once each time the page appears.
            if (ex != null)
            {
                UserDialogs.Instance.HideLoading();
                LoadDataAgainOnce();
                return;
            }

            // On first load the first listed channel is taken, a new history query is built, and
            // messages load once the channel is entered. Otherwise the current channel is
            // re-entered without reloading its history.
            if (messageList.Count == 0)
            {
                openChannel = channels.First();

                mPrevMessageListQuery = openChannel.CreatePreviousMessageListQuery();
                openChannel.Enter((SendBirdException exception) =>
                {
                    if (exception != null)
                    {
                        UserDialogs.Instance.HideLoading();
                        LoadDataAgainOnce();
                        return;
                    }

                    GetMessages();
                });

            }
            else
            {

                openChannel.Enter((SendBirdException exception) =>
                    {
                        if (exception != null)
                        {
                            UserDialogs.Instance.HideLoading();
                            LoadDataAgainOnce();
                            return;
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The flag is set before LoadData runs, so a failure in the retried call stops here
        /// instead of looping.
        /// </summary>
        void LoadDataAgainOnce()
        {
            if (IsOpenChannelRetried)
                return;
            IsOpenChannelRetried = true;
            LoadData();
        }

        /// <summary>
        /// Loads the next older page and appends it to the end of messageList. Because non-user
        /// messages are skipped, a page can add fewer than 25 items.
        /// </summary>
        private void GetMessages()
        {
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                // With no stored email the list is emptied and no request is made.
                this.messageList.Clear();
                return;
            }

            IsLoading = true;
            // Asks for 25 messages per page, requesting newest first.
            mPrevMessageListQuery.Load(25, true, delegate (List<BaseMessage> messages, SendBirdException e)
            {
                // Hides the loader shown in OnAppearing, whatever the outcome.
                UserDialogs.Instance.HideLoading();

                if (e != null)
                {
                    IsLoadMore = false;
                    return;
                }

                // An empty page returns before IsLoading and IsLoadMore are cleared, so
                // Handle_ItemAppearing requests no further pages.
                if (messages.Count == 0)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (BaseMessage baseMessage in messages)
                    {
                        UserMessage userMessage = baseMessage as UserMessage;
                        if (userMessage == null)
                        {
                            continue;
                        }
                        this.messageList.Add(new SolmeVel.Helpers.Messages()
                        {
                            Message = userMessage.Message,
                            UserId = userMessage.Sender.UserId,
                            Nickname = userMessage.Sender.Nickname,
                            ProfileUrl = userMessage.Sender.ProfileUrl,
                            CreatedAt = userMessage.CreatedAt
                        });
                    }

                    lstChats.ItemsSource = messageList;

                    // The list scrolls to the newest message only after the first page. For
                    // example, a first page of 25 gives a count of 25, which is under 26, so it
                    // scrolls. A second page brings the count to 50, so the position is kept.
                    if (messageList.Count < 26)
                        lstChats.ScrollToFirst();
                });

                // The flags are cleared in the callback, which can happen before the main-thread
                // block above has added the items.
                IsLoading = false;
                IsLoadMore = false;
            });
        }


        /// <summary>
        /// Sends the trimmed text on the current open channel. The input box is cleared straight
        /// after the call, and on failure the untrimmed text is restored through PutBack. On
        /// success the returned message is added at the newest end.
        /// </summary>
        private async void BtnSendTapGestureRecognizer_Tapped(object sender, EventArgs ea)
        {
            if (openChannel == null)
            {
                return;
            }

            // Input that is empty or only whitespace is ignored.
            if (string.IsNullOrEmpty(chatInput.MessageText.Trim()))
            {
                return;
            }

            var pendingText = chatInput.MessageText;
            openChannel.SendUserMessage(chatInput.MessageText.Trim(), null, (UserMessage userMessage, SendBirdException e) =>
            {
                if (e != null)
                {
                    chatInput.PutBack(pendingText);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                this.messageList.Insert(0, new SolmeVel.Helpers.Messages()
                {
                    Message = userMessage.Message,
                    ProfileUrl = userMessage.Sender.ProfileUrl,
                    Nickname = userMessage.Sender.Nickname,
                    UserId = userMessage.Sender.UserId,
                    CreatedAt = userMessage.CreatedAt
                });

                    lstChats.ItemsSource = messageList;
                    lstChats.ScrollToFirst();
                });
            });

            chatInput.MessageText = "";
        }

        void TxtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Requests the next older page when the last item, the oldest loaded, becomes visible and
        /// no request is pending. For example, with 25 messages loaded, item 25 appearing triggers
        /// GetMessages.
        /// </summary>
        void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var messageData = e.Item as Helpers.Messages;
            try
            {
                if (this.messageList.Count == 0)
                {
                    return;
                }

                if (IsLoading)
                {
                    return;
                }

                if (IsLoadMore)
                {
                    return;
                }

                // Items that are not the final entry do not trigger paging.
                if (this.messageList.Last() == messageData)
                {
                    IsLoadMore = true;
                    GetMessages();
                }
            }
            catch (Exception exc) { }
        }

        void Handle_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {

        }

        /// <summary>
        /// Tapping the list only takes focus off the chat input.
        /// </summary>
        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            this.chatInput.UnFocusEntry();
        }

        #region Free trial has ended

        /// <summary>
        /// Returns false when no creation_date is stored or the server returns null. Returns true
        /// when the server result is true or the platform subscription service reports an active
        /// subscription.
        /// </summary>
        public async Task<bool> CanGoFurtherWithoughtLoader()
        {
            if (LocalDBManager.Instance.GetDBSetting("creation_date") == null)
            {
                return false;
            }

            var userData = await SolmeVelRestClient.Instance.IsV1UserWithoutLoader();
            if (userData != null)
            {
                if (userData.Result)
                {
                    return true;
                }
                else
                {
                    if (Xamarin.Forms.DependencyService.Get<SolmeVel.Dependencies.ISolmeVelSubcription>().IsActiveSubscriptions())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
