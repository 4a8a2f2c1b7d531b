/*
 * Workout-page tests. Each signs in and runs named steps inside the app through RunInApp to seed
 * history, mark tips seen or open a page, then walks through sets with taps and answers and checks
 * the screen text; some also read the server's copy of the user through ServerUser. The static
 * helpers hold the repeated moves: OnTodaysWorkout opens a page past its tips, SquatSetUp answers
 * the squat's first-time prompt, AllSetsDone and AllSetsDoneAndFinished save sets until the finish
 * offer, and NextExercise clears late tips first. Because tips appear a moment after their page,
 * the helpers wait or poll rather than read the screen once.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace SolmeVel.Tests
{
    // The workout in progress, reached as the home page's "Start workout" reaches it (InApp).
    public class WorkoutTests
    {
        // A signed-in phone on today's workout ("[Gym] Full-Body A": Squat, Bench Press, Barbell
        // Row, Crunch), the page's tips already seen.
        static PhoneHandle OnTodaysWorkout(World world, string start = nameof(InApp.StartTodaysWorkout))
        {
            var phone = world.StartSignedIn();
            // Tips are marked seen before the page opens, so the step that follows finds no tip
            // covering it.
            phone.RunInApp(nameof(InApp.TipsAlreadySeen));
            // start names the InApp step, so the same helper opens today's workout, the demo
            // workout or the exercise library.
            phone.RunInApp(start);
            return phone;
        }

        // The screen once it shows text: the page's tips open a moment after what shows them.
        static string Shown(PhoneHandle phone, string text) => phone.WaitFor(2, text);

        // The end of the exercise, its tip seen, then "Next exercise" (the workout opens its next
        // exercise).
        static string NextExercise(PhoneHandle phone)
        {
            // Polls up to 20 times, 100 ms apart, and answers every Got it tip it sees. Once more
            // than four polls have passed with no tip showing, it stops early, so a tip that shows
            // late is still cleared before Next exercise is tapped.
            for (int i = 0; i < 20; i++)
            {
                var screen = phone.Screen();
                if (screen.Contains("(Got it)"))
                    phone.Answer("Got it");
                else if (i > 3)
                    break;
                Thread.Sleep(100);
            }
            return phone.Tap("Next exercise");
        }

        // Squat, new to the user, set up at 60 kg: 2 warm-ups and 3 work sets of 8 x 60 kg.
        static string SquatSetUp(PhoneHandle phone)
        {
            // The answer 60 becomes the work weight. The first warm-up then comes out at 30 kg, as
            // the first test's SET 1/5 row shows.
            Assert.Contains("How much can you Squat very easily 6 times?", phone.Tap("Squat"));
            return phone.Answer("60");
        }

        // The exercise's sets saved until all are done (no reps in reserve given): the screen that
        // offers to finish it.
        static string AllSetsDone(PhoneHandle phone)
        {
            var screen = phone.Tap("Save set");
            // Each pass answers Skip if the reps-in-reserve question showed, hides the rest timer,
            // then saves the next set. The loop ends once the screen offers Finish exercise.
            for (; !screen.Contains("(Finish exercise)"); screen = phone.Tap("Save set"))
            {
                if (screen.Contains("How many more reps could you have done?"))
                    phone.Answer("Skip");
                phone.Tap("Hide");
            }
            return screen;
        }

        // All sets done, then the exercise finished: the end of the exercise once it shows today's
        // result.
        static string AllSetsDoneAndFinished(PhoneHandle phone)
        {
            Assert.Contains("All sets done—finish exercise?", AllSetsDone(phone));
            phone.Answer("Finish exercise");
            // The result shows only after the finish, so this waits for it.
            return Shown(phone, "Today's max estimate:");
        }

        [Fact]
        public void Todays_workout_shows_its_exercises_and_an_exercise_is_set_up_logged_and_finished()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                // Today's list comes with a tip, and its last row shows Crunch as 4 of 4.
                var screen = Shown(phone, "These are today's exercises.");
                Assert.Contains("[Gym] Full-Body A", screen);
                Assert.Contains("-- 4 of 4 | Crunch", screen);
                phone.Answer("Got it");
                Assert.Contains("Squat setup", phone.Tap("Squat"));
                // A weight written as a word sets nothing up, so no set rows appear, and the next
                // tap on Squat asks again.
                Assert.DoesNotContain("row:", phone.Answer("sixty"));
                phone.Tap("Squat");
                screen = phone.Answer("60");
                // 60 kg gives 2 warm-ups and 3 work sets of 8 x 60, five sets in all.
                Assert.Contains("2 warm-ups, 3 work sets—let's warm up: | SET 1/5 | (Save set)", screen);
                Assert.Contains("SET 3/5 | 8 reps x 60.00 kg", screen);
                Shown(phone, "Save your sets");
                phone.Answer("Got it");
                // 7 typed into reps replaces the planned reps, as the done row shows at 30 kg.
                phone.Type("reps:", "7");
                phone.Tap("Save set");
                phone.Tap("Hide");
                Assert.Contains("SET 1/5 | 7 reps x 30.00 kg (done)", phone.Screen());
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Save set");
                // The third save, the first work set, asks how many more reps; Skip leaves it
                // unanswered.
                phone.Answer("Skip");
                phone.Tap("Hide");
                phone.Tap("Save set");
                phone.Tap("Hide");
                // The fifth save ends the sets and offers to finish.
                Assert.Contains("All sets done—finish exercise?", phone.Tap("Save set"));
                Assert.Contains("== Squat ==", phone.Answer("Finish exercise"));
                Assert.Contains("Bench Press setup", NextExercise(phone));
                phone.Back();
                // Reopening Squat lists 9 sets done: the setup's 4 plus the 5 logged.
                Assert.Contains("SET 9/9 | 8 reps x 60.00 kg (done)", phone.Tap("Squat"));
            }
        }

        [Fact]
        public void Todays_workout_put_off_with_remind_me_still_opens_the_next_exercise_after_one_is_finished()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                Shown(phone, "These are today's exercises.");
                // Remind me closes the list's tip instead of Got it, and the next exercise must
                // still open after one is finished.
                phone.Answer("Remind me");
                SquatSetUp(phone);
                Shown(phone, "Save your sets");
                phone.Answer("Got it");
                AllSetsDoneAndFinished(phone);
                Assert.Contains("Bench Press setup", NextExercise(phone));
            }
        }

        [Fact]
        public void A_bodyweight_exercise_asks_the_body_weight_and_then_the_reps()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                Assert.Contains("What's your body weight?", phone.Tap("Crunch"));
                // 72.5 is the body weight that the server is checked for below.
                Assert.Contains("Crunch: how many can you do easily?", phone.Answer("72.5"));
                phone.Answer("20");
                // The last-time line gives the reps against body weight, with no kg.
                Shown(phone, "Last time: 20 x body");
                Assert.Equal(72.5m, world.ServerUser("ana@example.com").BodyWeight.Kg);
            }
        }

        [Fact]
        public void An_exercise_is_swapped_and_restored_exercises_are_added_and_one_is_skipped()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                // Tapping the already set-up Squat again shows no set rows.
                Assert.DoesNotContain("row:", phone.Tap("Squat"));
                phone.Tap("8");
                Assert.Contains("== Choose your exercise ==", phone.Tap("Swap"));
                // The swapped exercise keeps position 2 of 4, and Restore puts Bench Press back
                // there.
                Assert.Contains("-- 2 of 4 | Dumbbell Bench Press", phone.Tap("Dumbbell Bench Press"));
                phone.Tap("8");
                Assert.Contains("-- 2 of 4 | Bench Press", phone.Tap("Restore"));
                // Edit workout shows a tip first; Got it opens the exercise chooser.
                Assert.Contains("Add or remove exercises and reorder on the fly.", phone.Tap("Edit workout"));
                Assert.Contains("== Choose exercises ==", phone.Answer("Got it"));
                phone.Type("Search exercises", "plank");
                phone.Tap("row: Plank");
                Assert.Contains("row: Plank", phone.Tap("Next"));
                // Saving appends Plank as a fifth exercise, so the count goes from 4 to 5.
                Assert.Contains("-- 5 of 5 | Plank", phone.Tap("Save workout"));
            }
        }

        [Fact]
        public void Deload_and_challenge_from_the_row_menu_build_the_sets_again()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                phone.Tap("Edit");
                Assert.Contains("Deload?", phone.Tap("Deload"));
                var screen = phone.Answer("Deload");
                // Deload keeps the 2 warm-ups but cuts to 1 work set at 55 kg instead of 60, so
                // the last set is 3 of 3.
                Assert.Contains("Attention: today is a deload. | 2 warm-ups, 1 work sets", screen);
                Assert.Contains("SET 3/3 | 8 reps x 55.00 kg", screen);
                phone.Tap("Challenge");
                // Challenge rebuilds from the setup: 3 work sets again, at 9 reps instead of 8 and
                // still at 60 kg.
                screen = phone.Answer("Challenge");
                Assert.Contains("Today is a challenge | 2 warm-ups, 3 work sets", screen);
                Assert.Contains("SET 5/5 | 9 reps x 60.00 kg", screen);
            }
        }

        [Fact]
        public void After_a_set_the_rest_timer_counts_down_and_the_plate_calculator_loads_the_weight()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                var screen = phone.Tap("Save set");
                Assert.Contains("== Rest timer ==", screen);
                // The next set's 47.50 kg less the 20 kg bar leaves 27.5, which is 13.75 per side,
                // made of 10 + 2.5 + 1.25.
                Assert.Contains("4 x 47.50 kg", screen);
                Assert.Contains("Bar 20 kg, each side: 1 x 10, 1 x 2.5, 1 x 1.25", screen);
                // After 1.5 s the count must no longer show 40.
                Thread.Sleep(1500);
                Assert.DoesNotContain("\n40", phone.Screen().Replace("\r", ""));
                phone.Tap("Hide");
                phone.Tap("Save set");
                phone.Tap("Hide");
                // 62.5 kg typed into the third set leaves 42.5 over the bar, which is 21.25 per
                // side, or 20 + 1.25.
                phone.Type("kg:", "62.5");
                screen = phone.Tap("plate.png");
                Assert.Contains("62.5 kg", screen);
                Assert.Contains("Bar 20 kg, each side: 1 x 20, 1 x 1.25", screen);
                // Close returns to the third set, still unsaved.
                Assert.Contains("SET 3/5 | (Save set)", phone.Tap("Close"));
            }
        }

        [Fact]
        public void Finishing_the_workout_saves_it_moves_the_program_on_and_sends_home_the_summary()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                // The logged sets differ from the plan: 7 reps on the first, 62.5 kg with 2 reps
                // left on the third, then the rest as planned.
                phone.Type("reps:", "7");
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Type("kg:", "62.5");
                phone.Tap("Save set");
                phone.Answer("2");
                phone.Tap("Hide");
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Save set");
                phone.Answer("Finish exercise");
                Assert.Contains("Bench Press setup", NextExercise(phone));
                // Back from the bench setup to the workout page, where the finish button sits.
                phone.Back();
                Assert.Contains("Finish and save [Gym] Full-Body A?", phone.Tap("Finish and save workout"));
                var home = phone.Answer("Finish and save");
                // Reads the screen up to 20 times with no pause until the next-workout line shows,
                // because it arrives after the Nice work heading.
                for (int i = 0; i < 20 && !home.Contains("Your next workout is [Gym] Full-Body B."); i++)
                    home = phone.Screen();
                Assert.Contains("== Nice work! ==", home);
                Assert.Contains("Your next workout is [Gym] Full-Body B.", home);
                // Checks inside the app that the workout was saved and the program moved on.
                phone.RunInApp(nameof(InApp.TheWorkoutIsSavedAndTheProgramMovedOn));
            }
        }

        [Fact]
        public void The_demo_workout_shows_the_same_list()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world, nameof(InApp.StartTheDemoWorkout));
                var screen = phone.Screen();
                Assert.Contains("== CyravioDemoWorkoutExercisePage ==", screen);
                Assert.Contains("-- 1 of 4 | Squat", screen);
                Assert.Contains("-- 4 of 4 | Crunch", screen);
                // A tap on an exercise starts the demo (DemoTests).
                Assert.Contains("== DemoWorkoutPage ==", phone.Tap("Squat"));
            }
        }

        [Fact]
        public void An_exercise_trained_on_its_own_is_set_up_logged_and_saved()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world, nameof(InApp.OpenTheExerciseLibraryWithTheseSettings));
                phone.Tap("Chest");
                Assert.Contains("== CyravioSingleExercisePage ==", phone.Tap("Bench Press"));
                Assert.Contains("Bench Press setup", phone.Tap("Bench Press"));
                // Set up at 50, the third set, the first work set, is 8 x 50.
                Assert.Contains("SET 3/5 | 8 reps x 50.00 kg", phone.Answer("50"));
                phone.Tap("Save set");
                phone.Tap("Hide");
                Assert.Contains("Finish and save workout?", phone.Tap("Finish and save workout"));
                Assert.Contains("== Bench Press ==", phone.Answer("Finish and save"));
                // After a single-exercise save, NextExercise leads back to the exercise list
                // rather than to another exercise.
                Assert.Contains("== Exercises ==", NextExercise(phone));
                phone.RunInApp(nameof(InApp.BenchPressIsOnTheServer));
            }
        }

        [Fact]
        public void The_end_of_an_exercise_shows_progress_against_its_last_session_and_a_new_exercise_todays_result_alone()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.SquatTrainedBefore));
                phone.RunInApp(nameof(InApp.TipsAlreadySeen));
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                phone.Tap("Squat");
                // The \r is removed so that the two-line assertion below matches with \n alone.
                var screen = AllSetsDoneAndFinished(phone).Replace("\r", "");
                Assert.Contains("Your strength has gone up and you have set a new record!", screen);
                Assert.Contains("Previous max estimate: 76.00 kg\nProgress:", screen);
                Assert.Contains("Bench Press setup", NextExercise(phone));
                phone.Answer("50");
                screen = AllSetsDoneAndFinished(phone);
                Assert.Contains("== Bench Press ==", screen);
                // A first session has nothing to compare against, so neither the previous estimate
                // nor progress shows.
                Assert.DoesNotContain("Previous max estimate", screen);
                Assert.DoesNotContain("Progress", screen);
            }
        }

        [Fact]
        public void An_exercise_finished_on_its_own_page_is_saved_and_ends_with_todays_result()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world, nameof(InApp.OpenTheExerciseLibraryWithTheseSettings));
                phone.Tap("Chest");
                phone.Tap("Bench Press");
                phone.Tap("Bench Press");
                phone.Answer("50");
                Assert.Contains("== Bench Press ==", AllSetsDoneAndFinished(phone));
                phone.RunInApp(nameof(InApp.BenchPressIsOnTheServer));
            }
        }

        [Fact]
        public void A_one_sided_exercise_on_its_own_page_on_a_new_phone_finishes_side_1_then_side_2_and_is_saved_once()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world, nameof(InApp.OpenTheExerciseLibraryWithTheseSettings));
                phone.Tap("Legs");
                phone.Tap("Dumbbell Lunge");
                phone.Tap("Dumbbell Lunge");
                phone.Answer("20");
                // On this one-sided exercise, the last save of side 1 offers Finish exercise
                // without the All sets done question.
                Assert.DoesNotContain("All sets done", AllSetsDone(phone));
                phone.Tap("Finish exercise");
                // Finishing side 1 and hiding the timer starts side 2 at set 1 of 5.
                Assert.Contains("SET 1/5 | (Save set)", phone.Tap("Hide"));
                AllSetsDoneAndFinished(phone);
                // The setup's 4 sets and the 5 done, each once.
                Assert.Equal(9, world.ServerUser("ana@example.com").Sets.Count(s => s.ExerciseId == 222));
            }
        }

        [Fact]
        public void An_exercise_finished_on_its_own_page_then_gone_back_to_and_saved_with_the_workout_sends_its_sets_once()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world, nameof(InApp.OpenTheExerciseLibraryWithTheseSettings));
                phone.RunInApp(nameof(InApp.ExerciseTipsSeen));
                phone.Tap("Chest");
                phone.Tap("Dumbbell Bench Press");
                phone.Tap("Dumbbell Bench Press");
                phone.Answer("20");
                AllSetsDoneAndFinished(phone);
                // The exercise is already finished on its own page; going back and saving the
                // whole workout must not send its sets again.
                phone.Back();
                phone.Tap("Finish and save workout");
                phone.Answer("Finish and save");
                // The setup's 4 sets and the 5 done, each once.
                Assert.Equal(9, world.ServerUser("ana@example.com").Sets.Count(s => s.ExerciseId == 202));
            }
        }

        [Fact]
        public void A_set_saved_within_the_last_sets_rest_starts_its_own_rest_in_full()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                phone.Tap("Save set");
                // The first save's rest shows 38 within the wait of 3.
                phone.WaitFor(3, "Rest\n38");
                phone.Tap("Hide");
                // Its own rest of 40 s, not the last set's, which was 38 s or less.
                phone.Tap("Save set");
                phone.WaitFor(3, "Rest\n39");
            }
        }

        [Fact]
        public void No_reps_left_on_the_first_work_set_lightens_the_sets_after_it()
        {
            using (var world = new World())
            {
                var phone = OnTodaysWorkout(world);
                SquatSetUp(phone);
                // Saves the two warm-ups.
                foreach (var _ in new[] { 1, 2 })
                {
                    phone.Tap("Save set");
                    phone.Tap("Hide");
                }
                Assert.Contains("How many more reps could you have done?", phone.Tap("Save set"));
                // 0 reps left on the first work set drops the later sets from 60 to 55 kg.
                var screen = phone.Answer("0");
                Assert.Contains("8 x 55.00 kg", screen);
                screen = phone.Tap("Hide");
                Assert.Contains("Ok, that was hard. Now let's try: | SET 4/5 | (Save set)", screen);
                Assert.Contains("SET 5/5 | 8 reps x 55.00 kg", screen);
            }
        }

        [Fact]
        public void A_long_break_offers_a_light_session_and_a_shorter_one_an_extra_set()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.BenchPressTwelveAndBarbellRowSixDaysAgo));
                phone.RunInApp(nameof(InApp.TipsAlreadySeen));
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                // The six-day gap offers an extra set, and +1 set makes 6 sets at 9 x 100 kg.
                Assert.Contains("The last time you trained Back was 6 days ago", phone.Tap("Barbell Row"));
                Assert.Contains("SET 6/6 | 9 reps x 100.00 kg", phone.Answer("+1 set"));
                Assert.Contains("The last time you trained chest was 12 days ago", phone.Tap("Bench Press"));
                // For the twelve-day gap, Cancel keeps the planned 9 x 100.
                Assert.Contains("SET 3/5 | 9 reps x 100.00 kg", phone.Answer("Cancel"));
                // Asked again on a new start of the workout, a light session is lighter.
                phone.Back();
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                phone.Tap("Bench Press");
                // A light session drops the work sets to 8 x 87.50.
                var screen = phone.Answer("Light session");
                Assert.Contains("This a light session", screen);
                Assert.Contains("SET 3/5 | 8 reps x 87.50 kg", screen);
            }
        }
    }
}
