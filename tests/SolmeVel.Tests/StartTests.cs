/*
 * Sign-in tests. Each test builds a World in a using block so it is disposed. It starts one or
 * more phones on that World and drives the app by typing into labelled fields, tapping buttons and
 * answering prompts, then asserts on the screen text each action returns. Accounts are made with
 * Register before the phone tries them. A second StartPhone on the same World shows whether the
 * sign-in survived a restart, and StartSignedIn gives a phone already past the login page.
 */
using Xunit;

namespace SolmeVel.Tests
{
    public class StartTests
    {
        [Fact]
        public void A_new_phone_opens_on_the_login_page()
        {
            using (var world = new World())
            {
                // With nothing registered, a fresh phone shows the login heading and its Log in
                // button.
                var screen = world.StartPhone().Screen();
                Assert.Contains("== Log in ==", screen);
                Assert.Contains("(Log in)", screen);
            }
        }

        [Fact]
        public void The_person_the_app_looks_up_is_offered_the_fingerprint_page_then_email_login()
        {
            using (var world = new World())
            {
                // Unlike the other registrations, this one passes last4, and the fresh phone then
                // opens on a page offering email login instead of the login form.
                world.Register("jane.doe@example.com", "pass1234", last4: 9991);
                var phone = world.StartPhone();
                Assert.Contains("(Log in with email)", phone.Screen());
                Assert.Contains("== Log in ==", phone.Tap("Log in with email"));
            }
        }

        [Fact]
        public void Signing_in_opens_the_home_shell_and_a_restart_opens_straight_on_it()
        {
            using (var world = new World())
            {
                world.Register("ana@example.com", "secret1");
                var phone = world.StartPhone();
                phone.Type("Tap to enter your email", "ana@example.com");
                phone.Type("Tap to enter your password", "secret1");
                Assert.Contains("== Welcome back Ana! ==", phone.Tap("Log in"));
                // The second StartPhone on the same World opens straight on the greeting, so the
                // sign-in was kept across the restart.
                Assert.Contains("== Welcome back Ana! ==", world.StartPhone().Screen());
            }
        }

        [Fact]
        public void Logging_out_forgets_the_user_and_another_signs_in_to_their_own_home()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Log out is reached from the page that Buy opens.
                phone.Tap("Buy");
                Assert.Contains("== Log in ==", phone.Tap("Log out"));
                // Restarting after the log out must land on login again, so the earlier account is
                // not remembered.
                phone = world.StartPhone();
                Assert.Contains("== Log in ==", phone.Screen());
                world.Register("bo@example.com", "secret2");
                phone.Type("Tap to enter your email", "bo@example.com");
                phone.Type("Tap to enter your password", "secret2");
                // The greeting carries the new account's name, not the signed-out one.
                Assert.Contains("== Welcome back Bo! ==", phone.Tap("Log in"));
            }
        }

        [Fact]
        public void An_account_of_the_space_glow_provider_signs_in_on_the_dashboard_others_on_the_coachs_home()
        {
            using (var world = new World())
            {
                world.Register("sol@example.com", "secret1", provider: "space_glow");
                // For a space_glow account, the up-next line shows alongside the greeting, and a
                // restart opens on it again.
                World.SignIn(world.StartPhone(), "sol@example.com").WaitFor(10, "== Welcome back Sol! ==", "Up next: [Gym] Full-Body A");
                world.StartPhone().WaitFor(10, "Up next: [Gym] Full-Body A");
                // On another phone, StartSignedIn's account has no provider and gets the coach's
                // home with its not-worked-out-yet line instead of the dashboard.
                world.UsePhone("other");
                world.StartSignedIn().WaitFor(20, "== Welcome back Ana! ==", "Looks like you have not worked out yet.");
            }
        }

        [Fact]
        public void A_space_glow_account_in_its_trial_reaches_the_dashboards_workouts_right_after_signing_in_and_after_a_log_out()
        {
            using (var world = new World())
            {
                world.Register("sol@example.com", "secret1", provider: "space_glow");
                var phone = World.SignIn(world.StartPhone(), "sol@example.com");
                phone.WaitFor(10, "(Workouts)");
                phone.Tap("Workouts");
                // On the first sign-in, the workouts list under that tab starts on Home gym.
                Assert.Contains("(Home gym)", phone.Tap("SolmeVel"));
                phone.Back();
                Assert.Contains("My workouts", phone.Tap("Custom"));
                phone.Back();
                // Three Backs in all return from the two sublists and the workouts page to the
                // page holding Buy.
                phone.Back();
                phone.Tap("Buy");
                phone.Tap("Log out");
                World.SignIn(phone, "sol@example.com").WaitFor(10, "(Workouts)");
                phone.Tap("Workouts");
                // After a log out and a new sign-in, the same tab lists Bodyweight instead.
                Assert.Contains("(Bodyweight)", phone.Tap("SolmeVel"));
            }
        }

        [Fact]
        public void A_space_glow_accounts_workout_started_from_the_dashboard_opens_the_rest_timer_after_a_saved_set()
        {
            using (var world = new World())
            {
                world.Register("sol@example.com", "secret1", provider: "space_glow");
                var phone = World.SignIn(world.StartPhone(), "sol@example.com");
                phone.WaitFor(10, "(Start [Gym] Full-Body A)");
                // The tips are marked seen before the start is tapped, so no tip opens over the
                // workout.
                phone.RunInApp(nameof(InApp.TipsAlreadySeen));
                phone.Tap("Start [Gym] Full-Body A");
                phone.Tap("Squat");
                // 40 answers the squat's setup prompt. Saving the first set opens the rest timer,
                // whose count reaches 38 within the wait of 3.
                phone.Answer("40");
                Assert.Contains("== Rest timer ==", phone.Tap("Save set"));
                phone.WaitFor(3, "Rest\n38");
            }
        }

        [Fact]
        public void An_empty_email_or_a_wrong_password_is_refused_with_the_apps_message()
        {
            using (var world = new World())
            {
                world.Register("ana@example.com", "secret1");
                var phone = world.StartPhone();
                // Only the password is typed, so the email field is empty.
                phone.Type("Tap to enter your password", "secret1");
                Assert.Contains("Please enter your email and password.", phone.Tap("Log in"));
                phone.Answer("OK");
                phone.Type("Tap to enter your email", "ana@example.com");
                phone.Type("Tap to enter your password", "wrong");
                Assert.Contains("Email and password do not match.", phone.Tap("Log in"));
                // OK dismisses the message and leaves the phone on the login page.
                Assert.Contains("== Log in ==", phone.Answer("OK"));
                // A restart still opens on login, so a refused sign-in leaves nothing signed in.
                Assert.Contains("== Log in ==", world.StartPhone().Screen());
            }
        }
    }
}
