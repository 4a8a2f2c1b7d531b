using System;
using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The bar under a chat: the message being written and its send button, which raises Tapped.
    public class ChatInputBarView : ContentView
    {
        readonly Entry messageEntry;

        public event EventHandler Tapped;

        public ChatInputBarView()
        {
            messageEntry = new Entry
            {
                Placeholder = "Type a message",
                Keyboard = Keyboard.Chat,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            var sendButton = new Button { Text = "Send", BackgroundColor = Color.Transparent };
            sendButton.Clicked += (sender, e) => Tapped?.Invoke(this, EventArgs.Empty);
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(8, 4),
                Children = { messageEntry, sendButton }
            };
        }

        public string MessageText
        {
            get => messageEntry.Text ?? "";
            set => messageEntry.Text = value;
        }

        public void UnFocusEntry() => messageEntry.Unfocus();

        // Puts back the text of a message that was not sent, on the main thread, unless something
        // new has been written since.
        public void PutBack(string text) => Device.BeginInvokeOnMainThread(() =>
        {
            if (string.IsNullOrEmpty(MessageText))
                MessageText = text;
        });
    }
}
