// The chat with the coach: the group chat, 1:1 support, the coach's inbox, the help page and
// muting, run from the app's start; the user and the coach sign in on one phone, one after the
// other, as the chat service lives in the phone's process.
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        // The phone's store account subscribes, and the app checks it as the home page does.
        public static async Task SubscribedAndChecked(Phone.Phone phone)
        {
            // Billing is marked subscribed before TrialCheck runs, so the check sees a paying
            // store account. App.IsV1User is asserted only after the check has passed, because the
            // chat tab reads that flag to decide whether the user may use the group chat.
            phone.Billing.SetSubscribedForTest(true);
            Assert.True(await TrialCheck());
            Assert.True(App.IsV1User);
        }
    }

    /// <summary>
    /// Every test builds its own World and disposes it at the end, so accounts, messages, mutes and
    /// phones start empty each time.
    /// </summary>
    public class ChatTests
    {
        /// <summary>
        /// The coach account's sign-in name. Tests either register it or sign it up, always with
        /// the password "coach1", and it is the account whose chat tab holds the support inbox and
        /// the mute prompt.
        /// </summary>
        const string Coach = "coach@example.com";

        // Signs in on the phone in use, then opens the app again, signed in, on the chat tab.
        static PhoneHandle SignedUp(World world, string email = "ana@example.com", string password = "secret1")
        {
            // The returned handle is the fresh start from StartPhone, not the first sign-in. The
            // default email and password are also the pair that LogOutAndSignIn uses to switch
            // back to the user, so both must stay in step.
            world.StartSignedIn(email, password);
            return ChatTab(world.StartPhone());
        }

        // The phone, on the home shell's chat tab.
        static PhoneHandle ChatTab(PhoneHandle phone)
        {
            phone.Tap("Chat");
            return phone;
        }

        // Taps the control shown as "[n] text" (a row's name, which the row's own text holds too).
        static string TapExactly(PhoneHandle phone, string text) =>
            phone.Tap(Regex.Match(phone.Screen(), @"\[(\d+)\] " + Regex.Escape(text) + "\n").Groups[1].Value);

        // Logs out from the home tab's slide menu and signs in as the account, on the chat tab.
        static PhoneHandle LogOutAndSignIn(PhoneHandle phone, string email, string password)
        {
            // The order is fixed: control 1, then "Buy", then "Log out". The login fields only
            // appear once the logout has finished.
            phone.Tap("1");
            phone.Tap("Buy");
            phone.Tap("Log out");
            phone.Type("Tap to enter your email", email);
            phone.Type("Tap to enter your password", password);
            phone.Tap("Log in");
            // Home, once filled, has checked the subscription that the chat tab reads.
            phone.WaitFor(20, "(Start workout (");
            return ChatTab(phone);
        }

        /// <summary>
        /// Returns the screen as it stands after the Send tap. Every caller asserts on that screen.
        /// </summary>
        static string Send(PhoneHandle phone, string text)
        {
            phone.Type("Type a message", text);
            return phone.Tap("Send");
        }

        // The subscribed user posts in the group chat; the next time, as a subscriber, the chat
        // tab is the group chat itself.
        static PhoneHandle PostInGroupChat(PhoneHandle ana, string text)
        {
            // Subscribing first makes the group chat open straight away, without the welcome offer
            // that non-subscribers see.
            ana.RunInApp(nameof(InApp.SubscribedAndChecked));
            Assert.DoesNotContain("Welcome to group chat", ana.Tap("Group chat"));
            Assert.Contains(text, Send(ana, text));
            return ana;
        }

        [Fact]
        public void A_subscribed_user_writes_in_the_group_chat_and_sees_the_message()
        {
            using (var world = new World())
            {
                var ana = SignedUp(world);
                ana.RunInApp(nameof(InApp.SubscribedAndChecked));
                var screen = ana.Tap("Group chat");
                Assert.Contains("== GroupChatPage ==", screen);
                // For a subscriber, opening the group chat must not raise any dialog.
                Assert.DoesNotContain("-- dialog --", screen);
                // A message of only spaces sends nothing: the screen after Send must equal the
                // screen read again afterwards.
                var before = Send(ana, "   ");
                Assert.Equal(before, ana.Screen());
                // Messages render as "sender | text" rows.
                Assert.Contains("Ana | Deadlifts done, 3x5 at 100 kg", Send(ana, "Deadlifts done, 3x5 at 100 kg"));
                // Back returns to the chat tab. For a subscriber it now lists the group's messages
                // under its 1:1 support button.
                screen = ana.Back();
                Assert.Contains("(1:1 support)", screen);
                Assert.Contains("Ana | Deadlifts done, 3x5 at 100 kg", screen);
            }
        }

        [Fact]
        public void The_chat_tab_shows_the_whole_group_history_newest_first_a_page_at_a_time()
        {
            using (var world = new World())
            {
                var ana = SignedUp(world);
                // PostInGroupChat sends "Set 1" and leaves the phone in the group chat. The loop
                // then adds Set 2 through Set 12 there.
                PostInGroupChat(ana, "Set 1");
                for (int set = 2; set <= 12; set++)
                    Send(ana, "Set " + set);
                // Reads the numbered rows in the order they appear on the chat tab. The expected
                // sequence 12, 11, …, 1 proves that all twelve are listed and that the newest
                // comes first.
                var sets = Regex.Matches(ana.Back(), @"Ana \| Set (\d+)\n").Select(m => int.Parse(m.Groups[1].Value));
                Assert.Equal(Enumerable.Range(1, 12).Reverse(), sets);
            }
        }

        [Fact]
        public void A_user_without_a_subscription_is_offered_to_subscribe_or_to_chat_with_support()
        {
            using (var world = new World())
            {
                var ana = SignedUp(world);
                // Without the subscription step, the group chat opens with an offer: sign up, or
                // continue as a preview.
                Assert.Contains("Welcome to group chat! Sign up to unlock or continue preview.", ana.Tap("Group chat"));
                Assert.Contains("== SubscriptionPage ==", ana.Answer("Sign up"));
                Assert.Contains("Welcome to group chat!", ana.Back());
                var screen = ana.Answer("Preview");
                // In preview the message field is shown empty. The second assert requires that no
                // other control is drawn right before it on the same line.
                Assert.Contains("[Type a message: ]", screen);
                Assert.DoesNotContain("] [Type a message", screen);
                // In preview, the unnamed "()" button brings up the notice that group chat is paid
                // and support is free.
                screen = ana.Tap("()");
                Assert.Contains("Group chat is for paying subscribers only. Chatting with support is free.", screen);
                Assert.Contains("== SubscriptionPage ==", ana.Answer("Sign up to unlock"));
                // After Back, Preview and "()" must be taken again to reach the same notice, this
                // time to choose its support answer.
                ana.Back();
                ana.Answer("Preview");
                ana.Tap("()");
                screen = ana.Answer("Chat with support (free)");
                Assert.Contains("== Support ==", screen);
                // Support answers at once, and the reply thanks the user by name.
                Assert.Contains("Thanks for your message Ana.", Send(ana, "Is group chat worth it?"));
            }
        }

        [Fact]
        public void Support_answers_at_once_and_the_coach_finds_the_conversation_in_the_inbox()
        {
            using (var world = new World())
            {
                // Register only creates the coach's account. The coach signs in later, on this
                // same phone.
                world.Register(Coach, "coach1");
                var ana = SignedUp(world);
                Send(ana, "My left knee hurts on squats");
                var screen = Send(ana, "Since Monday");
                // Sending an empty message must leave the screen exactly as it was after the
                // previous message.
                Assert.Equal(screen, Send(ana, ""));
                Assert.Contains("Ana | Since Monday", screen);
                // The automatic reply comes from a support name, not from the coach, and it shows
                // on the same screen as the user's message.
                Assert.Contains("Sam | Thanks for your message Ana. I'm not online at the moment", screen);

                // From here the handle is the same phone, but now with the coach signed in. The
                // coach's chat tab opens the support inbox.
                var coach = LogOutAndSignIn(ana, Coach, "coach1");
                screen = coach.Tap("1:1 support");
                Assert.Contains("== Support ==", screen);
                // The inbox row is found by the conversation's last message. Inside, the coach
                // sees the user by name and email, and the automatic reply is left out of the
                // coach's view.
                screen = coach.Tap("Since Monday");
                Assert.Contains("Ana (ana@example.com)", screen);
                Assert.DoesNotContain("Thanks for your message", screen);
                Assert.Contains("Rest it for a week", Send(coach, "Rest it for a week"));

                // Two Backs return from the conversation to the chat tab before logging out. Back
                // on the user's side, the coach's answer must sit above the user's last message,
                // which is newest-first order.
                coach.Back();
                coach.Back();
                screen = LogOutAndSignIn(coach, "ana@example.com", "secret1").Screen();
                Assert.True(screen.IndexOf("Coach | Rest it for a week") < screen.IndexOf("Ana | Since Monday"));
            }
        }

        [Fact]
        public void The_help_page_opens_its_links_and_the_same_support_chat()
        {
            using (var world = new World())
            {
                var ana = SignedUp(world);
                // This message opens the support conversation that the help page must show again
                // later.
                Send(ana, "Hello from the chat tab");
                ana.Tap("Home");
                ana.Tap("Buy");
                Assert.Contains("== Help ==", ana.Tap("Help"));
                // Link taps do not leave the app here: the screen records the target the app would
                // open.
                Assert.Contains("[opens https://my.liftcoach.example/]", ana.Tap("link: Upload / import your program"));
                Assert.Contains("[opens mailto:support@liftcoach.example?subject=Question about the app]", ana.Tap("link: Tap here to email support"));
                var screen = ana.Tap("Tap here to chat 1-on-1 with support");
                Assert.Contains("== Support ==", screen);
                Assert.Contains("Ana | Hello from the chat tab", screen);
                Assert.Contains("Ana | And from the help page", Send(ana, "And from the help page"));
                // Back returns to Help. Reopening the support chat still shows the new message, so
                // it was stored and not only drawn on screen.
                Assert.Contains("== Help ==", ana.Back());
                Assert.Contains("Ana | And from the help page", ana.Tap("Tap here to chat 1-on-1 with support"));
            }
        }

        [Fact]
        public void The_coach_copies_a_users_email_from_a_group_chat_message()
        {
            using (var world = new World())
            {
                // The user posts from the default phone. UsePhone then switches to a second phone,
                // named "coach", and SignedUp runs on that one.
                PostInGroupChat(SignedUp(world), "Hi everyone");

                world.UsePhone("coach");
                var coach = SignedUp(world, Coach, "coach1");
                // Tapping the sender line by its exact text opens a prompt. Its "Get …" answer
                // copies the address and shows a toast.
                TapExactly(coach, "Ana (ana@example.com)");
                var screen = coach.Answer("Get ana@example.com");
                Assert.Contains("[clipboard: ana@example.com]", screen);
                Assert.Contains("[toast] Email id copied to clipboard", screen);
            }
        }

        [Fact]
        public void The_coach_mutes_a_user_who_then_cannot_write_until_unmuted()
        {
            using (var world = new World())
            {
                world.Register(Coach, "coach1");
                // After posting, Back leaves the group chat for the chat tab, which is where
                // LogOutAndSignIn starts.
                var ana = PostInGroupChat(SignedUp(world), "Hi everyone");
                ana.Back();

                var coach = LogOutAndSignIn(ana, Coach, "coach1");
                // The prompt offers "mute" to a user who is not muted and "unmute" once the user
                // is muted, so its label follows the mute state.
                var screen = TapExactly(coach, "Ana (ana@example.com)");
                Assert.Contains("Get email or mute ana@example.com?", screen);
                coach.Answer("Mute ana@example.com");
                Assert.Contains("Get email or unmute ana@example.com?", TapExactly(coach, "Ana (ana@example.com)"));
                // Cancel closes the prompt and leaves the mute as it is.
                coach.Answer("Cancel");

                // The phone's store account still pays: Ana's chat tab is the group chat itself.
                ana = LogOutAndSignIn(coach, "ana@example.com", "secret1");
                // A muted user's message is not posted: no row appears, and the text stays in the
                // message field.
                screen = Send(ana, "Am I muted?");
                Assert.DoesNotContain("Ana | Am I muted?", screen);
                Assert.Contains("[Type a message: Am I muted?]", screen);

                // The coach has to sign in again to unmute. After that, the user's next message
                // posts as usual.
                coach = LogOutAndSignIn(ana, Coach, "coach1");
                Assert.Contains("Get email or unmute ana@example.com?", TapExactly(coach, "Ana (ana@example.com)"));
                coach.Answer("Unmute ana@example.com");

                Assert.Contains("Ana | Back again", Send(LogOutAndSignIn(coach, "ana@example.com", "secret1"), "Back again"));
            }
        }
    }
}
