// Stand-in for the SendBird chat SDK (a chat service reached over the network), which is not
// served here: the chat service is kept in memory in the phone's process. Users are known by
// their id (the app uses the email) and have a nickname. Open channels (one, "Group chat") are
// entered by anyone, and their users can be muted: a muted user can't write there. Group
// channels have members; a distinct one is found again by the same members. Messages come back
// newest first, a page at a time. Callbacks come later, on the main thread, as the SDK's do.
//
// There is one service per process: its data is kept in the process's AppDomain data, in
// framework types only, so that every start of the app in the process (the tests load each start
// in a load context of its own) shares the same users, channels and messages. A test world
// starts a new one by clearing that data.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Message = (string Sender, string Text, long CreatedAt);
using Channel = (string Url, bool IsOpen, string Name, bool IsDistinct, System.Collections.Generic.List<string> Members, System.Collections.Generic.List<string> Muted, System.Collections.Generic.List<(string Sender, string Text, long CreatedAt)> Messages);

namespace SendBird
{
    public class SendBirdException : Exception
    {
        public SendBirdException(string message) : base(message)
        {
        }
    }

    public class User
    {
        public string UserId { get; set; }
        public string Nickname { get; set; }
        public string ProfileUrl { get; set; }
    }

    public abstract class BaseMessage
    {
        // When it was sent, in milliseconds since 1970 (UTC).
        public long CreatedAt { get; set; }
    }

    public class UserMessage : BaseMessage
    {
        public string Message { get; set; }
        public User Sender { get; set; }
    }

    // The service's data, shared by the whole process.
    static class Service
    {
        const string Key = "SendBird.ChatService";

        // The users' nicknames by id (also the lock of all the data), and the channels.
        public static (Dictionary<string, string> Nicknames, List<Channel> Channels) Data
        {
            get
            {
                lock (AppDomain.CurrentDomain)
                {
                    if (AppDomain.CurrentDomain.GetData(Key) is ValueTuple<Dictionary<string, string>, List<Channel>> data)
                        return data;
                    var channels = new List<Channel> { ("sendbird_open_channel_1", true, "Group chat", false, new List<string>(), new List<string>(), new List<Message>()) };
                    data = (new Dictionary<string, string>(), channels);
                    AppDomain.CurrentDomain.SetData(Key, data);
                    return data;
                }
            }
        }

        // The user connected in this app, if any.
        public static string CurrentUserId;

        public static T Locked<T>(Func<Dictionary<string, string>, List<Channel>, T> read)
        {
            var data = Data;
            lock (data.Nicknames)
                return read(data.Nicknames, data.Channels);
        }

        public static User UserOf(Dictionary<string, string> nicknames, string userId) =>
            new User { UserId = userId, Nickname = nicknames.TryGetValue(userId, out var nickname) ? nickname : "" };

        public static UserMessage MessageOf(Dictionary<string, string> nicknames, Message message) =>
            new UserMessage { Message = message.Text, Sender = UserOf(nicknames, message.Sender), CreatedAt = message.CreatedAt };

        // Runs the work now and hands its result to the callback later, on the main thread; an
        // error of the work is handed on as the SDK's exception.
        public static void Call<T>(Func<T> work, Action<T, SendBirdException> callback)
        {
            T result = default;
            SendBirdException error = null;
            try
            {
                result = work();
            }
            catch (SendBirdException e)
            {
                error = e;
            }
            Device.BeginInvokeOnMainThread(() => callback?.Invoke(result, error));
        }

        public static string Connected() => CurrentUserId ?? throw new SendBirdException("Connection must be made before this call.");
    }

    public abstract class BaseChannel
    {
        public string Url { get; internal set; }

