// Programs and workouts: the app's programs behind the trial check, featured programs and their
// unlock codes, custom workouts and programs, and workout settings, run through the pages from
// the home page's workouts button.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Xunit;

namespace SolmeVel.Tests
{
    /// <summary>
    /// The helpers read the phone's screen text, where each control is a line "[n] text" and Tap
    /// takes n or the text. Steps that have no page to tap run inside the app through InApp, by
    /// method name.
    /// </summary>
    public class ProgramsTests
    {
        // The number of the thing on screen shown exactly as text (the n-th one).
        static string Num(string screen, string text, int nth = 1)
        {
            // Leading spaces are allowed, but the text must equal the whole rest of the line. For
            // example, "  [7] (+)" gives "7" for "(+)". nth counts matches from the top.
            var found = screen.Split('\n').Select(l => Regex.Match(l.TrimEnd('\r'), @"^\s*\[(\d+)\] (.*)$"))
                .Where(m => m.Success && m.Groups[2].Value == text).Select(m => m.Groups[1].Value).ToList();
            // Fewer than nth matches fails, with the screen in the message.
            Assert.True(found.Count >= nth, $"No '{text}' on screen:\n{screen}");
            return found[nth - 1];
        }

        /// <summary>
        /// Only lines that start with "[n] row: " count, without leading spaces unlike Num. Each
        /// row keeps its suffix, such as " | ( ... )".
        /// </summary>
        static List<string> Rows(string screen) =>
            screen.Split('\n').Select(l => Regex.Match(l.TrimEnd('\r'), @"^\[\d+\] row: (.*)$")).Where(m => m.Success).Select(m => m.Groups[1].Value).ToList();

        // The " ... " button of a list row, which opens its Rename, Edit, More or Delete buttons.
        static string MenuOf(PhoneHandle phone, string row)
        {
            var lines = phone.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // A list row ends in " | ( ... )". Its menu button is the first "[n]" on the line
            // below it.
            var at = lines.FindIndex(l => l.EndsWith("] row: " + row + " | ( ... )"));
            Assert.True(at >= 0, "No row " + row);
            return Regex.Match(lines[at + 1], @"\[(\d+)\]").Groups[1].Value;
        }

        static string Code(PhoneHandle phone, string digits)
        {
            // Each digit button "(d)" is found on the screen returned by the tap before it. For
            // example, "246810" makes six taps, then Unlock program.
            var screen = phone.Screen();
            foreach (var digit in digits)
                screen = phone.Tap(Num(screen, $"({digit})"));
            return phone.Tap("Unlock program");
        }

        static PhoneHandle OnWorkouts(World world)
        {
            // The user is signed in first, so the trial check and the program pages run for that
            // account.
            var phone = world.StartSignedIn();
            phone.RunInApp(nameof(InApp.TheHomeWorkoutsButtonIsTapped));
            return phone;
        }

        // My workouts, just after a custom program "Split" of the two custom workouts is saved.
        static PhoneHandle OnASplitProgram(World world)
        {
            var phone = OnWorkouts(world);
            phone.RunInApp(nameof(InApp.TwoCustomWorkoutsExist));
            phone.Tap("Custom");
            phone.Tap("PlusBlack");
            phone.Tap("Custom program");
            // After the first switch turns on, the first "[off]" left is the other workout, so nth
            // is 1 both times and both workouts join.
            phone.Tap(Num(phone.Answer("Split"), "[off]", 1));
            phone.Tap(Num(phone.Screen(), "[off]", 1));
            phone.Tap("Next");
            phone.Tap("Save program");
            return phone;
        }

        // Push day deleted from its settings page inside the program Split: the program's page.
        static string DeletePushDayInSplit(PhoneHandle phone)
        {
            // The program's page lists its workouts, and the menu of Push day there opens its More
            // page.
            phone.Tap("row: Split");
            phone.Tap(MenuOf(phone, "Push day"));
            phone.Tap("More");
            phone.Tap("Delete workout");
            // Delete confirms the dialog. The screen returned is the program's page.
            return phone.Answer("Delete");
        }

