using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SolmeVel.Tests
{
    // The exercises: the library, one exercise trained on its own (its chart, its sets, its end),
    // custom exercises, an exercise's settings and its video, from the slide menu of the home page.
    public class ExercisesTests
    {
        /// <summary>
        /// The address that world.ServerUser is queried with, so the account that StartSignedIn
        /// signs in must be this one for the server checks to find its data.
        /// </summary>
        const string Email = "ana@example.com";

        // The screen once it shows text (dialogs and popups open a moment after what opens them).
        static string Shown(PhoneHandle phone, string text) => phone.WaitFor(3, text);

        // The app's exercises by body part, from the choice of exercises, the tips seen.
        static PhoneHandle OnTheAppsExercises(World world, params string[] before)
        {
            var phone = world.StartSignedIn();
            // The caller's steps run first and the two fixed steps last, so any history a caller
            // logs is already on the server when OnboardedAndChecked runs the home page's trial
            // check; Append leaves the caller's array as it was.
            foreach (var step in before.Append(nameof(InApp.ExerciseTipsSeen)).Append(nameof(InApp.OnboardedAndChecked)))
                phone.RunInApp(step);
            phone.Tap("Buy");
            phone.Tap("Choose exercises");
            // Tapping SolmeVel picks the app's own list rather than Custom, and this assertion is
            // the only check that the helper reached the choice of exercises.
            Assert.Contains("== Choose your exercise ==", phone.Tap("SolmeVel"));
            return phone;
        }

        /// <summary>
        /// Same start as OnTheAppsExercises but with no caller steps, and the menu's Exercises
        /// entry leads to the library, where exercises are browsed and own ones are made.
        /// </summary>
        static PhoneHandle InTheLibrary(World world)
        {
            var phone = world.StartSignedIn();
            phone.RunInApp(nameof(InApp.ExerciseTipsSeen));
            phone.RunInApp(nameof(InApp.OnboardedAndChecked));
            phone.Tap("Buy");
            phone.Tap("Exercises");
            return phone;
        }

        // Own exercises for the legs made in the library, then the choice of exercises' "Custom".
        static PhoneHandle OnCustomWithOwnLegExercises(World world, params string[] names)
        {
            var phone = InTheLibrary(world);
            foreach (var name in names)
            {
                // The answers follow the creation prompts in their order: name, bodyweight or not,
                // difficulty, body part, sides and then reps or seconds, the same sequence the
                // creation case below checks prompt by prompt.
                phone.Tap("PlusBlack.png");
                phone.Answer(name);
                phone.Answer("No");
                phone.Tap("Medium");
                phone.Answer("Legs");
                phone.Answer("Both sides together");
                phone.Answer("Reps");
                // Creating an exercise opens its page, so Back returns to the library before the
                // next one is made.
                phone.Back();
            }
            // Leaves the library for the home page, so that the menu can open the choice of
            // exercises.
            phone.Back();
            phone.Tap("Buy");
            phone.Tap("Choose exercises");
            phone.Tap("Custom");
            return phone;
        }

        // Squat's settings, opened from its menu in today's workout, Squat trained before.
        static PhoneHandle OnSquatsSettings(World world)
        {
            var phone = world.StartSignedIn();
            phone.RunInApp(nameof(InApp.SquatTrainedBefore));
            phone.RunInApp(nameof(InApp.TipsAlreadySeen));
            phone.RunInApp(nameof(InApp.StartTodaysWorkout));
            // Numbers tap the control tagged with that bracketed number in the screen text; here
            // it is Squat's menu in today's workout, and More then opens its settings.
            phone.Tap("6");
            phone.Tap("More");
            return phone;
        }

        [Fact]
        public void The_library_lists_exercises_by_body_part_finds_them_by_name_and_opens_one()
        {
            using (var world = new World())
            {
                var phone = InTheLibrary(world);
                // Body parts start collapsed: their headers show, but no exercise row appears
                // until one is tapped.
                var screen = phone.Screen();
                Assert.Contains("== Exercises ==", screen);
                Assert.Contains("-- Abs", screen);
                Assert.Contains("-- Shoulders", screen);
                Assert.DoesNotContain("row:", screen);
                screen = phone.Tap("Chest");
                Assert.Contains("row: Push-Up", screen);
                Assert.DoesNotContain("row: Squat", screen);
                // The search matches regardless of case and anywhere in the name, so PRESS finds
                // all four presses but not Push-Up; the trailing " |" keeps a longer name that
                // starts the same way from counting.
                screen = phone.Type("Search exercises", "PRESS");
                foreach (var exercise in new[] { "Bench Press", "Dumbbell Bench Press", "Overhead Press", "Dumbbell Shoulder Press" })
                    Assert.Contains("row: " + exercise + " |", screen);
                Assert.DoesNotContain("row: Push-Up", screen);
                // A search with no match lists no rows; Cancel clears the search, and rows from
                // outside Chest, Squat among them, are listed again.
                screen = phone.Type("Search exercises", "deadlift");
                Assert.DoesNotContain("row:", screen);
                Assert.Contains("row: Squat", phone.Tap("Cancel"));
                screen = phone.Tap("Bench Press");
                Assert.Contains("== CyravioSingleExercisePage ==", screen);
                Assert.Contains("-- Bench Press", screen);
            }
        }

        [Fact]
        public void After_a_plain_sign_in_an_exercise_shows_its_chart_with_the_accounts_gender_and_begins()
        {
            using (var world = new World())
            {
                // Registered with a gender and signed in the plain way instead of through
                // StartSignedIn; with no history the chart has no points, yet the warm-ups are
                // still planned.
                world.Register(Email, "secret1", gender: "Woman");
                var phone = World.SignIn(world.StartPhone());
                phone.RunInApp(nameof(InApp.ExerciseTipsSeen));
                phone.RunInApp(nameof(InApp.OnboardedAndChecked));
                phone.Tap("Buy");
                phone.Tap("Choose exercises");
                phone.Tap("SolmeVel");
                phone.Tap("Chest");
                var screen = phone.Tap("Bench Press");
                Assert.Contains("== Bench Press ==\nchart: \nDo this today to get fit and strong faster:\nWarm-up sets:", screen);
                Assert.Contains("5 sets left", phone.Tap("Begin exercise"));
            }
        }

        [Fact]
        public void Out_of_the_trial_an_exercise_opens_the_subscription_page()
        {
            using (var world = new World())
            {
                // OutOfTheTrial runs before the trial check, so the check sees the account as out
                // of its trial.
                var phone = OnTheAppsExercises(world, nameof(InApp.OutOfTheTrial));
                phone.Tap("Chest");
                Assert.Contains("== SubscriptionPage ==", phone.Tap("Bench Press"));
            }
        }

        [Fact]
        public void An_exercise_on_its_own_shows_its_history_logs_its_sets_and_ends_with_a_record()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world, nameof(InApp.BenchPressTrainedTwiceBefore));
                phone.Tap("Chest");
                var screen = phone.Tap("Bench Press");
                // The two seeded sessions of 8 reps give these points: 40 x (1 + 8/30) = 50.67 and
                // 42.5 x (1 + 8/30) = 53.83, values that fit the Epley estimate LoggedSet also
                // uses.
                Assert.Contains("chart: MAX STRENGTH ESTIMATE (LAST 3 WORKOUTS) [50.67, 53.83]", screen);
                // Removing carriage returns lets the multi-line expectation hold whichever line
                // endings the screen text uses.
                Assert.Contains("Warm-up sets:\n7 reps at 22.50 kg (00:40 rest)\n4 reps at 35.00 kg (00:55 rest)\nWork sets:\n9 reps at 42.50 kg (01:00 rest)", screen.Replace("\r", ""));
                // Five sets are planned, two warm-ups and then three work sets, and the prompt
                // starts with the first warm-up.
                Assert.Contains("5 sets left—lift 22.50 kg 7 times", phone.Tap("Begin exercise"));
                Assert.Contains("== Rest timer ==", phone.Tap("Save set"));
                phone.Tap("Hide");
                phone.Tap("Save set");
                Assert.Contains("3 sets left—lift 42.50 kg 9 times", phone.Tap("Hide"));
                // Types 50 into the weight field tagged [8], so the first work set is logged as 9
                // x 50 kg; unlike the warm-ups, this work set then asks how hard it was.
                phone.Type("8", "50");
                phone.Tap("Save set");
                Shown(phone, "Now please tell me how hard that was.");
                phone.Answer("I could have done 1-2 more reps");
                Assert.Contains("2 sets left—lift 50.00 kg 3 times", phone.Tap("Hide"));
                Assert.Contains("Finish exercise?", phone.Tap("Finish exercise"));
                // Cancel closes the confirmation without finishing, so no dialog stays on screen.
                Assert.DoesNotContain("dialog", phone.Answer("Cancel"));
                phone.Tap("Finish exercise");
                phone.Answer("Finish and save");
                screen = Shown(phone, "Progress:");
                // The new point is 50 x (1 + 9/30) = 65, above the previous 53.83, which is what
                // makes this a record.
                Assert.Contains("chart: MAX STRENGTH ESTIMATE (LAST 3 WORKOUTS) [50.67, 53.83, 65]", screen);
                Assert.Contains("Your strength has gone up and you have set a new record!", screen);
                Assert.Contains("Today's max estimate: 65.00 kg\nPrevious max estimate: 53.83 kg", screen.Replace("\r", ""));
                Assert.Contains("I just smashed a new record! Bench Press is now 65.00 kg. I train using SolmeVel.", phone.Tap("Share record"));
                Assert.Contains("== Choose your exercise ==", phone.Tap("Next exercise"));
                // Only sets logged within the last hour count as today's, since the seeded ones
                // are days old.
                var today = world.ServerUser(Email).Sets.Where(s => s.ExerciseId == 201 && s.LogDate > DateTime.UtcNow.AddHours(-1)).ToList();
                // Three sets reach the server out of the five planned, because the exercise was
                // finished with two left; only the work set carries reps in reserve, where the 1-2
                // answer is stored as 1.
                Assert.Equal(new[] { 7, 4, 9 }, today.Select(s => s.Reps));
                Assert.Equal(new int?[] { null, null, 1 }, today.Select(s => s.RIR));
                Assert.Equal(50m, today.Last().Kg);
            }
        }

        [Fact]
        public void Back_from_the_end_and_finished_again_the_sets_are_sent_once()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world);
                phone.Tap("Chest");
                phone.Tap("Dumbbell Bench Press");
                phone.Tap("Begin exercise");
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Finish exercise");
                phone.Answer("Finish and save");
                // Waiting for the summary makes sure the first finish has completed before Back is
                // pressed.
                Shown(phone, "Today's max estimate: 6.50 kg");
                // Back on the exercise no logged set row is listed, and finishing a second time
                // must not send the same set again.
                Assert.DoesNotContain("row: Set 1", phone.Back());
                phone.Tap("Finish exercise");
                phone.Answer("Finish and save");
                Shown(phone, "Today's max estimate: 6.50 kg");
                Assert.Single(world.ServerUser(Email).Sets, s => s.ExerciseId == 202);
            }
        }

        [Fact]
        public void A_timed_exercise_counts_down_its_seconds_when_the_rest_is_over()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world);
                phone.Tap("Abs");
                // Plank is time-based, so its plan gives seconds instead of reps.
                Assert.Contains("8 secs at 1.00 kg", phone.Tap("Plank"));
                var screen = phone.Tap("Begin exercise");
                Assert.Contains("Secs:", screen);
                Assert.Contains("3 sets left—lift 1.00 kg 8 secs", screen);
                phone.Tap("Save set");
                // For this set the effort question comes before the rest timer.
                phone.Answer("That was very, very hard");
                Assert.Contains("Rest\n60", Shown(phone, "== Rest timer ==").Replace("\r", ""));
                // TheRestIsOver sets the timer to one second, so the rest ends at the next tick
                // instead of after 60 seconds.
                phone.RunInApp(nameof(InApp.TheRestIsOver));
                screen = Shown(phone, "Work").Replace("\r", "");
                // The work countdown has begun; depending on when the screen is read it shows 2 or
                // 1, hence the pattern.
                Assert.Matches("Work\n[12]\n", screen);
            }
        }

        [Fact]
        public void A_custom_exercise_is_created_renamed_and_deleted()
        {
            using (var world = new World())
            {
                var phone = InTheLibrary(world);
                Assert.Contains("New exercise", phone.Tap("PlusBlack.png"));
                // An empty name closes the dialog without creating an exercise.
                Assert.DoesNotContain("dialog", phone.Answer(""));
                phone.Tap("PlusBlack.png");
                Assert.Contains("Is this a bodyweight exercise?", phone.Answer("hip thrust"));
                Assert.Contains("How hard should the exercise be?", phone.Answer("No"));
                Assert.Contains("Body part", phone.Tap("Medium"));
                Assert.Contains("Left/right side separately?", phone.Answer("Legs"));
                Assert.Contains("progress in reps or seconds?", phone.Answer("Both sides together"));
                var screen = phone.Answer("Reps");
                Assert.Contains("== CyravioSingleExercisePage ==", screen);
                Assert.Contains("-- Hip thrust", screen);
                var created = world.ServerUser(Email).Exercises.Values.Single();
                // The name is stored capitalised, Legs is stored as body part id 8, and the
                // answers give not bodyweight, medium difficulty and not one-sided.
                Assert.Equal(("Hip thrust", 8L, false, true, false), (created.Label, created.BodyPartId.Value, created.IsBodyweight, created.IsMedium, created.IsUnilateral));

                phone.Back();
                Assert.Contains("row: Hip thrust", phone.Tap("Legs"));
                // [13] is the new exercise's row menu in the Legs list.
                phone.Tap("13");
                Assert.Contains("Rename exercise \"Hip thrust\"", phone.Tap("Rename"));
                phone.Answer("hip bridge");
                Assert.Contains("row: Hip bridge", phone.Tap("Legs"));
                // created is the object taken from the server's dictionary, so this passes only if
                // the rename updates that entry in place.
                Assert.Equal("Hip bridge", created.Label);

                phone.Tap("13");
                Assert.Contains("== Hip bridge ==", phone.Tap("More"));
                Assert.Contains("Permanently delete \"Hip bridge\"?", phone.Tap("Delete exercise"));
                // Cancel keeps the settings page open and the exercise is kept.
                Assert.Contains("== Hip bridge ==", phone.Answer("Cancel"));
                phone.Tap("Delete exercise");
                screen = phone.Answer("Delete");
                Assert.Contains("== Exercises ==", screen);
                Assert.DoesNotContain("Hip bridge", phone.Tap("Legs"));
                // Deleting removes the exercise from the server as well as from the list.
                Assert.Empty(world.ServerUser(Email).Exercises);
            }
        }

        [Fact]
        public void Own_exercises_made_in_the_library_are_listed_under_custom_and_a_tap_trains_one()
        {
            using (var world = new World())
            {
                var phone = OnCustomWithOwnLegExercises(world, "Hip thrust", "Nordic curl");
                var screen = phone.Tap("Legs");
                Assert.Contains("row: Hip thrust", screen);
                Assert.Contains("row: Nordic curl", screen);
                Assert.DoesNotContain("row: Squat", screen);
                screen = phone.Tap("Nordic curl");
                Assert.Contains("== Nordic curl ==", screen);
                Assert.Contains("(Begin exercise)", screen);
            }
        }

        [Fact]
        public void An_own_exercise_deleted_through_its_settings_leaves_custom()
        {
            using (var world = new World())
            {
                var phone = OnCustomWithOwnLegExercises(world, "Hip thrust", "Nordic curl");
                phone.Tap("Legs");
                // [4] is the menu of the first row, which the later check shows to be Hip thrust.
                phone.Tap("4");
                phone.Tap("More");
                phone.Tap("Delete exercise");
                phone.Answer("Delete");
                var screen = phone.Tap("Legs");
                Assert.Contains("row: Nordic curl", screen);
                Assert.DoesNotContain("Hip thrust", screen);
            }
        }

        [Fact]
        public void An_exercises_settings_are_saved_on_the_server_and_read_back_and_its_history_reset()
        {
            using (var world = new World())
            {
                var phone = OnSquatsSettings(world);
                Assert.Contains("== Squat ==", phone.Screen());
                phone.Type("Enter note", "Keep the bar low");
                phone.Tap("2");
                // The custom reps minimum cannot be lowered below 5; the warning must be dismissed
                // before the other changes are made.
                Assert.Contains("For your safety, the minimum is 5 reps.", phone.Tap("3"));
                phone.Answer("OK");
                phone.Tap("4");
                phone.Tap("4");
                phone.Tap("5");
                phone.Tap("Save custom reps");
                phone.Tap("8");
                phone.Tap("Normal");
                phone.Tap("12");
                Assert.Contains("[: 2]", phone.Type("13", "2.5"));
                phone.Tap("Save warm-ups");
                phone.Type("15", "4");
                phone.Tap("Save work sets");
                phone.Tap("17");
                phone.Type("18", "40");
                phone.Type("19", "2.5");
                phone.Type("20", "30");
                // A minimum of 40 above a maximum of 30 is refused, and nothing is saved: Max on
                // the server stays null until a valid save.
                Assert.Contains("The min value should not be greater than the max value.", phone.Tap("Save increments"));
                phone.Answer("OK");
                Assert.Null(world.ServerUser(Email).ExerciseSettings[221].Max);
                phone.Type("20", "100");
                phone.Tap("Save increments");
                phone.Tap("Yes");

                var saved = world.ServerUser(Email).ExerciseSettings[221];
                // The server holds every change made above: note, reps range 7 to 11, normal sets,
                // two warm-ups, four work sets and back-off sets.
                Assert.Equal(("Keep the bar low", 7, 11, true, 2, 4, true), (saved.Notes, saved.RepsMinValue, saved.RepsMaxValue, saved.IsNormalSets, saved.WarmupsValue, saved.SetCount, saved.IsBackOffSet));
                Assert.Equal((2.5m, 40m, 100m), (saved.Increments.Kg, saved.Min.Kg, saved.Max.Kg));

                phone.Back();
                // Leaving the settings asks to reload the open exercise; after Cancel, reopening
                // the settings shows the values read back.
                Shown(phone, "Reload Squat?");
                phone.Answer("Cancel");
                phone.Tap("6");
                var screen = phone.Tap("More").Replace("\r", "");
                foreach (var shown in new[] { "[Enter note: Keep the bar low]", "Min\n[3] (-)\n7", "Max\n[5] (-)\n11", "Normal sets take more time", "[: 2]", "[Tap to set: 4]", "[Tap to set: 40.0]", "[Tap to set: 100.0]" })
                    Assert.Contains(shown, screen);

                Assert.Contains("Reset exercise", phone.Tap("Reset history"));
                phone.Answer("Reset");
                // Resetting the history removes every Squat set from the server, the seeded one
                // included.
                Assert.DoesNotContain(world.ServerUser(Email).Sets, s => s.ExerciseId == 221);
            }
        }

        [Fact]
        public void An_exercise_set_to_rest_pause_for_an_account_on_normal_sets_gets_rest_pause_sets()
        {
            using (var world = new World())
            {
                var phone = OnSquatsSettings(world);
                // [3] switches the set style; after Reload the plan keeps 9 reps on the third set
                // and drops the last one to 3 reps.
                phone.Tap("3");
                phone.Tap("Rest-pause");
                phone.Back();
                Shown(phone, "Reload Squat?");
                var screen = phone.Answer("Reload");
                Assert.Contains("SET 3/5 | 9 reps x 60.00 kg", screen);
                Assert.Contains("SET 5/5 | 3 reps x 60.00 kg", screen);
            }
        }

        [Fact]
        public void An_open_exercise_set_to_rest_pause_with_the_reload_cancelled_gets_rest_pause_sets_when_opened_again()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.SquatTrainedBefore));
                phone.RunInApp(nameof(InApp.TipsAlreadySeen));
                phone.RunInApp(nameof(InApp.StartTodaysWorkout));
                phone.Tap("1 of 4 | Squat");
                // Waits for the normal-set plan first, so that the later check proves the setting
                // changed it.
                phone.WaitFor(10, "SET 5/5 | 9 reps x 60.00 kg");
                phone.Tap("6");
                phone.Tap("More");
                phone.Tap("3");
                phone.Tap("Rest-pause");
                phone.Back();
                Shown(phone, "Reload Squat?");
                phone.Answer("Cancel");
                // The first tap closes the open exercise and the second opens it again, and the
                // sets are now rest-pause even though the reload was refused.
                phone.Tap("1 of 4 | Squat");
                phone.Tap("1 of 4 | Squat");
                phone.WaitFor(10, "SET 4/5 | 3 reps x 60.00 kg", "SET 5/5 | 3 reps x 60.00 kg");
                // Bench Press has no history, so its setup asks for a weight; its normal sets show
                // that the change applied to Squat only.
                phone.Tap("2 of 4 | Bench Press");
                Shown(phone, "Bench Press setup");
                phone.Answer("40");
                phone.WaitFor(10, "SET 5/5 | 8 reps x 40.00 kg");
            }
        }

        [Fact]
        public void A_custom_exercises_settings_change_its_body_part_sides_seconds_and_equipment()
        {
            using (var world = new World())
            {
                var phone = InTheLibrary(world);
                phone.Tap("PlusBlack.png");
                phone.Answer("Hip thrust");
                phone.Answer("No");
                phone.Tap("Hard");
                phone.Answer("Legs");
                phone.Answer("Both sides together");
                phone.Answer("Reps");
                phone.Back();
                phone.Tap("Legs");
                phone.Tap("13");
                var screen = phone.Tap("More");
                // The body part picker starts on the part chosen at creation.
                Assert.Contains("Body part\n[2] [picker: Legs] of:", screen.Replace("\r", ""));
                phone.Type("2", "Abs");
                phone.Type("3", "Plates");
                phone.Tap("5");
                phone.Tap("14");
                var own = world.ServerUser(Email).Exercises.Values.Single();
                // The server entry shows each change: body part id 7 for Abs, one-sided,
                // time-based and plate-loaded.
                Assert.Equal((7L, true, true, true), (own.BodyPartId.Value, own.IsUnilateral, own.IsTimeBased, own.IsPlate));
                phone.Back();
                screen = phone.Tap("Abs");
                Assert.Contains("row: Hip thrust", screen);
                Assert.DoesNotContain("row: Squat", screen);
            }
        }

        [Fact]
        public void An_exercises_video_page_shows_its_video()
        {
            using (var world = new World())
            {
                var phone = InTheLibrary(world);
                phone.Tap("Chest");
                // [6] opens Bench Press's row menu; an app exercise offers Video but no Rename,
                // and [8] is a row without a video.
                var screen = phone.Tap("6");
                Assert.Contains("(Video)", screen);
                Assert.DoesNotContain("(Rename)", screen);
                screen = phone.Tap("Video");
                Assert.Contains("== Video ==", screen);
                // The video page shows the exercise name above its video address.
                Assert.Contains("Bench Press\nhttps://videos.solmevel.example/bench-press", screen.Replace("\r", ""));
                phone.Back();
                screen = phone.Tap("8");
                Assert.DoesNotContain("(Video)", screen);
            }
        }

        [Fact]
        public void After_a_long_break_a_light_session_fetches_lighter_sets_even_where_the_chart_kept_todays()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world, nameof(InApp.BenchPressTwelveAndBarbellRowSixDaysAgo));
                phone.Tap("Chest");
                // The long-break prompt names the body part and the days since; Cancel keeps the
                // full-weight plan.
                Assert.Contains("The last time you trained chest was 12 days ago", phone.Tap("Bench Press"));
                Assert.Contains("9 reps at 100.00 kg", phone.Answer("Cancel"));
                phone.Back();
                Assert.Contains("12 days ago", phone.Tap("Bench Press"));
                var screen = phone.Answer("Light session");
                Assert.Contains("This a light session", screen);
                // A light session replaces the chart's plan with a lighter one, 8 reps at 87.50 kg
                // instead of 9 at 100.
                Assert.Contains("8 reps at 87.50 kg", screen);
            }
        }

        [Fact]
        public void Both_sides_of_a_one_sided_exercise_are_logged_and_saved()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world);
                phone.Tap("Legs");
                phone.Tap("Dumbbell Lunge");
                phone.Tap("Begin exercise");
                // A one-sided exercise is done side by side, and each side's sets are logged
                // separately.
                Shown(phone, "Do all sets for side 1 now");
                phone.Answer("OK");
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Finish side 1");
                Shown(phone, "Well done! Now do all sets for side 2");
                Assert.Contains("1 sets left—lift 5.00 kg 9 times", phone.Answer("OK"));
                phone.Tap("Save set");
                phone.Tap("Hide");
                phone.Tap("Finish exercise");
                phone.Answer("Finish and save");
                Shown(phone, "(Next exercise)");
                var sets = world.ServerUser(Email).Sets.Where(s => s.ExerciseId == 222).ToList();
                // One set per side reaches the server, both at the planned 9 x 5 kg.
                Assert.Equal(2, sets.Count);
                Assert.All(sets, s => Assert.Equal((9, 5m), (s.Reps, s.Kg)));
            }
        }

        [Fact]
        public void A_logged_set_is_edited_and_a_weight_below_1_text_that_is_no_number_or_a_cancel_leave_it_unchanged()
        {
            using (var world = new World())
            {
                var phone = OnTheAppsExercises(world);
                phone.Tap("Chest");
                phone.Tap("Bench Press");
                phone.Tap("Begin exercise");
                phone.Tap("Save set");
                phone.Tap("Hide");
                // The set row's " ... " button opens its Edit button.
                string Edit() => phone.Tap(Regex.Match(phone.Screen(), @"\[(\d+)\] \( \.\.\. \)").Groups[1].Value) + phone.Tap("Edit");
                // "0,5" is below 1 and "." is no number; in both cases the weight is dropped and
                // no reps prompt follows.
                foreach (var weight in new[] { "0,5", "." })
                {
                    Assert.Contains("Enter weight in kg", Edit());
                    Assert.DoesNotContain("Enter new reps", phone.Answer(weight));
                }
                Edit();
                // A comma is read as the decimal point, and an empty reps answer keeps the set's 9
                // reps.
                Assert.Contains("Enter new reps", phone.Answer("7,5"));
                Assert.Contains("row: Set 1: 9 x 7.5 kg", phone.Answer(""));
                Edit();
                phone.Answer("8");
                Assert.Contains("row: Set 1: 6 x 8 kg", phone.Answer("6"));
            }
        }

        [Fact]
        public void A_weaker_session_ends_with_the_strength_gone_down_and_lighter_weights_next_time()
        {
            using (var world = new World())
            {
                // The heavier history sets the previous estimate at 62.5 x (1 + 8/30) = 79.17, so
                // a last set at 40 kg cannot reach it.
                var phone = OnTheAppsExercises(world, nameof(InApp.BenchPressTrainedHeavierBefore));
                phone.Tap("Chest");
                phone.Tap("Bench Press");
                phone.Tap("Begin exercise");
                foreach (var _ in new[] { 1, 2 })
                {
                    phone.Tap("Save set");
                    phone.Tap("Hide");
                }
                phone.Type("8", "40");
                phone.Tap("Save set");
                phone.Answer("That was very, very hard");
                phone.Tap("Hide");
                phone.Tap("Finish exercise");
                phone.Answer("Finish and save");
                var screen = Shown(phone, "Your strength has gone down.");
                Assert.Contains("Attention Ana!", screen);
                Assert.Contains("I will lower your weights to help you recover the next time you do Bench Press", screen);
                // With no record reached, the summary offers no Share record button.
                Assert.DoesNotContain("(Share record)", screen);
            }
        }
    }
}
