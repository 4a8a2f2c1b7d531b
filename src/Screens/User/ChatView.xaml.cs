/*
 * Runs the chat tab. It connects the signed-in user to SendBird and then shows one of two views.
 * V1 users and the coach account get an open-channel group chat. Everyone else gets a one-to-one
 * support conversation. OnAppearing picks the view and connects. Connect_Handler sets the toolbar
 * and calls LoadData, which creates the support group channel and registers a live-message
 * handler. On the group path, LoadData also lists open channels, enters the first one and loads
 * history. Both views share messageList and mPrevMessageListQuery. Live and sent messages go in at
 * index 0, and older history pages are appended at the end.
 */
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVelWebApiSharedModel;
using Plugin.Connectivity;
using SendBird;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static SolmeVel.Constants.AppThemeConstants;
using SolmeVel.Message;
using SolmeVel.Helpers;
using Acr.UserDialogs;
using SolmeVel.Dependencies;
using SolmeVel.Resx;
using SolmeVel.Controls;

namespace SolmeVel.Screens.User
{
    public partial class ChatView : ContentView
    {
        /// <summary>
        /// Holds the first channel returned by the open channel list query. It is set only in
        /// GetOpenChannelList_handler. Until then, sending returns early and MuteUnmuteMessage has
        /// no channel to call.
        /// </summary>
        OpenChannel openChannel;
        /// <summary>
        /// Holds the support group channel fetched by supportUrl on the non-V1 path.
        /// BtnSendSupportTapGestureRecognizer_Tapped does nothing while this is null.
        /// </summary>
        GroupChannel openSupportChannel;
        /// <summary>
        /// LoadData returns right after creating the support channel when this holds exactly one
        /// item. The LoadChatMessage handler clears it on login.
        /// </summary>
        public ObservableCollection<Messages> groupChannelsList = new ObservableCollection<Messages>();
        /// <summary>
        /// Backs both lstChats and lstSupportChats. Index 0 is the newest message, and each history
        /// page is appended after the older items already shown.
        /// </summary>
        public ObservableCollection<Messages> messageList = new ObservableCollection<Messages>();

        /// <summary>
        /// True while a history page request is outstanding, so Handle_ItemAppearing cannot start a
        /// second one.
        /// </summary>
        bool IsLoading = false;
        /// <summary>
        /// Set when the last row appears and cleared when a page finishes or fails. OnAppearing
        /// also resets it.
        /// </summary>
        bool IsLoadMore = false;
        /// <summary>
        /// Limits LoadDataAgainOnce to one retry per OnAppearing call.
        /// </summary>
        bool IsOpenChannelRetried = false;
        /// <summary>
        /// The paging cursor shared by GetMessages and GetSupportMessages. It is replaced whenever
        /// a channel is obtained, so later Load calls keep stepping back through that channel's
        /// history.
        /// </summary>
        PreviousMessageListQuery mPrevMessageListQuery;
        /// <summary>
        /// Created only for the coach account, to read which users are muted in the open channel.
        /// </summary>
        UserListQuery mMutedUserListQuery;
        /// <summary>
        /// URL of the one-to-one support group channel. It stays empty until
        /// HandleGroupChannelCreateHandler stores it, and it is handed to SupportPage through
        /// CurrentLog.
        /// </summary>
        string supportUrl = "";
        /// <summary>
        /// Both items are built once in the constructor, and NewBindingContextChanged puts exactly
        /// one of them on the hosting page.
        /// </summary>
        public ToolbarItem timerToolbarItem, groupChatItem;
        public ChatView()
        {
            
            InitializeComponent();
            // The SendBird client is initialised here, before OnAppearing makes any Connect call.
            SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += BtnSendTapGestureRecognizer_Tapped;
            // Starts the first load at construction. Later reloads arrive through the
            // LoadChatMessage subscription below.
            OnAppearing();
            MessagingCenter.Subscribe<LoadChatMessage>(this, "LoadChatMessage", (obj) =>
            {
                // After a fresh login, the lists are emptied so the previous account's messages
                // are not shown before the reload.
                if (obj.IsFromLogin)
                {
                    groupChannelsList.Clear();
                    messageList.Clear();
                }
                OnAppearing();
            });
            // UnLoadChatMessage only disconnects the client. The lists and registered handlers are
            // left as they are.
            MessagingCenter.Subscribe<UnLoadChatMessage>(this, "UnLoadChatMessage", (obj) =>
            {
                OnDisappearing();
            });

            MessagingCenter.Subscribe<MuteUnmuteUserMessage>(this, "MuteUnmuteUserMessage", (obj) =>
            {
                MuteUnmuteMessage(obj);
            });
            // The arguments are text, icon, action, order and priority. SlideTimerAction and
            // GroupChatAction run when the item is tapped.
            timerToolbarItem = new ToolbarItem("1:1 support", "", SlideTimerAction, ToolbarItemOrder.Primary, 0);
            groupChatItem = new ToolbarItem("Group chat", "", GroupChatAction, ToolbarItemOrder.Primary, 0);
        }

