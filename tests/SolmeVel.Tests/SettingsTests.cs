// The settings tab and the subscription page, run from a signed-in phone as a user would.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Screens.Subscription;
using SolmeVel.Screens.User;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Xunit;

namespace SolmeVel.Tests
{
    /// <summary>
    /// Each test builds a World, starts a signed-in phone on the settings tab, and checks three
    /// things: the screen text, the account as the server holds it (ServerUser) and a phone started
    /// again from the same World.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The account that StartSignedIn signs in, read back with ServerUser.
        /// </summary>
        const string Email = "ana@example.com";

        // The number of the nth control shown after the line that reads label (a label, or a list
        // row with its own number).
        static string After(string screen, string label, int nth = 1)
        {
            // Lines are split on '\n' and any trailing '\r' is trimmed, so both line endings
            // match.
            var lines = screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // A line matches when its trimmed text equals label, or when it is a numbered row
            // ending in "] label". Only the first such line counts.
            var at = lines.FindIndex(l => l.Trim() == label || l.EndsWith("] " + label));
            Assert.True(at >= 0, $"'{label}' is not on screen:\n{screen}");
            // Only later lines that start with "[digits]" count as controls. For lines "Min",
            // "[12] (-)", "7", "[13] …", nth 2 returns "13". First throws when fewer than nth
            // controls follow.
            return lines.Skip(at + 1).Select(l => Regex.Match(l, @"^\s*\[(\d+)\]")).Where(m => m.Success).Skip(nth - 1).First().Groups[1].Value;
        }

        // The phone, on the home shell's settings tab.
        static PhoneHandle SettingsTab(PhoneHandle phone)
        {
            // Tapping the tab by its label works from any page of the home shell. The same phone
            // is returned so calls can be chained.
            phone.Tap("Settings");
            return phone;
        }

        /// <summary>
        /// Taps the first control after label and returns the screen that the tap produces.
        /// </summary>
        static string Toggle(PhoneHandle phone, string label) => phone.Tap(After(phone.Screen(), label));

        /// <summary>
        /// A switch is on when its control is shown as "[n] [on]"; any other state counts as off.
        /// </summary>
        static bool IsOn(string screen, string label) => screen.Contains($"[{After(screen, label)}] [on]");

        /// <summary>
        /// Types text into the first control after label, which may differ from a field named by
        /// label itself.
        /// </summary>
        static string TypeAfter(PhoneHandle phone, string label, string text) => phone.Type(After(phone.Screen(), label), text);

        // The server calls of a switch are not awaited by the app: wait for them.
        static void Eventually(Func<bool> sent)
        {
            // Polls up to 100 times with 50 ms between checks, about 5 seconds in all. The final
            // assert re-checks, so a call that lands just after the last poll still passes.
            for (var i = 0; i < 100 && !sent(); i++)
                Thread.Sleep(50);
            Assert.True(sent());
        }

        [Fact]
        public void Switched_settings_are_kept_on_the_phone_sent_to_the_server_and_read_back_after_a_restart()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                Assert.Contains("== Settings ==", phone.Screen());
                Toggle(phone, "Lbs");
                // Each switch in a group turns the others in that group off: 12-20 reps turns 5-12
                // off, as the checks after restart show.
                Toggle(phone, "12-20 reps");
                Assert.Contains("Pyramid sets increase reps from set to set", phone.Tap("Pyramid"));
                Toggle(phone, "30-min mode");
                Toggle(phone, "Back-off set");
                Toggle(phone, "Cardio");
                Toggle(phone, "Female");
                Toggle(phone, "Deutsch");
                var user = world.ServerUser(Email);
                // Pyramid is stored as IsNormalSet == null, unlike the true or false of the other
                // set styles. Back-off set was on before the toggle, so it is expected to be
                // false.
                Eventually(() => user.MassUnit == "lb" && user.RepsMinimum == 12 && user.RepsMaximum == 20 && user.IsNormalSet == null
                    && user.IsQuickMode && user.IsBackOffSet == false && user.IsCardio);

