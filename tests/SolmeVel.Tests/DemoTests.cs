/*
 * Drives the demo workout a new user reaches after sign-up. OnTheDemoWorkout walks the onboarding
 * through to an account and waits for home's walkthrough; each test then answers "View program",
 * and DemoStarted taps the first card and waits for the training page. The tests tap controls
 * either by label or by the bracketed numbers the screen text shows, and check rows, toasts and
 * page names on that screen text. The page names asserted along the way fix the order in which the
 * demo pages open and close again. The last test checks the demo's set rules in the app's process
 * instead of through the screen.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace SolmeVel.Tests
{
    // The demo workout a new user is shown: from home's walkthrough after sign-up ("View program"),
    // today's workout as demo cards; a tap on one starts the demo (DemoWorkoutPage over DemoPage).
    public class DemoTests
    {
        // The screen once it shows text: the demo's training page is filled a moment after the tap.
        static string Shown(PhoneHandle phone, string text) => phone.WaitFor(10, text);

        // A new user, from the login page through the onboarding's questions to an account: home
        // then shows its walkthrough, whose "View program" opens the demo workout.
        static PhoneHandle OnTheDemoWorkout(World world)
        {
            var phone = world.StartPhone();
            phone.Tap("Create new account");
            phone.Tap("Woman");
            phone.Tap("Full-figured");
            phone.Tap("Yes, I can gain weight easily");
            phone.Tap("Yes");
            phone.Tap("Yes, I'm a beginner");
            phone.Tap("Kg");
            phone.Tap("Got it");
            phone.Tap("I understand");
            phone.Type("Tap to enter your first name", "Eve");
            phone.Tap("Next");
            phone.Type("Tap to enter your email", "eve@example.com");
            phone.Type("Tap to create your password", "secret1");
            phone.Tap("Create account");
            // Home fills a moment after the account is created. The callers' first step, answering
            // "View program", needs the walkthrough's dialog on screen, so this waits for it.
            Shown(phone, "Custom program ready!");
            return phone;
        }

        // The demo started from the demo workout's first card, on its training page: the first
        // exercise (Dumbbell Fly) open on its sets, the set to do first.
        static string DemoStarted(PhoneHandle phone)
        {
            // The card's tap shows the demo workout page, and "list" opens DemoPage2 with the
            // exercise list. The training page is filled only afterwards, so the returned screen
            // is the one WaitFor sees once DemoPage appears.
            var screen = phone.Tap("Push-Up");
            Assert.Contains("== DemoWorkoutPage ==", screen);
            Assert.Contains("Try a workout", screen);
            screen = phone.Tap("list");
            Assert.Contains("== DemoPage2 ==", screen);
            Assert.Contains("-- Dumbbell Fly", screen);
            return Shown(phone, "== DemoPage ==");
        }

        /// <summary>
        /// Counts literal occurrences. Escaping keeps characters such as "|" from acting as regex
        /// syntax.
        /// </summary>
        static int Count(string screen, string text) => Regex.Matches(screen, Regex.Escape(text)).Count;

        [Fact]
        public void A_new_user_opens_the_demo_workout_sees_its_cards_and_logs_a_demo_set()
        {
            using (var world = new World())
            {
                var phone = OnTheDemoWorkout(world);
                var screen = phone.Answer("View program");
                Assert.Contains("== CyravioDemoWorkoutExercisePage ==", screen);
                Assert.Contains("-- 1 of 4 | Push-Up", screen);
                screen = DemoStarted(phone);
                Assert.Contains("-- Interval set", screen);
                Assert.Equal(3, Count(screen, "-- Test"));
                // Dumbbell Fly's first set, open: [6] its reps, [8] less weight, [9] its weight.
                Assert.Contains("[8] ()", screen);
                // Lowering the weight must leave it shown as 0.
                Assert.Contains("[9] [: 0]", phone.Tap("8"));
                phone.Type("6", "8");
                // Typing "1x" into the weight is not accepted: the field still shows 0.
                Assert.Contains("[9] [: 0]", phone.Type("9", "1x"));
                phone.Type("9", "12.5");
                // Saving 8 reps at 12.5 fills set 1's row with those values. Set 3's row still
                // carries its own Save set button.
                screen = phone.Tap("Save set");
                Assert.Contains("[toast] Saved a set for Dumbbell Fly", screen);
                Assert.Contains("row: SET 1 | 8 | Reps | * | 12.5 | Kgs", screen);
                Assert.Contains("row: SET 3 | Reps | Kgs | Save set", screen);
                // Finishing opens DemoPage3, which shows the saved set again. Back then skips past
                // the training pages to the demo's exercise page.
                screen = phone.Tap("Finish and save workout");
                Assert.Contains("== DemoPage3 ==", screen);
                Assert.Contains("row: SET 1 | 8 | Reps | * | 12.5 | Kgs", screen);
                Assert.Contains("== CyravioDemoWorkoutExercisePage ==", phone.Back());
            }
        }

        [Fact]
        public void The_demo_starts_over_each_time_and_a_card_opens_and_closes_on_its_sets()
        {
            using (var world = new World())
            {
                var phone = OnTheDemoWorkout(world);
                phone.Answer("View program");
                DemoStarted(phone);
                // Back from the training page and then a second start must build the list anew:
                // one Dumbbell Fly section and one set 1 row, not doubled.
                phone.Back();
                var screen = DemoStarted(phone);
                Assert.Equal(1, Count(screen, "-- Dumbbell Fly"));
                Assert.Equal(3, Count(screen, "-- Test"));
                Assert.Equal(1, Count(screen, "row: SET 1"));
                // Tapping the open exercise's header closes it, so no rows remain. Tapping
                // Interval set then opens that exercise, whose set 2 is 12 seconds.
                screen = phone.Tap("Dumbbell Fly");
                Assert.DoesNotContain("row:", screen);
                Assert.Contains("row: SET 2 | 12 | Secs", phone.Tap("Interval set"));
            }
        }

        [Fact]
        public void The_finish_exercise_bar_finishes_the_exercise_and_keeps_its_help_shown_across_a_restart()
        {
            using (var world = new World())
            {
                var phone = OnTheDemoWorkout(world);
                phone.Answer("View program");
                DemoStarted(phone);
                // The second of two Save set taps brings up the Finish exercise bar as control 7.
                phone.Tap("Save set");
                Assert.Contains("[7] (Finish exercise)", phone.Tap("Save set"));
                var screen = phone.Tap("7");
                Assert.Contains("[toast] Dumbbell Fly finished", screen);
                // Once the exercise is finished, the bar's place is taken by a Save button,
                // control 6.
                Assert.Contains("[6] (Save)", screen);
                screen = phone.Tap("Finish and save workout");
                Assert.Contains("== DemoPage3 ==", screen);
                // On DemoPage3, Save finishes the exercise again, as the toast shows.
                Assert.Contains("[toast] Dumbbell Fly finished", phone.Tap("Save"));
                // A new app start on the same World checks that the workout help was recorded as
                // shown, so that flag survives a restart.
                world.StartPhone().RunInApp(nameof(InApp.TheWorkoutHelpWasShown));
            }
        }

        [Fact]
        public void Sets_added_in_the_demo_take_the_next_numbers()
        {
            using (var world = new World())
            {
                var phone = OnTheDemoWorkout(world);
                phone.Answer("View program");
                DemoStarted(phone);
                // Two saves, an added set, one more save and a second added set. Added sets are
                // numbered after the existing ones, so set 3 appears once and the new sets are 4
                // and 5.
                phone.Tap("Save set");
                phone.Tap("Save set");
                phone.Tap("Add set");
                phone.Tap("Save set");
                var screen = phone.Tap("Add set");
                Assert.Equal(1, Count(screen, "row: SET 3 |"));
                Assert.Contains("row: SET 4 |", screen);
                Assert.Contains("row: SET 5 |", screen);
            }
        }

        [Fact]
        public void The_demo_sets_rules()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // The rules are checked inside the app's process on a signed-in phone; nothing is
                // driven through the screen.
                phone.RunInApp(nameof(InApp.DemoSetsFollowTheirRules));
            }
        }
    }
}
