using SolmeVel.Resx;

namespace SolmeVel.Screens.User.OnBoarding
{
    // A woman who said no to the goal of her body type chooses one: the same page as a man's, with
    // its words for her.
    public class OnBoardingGoalWoman : OnBoardingGoalMan
    {
        protected override string ChooseAGoalText => AppResources.GotItPleaseChooseAGoalDontWorryLiftingWeightsForWoman;
    }
}
