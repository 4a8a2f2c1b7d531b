// Checks that run inside a phone's app (its own load context), on its main thread: each is
// called by name through PhoneHandle.RunInApp and throws when the app's rule does not hold.
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using Xamarin.Forms;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        /// <summary>
        /// Checks of the app's own services, run from inside the app: page navigation through
        /// PagesFactory, the local settings store across a restart, a dialog prompt, the REST
        /// client and the trial gate. CountingPage and its two subclasses let the navigation check
        /// tell by type which page is on top, and tell by counting OnBeforeShow whether a page was
        /// reused. Some checks come in ordered pairs that share state across RunInApp calls.
        /// AskForAName leaves its answer in promptAnswer for TheNameGivenIsAna, and the local store
        /// check expects its values back after the app restarts.
        /// </summary>
        class CountingPage : SolmeVelPage
        {
            /// <summary>
            /// Starts at 0 for each instance and goes up on every OnBeforeShow.
            /// </summary>
            public int Shows;
            public override void OnBeforeShow() => Shows++;
        }

        /// <summary>
        /// Two distinct types, so PushAsync&lt;T&gt; can tell them apart.
        /// </summary>
        class FirstPage : CountingPage { }
        class SecondPage : CountingPage { }

        /// <summary>
        /// Null when the prompt was cancelled, and otherwise the text entered.
        /// </summary>
        static string promptAnswer;

        /// <summary>
        /// Read afresh on each use, so counts reflect the stack after each awaited push or pop.
        /// </summary>
        static System.Collections.Generic.IReadOnlyList<Page> Stack => Application.Current.MainPage.Navigation.NavigationStack;

        // The page on top of the app's navigation stack.
        static Page Top => Stack.Last();

        /// <summary>
        /// The stack starts with the tab page alone, and pushing First and Second makes 3. Pushing
        /// FirstPage again brings back the same instance, drops SecondPage above it (count 2) and
        /// shows it a second time (Shows 2). Pop to root leaves only MainTabbedPage, and a pop at
        /// the root still leaves one page.
        /// </summary>
        public static async Task PagesFactoryPushesShowsAgainAndPops(Phone.Phone phone)
        {
            await PagesFactory.PushAsync<FirstPage>();
            var first = (FirstPage)Stack.Last();
            await PagesFactory.PushAsync<SecondPage>(false);
            Assert.Equal(3, Stack.Count);
            await PagesFactory.PushAsync<FirstPage>();
            Assert.Same(first, Stack.Last());
            Assert.Equal(2, first.Shows);
            Assert.Equal(2, Stack.Count);
            await PagesFactory.PopToRootAsync();
            Assert.IsType<MainTabbedPage>(Stack.Single());
            await PagesFactory.PopAsync();
            Assert.Single(Stack);
        }

        public static Task LocalDBKeepsSettingsAndRecommendations(Phone.Phone phone)
        {
            var db = LocalDBManager.Instance;
            // Needs a fresh store, with the key unset at the start.
            Assert.Null(db.GetDBSetting("reprange"));
            db.SetDBSetting("reprange", "BuildMuscle");
            db.SetDBSetting("reprange", "FatBurning");
            db.SetDBReco("NbRepsGeneratedTime12Normal", DateTime.Now.AddDays(1).ToString());
            // ResetReco leaves settings alone: the second write of reprange survives, while a reco
            // time reads as earlier than now afterwards.
            db.ResetReco();
            Assert.Equal("FatBurning", db.GetDBSetting("reprange").Value);
            Assert.True(Convert.ToDateTime(db.GetDBReco("NbRepsGeneratedTime12RestPause").Value) < DateTime.Now);
            // Text with a quote, semicolons and comment marks must be stored verbatim, and the
            // next check reads it back after a restart.
            db.SetDBReco("NbRepsGeneratedTime12Normal", "x'); DROP TABLE DBSettingModel; --");
            return Task.CompletedTask;
        }

        public static Task LocalDBStillHoldsThemAfterARestart(Phone.Phone phone)
        {
            Assert.Equal("FatBurning", LocalDBManager.Instance.GetDBSetting("reprange").Value);
            Assert.Equal("x'); DROP TABLE DBSettingModel; --", LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime12Normal").Value);
            return Task.CompletedTask;
        }

        public static Task AskForAName(Phone.Phone phone)
        {
            // The callback runs when the prompt is answered, not here. The test answers it between
            // this step and TheNameGivenIsAna.
            UserDialogs.Instance.Prompt(new PromptConfig { Title = "Your name?", OkText = "OK", OnAction = result => promptAnswer = result.Ok ? result.Text : null });
            return Task.CompletedTask;
        }

        public static Task TheNameGivenIsAna(Phone.Phone phone)
        {
            Assert.Equal("Ana", promptAnswer);
            return Task.CompletedTask;
        }

        public static async Task TheClientWritesAndReadsAsTheSignedInUser(Phone.Phone phone)
        {
            var press = new SolmeVelWebApiSharedModel.ExerciceModel { Id = 231 };
            var saved = await SolmeVelRestClient.Instance.AddWorkoutLogSerie(new SolmeVelWebApiSharedModel.WorkoutLogSerieModelEx { Exercice = press, Reps = 8, Weight = new SolmeVelWebApiSharedModel.MultiUnityWeight(40, "kg") });
            Assert.True(saved.Result);
            var history = await SolmeVelRestClient.Instance.GetLastExerciseHistory(press.Id);
            // Single expects exactly one set in the latest entry's first exercise, so this must be
            // the only set of that workout.
            var set = history.First().Exercises.First().Sets.Single();
            Assert.Equal(8, set.Reps);
            Assert.Equal(40, set.Weight.Kg);
        }

        /// <summary>
        /// The trial gate is called on a page instance that is never pushed.
        /// </summary>
        static Task<bool> TrialCheck() => new CountingPage().CanGoFurtherWithoughtLoader();

        public static async Task ANewAccountIsInItsTrial(Phone.Phone phone)
        {
            Assert.True(await TrialCheck());
            Assert.True(App.IsV1UserTrial);
            Assert.False(App.IsV1User);
            var created = new DateTime(long.Parse(LocalDBManager.Instance.GetDBSetting("creation_date").Value));
            // A new account's creation date is stamped as UTC ticks within the last minute.
            Assert.True((DateTime.UtcNow - created).TotalMinutes < 1);
        }

        public static async Task AfterFourteenDaysOnlyAPaidSubscriptionGoesOn(Phone.Phone phone)
        {
            // 20 days back is past the 14-day trial. Without a store subscription the gate stops,
            // and the subscription alone reopens it.
            LocalDBManager.Instance.SetDBSetting("creation_date", DateTime.UtcNow.AddDays(-20).Ticks.ToString());
            Assert.False(await TrialCheck());
            Assert.False(App.IsV1UserTrial);
            phone.Billing.SetSubscribedForTest(true);
            Assert.True(await TrialCheck());
            Assert.True(App.IsV1User);
        }

        public static async Task AfterFourteenDaysAV1AccountGoesOn(Phone.Phone phone)
        {
            LocalDBManager.Instance.SetDBSetting("creation_date", DateTime.UtcNow.AddDays(-20).Ticks.ToString());
            // With the same 20-day-old date, this check expects the gate to open without a
            // subscription, so it holds only for an account where App.IsV1User is true.
            Assert.True(await TrialCheck());
            Assert.True(App.IsV1User);
        }
    }
}
