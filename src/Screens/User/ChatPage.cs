using SolmeVel.Layout;
using SolmeVel.Message;
using Xamarin.Forms;

namespace SolmeVel.Screens.User
{
    // The chat tab: hosts ChatView (the group chat, or 1:1 support for users without a
    // subscription), which puts its toolbar items here. The view loads when the page shows and
    // lets go of the chat when it goes.
    public class ChatPage : SolmeVelPage
    {
        public ChatPage()
        {
            Title = "Chat";
            Content = new ChatView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(new LoadChatMessage(), "LoadChatMessage");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(new UnLoadChatMessage(), "UnLoadChatMessage");
        }
    }
}
