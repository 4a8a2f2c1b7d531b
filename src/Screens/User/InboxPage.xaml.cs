/*
 * Lists support conversations in a tapable inbox that is rebuilt each time the page appears. The
 * page connects to SendBird as the stored email user, and the coach account also passes an access
 * token. For other users the connect callback adds one fixed support entry. For the coach it
 * queries the coach's group channels and replaces the list with one entry per channel. Tapping an
 * entry sets CurrentLog.Instance.ChannelUrl and pushes SupportPage or ChatPage, and the page
 * disconnects from SendBird when it disappears.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using group = SendBird.GroupChannel;

namespace SolmeVel.Screens.User
{
    public partial class InboxPage : SolmeVelPage, IActiveAware
    {
        #region IActiveAware implementation

        /// <summary>
        /// Raised only when IsActive actually changes value, never on a repeated assignment of the
        /// same value.
        /// </summary>
        public event EventHandler IsActiveChanged;

        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Copied into CurrentLog.Instance.ChannelUrl when a non-coach taps a group entry; it is
        /// assigned only by HandleGroupChannelCreateHandler after a successful callback.
        /// </summary>
        string supportUrl = "";
        /// <summary>
        /// Bound to lstView; the coach path swaps in a new collection, so this field and
        /// lstView.ItemsSource must always be reassigned together.
        /// </summary>
        public ObservableCollection<Messages> messageList = new ObservableCollection<Messages>();
        #endregion
        public InboxPage()
        {
            InitializeComponent();
            RefreshLocalized();
            SendBirdClient.Init("YOUR_SENDBIRD_APP_ID");
            lstView.ItemsSource = messageList;
            lstView.ItemTapped += LstView_ItemTapped;
            // Keeps the title in step with language changes after construction, reapplying
            // AppResources.Support on every LocalizeUpdated message.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", (obj) =>
                {
                    RefreshLocalized();
                });
        }

        void RefreshLocalized()
        {
            Title = AppResources.Support;
        }

        public override void OnBeforeShow()
        {
            // With no stored email there is no account to list conversations for, so the list is
            // left untouched.
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                return;
            }
            messageList.Clear();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clearing on every appearance means the coach path's Count > 0 guard in
            // Connect_Handler never skips the channel query on a fresh visit.
            messageList.Clear();
            if (messageList.Count == 0 && CrossConnectivity.Current.IsConnected)
            {
                // The loading indicator is hidden later by Connect_Handler, by the channel query
                // callback, or by the catch block below.
                UserDialogs.Instance.ShowLoading();
            }

            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The coach is recognised by lower-casing the stored email and comparing it
                    // with ChatConstants.CoachEmail; only that account connects with an access
                    // token.
                    if (LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                    {
                        SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, "YOUR_SENDBIRD_ACCESS_TOKEN", Connect_Handler);
                    }
                    else
                    {
                        SendBirdClient.Connect(LocalDBManager.Instance.GetDBSetting("email").Value, Connect_Handler);
                    }
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                }
            }
            catch (Exception)
            {
                // If the email setting is null, reading .Value throws here, and hiding the loader
                // keeps it from staying on screen.
                UserDialogs.Instance.HideLoading();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                // Disconnect errors are swallowed; the next OnAppearing opens a fresh connection.
                SendBirdClient.Disconnect(() =>
                {
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// SendBird connect callback; a non-null exception means the connection failed, which is
        /// reported to the user as a connectivity problem.
        /// </summary>
        private void Connect_Handler(SendBird.User user, SendBirdException e)
        {
            if (e != null)
            { //Error 
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                return;
            }
            if (user != null)
            {
                // Adds no entries when the user has neither a SendBird nickname nor a stored first
                // name.
                if (string.IsNullOrEmpty(user.Nickname) && LocalDBManager.Instance.GetDBSetting("firstname") == null)
                {
                    return;
                }
                if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
                {

                    // ChatType is Group, so tapping this entry opens SupportPage with supportUrl
                    // as the channel.
                    Messages m = new Messages
                    {
                        Message = AppResources.TapHereFor11Chat,
                        Nickname = AppResources.ChatWithSupport,
                        CreatedDate = DateTime.Now,
                        ChatType = ChannelType.Group,
                        UserId = "support@app.example"
                    };
                    // The callback may arrive off the UI thread, and messageList is bound to the
                    // list view, so the add runs on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        messageList.Add(m);
                        UserDialogs.Instance.HideLoading();
                    });
                }
                else
                {
                    // Prevents a second connect callback from repopulating a list that already has
                    // entries.
                    if (messageList.Count > 0)
                    {
                        return;
                    }
                    //look for available channels
                    GroupChannelListQuery listQuery = GroupChannel.CreateMyGroupChannelListQuery();
                    // IncludeEmpty lists channels that have no messages yet; with Limit 100 and a
                    // single Next call, at most 100 channels are shown.
                    listQuery.IncludeEmpty = true;
                    listQuery.Limit = 100;
                    listQuery.Next((queryResult, ex) =>
                    {
                        // Hidden before the error check so the loader closes on failure too.
                        UserDialogs.Instance.HideLoading();
                        if (ex != null)
                        {
                            return;
                        }
                        ObservableCollection<Messages> msgList = new ObservableCollection<Messages>();
                        foreach (group channel in queryResult)
                        {
                            // First() and Last() throw when a channel has no members; only that
                            // channel is skipped and the others are still listed.
                            try
                            {
                                // A missing last message, or one that is not a UserMessage, gives
                                // null here. The entry then has Message "", takes its nickname and
                                // UserId from the first member, and has CreatedAt 0.
                                var lastUserMsg = channel.LastMessage as SendBird.UserMessage;
                                Messages m = new Messages
                                {
                                    Message = lastUserMsg?.Message ?? "",
                                    Nickname = lastUserMsg?.Sender?.Nickname ?? channel.Members.First().Nickname,
                                    CreatedAt = channel.LastMessage?.CreatedAt ?? 0,
                                    ChatType = ChannelType.Group,
                                    UserId = lastUserMsg?.Sender?.UserId ?? channel.Members.First().UserId,
                                    AdminId = channel.Members.Last().UserId,
                                    SupportChannelUrl = channel.Url
                                };
                                msgList.Add(m);
                               
                            }
                            catch (Exception)
                            {
                            }
                        }
                        // The list is built separately and swapped in on the main thread, so the
                        // bound collection is never changed from the callback thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            messageList = msgList;
                            lstView.ItemsSource = messageList;
                            // Scrolling to the last item and then to the first leaves the view
                            // positioned at the top.
                            lstView.ScrollToLast();
                            lstView.ScrollToFirst();
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Group entries open SupportPage, and other entries open ChatPage. The channel URL comes
        /// from supportUrl for normal users and from the tapped entry's SupportChannelUrl for the
        /// coach.
        /// </summary>
        async void LstView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (!LocalDBManager.Instance.GetDBSetting("email").Value.ToLower().Equals(ChatConstants.CoachEmail))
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

        void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var item = e.Item as Messages;
        }

        void Handle_ItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
        }

        void UserInfo_UpdateHandler(SendBirdException e)
        {

        }
        /// <summary>
        /// A failed channel creation leaves supportUrl at its previous value.
        /// </summary>
        private void HandleGroupChannelCreateHandler(GroupChannel channel, SendBirdException e)
        {
            if (e != null)
            { //Error 
                return;
            }
            else
            {
                supportUrl = channel.Url;
            }
        }
       
    }
}