        public void SendUserMessage(string message, string data, Action<UserMessage, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                var sender = Service.Connected();
                var channel = channels.First(c => c.Url == Url);
                if (channel.Muted.Contains(sender))
                    throw new SendBirdException("You are muted in this channel.");
                var last = channels.SelectMany(c => c.Messages).Select(m => m.CreatedAt).DefaultIfEmpty(0).Max();
                var sent = (sender, message, Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), last + 1));
                channel.Messages.Add(sent);
                return Service.MessageOf(nicknames, sent);
            }), callback);

        public PreviousMessageListQuery CreatePreviousMessageListQuery() => new PreviousMessageListQuery(Url);
    }

    public class GroupChannel : BaseChannel
    {
        public List<User> Members { get; private set; }

        // The newest message, or null.
        public BaseMessage LastMessage { get; private set; }

        static GroupChannel Of(Dictionary<string, string> nicknames, Channel channel) => new GroupChannel
        {
            Url = channel.Url,
            Members = channel.Members.Select(id => Service.UserOf(nicknames, id)).ToList(),
            LastMessage = channel.Messages.Count == 0 ? null : Service.MessageOf(nicknames, channel.Messages.Last())
        };

        // A channel of the connected user and the users listed; a distinct one with the same
        // members is the one already made.
        public static void CreateChannelWithUserIds(List<string> userIds, bool isDistinct, string name, string coverUrl, string data, Action<GroupChannel, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                var members = new[] { Service.Connected() }.Concat(userIds).Distinct().ToList();
                var found = channels.Where(c => !c.IsOpen && c.IsDistinct && isDistinct && c.Members.Count == members.Count && !c.Members.Except(members).Any()).ToList();
                if (found.Count > 0)
                    return Of(nicknames, found[0]);
                var channel = ("sendbird_group_channel_" + (channels.Count(c => !c.IsOpen) + 1), false, name, isDistinct, members, new List<string>(), new List<Message>());
                channels.Add(channel);
                return Of(nicknames, channel);
            }), callback);

        public static void GetChannel(string url, Action<GroupChannel, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                var found = channels.Where(c => !c.IsOpen && c.Url == url).ToList();
                if (found.Count == 0)
                    throw new SendBirdException("No channel has the url '" + url + "'.");
                return Of(nicknames, found[0]);
            }), callback);

        public static GroupChannelListQuery CreateMyGroupChannelListQuery() => new GroupChannelListQuery();

        internal static List<GroupChannel> OfUser(string userId, bool includeEmpty) => Service.Locked((nicknames, channels) =>
            channels.Where(c => !c.IsOpen && c.Members.Contains(userId) && (includeEmpty || c.Messages.Count > 0))
                .OrderByDescending(c => c.Messages.Select(m => m.CreatedAt).DefaultIfEmpty(0).Max())
                .Select(c => Of(nicknames, c)).ToList());
    }

    public class OpenChannel : BaseChannel
    {
        public static OpenChannelListQuery CreateOpenChannelListQuery() => new OpenChannelListQuery();

        public void Enter(Action<SendBirdException> callback) =>
            Service.Call(() => Service.Connected(), (user, e) => callback?.Invoke(e));

        public UserListQuery CreateMutedUserListQuery() => new UserListQuery(Url);

        public void MuteUserWithUserId(string userId, Action<SendBirdException> callback) => SetMuted(userId, true, callback);

        public void UnmuteUserWithUserId(string userId, Action<SendBirdException> callback) => SetMuted(userId, false, callback);

        void SetMuted(string userId, bool muted, Action<SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                Service.Connected();
                var list = channels.First(c => c.Url == Url).Muted;
                list.Remove(userId);
                if (muted)
                    list.Add(userId);
                return true;
            }), (done, e) => callback?.Invoke(e));
    }

    public class OpenChannelListQuery
    {
        public void Next(Action<List<OpenChannel>, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
                channels.Where(c => c.IsOpen).Select(c => new OpenChannel { Url = c.Url }).ToList()), callback);
    }

    // The connected user's group channels, the most recently active first, Limit at a time.
    public class GroupChannelListQuery
    {
        int returned;

        public bool IncludeEmpty { get; set; }
        public int Limit { get; set; } = 20;

        public void Next(Action<List<GroupChannel>, SendBirdException> callback) =>
            Service.Call(() =>
            {
                var page = GroupChannel.OfUser(Service.Connected(), IncludeEmpty).Skip(returned).Take(Limit).ToList();
                returned += page.Count;
                return page;
            }, callback);
    }

    // The channel's muted users.
    public class UserListQuery
    {
        readonly string url;

        internal UserListQuery(string url) => this.url = url;

        public void Next(Action<List<User>, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
                channels.First(c => c.Url == url).Muted.Select(id => Service.UserOf(nicknames, id)).ToList()), callback);
    }

    // A channel's messages from the newest back: each Load gives the next older ones.
    public class PreviousMessageListQuery
    {
        readonly string url;
        long before = long.MaxValue;

        internal PreviousMessageListQuery(string url) => this.url = url;

        // reverse: newest first; else oldest first.
        public void Load(int limit, bool reverse, Action<List<BaseMessage>, SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                var page = channels.First(c => c.Url == url).Messages.Where(m => m.CreatedAt < before)
                    .OrderByDescending(m => m.CreatedAt).Take(limit).ToList();
                if (page.Count > 0)
                    before = page.Last().CreatedAt;
                if (!reverse)
                    page.Reverse();
                return page.Select(m => (BaseMessage)Service.MessageOf(nicknames, m)).ToList();
            }), callback);
    }

    public class SendBirdClient
    {
        public enum PushTokenRegistrationStatus
        {
            Success,
            Pending,
            Error
        }

        // What the app is told of messages others send in its channels. Only one app runs on a
        // phone, with one user connected, so no one else writes while it listens: the handlers
        // are kept, and nothing comes to them.
        public class ChannelHandler
        {
            public Action<BaseChannel, BaseMessage> OnMessageReceived { get; set; }
        }

        static readonly Dictionary<string, ChannelHandler> handlers = new Dictionary<string, ChannelHandler>();

        // The app id names the app's account with the service; this one has a single service.
        public static void Init(string appId)
        {
        }

        public static void Connect(string userId, Action<User, SendBirdException> callback) => Connect(userId, null, callback);

        // The access token is what the service asks of users it was given one for; this one
        // keeps no tokens.
        public static void Connect(string userId, string accessToken, Action<User, SendBirdException> callback)
        {
            Service.CurrentUserId = userId;
            Service.Call(() => Service.Locked((nicknames, channels) =>
            {
                if (!nicknames.ContainsKey(userId))
                    nicknames[userId] = "";
                return Service.UserOf(nicknames, userId);
            }), callback);
        }

        public static void Disconnect(Action callback)
        {
            Service.CurrentUserId = null;
            Service.Call(() => true, (done, e) => callback?.Invoke());
        }

        public static void UpdateCurrentUserInfo(string nickname, string profileUrl, Action<SendBirdException> callback) =>
            Service.Call(() => Service.Locked((nicknames, channels) => nicknames[Service.Connected()] = nickname), (done, e) => callback?.Invoke(e));

        public static void AddChannelHandler(string id, ChannelHandler handler) => handlers[id] = handler;

        public static void RemoveChannelHandler(string id) => handlers.Remove(id);

        // There is no push service: the token is taken and nothing is sent to it.
        public static void RegisterFCMPushTokenForCurrentUser(string token, Action<PushTokenRegistrationStatus, SendBirdException> callback) =>
            Service.Call(() => PushTokenRegistrationStatus.Success, callback);

        public static void RegisterAPNSPushTokenForCurrentUser(string token, Action<PushTokenRegistrationStatus, SendBirdException> callback) =>
            Service.Call(() => PushTokenRegistrationStatus.Success, callback);
    }
}