                // StartPhone starts the app again in the same World, so values read back here come
                // from what the phone stored.
                var screen = SettingsTab(world.StartPhone()).Screen();
                Assert.True(IsOn(screen, "Lbs") && !IsOn(screen, "Kg"));
                Assert.True(IsOn(screen, "12-20 reps") && !IsOn(screen, "5-12 reps"));
                Assert.Contains("Pyramid sets increase reps from set to set", screen);
                Assert.True(IsOn(screen, "30-min mode") && !IsOn(screen, "Back-off set") && IsOn(screen, "Cardio"));
                Assert.True(IsOn(screen, "Female") && !IsOn(screen, "Male"));
                Assert.True(IsOn(screen, "Deutsch") && !IsOn(screen, "English"));
            }
        }

        [Fact]
        public void Work_sets_warm_ups_and_increments_are_saved_only_within_their_rules()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                var user = world.ServerUser(Email);
                TypeAfter(phone, "Work sets per exercise", "1");
                // One work set is refused, the dialog must be closed with "Ok", and nothing
                // reaches the server.
                Assert.Contains("At least 2 work sets", phone.Tap("Save work sets"));
                phone.Answer("Ok");
                Assert.Null(user.SetCount);
                TypeAfter(phone, "Work sets per exercise", "4");
                phone.Tap("Save work sets");
                TypeAfter(phone, "Warm-up sets", "3");
                phone.Tap("Save warm-ups");
                // Both values have reached the server by the time Save returns, so no waiting is
                // needed here.
                Assert.Equal(4, user.SetCount);
                Assert.Equal(3, user.Warmups);

                // "2,5" is typed with a decimal comma and stored as 2.5. After restart it is shown
                // as "2.5".
                TypeAfter(phone, "Increments", "2,5");
                TypeAfter(phone, "Min weight", "60");
                TypeAfter(phone, "Max weight", "40");
                // A minimum of 60 over a maximum of 40 is refused as a whole: Min stays null, and
                // the increment is not saved either.
                Assert.Contains("The min value should not be greater than the max value.", phone.Tap("Save increments"));
                phone.Answer("OK");
                Assert.Null(user.Min);
                TypeAfter(phone, "Max weight", "100");
                phone.Tap("Save increments");
                Assert.Equal(2.5m, user.Increments.Kg);
                Assert.Equal(60m, user.Min.Kg);
                Assert.Equal(100m, user.Max.Kg);

                var screen = SettingsTab(world.StartPhone()).Screen();
                Assert.Contains("[Work sets: 4]", screen);
                // Warm-up sets are matched through the control after their label, because the
                // control's own text reads only "Tap to set: 3".
                Assert.Contains($"[{After(screen, "Warm-up sets")}] [Tap to set: 3]", screen);
                Assert.Contains($"[{After(screen, "Increments")}] [Tap to set: 2.5", screen);
                Assert.Contains("[Min weight: 60", screen);
                Assert.Contains("[Max weight: 100", screen);
            }
        }

        [Fact]
        public void Signing_in_on_a_new_phone_shows_the_accounts_settings_and_the_web_API_keeps_them()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                // Toggle returns the screen right after Custom is switched on. Its control numbers
                // are reused for every following tap, so these taps count on the numbers staying
                // the same while the values change.
                var screen = Toggle(phone, "Custom");
                for (var i = 0; i < 2; i++)
                    phone.Tap(After(screen, "Min", 2));
                for (var i = 0; i < 3; i++)
                    phone.Tap(After(screen, "Max"));
                phone.Tap("Save custom reps");
                Toggle(phone, "Back-off set");
                Toggle(phone, "Only exercises for my equipment");
                Toggle(phone, "Dumbbells");
                var user = world.ServerUser(Email);
                // kept is checked once while waiting and again after the new phone's settings page
                // has loaded, so values sent during that load must not overwrite it.
                Func<bool> kept = () => user.RepsMinimum == 7 && user.RepsMaximum == 9 && user.IsBackOffSet == false
                    && user.Equipment.IsEquipmentEnabled && !user.Equipment.IsDumbbellEnabled && user.Equipment.IsPlateEnabled;
                Eventually(kept);

                // A new phone has none of the first phone's local settings, so what is shown after
                // sign-in must come from the account.
                world.UsePhone("new");
                screen = SettingsTab(World.SignIn(world.StartPhone())).Screen();
                Assert.True(IsOn(screen, "Custom") && !IsOn(screen, "Back-off set") && IsOn(screen, "Plates") && !IsOn(screen, "Dumbbells"));
                // Each number sits two lines below its label, after the decrease control "(-)".
                Assert.Matches(@"Min\n\[\d+\] \(-\)\n7\n.*\nMax\n\[\d+\] \(-\)\n9\n", screen);
                // What the page sends as it loads has reached the web API.
                Thread.Sleep(1000);
                Assert.True(kept());
            }
        }

        [Fact]
        public void Increments_refused_leave_the_stored_values_as_they_were()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                // Fields are typed by their own label here, unlike TypeAfter.
                phone.Type("Min weight", "50");
                phone.Type("Max weight", "150");
                phone.Tap("Save increments");
                phone.Type("Min weight", "200");
                phone.Type("Max weight", "100");
                // The refused pair 200/100 must leave the 50/150 saved just before untouched, on
                // the phone as well as after restart.
                Assert.Contains("The min value should not be greater than the max value.", phone.Tap("Save increments"));
                phone.Answer("OK");
                var screen = SettingsTab(world.StartPhone()).Screen();
                Assert.Contains("[Min weight: 50]", screen);
                Assert.Contains("[Max weight: 150]", screen);
            }
        }

        [Fact]
        public void The_background_chosen_shows_on_the_pages_and_after_a_restart()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                // No background line is shown until one is chosen.
                Assert.DoesNotContain("background:", phone.Screen());
                Assert.Contains("== Settings ==\nbackground: BackgroundFemale.png\n", Toggle(phone, "Female"));
                Assert.Contains("== Chat ==\nbackground: BackgroundFemale.png\n", phone.Tap("Chat"));
                // After a restart, the start screen already shows the background, before the
                // settings tab is opened.
                Assert.Contains("background: BackgroundFemale.png\n", world.StartPhone().Screen());
            }
        }

        [Fact]
        public void Custom_reps_refuse_a_minimum_above_the_maximum_and_are_sent_when_saved()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                var screen = Toggle(phone, "Custom");
                // Seven decreases bring the maximum down to the minimum, so the next increase of
                // the minimum is refused. A further decrease of the maximum is refused too.
                for (var i = 0; i < 7; i++)
                    screen = phone.Tap(After(screen, "Max"));
                Assert.Contains("Please increase max reps to increase min reps further.", phone.Tap(After(screen, "Min", 2)));
                screen = phone.Answer("OK");
                Assert.Contains("Please decrease min reps to decrease max reps further.", phone.Tap(After(screen, "Max")));
                screen = phone.Answer("OK");
                for (var i = 0; i < 3; i++)
                    screen = phone.Tap(After(screen, "Max", 2));
                phone.Tap("Save custom reps");
                var user = world.ServerUser(Email);
                Assert.Equal(5, user.RepsMinimum);
                Assert.Equal(8, user.RepsMaximum);

                screen = SettingsTab(world.StartPhone()).Screen();
                Assert.True(IsOn(screen, "Custom"));
                Assert.Matches(@"Min\n\[\d+\] \(-\)\n5\n.*\nMax\n\[\d+\] \(-\)\n8\n", screen);
            }
        }

        [Fact]
        public void A_reps_range_changed_in_the_same_run_reaches_an_exercise_opened_before()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                // The steps named here run inside the app through RunInApp.
                phone.RunInApp(nameof(InApp.BenchPressTrainedTwiceBefore));
                phone.RunInApp(nameof(InApp.TipsAlreadySeen));
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                // The recommendation for the exercise opened in this run must follow each range
                // chosen later: 9 reps first, then 12 after 12-20 reps, then 18 after the custom
                // minimum is raised.
                Assert.Contains("SET 3/5 | 9 reps x 42.50 kg", phone.Tap("Bench Press"));
                phone.Back();
                Toggle(phone, "12-20 reps");
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                Assert.Contains("SET 3/5 | 12 reps x 40.00 kg", phone.Tap("Bench Press"));
                phone.Back();
                var screen = Toggle(phone, "Custom");
                for (var i = 0; i < 3; i++)
                    phone.Tap(After(screen, "Min", 2));
                phone.Tap("Save custom reps");
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                Assert.Contains("SET 3/5 | 18 reps x 35.00 kg", phone.Tap("Bench Press"));
            }
        }

        [Fact]
        public void Plates_and_dumbbells_both_off_offer_the_bodyweight_program()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                var user = world.ServerUser(Email);
                // With equipment filtering on, turning dumbbells off leaves plates as the last
                // weight equipment.
                Toggle(phone, "Only exercises for my equipment");
                Toggle(phone, "Dumbbells");
                Eventually(() => user.Equipment.IsEquipmentEnabled && !user.Equipment.IsDumbbellEnabled && user.Equipment.IsPlateEnabled);
                // Turning plates off too asks about the bodyweight program. Cancel keeps plates
                // on.
                Assert.Contains("No plates no dumbbells? No problem!", Toggle(phone, "Plates"));
                Assert.True(IsOn(phone.Answer("Cancel"), "Plates"));

                phone = SettingsTab(world.StartPhone());
                var screen = phone.Screen();
                Assert.True(IsOn(screen, "Plates") && !IsOn(screen, "Dumbbells"));
                Toggle(phone, "Plates");
                // Choosing Bodyweight sets workout 12645 as the next one and turns both plates and
                // dumbbells off on the server.
                screen = phone.Answer("Bodyweight");
                Assert.Contains("Got it Ana!", screen);
                Assert.Contains("Your next workout will be Bodyweight 1.", screen);
                phone.Answer("OK");
                Assert.Equal(12645, user.NextWorkoutId);
                Assert.False(user.Equipment.IsPlateEnabled || user.Equipment.IsDumbbellEnabled);
                screen = SettingsTab(world.StartPhone()).Screen();
                Assert.False(IsOn(screen, "Plates") || IsOn(screen, "Dumbbells"));
            }
        }

        // The settings pages of the shells that Log out dropped no longer answer the next sign-in.
        [Fact]
        public void Accounts_signed_in_one_after_another_keep_their_own_equipment()
        {
            using (var world = new World())
            {
                foreach (var email in new[] { "bo@example.com", "cy@example.com" })
                    world.Register(email, "secret1");
                // The third account gets different equipment on the server, so any value carried
                // over from the account before would show.
                world.ServerUser("cy@example.com").Equipment = new EquipmentModel { IsEquipmentEnabled = true, IsChinUpBarEnabled = true, IsPullyEnabled = true };
                var phone = SettingsTab(world.StartSignedIn());
                string screen = null;
                foreach (var email in new[] { "bo@example.com", "cy@example.com" })
                {
                    phone.Tap("Home");
                    phone.Tap("Buy");
                    phone.Tap("Log out");
                    // Each pass logs out through the Buy page and signs in the next account on the
                    // same phone. No dialog may appear on the settings page afterwards.
                    screen = SettingsTab(World.SignIn(phone, email)).Screen();
                    Assert.DoesNotContain("-- dialog --", screen);
                }
                Assert.True(IsOn(screen, "Pulley") && !IsOn(screen, "Plates") && !IsOn(screen, "Dumbbells"));
                Thread.Sleep(1000);
                // After a wait, the accounts signed in before keep plates and dumbbells on, so
                // nothing was written to them while the third account was signed in.
                Assert.All(new[] { Email, "bo@example.com" }, email => Assert.True(world.ServerUser(email).Equipment.IsPlateEnabled && world.ServerUser(email).Equipment.IsDumbbellEnabled));
                var cy = world.ServerUser("cy@example.com").Equipment;
                Assert.True(cy.IsPullyEnabled && !cy.IsPlateEnabled && !cy.IsDumbbellEnabled);
            }
        }

        [Fact]
        public void The_plates_list_follows_the_unit_and_keeps_added_and_edited_plates()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                var screen = Toggle(phone, "Only exercises for my equipment");
                // The default plate list in kg begins with 20 x 1.25 kg; the dumbbell list offers
                // an entry row.
                Assert.Contains("row: 20 x 1.25 kg", screen);
                Assert.Contains("row: Tap to enter new dumbbell", screen);
                phone.Tap("Tap to enter new plates");
                Assert.Contains("Add plate count", phone.Answer("15.5"));
                // A plate count of 0 adds nothing.
                Assert.DoesNotContain("15.5", phone.Answer("0"));
                phone.Tap("Tap to enter new plates");
                phone.Answer("15.5");
                Assert.Contains("row: 4 x 15.5 kg", phone.Answer("4"));

                screen = Toggle(phone, "Lbs");
                // Lbs shows a separate list; the 15.5 kg plate added in kg is not in it and shows
                // again after switching back to Kg.
                Assert.Contains("row: 20 x 45 lbs", screen);
                Assert.DoesNotContain("15.5", screen);
                screen = Toggle(phone, "Kg");
                Assert.Contains("row: 4 x 15.5 kg", screen);

                screen = phone.Tap(After(screen, "row: 20 x 25 kg | ( ... )"));
                // A default plate row offers only Cancel and Edit.
                Assert.Contains("row: 20 x 25 kg | (Cancel) | (Edit)\n", screen);
                phone.Tap("Cancel");
                screen = phone.Tap(After(phone.Screen(), "row: 4 x 15.5 kg | ( ... )"));
                // An added plate row also offers Delete.
                Assert.Contains("row: 4 x 15.5 kg | (Cancel) | (Edit) | (Delete)", screen);
                Assert.Contains("Edit plate weight", phone.Tap("Edit"));
                phone.Answer("17.5");
                Assert.Contains("row: 6 x 17.5 kg", phone.Answer("6"));

                screen = SettingsTab(world.StartPhone()).Screen();
                Assert.Contains("row: 6 x 17.5 kg", screen);
                // The Lbs control number is taken from the earlier screen, so this tap counts on
                // the same numbering after a restart.
                Assert.Contains("row: 20 x 45 lbs", SettingsTab(world.StartPhone()).Tap(After(screen, "Lbs")));
            }
        }

        [Fact]
        public void The_workout_reminder_keeps_a_valid_time()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                Assert.Contains("== Workout reminder ==", phone.Tap("Workout reminder"));
                // 75 minutes is refused; the accepted 7:15 is shown padded as 07:15.
                phone.Type("Time (HH:mm)", "7:75");
                Assert.Contains("Enter a time such as 18:30.", phone.Tap("Remind me"));
                phone.Answer("OK");
                phone.Type("Time (HH:mm)", "7:15");
                Assert.Contains("== Settings ==", phone.Tap("Remind me"));
                Assert.Contains("[Time (HH:mm): 07:15]", SettingsTab(world.StartPhone()).Tap("Workout reminder"));
            }
        }

        [Fact]
        public void A_language_chosen_on_the_languages_page_is_kept_and_shown_by_the_settings()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                phone.RunInApp(nameof(InApp.OpenTheLanguagesPage));
                Assert.Contains("== Select language ==", phone.Screen());
                Assert.Contains("== Settings ==", phone.Tap("French"));
                // French chosen on the languages page shows on the settings tab as the switch
                // "Français".
                Assert.True(IsOn(SettingsTab(world.StartPhone()).Screen(), "Français"));
            }
        }

        [Fact]
        public void The_subscription_page_offers_both_plans_and_buying_leaves_the_user_without_access()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                phone.RunInApp(nameof(InApp.OpenTheSubscriptionPage));
                var screen = phone.Screen();
                Assert.Contains("Sign up for SolmeVel", screen);
                Assert.Contains("(Sign up monthly)", screen);
                Assert.Contains("(Sign up annual)", screen);
                screen = phone.Tap("Sign up monthly");
                // Purchases fail on this phone; the page stays and still offers the monthly plan.
                Assert.Contains("[store: purchases are not available on this phone]", screen);
                Assert.Contains("(Sign up monthly)", screen);
                Assert.Contains("[store: purchases are not available on this phone]", phone.Tap("Sign up annual"));
                Assert.Contains("[opens mailto:support@fitness-coach.example?subject=Subscription", phone.Tap("Email support"));
                Assert.Contains("[opens http://fitness-coach.example/news/terms/]", phone.Tap("Terms of Use"));
                Assert.Contains("[opens http://fitness-coach.example/news/privacy/]", phone.Tap("Privacy Policy"));
                phone.RunInApp(nameof(InApp.PastTheTrialTheCheckStillFails));
                // Buying attempts added no subscription on the server.
                Assert.Empty(world.ServerUser(Email).Subscriptions);
            }
        }

        [Fact]
        public void With_a_store_subscription_the_page_says_the_user_has_access()
        {
            using (var world = new World())
            {
                var phone = SettingsTab(world.StartSignedIn());
                // With the store reporting a subscription, the page shows access instead of the
                // plans.
                phone.RunInApp(nameof(InApp.SubscribeInTheStoreAndOpenTheSubscriptionPage));
                var screen = phone.Screen();
                Assert.Contains("(You already have access)", screen);
                Assert.Contains("Thank you!", screen);
                Assert.DoesNotContain("Sign up annual", screen);
            }
        }
    }

    public static partial class InApp
    {
        /// <summary>
        /// Each InApp step takes the Phone, runs inside the app as RunInApp calls it by name, and
        /// returns the Task of its navigation or check.
        /// </summary>
        public static Task OpenTheSubscriptionPage(Phone.Phone phone) => PagesFactory.PushAsync<SubscriptionPage>();

        public static Task SubscribeInTheStoreAndOpenTheSubscriptionPage(Phone.Phone phone)
        {
            // The store's subscription state is set first, so the page reads it as soon as it
            // opens.
            phone.Billing.SetSubscribedForTest(true);
            return PagesFactory.PushAsync<SubscriptionPage>();
        }

        /// <summary>
        /// Opened as a modal page on the current main page, so choosing a language returns to the
        /// settings tab.
        /// </summary>
        public static Task OpenTheLanguagesPage(Phone.Phone phone) => Application.Current.MainPage.Navigation.PushModalAsync(new LanguagesPage());

        public static async Task PastTheTrialTheCheckStillFails(Phone.Phone phone)
        {
            // creation_date is stored as a string of ticks; 20 days before now puts the account
            // past its trial.
            LocalDBManager.Instance.SetDBSetting("creation_date", DateTime.UtcNow.AddDays(-20).Ticks.ToString());
            Assert.False(await new SolmeVelPage().CanGoFurther());
            // Without a paid subscription, the check stays false and the user is not V1.
            Assert.False(App.IsV1User);
        }
    }
}
