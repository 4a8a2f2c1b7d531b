// The Me tab of the home shell: the user's progress, their logs and deleting them, and changing
// program, run from a signed-in phone as a user would.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SolmeVel.Tests
{
    public class MeTests
    {
        /// <summary>
        /// The tests check the server side of each phone action through ServerUser(Email), so this
        /// must be the account that World.StartSignedIn signs in with.
        /// </summary>
        const string Email = "ana@example.com";

        // The screen, once it shows all of texts (the page loads from the server in the background).
        static string WaitFor(PhoneHandle phone, params string[] texts) => phone.WaitFor(20, texts);

        // The Me tab; the first time, the invitation to the web app is declined.
        static string MeTab(PhoneHandle phone)
        {
            // Tap returns the screen text after the tap. The web-app invitation appears only on
            // the first visit, so testing for it first keeps later calls from answering a dialog
            // that is not there.
            var screen = phone.Tap("Me");
            // Answer returns the screen after the dialog closes, so callers get the Me tab's text
            // whether or not the invitation appeared.
            return screen.Contains("View on the web") ? phone.Answer("Cancel") : screen;
        }

        // Shows the Me tab again from the home tab, so that it loads again.
        static void ShowMeAgain(PhoneHandle phone)
        {
            // Going through Home makes the Me tab load again. The tests use this after an InApp
            // step has changed data behind the screen that is already showing.
            phone.Tap("Home");
            // Going through MeTab also declines the web invitation, should it come up again.
            MeTab(phone);
        }

        // Deletes the nth row of that text in the logs: its menu ( ... ), then Delete.
        static string Delete(PhoneHandle phone, string row, int nth = 1)
        {
            // The screen is split into lines with any '\r' dropped, so the regex and the next-line
            // lookup below work with either line ending.
            var lines = phone.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            // A row line reads "[n] row: text | ...". Requiring " |" right after the escaped text
            // stops "Squat" from matching a longer row that only starts with it. Skip(nth -
            // 1).First() throws when fewer than nth rows match. The set test calls Delete(phone,
            // "8 reps | 60 kg") three times, and each call takes the first of the remaining
            // matches.
            var at = lines.Select((l, i) => (l, i)).Where(x => Regex.IsMatch(x.l, @"\] row: " + Regex.Escape(row) + " \\|")).Skip(nth - 1).First().i;
            // The ( ... ) menu button of a row is on the line just below it, as "[n] ( ... )". Its
            // number n is what Tap takes.
            phone.Tap(Regex.Match(lines[at + 1], @"\[(\d+)\] \( \.\.\. \)").Groups[1].Value);
            // Delete is one of the buttons in the menu that was just opened. The screen it returns
            // is the logs after the delete, which the callers check.
            return phone.Tap("Delete");
        }

        // The date a workout logged that long ago shows in the logs.
        static string Day(double hoursAgo) => DateTime.Now.AddHours(-hoursAgo).ToString("MMMM dd", new CultureInfo("en-US"));

        /// <summary>
        /// Charts appear as "chart: NAME [values]" and pickers as "of: option | option". Each chart
        /// is checked before and after two logged workouts, for the average and for one exercise.
        /// </summary>
        [Fact]
        public void The_me_tab_shows_workouts_done_level_program_the_average_charts_each_exercises_chart_and_the_logs()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Before anything is logged, both charts show the empty-state prompt, and the
                // program is the starting one.
                MeTab(phone);
                WaitFor(phone, "chart: Try a workout to see", "chart: your progress in this chart", "Program: [Gym] Full-Body Level 1");
                // Logging runs inside the app, and the Me tab that is already open does not show
                // it until it loads again, hence ShowMeAgain.
                phone.RunInApp(nameof(InApp.LogTwoWorkoutsAWeekApart));
                ShowMeAgain(phone);
                WaitFor(phone, "chart: MAX STRENGTH [0, 50.67, 57]", "chart: WORK SETS [2, 3]", "2 workouts done", "4 workouts before level up",
                    "Program: [Gym] Full-Body Level 1", "Next workout: [Gym] Full-Body A", "of: Average of all recent exercises | Overhead Press");
                // Choosing Overhead Press in the "Average" picker swaps the chart. Its MAX
                // STRENGTH series lacks the leading 0 of the average, while WORK SETS stays the
                // same.
                var screen = phone.Type("picker: Average", "Overhead Press");
                Assert.Contains("chart: MAX STRENGTH [50.67, 57]", screen);
                Assert.Contains("chart: WORK SETS [2, 3]", screen);
                // An exercise's chart gets a period picker that starts on Last month.
                Assert.Contains("[picker: Last month] of: Last month | Last 3 months | Last 6 months | Last year | All time", screen);
                // Logs replaces the charts entirely, so no "chart:" line is left.
                screen = phone.Tap("Logs");
                Assert.DoesNotContain("chart:", screen);
                // The logs load after the switch, so the test waits for both days' sets.
                screen = WaitFor(phone, "row: 8 reps | 45 kg", "row: 8 reps | 40 kg");
                // Read in order, the pattern is the day row of the workout logged an hour ago with
                // its menu, then the Overhead Press row two lines on, then the 45 kg set two lines
                // after that. The '\r' is removed so that \n matches. {{2}} is the
                // interpolated-string escape for the regex {2}.
                Assert.Matches($@"row: {Day(1)} \| \( \.\.\. \)\n.*\n.*row: Overhead Press \|(.*\n){{2}}.*row: 8 reps \| 45 kg", screen.Replace("\r", ""));
                // The workout from eight days ago is listed under its own day.
                Assert.Contains($"row: {Day(8 * 24)} |", screen);
                // Going back to Chart brings back the average chart as it was before Logs.
                Assert.Contains("chart: MAX STRENGTH [0, 50.67, 57]", phone.Tap("Chart"));
            }
        }

        [Fact]
        public void View_more_stats_after_a_workout_opens_the_me_tab_with_it()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Waiting for the start button makes sure home has loaded before the workout is
                // finished inside the app.
                WaitFor(phone, "(Start workout ([Gym] Full-Body A))");
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                WaitFor(phone, "(View more stats)");
                var screen = phone.Tap("View more stats");
                // The star marks the selected tab, as "Logs*" marks the selected segment further
                // down.
                Assert.Contains("[2] Me*", screen);
                // This is the first visit to Me, so the invitation shows. It is answered here
                // directly rather than through MeTab.
                Assert.Contains("View on the web", screen);
                phone.Answer("Cancel");
                // Finishing one workout moves Next workout on from A to B.
                WaitFor(phone, "1 workout done", "chart: MAX STRENGTH [76, 0, 0]", "chart: WORK SETS [3]", "Next workout: [Gym] Full-Body B");
            }
        }

        [Fact]
        public void Deleting_an_exercises_log_and_a_logged_workout_deletes_them_on_the_server_and_the_charts_follow()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // The data is one workout a week ago and two exercises, Overhead Press and Squat,
                // today.
                phone.RunInApp(nameof(InApp.LogAWorkoutAWeekAgoAndTwoExercisesToday));
                MeTab(phone);
                // The exercise picker lists each exercise that has logs.
                WaitFor(phone, "2 workouts done", "of: Average of all recent exercises | Overhead Press | Squat");
                phone.Tap("Logs");
                WaitFor(phone, "row: Squat", "row: 8 reps | 60 kg", "row: 8 reps | 40 kg");

                // Deleting the Squat row removes its sets too (the 60 kg ones), while today's
                // Overhead Press sets stay.
                var screen = Delete(phone, "Squat");
                Assert.DoesNotContain("row: Squat", screen);
                Assert.DoesNotContain("60 kg", screen);
                Assert.Contains("row: 8 reps | 45 kg", screen);
                // The delete is checked on the server as well as on screen.
                Assert.DoesNotContain(world.ServerUser(Email).Sets, s => s.ExerciseId == 221);

                // Deleting the day row of a week ago removes that whole workout, and its 40 kg
                // sets with it.
                screen = Delete(phone, Day(7 * 24));
                Assert.DoesNotContain(Day(7 * 24), screen);
                Assert.DoesNotContain("40 kg", screen);
                Assert.Contains($"row: {Day(1)} |", screen);
                // Assert.All passes on an empty list, so this alone would not catch every set
                // being gone; the 45 kg row checked above covers that case.
                Assert.All(world.ServerUser(Email).Sets, s => Assert.Equal(45, s.Kg));

                phone.Tap("Chart");
                // The "\n" after Overhead Press shows that Squat no longer follows it in the
                // picker.
                WaitFor(phone, "1 workout done", "chart: MAX STRENGTH [57, 0, 0]", "chart: WORK SETS [3]", "of: Average of all recent exercises | Overhead Press\n");
            }
        }

        [Fact]
        public void Deleting_the_last_exercise_of_a_workout_removes_the_workout_and_a_workout_deleted_elsewhere_stays_listed()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.LogAWorkoutAWeekAgoAndTwoExercisesToday));
                MeTab(phone);
                phone.Tap("Logs");
                WaitFor(phone, "row: 8 reps | 40 kg");
                // The week-old workout is removed on the server while the phone still lists it.
                phone.RunInApp(nameof(InApp.TheWorkoutOfAWeekAgoIsDeletedElsewhere));
                // Deleting a workout the server no longer has leaves its row listed, and its 40 kg
                // set is still shown.
                Assert.Contains("row: 8 reps | 40 kg", Delete(phone, Day(7 * 24)));

                // Deleting both of today's exercises empties today's workout, and that removes its
                // day row as well.
                Delete(phone, "Squat");
                var screen = Delete(phone, "Overhead Press");
                Assert.DoesNotContain($"row: {Day(1)}", screen);
                Assert.DoesNotContain("45 kg", screen);
                Assert.Contains($"row: {Day(7 * 24)}", screen);
                // No sets are left on the server: today's were deleted from the phone and the
                // older one elsewhere.
                Assert.Empty(world.ServerUser(Email).Sets);
            }
        }

        [Fact]
        public void Me_shown_again_with_logs_selected_lists_the_sets_of_a_workout_done_meanwhile()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, "(Start workout ([Gym] Full-Body A))");
                MeTab(phone);
                // Logs is selected before the workout is finished inside the app.
                phone.Tap("Logs");
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                ShowMeAgain(phone);
                // After Me loads again, Logs is still the selected segment, and the new workout's
                // Squat sets are listed without tapping Logs again.
                WaitFor(phone, "segments: [5] Chart  [6] Logs*", "row: Squat", "row: 8 reps | 60 kg");
            }
        }

        [Fact]
        public void Deleting_a_set_deletes_it_on_the_server_and_the_last_set_takes_its_exercise_and_its_day_along()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                WaitFor(phone, "(Start workout ([Gym] Full-Body A))");
                phone.RunInApp(nameof(InApp.FinishTheFirstWorkout));
                MeTab(phone);
                phone.Tap("Logs");
                WaitFor(phone, "row: Squat");
                // The first workout has three Squat sets of 8 reps at 60 kg. Each Delete takes the
                // first of those that remain.
                var screen = Delete(phone, "8 reps | 60 kg");
                // After one delete, two set rows remain on screen and two sets on the server.
                Assert.Equal(2, Regex.Matches(screen, "row: 8 reps").Count);
                Assert.Equal(2, world.ServerUser(Email).Sets.Count);
                Delete(phone, "8 reps | 60 kg");
                // The third delete removes the last set, and the Squat row and today's day row go
                // with it.
                screen = Delete(phone, "8 reps | 60 kg");
                Assert.DoesNotContain("row: Squat", screen);
                Assert.DoesNotContain($"row: {Day(0)}", screen);
                Assert.Empty(world.ServerUser(Email).Sets);
            }
        }

        [Fact]
        public void An_exercises_chart_covers_the_period_picked_and_asks_for_a_workout_when_the_period_has_none()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // The only log is 40 days old, outside Last month but inside Last 3 months.
                phone.RunInApp(nameof(InApp.LogASquatFortyDaysAgo));
                MeTab(phone);
                WaitFor(phone, "of: Average of all recent exercises | Squat");
                var screen = phone.Type("picker: Average", "Squat");
                // The default Last month holds no workout, so the chart asks for one.
                Assert.Contains("chart: Try a workout to see", screen);
                screen = phone.Type("picker: Last month", "Last 3 months");
                // Last 3 months takes the old squat in, so each chart has one value.
                Assert.Contains("chart: MAX STRENGTH [76]", screen);
                Assert.Contains("chart: WORK SETS [1]", screen);
                screen = phone.Type("picker: Squat", "Average of all recent exercises");
                // Back on the average, the period picker offers only Last 3 workouts. The trailing
                // "\n" shows it is the only option, and '\r' is removed first so that check holds.
                Assert.Contains("[picker: Last 3 workouts] of: Last 3 workouts\n", screen.Replace("\r", ""));
            }
        }

        [Fact]
        public void Change_program_from_me_makes_the_workout_picked_next_in_its_program_once_confirmed_and_me_shows_it_at_once()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                // Home has checked the trial (the app's programs are open to a trial user).
                WaitFor(phone, "(Start workout ([Gym] Full-Body A))");
                MeTab(phone);
                WaitFor(phone, "Program: [Gym] Full-Body Level 1");
                phone.Tap("Change workouts");
                phone.Tap("SolmeVel");
                phone.Tap("Gym");
                // Tapping a workout of another program asks before changing anything.
                Assert.Contains("Change program and do [Gym] Upper Body next?", phone.Tap("row: [Gym] Upper Body"));
                // Cancel leaves the Gym list on screen, and the server's program id is asserted to
                // still be 10, so nothing was saved.
                Assert.Contains("== Gym ==", phone.Answer("Cancel"));
                Assert.Equal(10, world.ServerUser(Email).ProgramId);

                phone.Tap("row: [Gym] Upper Body");
                // Once it is confirmed, a notice names the next workout. OK on that notice returns
                // to the Me tab, whose segments line is on screen.
                Assert.Contains("Your next workout will be [Gym] Upper Body.", phone.Answer("Select workout"));
                Assert.Contains("segments: ", phone.Answer("OK"));
                // Me shows the new program, the next workout and the count without ShowMeAgain, so
                // the change reloads it at once.
                WaitFor(phone, "Program: [Gym] Up/Low Split Level 2", "Next workout: [Gym] Upper Body", "6 workouts before level up");
            }
        }
    }
}
