/*
 * Checks the app's core pieces from inside the app's process: each test builds a World, starts a
 * phone, signed in where the check needs an account, and runs InApp steps by name through
 * RunInApp. The LocalDB test starts the phone twice, writing during the first start and reading
 * during the second, so the two steps only pass in that order. The dialog test crosses from the
 * app to the screen and back: the app raises the dialog, the test reads and answers it on screen,
 * and a second in-app step checks the answer it received.
 */
using Xunit;

namespace SolmeVel.Tests
{
    public class CoreTests
    {
        [Fact]
        public void PagesFactory_pushes_on_the_root_stack_shows_a_page_again_and_pops()
        {
            using (var world = new World())
                world.StartSignedIn().RunInApp(nameof(InApp.PagesFactoryPushesShowsAgainAndPops));
        }

        [Fact]
        public void The_REST_client_writes_and_reads_as_the_signed_in_user()
        {
            using (var world = new World())
                world.StartSignedIn().RunInApp(nameof(InApp.TheClientWritesAndReadsAsTheSignedInUser));
        }

        [Fact]
        public void LocalDB_keeps_settings_and_recommendations_across_a_restart_and_resets_recommendations()
        {
            using (var world = new World())
            {
                world.StartPhone().RunInApp(nameof(InApp.LocalDBKeepsSettingsAndRecommendations));
                world.StartPhone().RunInApp(nameof(InApp.LocalDBStillHoldsThemAfterARestart));
            }
        }

        [Fact]
        public void A_dialog_raised_through_UserDialogs_shows_on_the_phone_and_takes_the_typed_answer()
        {
            using (var world = new World())
            {
                var phone = world.StartPhone();
                phone.RunInApp(nameof(InApp.AskForAName));
                Assert.Contains("Your name?", phone.Screen());
                phone.Answer("Ana");
                phone.RunInApp(nameof(InApp.TheNameGivenIsAna));
            }
        }

        [Fact]
        public void The_trial_check_passes_for_14_days_then_only_for_a_store_subscription_or_a_V1_account()
        {
            using (var world = new World())
            {
                var phone = world.StartSignedIn();
                phone.RunInApp(nameof(InApp.ANewAccountIsInItsTrial));
                phone.RunInApp(nameof(InApp.AfterFourteenDaysOnlyAPaidSubscriptionGoesOn));
                // A fresh app start comes first; MakeV1 then changes the account, so the last step
                // sees an account that is past its trial and marked V1.
                phone = world.StartPhone();
                world.MakeV1("ana@example.com");
                phone.RunInApp(nameof(InApp.AfterFourteenDaysAV1AccountGoesOn));
            }
        }
    }
}
