/*
 * A support chat screen built on SendBird. On appearing, it reads the stored email, connects to
 * SendBird, and registers a live message handler. It then fetches the group channel named by
 * CurrentLog.Instance.ChannelUrl and loads history in pages of 25 through a previous-message
 * query. Every path feeds messageList, which keeps the newest messages at index 0 and is bound to
 * lstChats. Scrolling to the last item requests the next older page, and the IsLoading and
 * IsLoadMore flags keep those requests from overlapping. When the page disappears, the handler is
 * removed and the client disconnects.
 */
using Acr.UserDialogs;
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Plugin.Connectivity;
using SendBird;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : SolmeVelPage
    {
        /// <summary>
        /// Set only in Connect_Handler once the channel fetch succeeds. While it is null, sending
        /// does nothing and incoming messages are ignored.
        /// </summary>
        private GroupChannel openChannel;

        /// <summary>
        /// IsLoading is set while a page query is in flight. IsLoadMore is set when the last row
        /// appears. Both are cleared at the end of a page that arrives with messages.
        /// </summary>
        private bool IsLoading, IsLoadMore;
        /// <summary>
        /// Created once per channel fetch. Each Load continues from where the previous one stopped,
        /// so repeated GetMessages calls walk further back in history.
        /// </summary>
        private PreviousMessageListQuery mPrevMessageListQuery;

        public SupportPage()
        {
            InitializeComponent();

            RefreshLocalized();

            // Re-reads the title whenever a LanguageChangeMessage arrives under "LocalizeUpdated".
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });

            var tb = new ToolbarItem("Group chat", "", GroupChatAction, ToolbarItemOrder.Secondary, 0);
            ToolbarItems.Add(tb);
        }

        private void RefreshLocalized()
        {
            Title = AppResources.Support;
        }

        /// <summary>
        /// Order is newest first: sent and received messages are inserted at index 0, and older
        /// pages are appended at the end.
        /// </summary>
        public ObservableCollection<Messages> messageList = new ObservableCollection<Messages>();

        /// <summary>
        /// Clears the previous conversation's messages and header before the page is shown again.
        /// </summary>
        public override void OnBeforeShow()
        {
            messageList.Clear();
            StackInfo.Children.Clear();
        }

        public async void GroupChatAction()
        {
            await PagesFactory.PushAsync<GroupChatPage>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //Perform any analytics tracking here
            DependencyService.Get<IFirebase>().SetScreenName("support_page");

            // Reset so a flag left over from the last visit cannot block paging in
            // Handle_ItemAppearing.
            IsLoadMore = false;

            // With no stored email, no connection is attempted and the page stays empty.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                return;
            }

            StackInfo.IsVisible = true;
            StackInfo.Children.Clear();

            // The spinner appears only for the first load. It is hidden by a connect or channel
            // error or by the GetMessages callback.
            if (messageList.Count == 0 && CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.ShowLoading();
            }

            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }

                // The coach account, matched by lowercased email against ChatConstants.CoachEmail,
                // connects through the overload that takes an access-token argument. Both routes
                // end in Connect_Handler.
                if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
                }
                else
                {
                    SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, "YOUR_SENDBIRD_ACCESS_TOKEN", Connect_Handler);
                }
            }
            catch (Exception e1)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            try
            {
                // Removes the handler that Connect_Handler registered under the same
                // "GroupChannel" id, then disconnects.
                SendBirdClient.RemoveChannelHandler("GroupChannel");
                SendBirdClient.Disconnect(() =>
                {
                });
            }
            catch (Exception e1)
            {
            }
        }

        /// <summary>
        /// On a connect error, only the spinner is hidden. If the user has no nickname and no
        /// "firstname" is stored, it stops before any handler or channel is set up. Otherwise it
        /// registers the handler, fetches the channel, builds the header, creates the query and
        /// loads the first page, in that order.
        /// </summary>
        private void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            if (e != null)
            {
                UserDialogs.Instance.HideLoading();
                return;
            }

            if (user != null)
            {
                if (string.IsNullOrEmpty(user.Nickname))
                {
                    if (LocalDBManager.Instance.GetDBSetting("firstname") == null)
                    {
                        return;
                    }
                }

                SendBirdClient.ChannelHandler handle = new SendBirdClient.ChannelHandler();
                // SendBird invokes this off the UI thread, which is why the list change below is
                // marshalled with BeginInvokeOnMainThread.
                handle.OnMessageReceived = (baseChannel, baseMessage) =>
                {
                    if (LocalDBManager.Instance.GetDBSetting("email") == null)
                    {
                        return;
                    }

                    // Only user messages of this conversation are shown, on the main thread.
                    UserMessage um = baseMessage as UserMessage;
                    if (um == null || baseChannel.Url != openChannel?.Url)
                    {
                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        messageList.Insert(0, new Messages() { Message = um.Message, ProfileUrl = um.Sender.ProfileUrl, Nickname = um.Sender.Nickname, UserId = um.Sender.UserId, CreatedAt = um.CreatedAt });

                        lstChats.ScrollToFirst();
                    });
                };

                SendBirdClient.AddChannelHandler("GroupChannel", handle);

                // The callback stores the channel first, because the handler's Url check and
                // sending both rely on openChannel.
                GroupChannel.GetChannel(CurrentLog.Instance.ChannelUrl, (groupChannel, exp) =>
                {
                    if (exp != null)
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    openChannel = groupChannel;

                    if (LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StackInfo.IsVisible = true;

                            var target = groupChannel.Members.Where(x => x.UserId.ToLower() != ChatConstants.CoachEmail).FirstOrDefault();

                            ExtendedLabel lblMember = new ExtendedLabel()
                            {
                                TextColor = AppThemeConstants.BlueColor,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                Text = target != null ? target.Nickname + " (" + target.UserId + ")" : groupChannel.Members.Last().Nickname + " (" + groupChannel.Members.Last().UserId + ")"
                            };
                            StackInfo.Children.Add(lblMember);

                            BoxView b = new BoxView() { BackgroundColor = Color.LightGray, HeightRequest = 0.5 };
                            StackInfo.Children.Add(b);
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            StackInfo.IsVisible = false;
                        });
                    }

                    // The query exists only after the channel is known, and GetMessages
                    // dereferences it.
                    mPrevMessageListQuery = openChannel.CreatePreviousMessageListQuery();

                    GetMessages();
                });
            }
        }

        private void UserInfo_UpdateHandler (SendBirdException e)
        {
        }

        /// <summary>
        /// Appends each page of up to 25 messages after the existing items, so the list grows
        /// toward older history.
        /// </summary>
        private void GetMessages()
        {
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                messageList.Clear();
                return;
            }

            IsLoading = true;

            mPrevMessageListQuery.Load(25, true, (messages, e) =>
            {
                UserDialogs.Instance.HideLoading();

                if (e != null)
                {
                    IsLoadMore = false;
                    return;
                }

                // Only UserMessage entries are shown. The emptiness test below uses
                // messages.Count, so a page made only of other message types still counts as
                // non-empty.
                foreach (UserMessage um in messages.OfType<UserMessage>())
                {
                    messageList.Add(new Messages() { Message = um.Message, UserId = um.Sender.UserId, Nickname = um.Sender.Nickname, ProfileUrl = um.Sender.ProfileUrl, CreatedAt = um.CreatedAt });
                }

                // An empty page ends the history. A blank Messages with no UserId is appended as
                // an end marker. Because of the check at 239, a later empty page finds that marker
                // and returns without adding a second marker or reply.
                if (messages.Count == 0)
                {
                    // This early return also skips the flag reset at the end, so IsLoading stays
                    // true and no further page is requested.
                    if (messageList.Count > 0 && string.IsNullOrEmpty(messageList.Last().UserId))
                    {
                        return;
                    }

                    // One user message and no more history produces a local auto-reply that is
                    // never sent to the channel. The list then holds reply, message and marker,
                    // three items.
                    if (messageList.Count == 1 && !LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        string msgReply = "";
                        // On Saturday or Sunday the reply promises Monday evening. On other days
                        // it uses ChatTimeAgo of the user's message time followed by "tomorrow".
                        if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                        {
                            msgReply = "Thanks for your message " + messageList.First().Nickname + ". I'm not online at the moment, but you can expect a response by Monday evening.";
                        }
                        else
                        {
                            msgReply = "Thanks for your message " + messageList.First().Nickname + ". I'm not online at the moment, but you can expect a response by " + AppThemeConstants.ChatTimeAgo(messageList.First().CreatedAt) + " tomorrow.";
                        }
                        
                        // The UserId CoachEmail and the nickname "Sam" make the row render as the
                        // coach, and it takes the user's message time.
                        messageList.Insert(0, new Messages() { Message = msgReply, ProfileUrl = messageList.First().ProfileUrl, Nickname = "Sam", UserId = ChatConstants.CoachEmail, CreatedAt = messageList.First().CreatedAt});
                        lstChats.ItemsSource = messageList;
                    }

                    messageList.Add(new Messages());

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lstChats.ItemsSource = messageList;
                        // Scrolls to the top only while the list holds at most 25 items, roughly
                        // the first page. Later pages keep the scroll position.
                        if (messageList.Count < 26)
                        {
                            lstChats.ScrollToFirst();
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        lstChats.ItemsSource = messageList;
                        if (messageList.Count < 26)
                        {
                            lstChats.ScrollToFirst();
                        }
                    });
                }

                IsLoading = false;
                IsLoadMore = false;
            });
        }

        /// <summary>
        /// Does nothing until a channel is open or while the trimmed input is blank. The trimmed
        /// text is sent, but the untrimmed text is kept for PutBack if sending fails.
        /// </summary>
        private async void BtnSendTapGestureRecognizer_Tapped(object sender, EventArgs ea)
        {
            if (openChannel == null)
            {
                return;
            }

            if (string.IsNullOrEmpty (chatInput.MessageText.Trim()))
            {
                return;
            }

            var pendingText = chatInput.MessageText;
            openChannel.SendUserMessage(chatInput.MessageText.Trim(), null, (userMessage, e) =>
            {
                if (e!= null)
                {
                    chatInput.PutBack(pendingText);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    messageList.Insert(0, new Messages() { Message = userMessage.Message, ProfileUrl = userMessage.Sender.ProfileUrl, Nickname = userMessage.Sender.Nickname, UserId = userMessage.Sender.UserId, CreatedAt = userMessage.CreatedAt });

                    // A count of 1 means this is the first row in an empty list, so the list is
                    // bound and scrolled.
                    if (messageList.Count == 1)
                    {
                        lstChats.ItemsSource = messageList;
                        lstChats.ScrollToFirst();
                    }

                    // A count of 2 covers a first message added to a history that held only the
                    // end marker. The auto-reply is local only. On weekdays it uses the current
                    // time, so at 03:15 PM it reads "by 03:15 PM tomorrow".
                    if (messageList.Count == 2 && !LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        string msgReply = "";
                        if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday || DateTime.Now.DayOfWeek == DayOfWeek.Sunday)
                        {
                            msgReply = "Thanks for your message " + userMessage.Sender.Nickname + ". I'm not online at the moment, but you can expect a response by Monday evening.";
                        }
                        else
                        {
                            msgReply = "Thanks for your message " + userMessage.Sender.Nickname + ". I'm not online at the moment, but you can expect a response by " + DateTime.Now.ToString("hh:mm tt")  + " tomorrow.";
                        }
                        messageList.Insert(0, new Messages() { Message = msgReply, ProfileUrl = userMessage.Sender.ProfileUrl, Nickname = "Sam", UserId = ChatConstants.CoachEmail, CreatedAt = userMessage.CreatedAt });

                        lstChats.ItemsSource = messageList;
                        lstChats.ScrollToFirst();
                    }

                    lstChats.ScrollToFirst();
                });
            });

            // Cleared right after the send call returns. The callback may run later and restore
            // the text on failure.
            chatInput.MessageText = "";
        }

        private void TxtMsg_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Infinite scroll: when the last item of messageList becomes visible and no load is
        /// pending, the next older page is fetched. Once the end marker is last, its appearance
        /// triggers one final empty load.
        /// </summary>
        private void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Messages q = e.Item as Messages;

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

                if (messageList.Last() == q)
                {
                    IsLoadMore = true;
                    GetMessages();
                }
            }
            catch (Exception e1)
            {
            }
        }
        private void Handle_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        /// <summary>
        /// A tap on the list only unfocuses the input, which dismisses the keyboard.
        /// </summary>
        public void OnListTapped(object sender, ItemTappedEventArgs e)
        {
            chatInput.UnFocusEntry();
        }
    }
}
