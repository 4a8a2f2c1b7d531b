// The onboarding, run from the login page as a new user would: the questions, the suggested
// program, and the account made from the answers.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SolmeVel.Tests
{
    /// <summary>
    /// Each test walks the onboarding pages by tapping their text in order. Every tap answers
    /// whichever page is then on screen, so the helpers below must be called in the order the pages
    /// appear.
    /// </summary>
    public class OnboardingTests
    {
        // The screen once it shows text (the home page shows its walkthrough a moment later).
        static string WaitFor(PhoneHandle phone, string text) => phone.WaitFor(20, text);

        // Whether the switch under label is on.
        static bool IsOn(string screen, string label)
        {
            // Lines are split and stripped of '\r' so they can be compared whole with the label.
            var lines = screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // IndexOf needs a line exactly equal to the label, so the label must be a plain text
            // line, not one with a "[n]" prefix.
            var at = lines.IndexOf(label);
            Assert.True(at >= 0, $"'{label}' is not on screen:\n{screen}");
            // The switch is the line just below its label, reading "[n] [on]" when it is on.
            // Anything else, such as "[off]", counts as off. A label on the last line would make
            // lines[at + 1] throw.
            return Regex.IsMatch(lines[at + 1], @"^\[\d+\] \[on\]");
        }

        // From the login page to the first name, as a man who is more advanced.
        static string AnswerAsMan(PhoneHandle phone, string years, string place, string increments, string unit, string language = null)
        {
            // Create new account opens the first question.
            Assert.Contains("Are you a...", phone.Tap("Create new account"));
            // The language is only picked when one is given. After the pick, the picker reads
            // "<Language: | name>".
            if (language != null)
            {
                phone.Tap("Language");
                Assert.Contains($"<Language: | {language}>", phone.Tap(language));
            }
            phone.Tap("Man");
            phone.Tap("Big");
            // Declining the goal that was offered leads to a list of goals, from which building
            // muscle is picked.
            Assert.Contains("Please choose a goal.", phone.Tap("No, choose another goal"));
            Assert.Contains("Building muscle, got it. Are you a beginner with no equipment?", phone.Tap("Focus on building muscle"));
            // The advanced path asks, in this order, for years, place, increments and unit.
            phone.Tap("No, I'm more advanced");
            phone.Tap(years);
            phone.Tap(place);
            // The increments are typed as text, such as "2.5" or "5".
            phone.Type("Tap to enter your increments", increments);
            phone.Tap("Save");
            Assert.Contains("so you build muscle faster", phone.Tap(unit));
            // Got it opens the program page, whose text the callers check for the suggested
            // program.
            return phone.Tap("Got it");
        }

        // From the login page to the first name, as a woman who is a beginner.
        static string AnswerAsBeginner(PhoneHandle phone)
        {
            // The beginner path is fixed. It asks no years, place or increments, and goes from the
            // beginner answer straight to the unit.
            phone.Tap("Create new account");
            phone.Tap("Woman");
            phone.Tap("Full-figured");
            phone.Tap("Yes, I can gain weight easily");
            Assert.Contains("Burning fat, got it.", phone.Tap("Yes"));
            Assert.Contains("Do you use lbs or kg?", phone.Tap("Yes, I'm a beginner"));
            phone.Tap("Kg");
            return phone.Tap("Got it");
        }

        // From the program page to the new account's home, past its walkthrough.
        static string CreateAccount(PhoneHandle phone, string name)
        {
            phone.Tap("I understand");
            phone.Type("Tap to enter your first name", name);
            phone.Tap("Next");
            // The email is made from the lower-cased name, so each name gives its own account, and
            // the tests read it back by that address.
            phone.Type("Tap to enter your email", name.ToLower() + "@example.com");
            phone.Type("Tap to create your password", "secret1");
            phone.Tap("Create account");
            // Creating the account waits on the server, so the test waits for its dialog.
            WaitFor(phone, "Custom program ready!");
            // Skip passes the walkthrough. The home screen it returns carries the greeting.
            return phone.Answer("Skip");
        }

        [Fact]
        public void A_new_account_starts_on_the_suggested_program_with_its_first_workout_next()
        {
            using (var world = new World())
            {
                // Each case gives the answers, the program that should be suggested, its server
                // program id and the first workout that home should name.
                foreach (var (years, place, program, id, workout) in new[] {
                    ("More than 3 years", "Gym", "[Gym] Up/Low Split Level 2", 16L, "[Gym] Upper Body"),
                    ("Less than 1 year", "Home gym (basic equipment)", "[Home] Full-Body Level 1", 17L, "[Home] Full-Body A"),
                    ("1-3 years", "Home (bodyweight only)", "Bodyweight Level 2", 487L, "Bodyweight 3") })
                {
                    // Each case takes its own phone name, and from its id its own first name and
                    // email, so the three accounts do not collide.
                    world.UsePhone("p" + id);
                    var phone = world.StartPhone();
                    Assert.Contains("Suggested program:\n" + program, AnswerAsMan(phone, years, place, "2.5", "Kg"));
                    CreateAccount(phone, "P" + id);
                    // Home names the program's first workout once it has loaded.
                    WaitFor(phone, $"Your first workout is {workout}.");
                    Assert.Equal(id, world.ServerUser($"p{id}@example.com").ProgramId);
                }
            }
        }

        [Fact]
        public void A_new_account_is_welcomed_and_a_sign_in_is_welcomed_back()
        {
            using (var world = new World())
            {
                var phone = world.StartPhone();
                AnswerAsBeginner(phone);
                Assert.Contains("== Welcome Eve! ==", CreateAccount(phone, "Eve"));
                // The greeting is still in the screen text after tapping Me.
                Assert.Contains("== Welcome Eve! ==", phone.Tap("Me"));

                // On another phone, signing in with the same account is a return visit, greeted as
                // one.
                world.UsePhone("other");
                phone = world.StartPhone();
                // A plain StartPhone here lands on the login page, where the email and password
                // are typed directly.
                phone.Type("Tap to enter your email", "eve@example.com");
                phone.Type("Tap to enter your password", "secret1");
                Assert.Contains("== Welcome back Eve! ==", phone.Tap("Log in"));
            }
        }

        [Fact]
        public void A_new_account_logs_out_and_another_signs_in_on_the_same_phone_to_its_home_and_settings()
        {
            using (var world = new World())
            {
                // This second account exists only on the server until it signs in below.
                world.Register("bo@example.com", "secret2");
                var phone = world.StartPhone();
                AnswerAsBeginner(phone);
                CreateAccount(phone, "Eve");
                phone.Tap("Buy");
                phone.Tap("Log out");
                // World.SignIn is used on the same phone after the new account has logged out. It
                // waits for the greeting of the other account.
                World.SignIn(phone, "bo@example.com", "secret2").WaitFor(20, "== Welcome back Bo! ==");
                // Settings opens for the account that is now signed in.
                Assert.Contains("== Settings ==", phone.Tap("Settings"));
            }
        }

        [Fact]
        public void A_new_user_answers_the_questions_and_creates_an_account_home_greets_them_and_their_settings_are_those_chosen()
        {
            using (var world = new World())
            {
                var phone = world.StartPhone();
                // The answers are German, a home gym, increments of 5, and Lbs.
                AnswerAsMan(phone, "1-3 years", "Home gym (basic equipment)", "5", "Lbs", "German");
                phone.Tap("I understand");
                phone.Type("Tap to enter your first name", "Dan");
                // A first name lets Next go on to the email page.
                Assert.Contains("Create account with email", phone.Tap("Next"));
                phone.Type("Tap to enter your email", "dan@example.com");
                phone.Type("Tap to create your password", "secret1");
                phone.Tap("Create account");
                WaitFor(phone, "Custom program ready!");
                Assert.Contains("== Welcome Dan! ==", phone.Answer("Skip"));

                var user = world.ServerUser("dan@example.com");
                Assert.Equal(("Dan", "lb", 5, 12), (user.Account.Firstname, user.MassUnit, user.RepsMinimum, user.RepsMaximum));
                // The kg increment is the lb one converted: 5 × 0.45359237 = 2.268, stored as
                // 2.27.
                Assert.Equal((5m, 2.27m), (user.Increments.Lb, user.Increments.Kg));
                // A basic home gym turns equipment, plates and dumbbells on and the pulley off.
                Assert.True(user.Equipment.IsEquipmentEnabled && user.Equipment.IsPlateEnabled && user.Equipment.IsDumbbellEnabled && !user.Equipment.IsPullyEnabled);
                Assert.Equal("Man", user.Account.Gender);

                // Starting again on the same phone signs the account back in, so the saved session
                // and settings are read back.
                phone = world.StartPhone();
                WaitFor(phone, "== Welcome back Dan! ==");
                var screen = phone.Tap("Settings");
                // Settings mirror the answers. German appears under its own name, "Deutsch".
                Assert.True(IsOn(screen, "Deutsch") && IsOn(screen, "Lbs") && IsOn(screen, "5-12 reps") && IsOn(screen, "Only exercises for my equipment") && IsOn(screen, "Plates") && !IsOn(screen, "Pulley"));
                // The increments field shows the stored 5 with two decimals.
                Assert.Contains("[Tap to set: 5.00]", screen);
            }
        }

        [Fact]
        public void The_suggested_program_follows_from_experience_and_place()
        {
            using (var world = new World())
            {
                var phone = world.StartPhone();
                var screen = AnswerAsMan(phone, "More than 3 years", "Gym", "2.5", "Kg");
                // Each line after the program name is one day of its week.
                Assert.Contains("[Gym] Up/Low Split Level 2\nMonday: upper body\nTuesday: lower body", screen);
                // Four steps back go from the program page through the explanation, unit and
                // increments pages to the place question. The three taps after that answer those
                // pages again.
                phone.Back();
                phone.Back();
                phone.Back();
                phone.Back();
                phone.Tap("Home (bodyweight only)");
                phone.Tap("Save");
                phone.Tap("Kg");
                // The same experience at home, with bodyweight only, gives Bodyweight Level 2.
                Assert.Contains("Bodyweight Level 2\nMonday: upper body", phone.Tap("Got it"));

                phone = world.StartPhone();
                // The beginner path gives Level 1, full body on Monday and Tuesday off.
                Assert.Contains("Bodyweight Level 1\nMonday: full body\nTuesday: off", AnswerAsBeginner(phone));
            }
        }

        [Fact]
        public void An_empty_first_name_and_a_taken_email_are_refused_and_the_beginner_gets_bodyweight_only()
        {
            using (var world = new World())
            {
                // The email this test tries to take belongs to this registered account.
                world.Register("ana@example.com", "secret1");
                var phone = world.StartPhone();
                AnswerAsBeginner(phone);
                phone.Tap("I understand");
                // Next with an empty first name shows the prompt and stays on the page.
                Assert.Contains("Please enter your first name so I can personalize your program.", phone.Tap("Next"));
                Assert.DoesNotContain("WelcomePage", phone.Screen());
                phone.Type("Tap to enter your first name", "Eve");
                phone.Tap("Next");
                phone.Type("Tap to enter your email", "ana@example.com");
                phone.Type("Tap to create your password", "secret2");
                // The taken email is refused, and the existing account keeps its first name on the
                // server.
                Assert.Contains("This email already has an account.", phone.Tap("Create account"));
                Assert.Contains("Create account with email", phone.Answer("OK"));
                Assert.Equal("Ana", world.ServerUser("ana@example.com").Account.Firstname);

                // Only the email changes here; the password typed before is still in its field.
                phone.Type("Tap to enter your email", "eve@example.com");
                phone.Tap("Create account");
                WaitFor(phone, "Custom program ready!");
                var user = world.ServerUser("eve@example.com");
                // The beginner is stored in kg with 12-20 reps.
                Assert.Equal(("Eve", "kg", 12, 20), (user.Account.Firstname, user.MassUnit, user.RepsMinimum, user.RepsMaximum));
                var equipment = user.Equipment;
                // Bodyweight only keeps the equipment filter on but turns every item off.
                Assert.True(equipment.IsEquipmentEnabled && !equipment.IsChinUpBarEnabled && !equipment.IsDumbbellEnabled && !equipment.IsPlateEnabled && !equipment.IsPullyEnabled);
            }
        }

        [Fact]
        public void Already_have_an_account_signs_in_and_create_new_account_goes_back_to_the_first_question()
        {
            using (var world = new World())
            {
                world.Register("ana@example.com", "secret1");
                var phone = world.StartPhone();
                phone.Tap("Create new account");
                // The login page is reached from the first question, and Create new account there
                // goes back to it.
                Assert.Contains("Log in with email", phone.Tap("Already have an account?"));
                Assert.Contains("Are you a...", phone.Tap("Create new account"));
                phone.Tap("Already have an account?");
                phone.Type("Tap to enter your email", "ana@example.com");
                // A wrong password shows the error. After OK the form stays, so only the password
                // is typed again.
                phone.Type("Tap to enter your password", "wrong");
                Assert.Contains("Email and password do not match.", phone.Tap("Log in"));
                phone.Answer("OK");
                phone.Type("Tap to enter your password", "secret1");
                Assert.Contains("== Welcome back Ana! ==", phone.Tap("Log in"));
            }
        }
    }
}
