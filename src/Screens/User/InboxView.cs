/*
 * Shows a user's chat conversations as grouped rows in lstView, backed by groupChannelsList, using
 * the SendBird client. The constructor starts the client, connects right away and then reconnects
 * or disconnects whenever LoadChatMessage or UnLoadChatMessage is sent through MessagingCenter.
 * Once connected, Connect_Handler checks the stored email. A regular user gets one support entry
 * while a group channel with the coach is created in the background. The coach gets one row per
 * own group channel. Tapping a row opens SupportPage or ChatPage according to its ChatType, and
 * sets the channel URL first for support rows.
 */
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Helpers;
using SolmeVel.Message;
using SolmeVel.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SendBird;
using Acr.UserDialogs;

namespace SolmeVel.Screens.User
{
    public partial class InboxView : ContentView
    {
        OpenChannel openChannel;
        bool IsLoading;
        bool IsLoadMore;
        /// <summary>
        /// Supplies the pages that GetMessages loads into an open-channel group.
        /// </summary>
        PreviousMessageListQuery mPrevMessageListQuery;
        /// <summary>
        /// Written only by HandleGroupChannelCreateHandler after the channel with the coach is
        /// created, and read when a non-coach user taps the support entry, so it keeps its initial
        /// value until that callback succeeds.
        /// </summary>
        string supportUrl = "";
        /// <summary>
        /// Each element is a group of Messages rows, and it is the list's ItemsSource, so adds and
        /// inserts appear in the list.
        /// </summary>
        public ObservableCollection<GroupChannelType> groupChannelsList = new ObservableCollection<GroupChannelType>();
        public InboxView()
        {
            InitializeComponent();
            // The client has to be initialised before OnAppearing calls Connect below.
            SendBird.SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
            lstView.ItemsSource = groupChannelsList;

            lstView.ItemTapped += LstView_ItemTapped;
            OnAppearing();

            // The subscription is keyed on this view, and each message reruns the
            // connect-and-rebuild path.
            MessagingCenter.Subscribe<LoadChatMessage>(this, "LoadChatMessage", (obj) =>
            {
                if (obj.IsFromLogin)
                {
                    groupChannelsList.Clear();
                }
                OnAppearing(); 
            });

            MessagingCenter.Subscribe<UnLoadChatMessage>(this, "UnLoadChatMessage", (obj) =>
            {
                OnDisappearing();
            });
        }
        async void LstView_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            var username = LocalDBManager.Instance.GetDBSetting("email");
            // The coach opens the URL carried by the tapped row, because the coach sees many
            // support channels; other users have one, held in supportUrl.
            if (!username.Value.ToLower().Equals(ChatConstants.CoachEmail))
            {
                if (((Messages)e.Item).ChatType == ChannelType.Group)
                {
                    CurrentLog.Instance.ChannelUrl = supportUrl;
                    await PagesFactory.PushAsync<SupportPage>(false);
                }
                else
                {
                    await PagesFactory.PushAsync<ChatPage>(false);
                }

            }
            else
            {                
                if (((Messages)e.Item).ChatType == ChannelType.Group)
                {
                    CurrentLog.Instance.ChannelUrl = ((Messages)e.Item).SupportChannelUrl;
                    await PagesFactory.PushAsync<SupportPage>(false);
                }
                else
                {
                    await PagesFactory.PushAsync<ChatPage>(false);
                }
            }
        }

        void OnAppearing()
        {            
            // With no stored email there is no user to connect as, so nothing is cleared or
            // loaded.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
                return;
            // Clearing first stops rows from an earlier connection being duplicated when the list
            // is rebuilt.
            groupChannelsList.Clear();
            if (groupChannelsList.Count == 0)
            {
                // The loading indicator stays up until Connect_Handler or the channel query
                // callback hides it.
                UserDialogs.Instance.ShowLoading();
            }
            try
            {
                SendBird.SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
            }
            catch (Exception ex)
            {                
            }
        }

        void OnDisappearing()
        {
            try
            {
                SendBird.SendBirdClient.Disconnect(() =>
                {
                });
            }
            catch (Exception ex)
            {                
            }
        }

        void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            // On a connection error the list stays empty and only the indicator is removed.
            if (e != null)
            {                
                UserDialogs.Instance.HideLoading();
                return;
            }

