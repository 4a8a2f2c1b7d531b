/*
 * Drives a signed-in app through its home tab and checks the screen text it shows, from the
 * welcome chat and dashboard to the summary after a workout. Each test builds a World, gets a
 * phone from it, and then taps, answers dialogs and runs InApp steps inside the app to set up
 * server data. Because the home page writes its chat over time, every check waits on WaitFor,
 * which polls for up to 20 seconds and asserts each expected text. When a test changes data
 * through one phone, it starts another phone so that home loads that data.
 */
using System;
using Xunit;

namespace SolmeVel.Tests
{
    // The home shell: the coach's home page (the home tab), its workout start, its short-on-time
    // and change-of-mind options, its summary after a workout, and the dashboard.
    public class HomeTests
    {
        // The home page writes its chat a line at a time: the screen, once it shows all of texts.
        static string WaitFor(PhoneHandle phone, params string[] texts) => phone.WaitFor(20, texts);

        /// <summary>
        /// The Start workout button as the screen renders it; the tests wait for it as the sign
        /// that the home chat has finished writing.
        /// </summary>
        const string StartA = "(Start workout ([Gym] Full-Body A))";

        [Fact]
        public void After_sign_in_home_greets_by_first_name_names_the_next_workout_and_shows_stats_and_chart_once_workouts_are_logged()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Before any workout is logged, the chat names the first workout instead of saying
                // what is up next.
                WaitFor(phone, "== Welcome back Ana! ==", "Looks like you have not worked out yet. Your first workout is [Gym] Full-Body A.", StartA);
                // Runs the InApp step inside this phone's app; the workouts it logs give the
                // figures checked below.
                phone.RunInApp(nameof(InApp.LogTwoWorkoutsAWeekApart));
                WaitFor(phone, "Up next is [Gym] Full-Body A.");
                // A phone started after the workouts were logged loads them at once. Work sets
                // rising from 2 to 3 is the +50%; max strength rising from 50.67 to 57 is a gain
                // of 6.33.
                var screen = WaitFor(world.StartPhone(), "== Welcome back Ana! ==", "row:  +11% |  +50%", "row: chart: MAX STRENGTH [Max strength: 50.67, 57] [Work sets: 2, 3]",
                    "- 2 workouts done\n- 4 workouts before you level up\n- 1,720 kg lifted\n- Most users like you improve 34% in 30 days", StartA);
                // This line is not waited for, so it must already show on the screen that WaitFor
                // returned.
                Assert.Contains("Your last workout was 1 hour ago.", screen);
            }
        }

        // The library does not tell home of its sets: home loads again when its tab is shown.
        [Fact]
        public void Sets_logged_in_the_library_show_in_homes_figures_when_its_tab_is_shown()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Each step runs in turn inside the app, so that the library flow below starts
                // past its tips and onboarding, with earlier bench press sessions already logged.
                foreach (var step in new[] { nameof(InApp.ExerciseTipsSeen), nameof(InApp.OnboardedAndChecked), nameof(InApp.BenchPressTrainedTwiceBefore) })
                    phone.RunInApp(step);
                WaitFor(phone, "Looks like you have not worked out yet.");
                // Logs one bench press set through the library, tapping its controls one at a
                // time, in the order they appear.
                foreach (var tap in new[] { "Buy", "Choose exercises", "SolmeVel", "Chest", "Bench Press", "Begin exercise", "Save set", "Hide", "Finish exercise" })
                    phone.Tap(tap);
                // Confirms the finish dialog so that the set is saved before the progress page is
                // awaited.
                phone.Answer("Finish and save");
                WaitFor(phone, "Progress:");
                // Presses Back until the returned screen shows the tab bar, however many pages the
                // library pushed.
                while (!phone.Back().Contains("tabs: ")) { }
                // Goes to Me and then back to Home so that the home tab is shown again; the Cancel
                // closes the dialog that Me opens.
                phone.Tap("Me");
                phone.Answer("Cancel");
                phone.Tap("Home");
                // "again now" without weekly progress, "again today" with it: whether the earlier
                // sessions, 6 and 3 days ago, fall in one week or two depends on today's weekday.
                WaitFor(phone, "I'm not sure it makes sense to work out again");
            }
        }

        [Fact]
        public void The_tabs_read_home_me_chat_and_settings_and_each_page_keeps_its_title()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Home is the starred tab right after sign-in.
                WaitFor(phone, "tabs: [1] Home*  [2] Me  [3] Chat  [4] Settings\n== Welcome back Ana! ==");
                Assert.Contains("== Chat ==", phone.Tap("Chat"));
                Assert.Contains("== Settings ==", phone.Tap("Settings"));
                // The Me tab shows the home welcome title under its own starred tab.
                Assert.Contains("tabs: [1] Home  [2] Me*  [3] Chat  [4] Settings\n== Welcome back Ana! ==", phone.Tap("Me"));
            }
        }

        [Fact]
        public void Share_one_month_free_shares_the_invitation_with_the_first_name_and_link()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, StartA);
                // Tap returns the screen, which holds both the share sheet text with the first
                // name in the link and the home page behind it.
                var screen = phone.Tap("Share 1 month free");
                Assert.Contains("[share: \"Ana is inviting you to try SolmeVel, the app that gets you in shape faster using artificial intelligence\" https://coach.example/discount/?utm_source=app&utm_medium=share&utm_campaign=home&utm_content=Ana]", screen);
                Assert.Contains(StartA, screen);
            }
        }

        [Fact]
        public void Start_workout_opens_todays_workout_in_the_trial_and_says_so_when_offline()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, StartA);
                // With airplane mode on, Start workout gives the connection message instead of
                // opening the workout. OK dismisses it before the network comes back.
                phone.Airplane(true);
                Assert.Contains("Please check your internet connection and try again.", phone.Tap("Start workout"));
                phone.Answer("OK");
                phone.Airplane(false);
                // The same tap succeeds once the network is back, and TodaysWorkoutIsOpen then
                // checks inside the app which page opened.
                Assert.Contains("[Gym] Full-Body A", phone.Tap("Start workout"));
                phone.RunInApp(nameof(InApp.TodaysWorkoutIsOpen));
            }
        }

        [Fact]
        public void After_the_14_day_trial_start_workout_opens_the_subscription_page_unless_the_store_has_a_subscription()
        {
            using (var world = new World())
            {
                // The first phone only moves the account out of the trial; a new phone loads home
                // with that state.
                world.StartSignedIn().RunInApp(nameof(InApp.OutOfTheTrial));
                var phone = world.StartPhone();
                WaitFor(phone, StartA);
                phone.Tap("Start workout");
                phone.RunInApp(nameof(InApp.TheSubscriptionPageIsOpen));
                // Back from the subscription page must land on home again before the store
                // subscription is set up.
                phone.Back();
                WaitFor(phone, "== Welcome back Ana! ==");
                phone.RunInApp(nameof(InApp.SubscribedInTheStore));
                // With a store subscription, the same button opens the workout instead of the
                // subscription page.
                phone.Tap("Start workout");
                phone.RunInApp(nameof(InApp.TodaysWorkoutIsOpen));
            }
        }

        [Fact]
        public void Short_on_time_starts_a_shorter_workout_and_changed_my_mind_offers_another_workout_stats_and_back()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Waits for Customize because the short-on-time option sits behind it.
                WaitFor(phone, "(Customize)");
                phone.Tap("Customize");
                phone.Tap("Short on time or tired today");
                WaitFor(phone, "row: OK then, I suggest we take it easy", "(Start shorter workout)");
                phone.Tap("I've changed my mind");
                WaitFor(phone, "row: OK, what do you wanna do?", StartA, "(Choose another workout)", "(Email a human)", "(Back)");
                // Check my stats opens History; Back and then the Back button return to the
                // short-on-time choice.
                Assert.Contains("== History ==", phone.Tap("Check my stats"));
                phone.Back();
                phone.Tap("Back");
                WaitFor(phone, "(Short on time or tired today)");
                phone.Tap("Short on time or tired today");
                WaitFor(phone, "(Start shorter workout)");
                phone.Tap("Start shorter workout");
                phone.RunInApp(nameof(InApp.AShorterWorkoutIsOpen));
            }
        }

        [Fact]
        public void After_a_finished_workout_home_sums_it_up_charts_its_sets_and_names_the_next_workout()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, StartA);
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                // The first finished workout brings the Nice work summary, with one exercise of 3
                // work sets, and it names Full-Body B as next.
                WaitFor(phone, "== Nice work! ==", "row: chart: MAX STRENGTH [Max strength: 76] [Work sets: 3]", "row: Today, you did:\n- 25 minutes\n- 1 exercise\n- 3 work sets",
                    "row: Well done! Your program will level up in 3 workouts. Your next workout is [Gym] Full-Body B.", "(View more stats)", "(Next workout)");
            }
        }

        [Fact]
        public void After_a_finished_workout_homes_menu_still_opens_and_logs_out()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, StartA);
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                WaitFor(phone, "(View more stats)", "(Next workout)");
                // The menu opened by Buy still holds Log out while the summary is showing.
                Assert.Contains("(Log out)", phone.Tap("Buy"));
                Assert.Contains("== Log in ==", phone.Tap("Log out"));
            }
        }

        // The home pages of the shell that Log out dropped, and the chat home that the dashboard
        // replaced at sign-in, no longer hear the finished workout.
        [Fact]
        public void After_a_space_glow_accounts_log_out_home_sums_up_the_next_accounts_finished_workout()
        {
            using (var world = new World())
            {
                // Two accounts are registered: one through the space_glow provider and one with a
                // password only.
                world.Register("sol@example.com", "secret1", provider: "space_glow");
                world.Register("bo@example.com", "secret2");
                var phone = World.SignIn(world.StartPhone(), "sol@example.com");
                // The space_glow account does not show StartA; the test waits 10 seconds for its
                // Workouts button instead.
                phone.WaitFor(10, "(Workouts)");
                phone.Tap("Buy");
                phone.Tap("Log out");
                // The second account signs in on the same phone after Log out, so its finished
                // workout must reach the new home page.
                WaitFor(World.SignIn(phone, "bo@example.com", "secret2"), StartA);
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                WaitFor(phone, "row: Today, you did:\n- 25 minutes\n- 1 exercise\n- 3 work sets");
            }
        }

        [Fact]
        public void The_dashboard_shows_program_next_workout_both_charts_its_rating_prompt_and_its_offline_message()
        {
            using (var world = new World())
            {
                // The first phone only sets up a dashboard user on day 11; a new phone then loads
                // that dashboard.
                world.StartSignedIn().RunInApp(nameof(InApp.ADashboardUserOnDay11));
                var phone = world.StartPhone();
                WaitFor(phone, "== Welcome back Ana! ==", "Program: [Gym] Full-Body Level 1", "Up next: [Gym] Full-Body A", "4 workouts before you level up",
                    "chart: Try a workout to see", "chart: your progress in this chart", "Great! You have been working out for 11 days. How's your experience with SolmeVel?",
                    "Welcome back!\nYour last workout was 11 days ago.");
                // Cancel dismisses the dialog on top of the dashboard before the rating buttons
                // are tapped.
                phone.Answer("Cancel");
                phone.Tap("Bad");
                // Choosing Bad and then Send email opens a support email. The rating prompt must
                // be gone afterwards.
                Assert.Contains("[opens mailto:support@workoutapp.example?subject=Bad experience with SolmeVel]", phone.Answer("Send email"));
                Assert.DoesNotContain("How's your experience", phone.Screen());
                phone.RunInApp(nameof(InApp.LogTwoWorkoutsAWeekApart));
                // A fresh phone loads the logged workouts. The 11.11% equals 6.33 divided by 57,
                // and the answered rating prompt must not come back.
                phone = world.StartPhone();
                var screen = WaitFor(phone, "chart: MAX STRENGTH [0, 50.67, 57]", "chart: WORK SETS [2, 3]", "Max strength: +6.33 kg (11.11%)", "2 workouts done");
                Assert.DoesNotContain("How's your experience", screen);
                phone.Airplane(true);
                // The dashboard's own start button shows the same offline message as home's Start
                // workout.
                Assert.Contains("Please check your internet connection and try again.", phone.Tap("Start [Gym] Full-Body A"));
                phone.Answer("OK");
                phone.Airplane(false);
                phone.Tap("Start [Gym] Full-Body A");
                phone.RunInApp(nameof(InApp.TodaysWorkoutIsOpen));
            }
        }

        [Fact]
        public void The_dashboards_menu_shows_the_rest_timers_seconds_and_its_button()
        {
            using (var world = new World())
            {
                world.StartSignedIn().RunInApp(nameof(InApp.ADashboardUserOnDay11));
                var phone = world.StartPhone();
                WaitFor(phone, "How's your experience with SolmeVel?");
                // Cancel closes the dashboard's dialog so that the menu opened by Buy can be read.
                phone.Answer("Cancel");
                var screen = phone.Tap("Buy");
                Assert.Contains("[Rest timer (seconds): 40]", screen);
                Assert.Contains("(Start timer)", screen);
            }
        }
    }
}
