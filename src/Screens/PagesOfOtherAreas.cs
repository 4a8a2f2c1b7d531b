// Until the areas that own these pages bring them into the build (the subscription page, the
// workout in progress, the exercise lists, the Me tab), the pages of this area name them.
// Each is an empty partial piece of the real page, with the real page's base, so that it merges
// with the real page's files once they are in; delete this file then.
using SolmeVel.Layout;

namespace SolmeVel.Screens.Subscription
{
    public partial class SubscriptionPage : SolmeVelPage
    {
    }
}

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage
    {
    }
}

namespace SolmeVel.Screens.Me
{
    public partial class MePage : SolmeVelPage
    {
    }
}

namespace SolmeVel.Screens.Exercises
{
    public partial class ChooseYourSolmeVelExercisePage : SolmeVelPage
    {
    }

    public partial class ChooseYourCustomExercisePage : SolmeVelPage
    {
    }
}