        /// <summary>
        /// Replaces the hosting page's toolbar with one item. V1 users and the coach get the
        /// support item, and all others get the group chat item. The cast assumes the view's Parent
        /// is a ChatPage. The change is queued to the main thread because this runs inside a
        /// SendBird callback.
        /// </summary>
        void NewBindingContextChanged()
        {
            if (App.IsV1User || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var chat_page = ((ChatPage)this.Parent);
                        chat_page.ToolbarItems.Clear();
                        chat_page.ToolbarItems.Add(timerToolbarItem);
                    });
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                try
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var chat_page = ((ChatPage)this.Parent);
                        chat_page.ToolbarItems.Clear();
                        chat_page.ToolbarItems.Add(groupChatItem);
                    });
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Routes the support toolbar tap through Support_Tapped, which passes null and empty event
        /// arguments.
        /// </summary>
        public void SlideTimerAction()
        {
            Support_Tapped(null, EventArgs.Empty);
        }

        public async void GroupChatAction()
        {
            await PagesFactory.PushAsync<Screens.User.GroupChatPage>();
        }

        void OnAppearing()
        {
            // Reports the screen name to analytics every time the view loads.
            DependencyService.Get<IFirebase>().SetScreenName("chat_view");
            // Paging and retry flags are reset so a reload can page and retry again.
            IsLoadMore = false;
            IsOpenChannelRetried = false;

            // With no stored email there is no user to connect as. The view is left untouched and
            // no loading indicator is shown.
            if (LocalDBManager.Instance.GetDBSetting("email") == null) {
                return;
            }
            // The same V1-or-coach test is used in LoadData, HandleGroupChannelCreateHandler and
            // Handle_ItemAppearing, so the visible view and the data path always agree.
            if (App.IsV1User || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                ChatMainView.IsVisible = true;
                SupportMainView.IsVisible = false;

            }
            else
            {
                ChatMainView.IsVisible = false;
                SupportMainView.IsVisible = true;
            }

            messageList.Clear();
            // Runs without being awaited, so the NotPurchased banner updates whenever the server
            // check completes, independently of the chat load.
            CheckIsV1(); 


            // messageList was just cleared, so the loading indicator shows whenever the device is
            // online. It is hidden by the Connect error path, the channel error paths or the first
            // history callback.
            if (messageList.Count == 0 && CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.ShowLoading();
            }

            try { 
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError, null);
                }
                else
                {
                    // Non-coach users connect with their email as user id alone, and the coach
                    // account also passes an access token.
                    if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
                    }
                    else
                    {
                        SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, "YOUR_SENDBIRD_ACCESS_TOKEN", Connect_Handler);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Shows the NotPurchased banner when CanGoFurtherWithoughtLoader returns false. That
        /// happens with no creation date, no server answer, or neither V1 status nor an active
        /// subscription.
        /// </summary>
        async void CheckIsV1()
        {
            NotPurchased.IsVisible = !(await CanGoFurtherWithoughtLoader());
        }

        /// <summary>
        /// Offers two ways out of the paid-only notice. OK opens the free support page with the
        /// current supportUrl, and Cancel opens the subscription page.
        /// </summary>
        void NotPurchased_Clicked(object sender, EventArgs e)
        {
            var config = new ConfirmConfig
            {
                Title = "",
                Message = AppResources.GroupChatIsPayingSubscribeOnly,

                OkText = AppResources.FreeOnSupport,
                CancelText = AppResources.SignUptoUnlock,

                OnAction = async (ok) => {
                    if(ok)
                    {
                        CurrentLog.Instance.ChannelUrl = supportUrl;
                        await PagesFactory.PushAsync<SupportPage>();
                    } else
                    {
                        await PagesFactory.PushAsync<Subscription.SubscriptionPage>();
                    }
                }
            };

            UserDialogs.Instance.Confirm(config);
        }

        void OnDisappearing()
        {
            // The callback is empty, so nothing waits for the disconnect to complete.
            SendBirdClient.Disconnect(() => { });
        }

        /// <summary>
        /// Callback for SendBirdClient.Connect. The toolbar is set before the error check, so it
        /// appears even when the connection failed. On failure only the loading indicator is
        /// hidden.
        /// </summary>
        void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            NewBindingContextChanged();
            if(e != null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }
            if (user != null)
            {
                // A user with no SendBird nickname gets the stored first name, when one exists, so
                // messages show a readable name.
                if (string.IsNullOrEmpty(user.Nickname))
                {
                    if(LocalDBManager.Instance.GetDBSetting("firstname") != null)
                    {
                        SendBirdClient.UpdateCurrentUserInfo(LocalDBManager.Instance.GetDBSetting("firstname").Value, null, UserInfo_UpdateHandler);
                    }
                }

                LoadData();

                // The stored device token is registered for push on each successful connect.
                // Android uses the FCM call and every other platform uses APNS.
                if (!string.IsNullOrEmpty(Config.RegisteredDeviceToken))
                {
                    try
                    {

                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                SendBirdClient.RegisterFCMPushTokenForCurrentUser(Config.RegisteredDeviceToken, (status, e1) =>
                            {
                                if (e1 != null)
                                {
                                    return;
                                }
                            });
                        }
                        else
                        {
                            SendBirdClient.RegisterAPNSPushTokenForCurrentUser(Config.RegisteredDeviceToken, (status, e1) =>
                            {
                                if (e1 != null)
                                {
                                    return;
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Always asks for a distinct group channel with the coach. With isDistinct true, SendBird
        /// returns the existing one-to-one channel when one exists, and
        /// HandleGroupChannelCreateHandler receives it. The rest picks the live-message handler for
        /// the active view. The V1/coach path then queries open channels.
        /// </summary>
        async void LoadData()
        {
            try
            {
                GroupChannel.CreateChannelWithUserIds(new List<string> { ChatConstants.CoachEmail }, true, "Support", null, null, HandleGroupChannelCreateHandler);

                if (groupChannelsList.Count == 1)
                {
                    return;
                }

                if (App.IsV1User || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    Messages msg = new Messages();
                    msg.Message = AppResources.TapHereFor11Chat;
                    msg.Nickname = AppResources.ChatWithSupport;
                    msg.CreatedDate = DateTime.Now;
                    msg.ChatType = ChannelType.Group;
                    msg.UserId = "support@app.example";

                    // Gives the support sender id a profile colour once. The shared ProfileColor
                    // dictionary is only touched on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Color randomColor = RandomColor;
                        if (!ProfileColor.ContainsKey("support@app.example"))
                        {
                            ProfileColor.Add("support@app.example", randomColor);
                        }
                    });

                    SendBirdClient.ChannelHandler channelHandler = new SendBirdClient.ChannelHandler();
                    // Only user messages from open channels are shown here. When the coach views
                    // someone else's message, the name gets a space and the sender id appended.
                    // For example, nickname N and id U become "N U".
                    channelHandler.OnMessageReceived = (baseChannel, baseMessage) =>
                    {
                        if(LocalDBManager.Instance.GetDBSetting("email") == null)
                        {
                            return;
                        }
                        if (!(baseChannel is OpenChannel) || !(baseMessage is UserMessage))
                        {
                            return;
                        }
                        UserMessage msgReceived = (UserMessage)baseMessage;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        messageList.Insert(0, new Messages
                        {
                            Message = msgReceived.Message,
                            ProfileUrl = msgReceived.Sender.ProfileUrl,
                            Nickname = LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail) && !msgReceived.Sender.UserId.ToLower().Equals(ChatConstants.CoachEmail) ? msgReceived.Sender.Nickname + " " + msgReceived.Sender.UserId : msgReceived.Sender.Nickname,
                            UserId = msgReceived.Sender.UserId,
                            CreatedAt = msgReceived.CreatedAt
                        });
                        lstChats.ScrollToFirst();
                        });
                    };

                    // The handler is registered under a fixed id, one for the open-channel path
                    // and one for the group path.
                    SendBirdClient.AddChannelHandler("OpenChannel", channelHandler);
                    // Fetches the first page of open channels, and GetOpenChannelList_handler
                    // takes it from there.
                    OpenChannel.CreateOpenChannelListQuery().Next(GetOpenChannelList_handler);
                }
                else
                {
                    SendBirdClient.ChannelHandler channelHandler = new SendBirdClient.ChannelHandler();
                    // On the support path, user messages from any channel type are accepted, with
                    // the same coach naming rule as the open-channel handler.
                    channelHandler.OnMessageReceived = (baseChannel, baseMessage) =>
                    {
                        if (LocalDBManager.Instance.GetDBSetting("email") == null || !(baseMessage is UserMessage))
                        {
                            return;
                        }
                        UserMessage msg = (UserMessage)baseMessage;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        messageList.Insert(0, new Messages
                        {
                            Message = msg.Message,
                            ProfileUrl = msg.Sender.ProfileUrl,
                            Nickname = LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail) && !msg.Sender.UserId.ToLower().Equals(ChatConstants.CoachEmail) ? msg.Sender.Nickname + " " + msg.Sender.UserId : msg.Sender.Nickname,
                            UserId = msg.Sender.UserId,
                            CreatedAt = msg.CreatedAt
                        });
                        lstChats.ScrollToFirst();
                        });
                    };

                    SendBirdClient.AddChannelHandler("GroupChannel", channelHandler);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// IsMuted describes the user's current state, so true means unmute and false means mute.
        /// App.MutedUserList is updated at once without waiting for the server result, and the add
        /// is skipped when the id is already present.
        /// </summary>
        void MuteUnmuteMessage(MuteUnmuteUserMessage msg)
        {
            if (msg.IsMuted)
            {
                openChannel.UnmuteUserWithUserId(msg.UserId, UnmutedUser_Handler);

                if (App.MutedUserList.Contains(msg.UserId))
                {
                    App.MutedUserList.Remove(msg.UserId);
                }
            }
            else
            {
                openChannel.MuteUserWithUserId(msg.UserId, UnmutedUser_Handler);

                if (!App.MutedUserList.Contains(msg.UserId))
                {
                    App.MutedUserList.Add(msg.UserId);
                }
            }
        }
        void UnmutedUser_Handler(SendBirdException e)
        {
        }

        /// <summary>
        /// On a list or enter error, it hides the loader and retries LoadData once. When no
        /// messages are loaded yet, it takes the first channel, starts a fresh history cursor, lets
        /// the coach load muted users, enters the channel and then loads history. Otherwise it only
        /// re-enters the channel, so existing messages stay and are not duplicated.
        /// </summary>
        void GetOpenChannelList_handler(List<OpenChannel> channels, SendBirdException ex)
        {
            if (ex != null)
            {
                UserDialogs.Instance.HideLoading();
                LoadDataAgainOnce();
                return;
            }

            if (messageList.Count == 0)
            {
                openChannel = channels.First();
                mPrevMessageListQuery = openChannel.CreatePreviousMessageListQuery();

                if (LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    mMutedUserListQuery = openChannel.CreateMutedUserListQuery();
                    mMutedUserListQuery.Next(GetMutedUserList_handler);
                }

                openChannel.Enter((exception) =>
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
                openChannel.Enter((exception) =>
              {
                  if (exception != null)
                  {
                      UserDialogs.Instance.HideLoading();
                      LoadDataAgainOnce();
                      return;
                  }
              });
            }
        }

        // LoadData again after a failed channel list or entry, once each time the view appears.
        void LoadDataAgainOnce()
        {
            // Once a retry has happened in this appearance, a second failure just stops. This
            // prevents an endless LoadData loop.
            if (IsOpenChannelRetried)
                return;
            IsOpenChannelRetried = true;
            LoadData();
        }

        void operator_handler(OpenChannel channel, SendBirdException e)
        {
        }

        void mutedUser_Handler(SendBirdException e)
        {
        }

        /// <summary>
        /// Replaces the shared muted list with the server's ids. A null result leaves the previous
        /// list in place.
        /// </summary>
        void GetMutedUserList_handler(List<SendBird.User> queryResult, SendBirdException e)
        {
            if (queryResult != null)
            {
                App.MutedUserList = queryResult.Select(x => x.UserId).ToList();
            }
        }

        void UserInfo_UpdateHandler(SendBirdException e)
        {
        }

        /// <summary>
        /// Callback for the support channel creation. On success the channel URL is stored for
        /// SupportPage. For V1 or coach users opened from a notification, it jumps straight to
        /// Support_Tapped and clears the flag. Other users fetch the channel, start a 25-message
        /// history cursor on it and load the first page.
        /// </summary>
        void HandleGroupChannelCreateHandler(GroupChannel channel, SendBirdException e)
        {
            if (e != null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            supportUrl = channel.Url;

            if (App.IsV1User || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                if (App.IsFromNotificaion)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserDialogs.Instance.HideLoading();
                        Support_Tapped(null, EventArgs.Empty);
                        App.IsFromNotificaion = false;
                    });
                }

            }
            else
            {
                // The channel is fetched by URL so openSupportChannel is a full GroupChannel for
                // sending and paging.
                GroupChannel.GetChannel(supportUrl, (groupChannel, exp) =>
                {
                    if (exp != null)
                    {
                        return;
                    }
                    openSupportChannel = groupChannel;
                    if (LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StackInfo.IsVisible = true;

                            ExtendedLabel lblName = new ExtendedLabel { TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand };
                            lblName.Text = groupChannel.Members.Last().Nickname + " (" + groupChannel.Members.Last().UserId + ")";
                            StackInfo.Children.Add(lblName);

                            BoxView stkLine = new BoxView { BackgroundColor = Color.LightGray, HeightRequest = 0.5 };
                            StackInfo.Children.Add(stkLine);
                        });
                    }
                    else {
                        // Hides the member info header on the support view.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StackInfo.IsVisible = false;
                        });
                    }
                    mPrevMessageListQuery = openSupportChannel.CreatePreviousMessageListQuery();
                    GetSupportMessages();
                });
                // The notification flag is cleared right away on this path, before GetChannel
                // calls back.
                App.IsFromNotificaion = false;
            }

            
        }

        /// <summary>
        /// Loads up to 25 older messages from the support channel, newest first. When a page comes
        /// back empty, history is exhausted. An empty Messages item is then appended as an end
        /// marker with a null UserId. Trace for a new user with no history: the count stays 0, the
        /// one-message reply is skipped, and the marker makes the count 1.
        /// </summary>
        void GetSupportMessages()
        {
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                messageList.Clear();
                return;
            }
            IsLoading = true;
            mPrevMessageListQuery.Load(25, true, (List<BaseMessage> messages, SendBirdException e) => {
                UserDialogs.Instance.HideLoading();
                if (e != null)
                {
                    IsLoadMore = false;
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                // Only user messages become rows. Admin and file messages in the page are skipped.
                foreach (var obj in messages.OfType<UserMessage>())
                {
                    var userMsg = (UserMessage)obj;

                    messageList.Add(new Messages
                    {
                        Message = userMsg.Message,
                        UserId = userMsg.Sender.UserId,
                        Nickname = userMsg.Sender.Nickname,
                        ProfileUrl = userMsg.Sender.ProfileUrl,
                        CreatedAt = userMsg.CreatedAt
                    });
                }
                if (messages.Count == 0)
                {
                    // When the last row is already the end marker, this returns before the flag
                    // resets at the end. IsLoadMore then stays true, and no further pages are
                    // requested until OnAppearing resets it.
                    if(messageList.Count > 0 && string.IsNullOrEmpty(messageList.Last().UserId)){
                        return;
                    }
                    // When history holds exactly one message, a non-coach user gets an automatic
                    // reply at the top. On weekends it promises Monday evening. On weekdays it
                    // promises the time from ChatTimeAgo of that message, tomorrow.
                    if (messageList.Count == 1 && !LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        string defaultMessage = "";


                        if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                        {
                            defaultMessage = "Thanks for your message " + messageList.First().Nickname + ". I'm not online at the moment, but you can expect a response by Monday evening.";
                        }
                        else
                        {
                            defaultMessage = "Thanks for your message " + messageList.First().Nickname + ". I'm not online at the moment, but you can expect a response by " + ChatTimeAgo(messageList.First().CreatedAt) + " tomorrow.";
                        }
                        

                        messageList.Insert(0, new Messages
                        {
                            Message = defaultMessage,
                            ProfileUrl = messageList.First().ProfileUrl,
                            Nickname = "Sam",
                            UserId = ChatConstants.CoachEmail,
                            CreatedAt = messageList.First().CreatedAt
                        });
                        lstSupportChats.ItemsSource = messageList;
                    }

                    messageList.Add(new Messages { });
                    
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.lstSupportChats.ItemsSource = messageList;
                    // Fewer than 26 rows means this was the first page, at most 25 messages plus
                    // the end marker. Only then does the list jump to the newest message.
                    if (messageList.Count < 26)
                    {
                        this.lstSupportChats.ScrollToFirst();
                    }
                });

                IsLoading = false;
                IsLoadMore = false;
                });
            });
        }

        /// <summary>
        /// Non-coach users open SupportPage on their own support channel, and the coach opens
        /// InboxPage to see all conversations. Everything runs on the main thread because it is
        /// also called from SendBird callbacks.
        /// </summary>
        async void Support_Tapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    CurrentLog.Instance.ChannelUrl = supportUrl;
                    await PagesFactory.PushAsync<SupportPage>();

                }
                else
                {
                    await PagesFactory.PushAsync<InboxPage>();
                }
            });
        }

        /// <summary>
        /// Only rows whose ChatType is Group react to a tap. They go to the same destinations as
        /// Support_Tapped, and any other row is ignored.
        /// </summary>
        async void LstView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                if (((Messages)e.Item).ChatType == ChannelType.Group)
                {
                    CurrentLog.Instance.ChannelUrl = supportUrl;
                    await PagesFactory.PushAsync<SupportPage>();
                }
            }
            else if (((Messages)e.Item).ChatType == ChannelType.Group)
            {
                await PagesFactory.PushAsync<InboxPage>();
            }
        }

        /// <summary>
        /// Loads up to 10 older open-channel messages, newest first, and appends them. An empty
        /// page returns without resetting IsLoading or IsLoadMore, which stops further paging until
        /// OnAppearing. The coach sees other senders as "N (U)", with the id in brackets.
        /// </summary>
        void GetMessages()
        {
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                messageList.Clear();
                return;
            }
            IsLoading = true;
            mPrevMessageListQuery.Load(10, true, (List<BaseMessage> messages, SendBirdException e) => {
                UserDialogs.Instance.HideLoading();
                if (e != null)
                {
                    IsLoadMore = false;
                    return;
                }

                if (messages.Count == 0)
                {
                    return;
                }

                // On Android the rows are added inside the SendBird callback and only the list
                // binding is queued. On other platforms both steps run on the main thread.
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    foreach (var obj in messages.OfType<UserMessage>())
                    {
                        var userMsg = (UserMessage)obj;

                        messageList.Add(new Messages
                        {
                            Message = userMsg.Message,
                            UserId = userMsg.Sender.UserId,
                            Nickname = LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail) && !userMsg.Sender.UserId.ToLower().Equals(ChatConstants.CoachEmail) ? userMsg.Sender.Nickname + " (" + userMsg.Sender.UserId + ")" : userMsg.Sender.Nickname,
                            ProfileUrl = userMsg.Sender.ProfileUrl,
                            CreatedAt = userMsg.CreatedAt
                        });
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.lstChats.ItemsSource = messageList;
                        // Fewer than 11 rows means only the first 10-message page is loaded, so
                        // the list scrolls to the newest message.
                        if (messageList.Count < 11)
                        {
                            this.lstChats.ScrollToFirst();
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var obj in messages.OfType<UserMessage>())
                        {
                            var userMsg = (UserMessage)obj;

                            messageList.Add(new Messages
                            {
                                Message = userMsg.Message,
                                UserId = userMsg.Sender.UserId,
                                Nickname = LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail) && !userMsg.Sender.UserId.ToLower().Equals(ChatConstants.CoachEmail) ? userMsg.Sender.Nickname + " (" + userMsg.Sender.UserId + ")" : userMsg.Sender.Nickname,
                                ProfileUrl = userMsg.Sender.ProfileUrl,
                                CreatedAt = userMsg.CreatedAt
                            });
                        }

                        this.lstChats.ItemsSource = messageList;
                        if (messageList.Count < 11)
                        {
                            this.lstChats.ScrollToFirst();
                        }
                    });
                }

                IsLoading = false;
                IsLoadMore = false;
            });
        }

        /// <summary>
        /// Sends the trimmed input to the open channel. Nothing is sent when the channel is not
        /// ready or the text is blank.
        /// </summary>
        async void BtnSendTapGestureRecognizer_Tapped(object sender, EventArgs ea)
        {
            if (openChannel == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.chatInput.MessageText.Trim()))
            {
                return;
            }

            // The untrimmed text is kept so a failed send can restore exactly what the user typed.
            var pendingText = this.chatInput.MessageText;
            openChannel.SendUserMessage(this.chatInput.MessageText.Trim(), null, (userMessage, e) =>
            {
                if (e != null)
                {
                    this.chatInput.PutBack(pendingText);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                messageList.Insert(0, new Messages
                {
                    Message = userMessage.Message,
                    ProfileUrl = userMessage.Sender.ProfileUrl,
                    Nickname = userMessage.Sender.Nickname,
                    UserId = userMessage.Sender.UserId,
                    CreatedAt = userMessage.CreatedAt
                });
                    this.lstChats.ItemsSource = messageList;
                    this.lstChats.ScrollToFirst();
                });
            });

            // The input is cleared right after the send call and before the result arrives.
            // PutBack restores it on failure.
            this.chatInput.MessageText = "";
        }

        void TxtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Requests the next older page when the last row scrolls into view. Nothing is requested
        /// while a page is loading or already requested, or while the list is empty. The page
        /// loader is chosen by the same V1-or-coach test as in OnAppearing.
        /// </summary>
        void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Messages item = e.Item as Messages;

            try
            {
                if (messageList.Count == 0)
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

                if (messageList.Last() == item)
                {
                    IsLoadMore = true;
                    bool isV1 = App.IsV1User;
                    if (isV1 || LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        GetMessages();
                    }
                    else
                    {
                        GetSupportMessages();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        void Handle_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            // Tapping the list moves focus away from the message entry.
            chatInput.UnFocusEntry();
        }

        /// <summary>
        /// Returns true when the server reports the account as V1 or the device has an active store
        /// subscription. It returns false with no stored creation date, a null server response, or
        /// neither condition. The server call shows no loading indicator.
        /// </summary>
        public async Task<bool> CanGoFurtherWithoughtLoader()
        {
            if(LocalDBManager.Instance.GetDBSetting("creation_date") == null)
            {
                return false;
            }
            var rs = await SolmeVelRestClient.Instance.IsV1UserWithoutLoader();

            if (rs != null)
            {
                if (rs.Result)
                {
                    return true;
                }
                if (DependencyService.Get<SolmeVel.Dependencies.ISolmeVelSubcription>().IsActiveSubscriptions())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the trimmed input to the support channel. Inputs and the cleared-text behaviour
        /// follow BtnSendTapGestureRecognizer_Tapped.
        /// </summary>
        async void BtnSendSupportTapGestureRecognizer_Tapped(object sender, EventArgs ea)
        {
            if (openSupportChannel == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(this.chatSupportInput.MessageText.Trim()))
            {
                return;
            }

            var pendingText = this.chatSupportInput.MessageText;
            openSupportChannel.SendUserMessage(this.chatSupportInput.MessageText.Trim(), null, (userMessage, e) =>
            {
                if (e != null)
                {
                    this.chatSupportInput.PutBack(pendingText);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                messageList.Insert(0, new Messages
                {
                    Message = userMessage.Message,
                    ProfileUrl = userMessage.Sender.ProfileUrl,
                    Nickname = userMessage.Sender.Nickname,
                    UserId = userMessage.Sender.UserId,
                    CreatedAt = userMessage.CreatedAt
                });
                    if (messageList.Count == 1)
                    {
                        this.lstChats.ItemsSource = messageList;
                        this.lstChats.ScrollToFirst();
                    }
                    // A count of 2 right after the insert means the list held one row before. For
                    // a new user that row is the end marker from GetSupportMessages, so the first
                    // message sent gets the automatic reply above it. On weekdays the reply uses
                    // the current time formatted as "hh:mm tt", for example "by 03:15 PM
                    // tomorrow".
                    if (messageList.Count == 2 && !LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        string defaultMessage = "";


                        if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                        {
                            defaultMessage = "Thanks for your message " + userMessage.Sender.Nickname + ". I'm not online at the moment, but you can expect a response by Monday evening.";
                        }
                        else
                        {
                            defaultMessage = "Thanks for your message " + userMessage.Sender.Nickname + ". I'm not online at the moment, but you can expect a response by " + DateTime.Now.ToString("hh:mm tt") + " tomorrow.";
                        }


                        messageList.Insert(0, new Messages
                        {
                            Message = defaultMessage,
                            ProfileUrl = userMessage.Sender.ProfileUrl,
                            Nickname = "Sam",
                            UserId = ChatConstants.CoachEmail,
                            CreatedAt = userMessage.CreatedAt
                        });
                        lstSupportChats.ItemsSource = messageList;
                        lstSupportChats.ScrollToFirst();
                    }
                });
                this.lstSupportChats.ScrollToFirst();
            });

            this.chatSupportInput.MessageText = "";
        }
    }
}
