using System;
using System.Collections.ObjectModel;
using SolmeVel.Constants;

namespace SolmeVel.Helpers
{
    // The kind of chat channel a message comes from.
    public enum ChannelType
    {
        Group,
        Open
    }

    // A chat message as the chat and inbox rows show it.
    public class Messages
    {
        public string Message { get; set; }

        public string Nickname { get; set; }

        // The sender's id (an email).
        public string UserId { get; set; }

        // The sender's picture: a URL or an image file name.
        public string ProfileUrl { get; set; }

        // When it was sent, in milliseconds since 1970 (UTC), as the chat service gives it; 0 for
        // rows made in the app, which set CreatedDate instead.
        public long CreatedAt { get; set; }

        // When it was made, for rows made in the app.
        public DateTime CreatedDate { get; set; }

        public ChannelType ChatType { get; set; }

        // The coach's id in a support channel.
        public string AdminId { get; set; }

        // The support channel the row opens.
        public string SupportChannelUrl { get; set; }

        // When it was sent: the time of day for today's messages ("09:30 AM"), else how long ago
        // ("3 days ago").
        public string TImeAgo
        {
            get
            {
                var sent = CreatedAt > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(CreatedAt).LocalDateTime : CreatedDate;
                return sent.Date == DateTime.Now.Date ? sent.ToString("hh:mm tt") : AppThemeConstants.TimeAgo(sent);
            }
        }
    }

    // A group of chat rows with a header: the channels of one kind.
    public class GroupChannelType : ObservableCollection<Messages>
    {
        public string Name { get; set; }

        public ChannelType Type { get; set; }
    }
}