            if (user != null)
            {
                // When the server has no nickname, the stored first name becomes the nickname, if
                // one exists.
                if (String.IsNullOrEmpty(user.Nickname))
                {
                    if (LocalDBManager.Instance.GetDBSetting("firstname") != null)
                        SendBird.SendBirdClient.UpdateCurrentUserInfo(LocalDBManager.Instance.GetDBSetting("firstname").Value, null, UserInfo_UpdateHandler);
                }
                                
                var username = LocalDBManager.Instance.GetDBSetting("email"); ;                
                if (!username.Value.ToLower().Equals(ChatConstants.CoachEmail))
                {
                    List<string> final = new List<string>();
                    final.Add(ChatConstants.CoachEmail);

                    // The true argument asks for a distinct channel, so the same member set maps
                    // back to one channel instead of a new one on every connect; its URL arrives
                    // later in HandleGroupChannelCreateHandler.
                    SendBird.GroupChannel.CreateChannelWithUserIds(final, true, "Support", null, null, HandleGroupChannelCreateHandler);
                    // This placeholder row is added at once without waiting for the channel to be
                    // created, so the user sees the support entry straight away.
                    GroupChannelType groupChannel = new GroupChannelType() { Type = ChannelType.Group };
                    Messages m = new Messages
                    {
                        Message = AppResources.TapHereFor11Chat,
                        Nickname = "Chat with support",
                        CreatedDate = DateTime.Now,
                        ChatType = ChannelType.Group,
                        UserId = "support@example.com"
                    };
                    groupChannel.Add(m);
                    UserDialogs.Instance.HideLoading();
                    groupChannelsList.Add(groupChannel);                   
                }
                else
                {
                    GroupChannelListQuery query = SendBird.GroupChannel.CreateMyGroupChannelListQuery();
                    // Empty channels are included, so a support conversation with no messages yet
                    // still gets a row.
                    query.IncludeEmpty = true;
                    query.Next((queryResult, ex) =>
                    {
                        UserDialogs.Instance.HideLoading();
                        if (ex == null)
                        {
                            GroupChannelType groupChannel = new GroupChannelType() { Type = ChannelType.Group };
                            // Only the first page returned by Next is read.
                            foreach (GroupChannel d in queryResult)
                            {
                                // Each channel is handled on its own, so one that throws, for
                                // example First on an empty member list, is skipped and the rest
                                // are still added.
                                try
                                {
                                    // LastMessage can be null or a non-user message; then the text
                                    // is blank, CreatedAt is 0, and the name and id come from the
                                    // first member.
                                    var lastUserMsg = d.LastMessage as UserMessage;
                                    Messages m = new Messages
                                    {
                                        Message = lastUserMsg?.Message ?? "",
                                        Nickname = lastUserMsg?.Sender?.Nickname ?? d.Members.First().Nickname,
                                        CreatedAt = d.LastMessage?.CreatedAt ?? 0,
                                        ChatType = ChannelType.Group,
                                        UserId = lastUserMsg?.Sender?.UserId ?? d.Members.First().UserId,
                                        SupportChannelUrl = d.Url
                                    };
                                    groupChannel.Add(m);
                                }
                                catch (Exception exee)
                                {

                                }
                            }
                            // With three channels, for example, the name becomes the localized
                            // support label followed by " (3)".
                            groupChannel.Name = String.Format("{0} ({1})", AppResources.Support, groupChannel.Count);
                            // Inserting at index 0 puts the support group ahead of any other
                            // groups.
                            groupChannelsList.Insert(0, groupChannel);
                        }
                    });
                }

                SendBirdClient.ChannelHandler channelHandler = new SendBirdClient.ChannelHandler();
            }
        }

        void UserInfo_UpdateHandler(SendBirdException e)
        {
            if (e != null) // Error.
            {
                return;
            }
        }
        void HandleGroupChannelCreateHandler(GroupChannel channel, SendBirdException e)
        {
            if (e != null) // Error.
            {
                return;
            }
            // Only a successful creation stores the URL, and any earlier value is overwritten.
            supportUrl = channel.Url;
        }

        void GetMessages()
        {
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                groupChannelsList.Clear();
                return;
            }

            IsLoading = true;
            // Asks the previous-message query for up to 25 messages. IsLoading and IsLoadMore are
            // reset only on the success path, and on error only IsLoadMore is reset.
            mPrevMessageListQuery.Load(25, true, (messages, e) =>
            {
                UserDialogs.Instance.HideLoading();
                if (e != null)
                {
                    // Error!
                    IsLoadMore = false;
                    return;
                }

                // An empty page adds no group and leaves the flags as they are.
                if (messages.Count() == 0)
                {
                    return;
                }


                // The count in the name covers every message returned, while only UserMessage
                // entries become rows, so 25 messages with 2 admin messages show "Group chat (25)"
                // with 23 rows.
                var groupChannel = new GroupChannelType
                {
                    Name = String.Format("Group chat ({0})", messages.Count()),
                    Type = ChannelType.Open
                };
                foreach (UserMessage d in messages.OfType<UserMessage>())
                {
                    groupChannel.Add(new Messages
                    {
                        Message = d.Message,
                        UserId = d.Sender.UserId,
                        Nickname = d.Sender.Nickname,
                        ProfileUrl = d.Sender.ProfileUrl,
                        CreatedAt = d.CreatedAt,
                        ChatType = ChannelType.Open,
                    });
                }
                groupChannelsList.Add(groupChannel);

                // Assigning ItemsSource again is marshalled to the UI thread, because this
                // callback comes from the SendBird client.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lstView.ItemsSource = groupChannelsList;
                });

                IsLoading = false;
                IsLoadMore = false;
            });
        }
    }
}