        [Fact]
        public void A_trial_user_picks_a_gym_workout_of_the_apps_programs_and_it_starts()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                // The app's programs first ask for a place.
                Assert.Contains("(Home gym)", phone.Tap("SolmeVel"));
                var screen = phone.Tap("Gym");
                Assert.Contains("== Gym ==", screen);
                Assert.Contains("row: [Gym] Upper Body", screen);
                // The Gym list holds only gym workouts.
                Assert.DoesNotContain("Bodyweight 1", screen);
                phone.Tap("row: [Gym] Full-Body A");
                // The tap on the workout starts it, and the in-app check confirms the started
                // state.
                phone.RunInApp(nameof(InApp.FullBodyAIsStarted));
            }
        }

        [Fact]
        public void After_the_trial_only_a_subscription_opens_the_apps_and_custom_programs_and_each_kind_lists_its_own()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // With the trial over, both SolmeVel and Custom open the subscription page, while
                // Featured still opens.
                phone.RunInApp(nameof(InApp.TheTrialIsOver));
                phone.RunInApp(nameof(InApp.TheHomeWorkoutsButtonIsTapped));
                phone.Tap("SolmeVel");
                phone.RunInApp(nameof(InApp.TheSubscriptionPageIsOnTop));
                phone.Back();
                phone.Tap("Custom");
                phone.RunInApp(nameof(InApp.TheSubscriptionPageIsOnTop));
                phone.Back();
                Assert.Contains("row: Strength Blitz", phone.Tap("Featured"));
                phone.Answer("Got it");
                phone.Back();

                // Once the store subscription is active, the workouts button runs again, and each
                // place lists only its own workouts.
                phone.RunInApp(nameof(InApp.TheStoreSubscriptionIsActive));
                phone.RunInApp(nameof(InApp.TheHomeWorkoutsButtonIsTapped));
                phone.Tap("SolmeVel");
                var home = phone.Tap("Home gym");
                Assert.Contains("row: [Home] Full-Body A", home);
                Assert.DoesNotContain("[Gym]", home);
                phone.Back();
                var bodyweight = phone.Tap("Bodyweight");
                Assert.Contains("row: Bodyweight 2", bodyweight);
                Assert.DoesNotContain("[Home]", bodyweight);
            }
        }

        [Fact]
        public void A_locked_featured_program_opens_with_the_code_the_server_accepts()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                // Featured opens with a hint about unlock codes, shown as a dialog.
                Assert.Contains("Have an unlock code? Try it for a surprise!", phone.Tap("Featured"));
                phone.Answer("Got it");
                Assert.Contains("== Unlock code ==", phone.Tap("row: Strength Blitz"));
                // A code the server rejects keeps the keypad with this message. An accepted one
                // returns to Choose program.
                Assert.Contains("This code does not unlock a program.", Code(phone, "111111"));
                var screen = Code(phone, "246810");
                Assert.Contains("== Choose program ==", screen);
                screen = phone.Tap("row: Strength Blitz");
                Assert.Contains("row: Blitz A", screen);
                // The unlocked program lists its workouts and offers its settings.
                Assert.Contains("Change exercise and timer settings for Strength Blitz?", screen);
            }
        }

        [Fact]
        public void The_keypad_sends_only_six_digits_and_erases_the_last_one()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.Tap("Featured");
                // The hint dialog is answered with Remind me here instead of Got it.
                phone.Answer("Remind me");
                phone.Tap("row: Strength Blitz");
                // Five digits send nothing: the keypad stays and shows no code message.
                var screen = Code(phone, "24681");
                Assert.Contains("== Unlock code ==", screen);
                Assert.DoesNotContain("This code", screen);
                // "()" is the erase key. It turns 24681 into 2468, and "10" then makes 246810,
                // which is accepted.
                phone.Tap(Num(screen, "()"));
                Assert.Contains("== Choose program ==", Code(phone, "10"));
            }
        }

        [Fact]
        public void A_custom_workout_is_made_from_picked_exercises_renamed_reordered_and_deleted()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.Tap("Custom");
                phone.Tap("PlusBlack");
                phone.Tap("Custom workout");
                // The first dialog takes the workout's name. Cancel declines the next question.
                phone.Answer("Arms");
                phone.Answer("Cancel");
                phone.Type("Search exercises", "press");
                phone.Tap("row: Overhead Press");
                phone.Tap("row: Bench Press");
                // Cancel closes the search. The two exercises already tapped stay picked, and
                // Squat is added from the full list.
                phone.Tap("Cancel");
                phone.Tap("row: Squat");
                Assert.Contains("== Choose order ==", phone.Tap("Next"));
                // Moving Squat to 1 puts it first, ahead of the two presses in the order they were
                // picked.
                phone.Move("row: Squat", 1);
                Assert.Contains("row: Arms", phone.Tap("Save workout"));
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                // The notice reads the server's copy, so it checks the saved order.
                Assert.Contains("workout Arms: Squat, Overhead Press, Bench Press", phone.Screen());

                phone.Tap(MenuOf(phone, "Arms"));
                phone.Tap("Rename");
                Assert.Contains("row: Push and legs", phone.Answer("Push and legs"));

                phone.Tap(MenuOf(phone, "Push and legs"));
                phone.Tap("Edit");
                phone.Tap("Next");
                // Moving Bench Press to 1 gives Bench Press, Overhead Press, Squat.
                phone.Move("row: Bench Press", 1);
                phone.Tap("Save workout");
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.Contains("workout Push and legs: Bench Press, Overhead Press, Squat", phone.Screen());

                phone.Tap(MenuOf(phone, "Push and legs"));
                // Deleting a workout goes through its More page.
                phone.Tap("More");
                phone.Tap("Delete workout");
                Assert.DoesNotContain("row: Push and legs", phone.Answer("Delete"));
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.DoesNotContain("workout Push and legs:", phone.Screen());
            }
        }

        [Fact]
        public void Custom_reps_of_a_new_workout_are_asked_again_until_5_to_30_with_max_above_min()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.Tap("Custom");
                phone.Tap("PlusBlack");
                phone.Tap("Custom workout");
                phone.Answer("Heavy");
                // Custom reps asks for min, then max. A refused answer shows an error, then asks
                // the same value again.
                phone.Answer("Custom reps");
                Assert.Contains("Less than 5 reps?", phone.Answer("3"));
                Assert.Contains("Enter min reps", phone.Answer("OK"));
                phone.Answer("8");
                // Max equal to min is refused, so 8-8 fails and 8-12 is accepted.
                Assert.Contains("Max reps is not greater then min reps", phone.Answer("8"));
                phone.Answer("OK");
                phone.Answer("12");
                phone.Type("Search exercises", "squat");
                phone.Tap("row: Squat");
                phone.Tap("Next");
                phone.Tap("Save workout");
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                // The notice shows the reps only when custom reps are on.
                Assert.Contains("workout Heavy: Squat (reps 8-12)", phone.Screen());
            }
        }

        [Fact]
        public void A_custom_program_is_made_from_workouts_in_order_renamed_and_deleted()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.RunInApp(nameof(InApp.TwoCustomWorkoutsExist));
                phone.Tap("Custom");
                phone.Tap("PlusBlack");
                phone.Tap("Custom program");
                var screen = phone.Answer("Split");
                phone.Tap(Num(screen, "[off]", 1));
                phone.Tap(Num(phone.Screen(), "[off]", 1));
                Assert.Contains("== Choose program ==", phone.Tap("Next"));
                // Pull day is moved ahead of Push day before saving.
                phone.Move("row: Pull day", 1);
                Assert.Contains("row: Split", phone.Tap("Save program"));
                screen = phone.Tap("row: Split");
                // The program's page lists the workouts in the saved order.
                Assert.True(screen.IndexOf("row: Pull day") < screen.IndexOf("row: Push day"), screen);
                phone.Back();

                phone.Tap(MenuOf(phone, "Split"));
                phone.Tap("Rename");
                Assert.Contains("row: Upper/Lower", phone.Answer("Upper/Lower"));

                // A new start: no program is the current one.
                phone = world.StartPhone();
                // On the new start, the workouts button is tapped again from inside the app.
                phone.RunInApp(nameof(InApp.TheHomeWorkoutsButtonIsTapped));
                phone.Tap("Custom");
                phone.Tap(MenuOf(phone, "Upper/Lower"));
                phone.Tap("Delete");
                Assert.DoesNotContain("row: Upper/Lower", phone.Answer("Delete"));
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.DoesNotContain("program Upper/Lower:", phone.Screen());
            }
        }

        [Fact]
        public void A_workout_deleted_from_its_settings_page_in_its_program_leaves_the_programs_list_and_home()
        {
            using (var world = new World())
            {
                var phone = OnASplitProgram(world);
                // Back is pressed until the tab bar's "tabs: " line appears.
                while (!phone.Back().Contains("tabs: ")) { }
                phone.Tap("Me");
                phone.Answer("Cancel");
                foreach (var tap in new[] { "Change workouts", "Custom", "row: Split", "row: Push day" })
                    phone.Tap(tap);
                // The confirm dialogs make Push day of Split the next workout, and home then names
                // it.
                phone.Answer("Select workout");
                phone.Answer("OK");
                phone.Tap("Home");
                phone.WaitFor(20, "(Start workout (Push day))");

                phone.RunInApp(nameof(InApp.TheHomeWorkoutsButtonIsTapped));
                phone.Tap("Custom");
                // After the delete, the program's page lists only Pull day.
                Assert.Equal(new[] { "Pull day | ( ... )" }, Rows(DeletePushDayInSplit(phone)));
                while (!phone.Back().Contains("tabs: ")) { }
                // Home moves on to the workout that is left in the program.
                phone.WaitFor(20, "(Start workout (Pull day))");
            }
        }

        [Fact]
        public void A_workout_deleted_inside_its_program_leaves_my_workouts()
        {
            using (var world = new World())
            {
                var phone = OnASplitProgram(world);
                DeletePushDayInSplit(phone);
                // Deleting inside the program also removes the workout from My workouts, leaving
                // Pull day and the program.
                Assert.Equal(new[] { "Pull day | ( ... )", "Split | ( ... )" }, Rows(phone.Back()));
            }
        }

        [Fact]
        public void A_program_switches_to_the_one_picked_after_the_workouts_asked_and_never_to_itself()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.RunInApp(nameof(InApp.TwoCustomWorkoutsExist));
                phone.Tap("Custom");
                phone.Tap("PlusBlack");
                phone.Tap("Custom program");
                // The first "[off]" is Push day, so the first program has only Push day.
                phone.Tap(Num(phone.Answer("Split"), "[off]"));
                phone.Tap("Next");
                phone.Tap("Save program");

                phone.Tap("PlusBlack");
                phone.Tap("Custom program");
                Assert.Contains("row: Split", phone.Answer("Split B"));
                // Tapping an existing program in the list marks it as the next program and asks
                // for a count.
                Assert.Contains("How many workouts before switching", phone.Tap("row: Split"));
                // 0 is refused and the count is asked again. 3 is accepted, then the second
                // "[off]", Pull day, is switched on.
                Assert.Contains("How many workouts before switching", phone.Answer("0"));
                phone.Tap(Num(phone.Answer("3"), "[off]", 2));
                phone.Tap("Next");
                phone.Tap("Save program");
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.Contains("program Split B: Pull day, next Split after 3", phone.Screen());

                phone.Tap(MenuOf(phone, "Split"));
                phone.Tap("Edit");
                phone.Tap("Next");
                var screen = phone.Tap("Save program");
                // Editing Split offers only Split B as its next program, never Split itself.
                Assert.Equal(new[] { "Split B" }, Rows(screen));
                // Skip saves Split with no next program.
                phone.Tap("Skip");
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.Contains("program Split: Push day, next none", phone.Screen());
            }
        }

        [Fact]
        public void Workout_settings_are_saved_on_the_server_and_read_back()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.RunInApp(nameof(InApp.TwoCustomWorkoutsExist));
                phone.Tap("Custom");
                // The custom reps start from the onboarding range in the local database, 8-12.
                phone.RunInApp(nameof(InApp.TheOnboardingRepsRangeIsEightToTwelve));
                phone.Tap(MenuOf(phone, "Push day"));
                Assert.Contains("== Push day ==", phone.Tap("More"));
                phone.Type("Enter note", "Slow negatives");
                // The first switch turns on custom reps, showing min 8.
                var screen = phone.Tap(Num(phone.Screen(), "[off]", 1));
                Assert.Contains("\n8", screen);
                // The second (+) raises max from 12 to 13.
                phone.Tap(Num(screen, "(+)", 2));
                phone.Tap("Save custom reps");
                // After the reps are saved, the first "[off]" left is the work sets switch.
                phone.Tap(Num(phone.Screen(), "[off]", 1));
                phone.Type("Tap to set", "1");
                // One work set is refused, and 3 is then accepted.
                Assert.Contains("At least 2 work sets", phone.Tap("Save work sets"));
                phone.Answer("Ok");
                phone.Type("Tap to set", "3");
                phone.Tap("Save work sets");
                // This Yes is what the notice later shows as back-off True.
                phone.Tap("Yes");
                phone.Back();

                phone.Tap(MenuOf(phone, "Push day"));
                screen = phone.Tap("More");
                Assert.Contains("[Enter note: Slow negatives]", screen);
                Assert.Contains("\n13", screen);
                Assert.Contains("[Tap to set: 3]", screen);
                // No "[off]" is left, since each switch is now on.
                Assert.DoesNotContain("[off]", screen);
                phone.RunInApp(nameof(InApp.ShowMyWorkoutsAndPrograms));
                Assert.Contains("workout Push day: Bench Press, Overhead Press (reps 8-13, 3 work sets, back-off True, note Slow negatives)", phone.Screen());
            }
        }

        [Fact]
        public void The_reps_range_stays_between_5_and_30_with_min_at_most_max()
        {
            using (var world = new World())
            {
                var phone = OnWorkouts(world);
                phone.RunInApp(nameof(InApp.TwoCustomWorkoutsExist));
                phone.Tap("Custom");
                phone.RunInApp(nameof(InApp.TheOnboardingRepsRangeIsEightToTwelve));
                phone.Tap(MenuOf(phone, "Pull day"));
                phone.Tap("More");
                // Reps start at 8-12, from the onboarding range set above.
                var screen = phone.Tap(Num(phone.Screen(), "[off]", 1));
                for (int i = 0; i < 4; i++)
                    screen = phone.Tap(Num(screen, "(-)", 1));
                Assert.Contains("Less than 5 reps?", screen);
                phone.Answer("OK");
                for (int i = 0; i < 8; i++)
                    screen = phone.Tap(Num(screen, "(-)", 2));
                Assert.Contains("Please decrease min reps to decrease max reps further.", screen);
                phone.Answer("OK");
                // With max down at min, raising min is refused in turn.
                screen = phone.Tap(Num(phone.Screen(), "(+)", 1));
                Assert.Contains("Please increase max reps to increase min reps further.", screen);
            }
        }
    }

    public static partial class InApp
    {

        // What the home page's workouts button does: the trial check (run as the home page loads),
        // then the page to choose a program.
        public static async Task TheHomeWorkoutsButtonIsTapped(Phone.Phone phone)
        {
            // The trial check is awaited on a new SolmeVelPage before the page to choose a program
            // is pushed.
            await new SolmeVelPage().CanGoFurtherWithoughtLoader();
            await PagesFactory.PushAsync<ChooseSolmeVelOrCustomPage>(false);
        }

        public static Task TheTrialIsOver(Phone.Phone phone)
        {
            // The stored creation date is set 20 days back, as DateTime ticks in text. The tests
            // treat this as the trial being over.
            LocalDBManager.Instance.SetDBSetting("creation_date", DateTime.UtcNow.AddDays(-20).Ticks.ToString());
            return Task.CompletedTask;
        }

        public static Task TheStoreSubscriptionIsActive(Phone.Phone phone)
        {
            // The store's billing answers as subscribed from now on.
            phone.Billing.SetSubscribedForTest(true);
            return Task.CompletedTask;
        }

        public static Task TheSubscriptionPageIsOnTop(Phone.Phone phone)
        {
            // Top is the page on top of the app's navigation.
            Assert.IsType<SolmeVel.Screens.Subscription.SubscriptionPage>(Top);
            return Task.CompletedTask;
        }

        public static Task FullBodyAIsStarted(Phone.Phone phone)
        {
            // The started workout has template id 108, its first exercise is the current one, and
            // the started flag is set.
            Assert.IsType<CyravioChooseYourWorkoutExercisePage>(Top);
            var workout = CurrentLog.Instance.CurrentWorkoutTemplate;
            Assert.Equal(108, workout.Id);
            Assert.Same(workout.Exercises.First(), CurrentLog.Instance.WorkoutTemplateCurrentExercise);
            Assert.True(CurrentLog.Instance.WorkoutStarted);
            return Task.CompletedTask;
        }

        public static async Task TwoCustomWorkoutsExist(Phone.Phone phone)
        {
            // Both workouts are created on the server through the REST client. Id -1 marks them as
            // new, each exercise is given by its id only, and each call's result must be true.
            foreach (var (label, ids) in new[] { ("Push day", new long[] { 201, 231 }), ("Pull day", new long[] { 211, 212 }) })
                Assert.True((await SolmeVelRestClient.Instance.CreateNewWorkoutTemplate(new WorkoutTemplateModel
                {
                    Id = -1, Label = label, Exercises = ids.Select(id => new ExerciceModel { Id = id }).ToList()
                })).Result);
        }

        // The reps range onboarding keeps on the phone.
        public static Task TheOnboardingRepsRangeIsEightToTwelve(Phone.Phone phone)
        {
            // Onboarding keeps the range as text settings in the local database.
            LocalDBManager.Instance.SetDBSetting("repsminimum", "8");
            LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
            return Task.CompletedTask;
        }

        // Shows the user's own workouts and programs, as the server keeps them, as a notice.
        public static async Task ShowMyWorkoutsAndPrograms(Phone.Phone phone)
        {
            // The workouts and programs are read from the server, not the phone, so the notices
            // show what was saved.
            var workouts = (await SolmeVelRestClient.Instance.GetCustomWorkoutsForUser()).Workouts;
            var programs = (await SolmeVelRestClient.Instance.GetUserWorkoutGroup()).WorkoutOrders;
            foreach (var w in workouts)
            {
                var s = await SolmeVelRestClient.Instance.GetWorkoutSettings(new WorkoutTemplateSettingsModel { Id = w.Id });
                var settings = new List<string>();
                // A setting is listed only when it is on or set. Back-off appears whenever it has
                // a value, true or false, and the parentheses appear only if one or more settings
                // were listed. For example: "workout Heavy: Squat (reps 8-12)".
                if (s.IsCustomReps)
                    settings.Add($"reps {s.RepsMinValue}-{s.RepsMaxValue}");
                if (s.IsCustomWorkSets)
                    settings.Add($"{s.SetCount} work sets");
                if (s.IsBackOffSet.HasValue)
                    settings.Add("back-off " + s.IsBackOffSet);
                if (!string.IsNullOrEmpty(s.Notes))
                    settings.Add("note " + s.Notes);
                phone.Notice($"workout {w.Label}: {string.Join(", ", w.Exercises.Select(e => e.Label))}" + (settings.Count > 0 ? $" ({string.Join(", ", settings)})" : ""));
            }
            foreach (var p in programs)
            {
                // The next program is looked up by NextProgramId in the same list. "none" is
                // printed when no program matches.
                var next = programs.FirstOrDefault(o => o.Id == p.NextProgramId);
                phone.Notice($"program {p.Label}: {string.Join(", ", p.WorkoutTemplates.Select(w => w.Label))}, next " + (next == null ? "none" : $"{next.Label} after {p.RequiredWorkoutToLevelUp}"));
            }
        }
    }
}
