using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Screens.Exercises
{
    // The exercise library: the page that holds AllExercisesView. It shows the list again when the
    // page appears (a body part changed in an exercise's settings) and loads it again when an
    // exercise was deleted.
    public class AllExercisePage : SolmeVelPage
    {
        readonly AllExercisesView exercisesView = new AllExercisesView();

        public AllExercisePage()
        {
            Title = AppResources.Exercises;
            Content = exercisesView;
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => Title = AppResources.Exercises);
            MessagingCenter.Subscribe<ExerciseDeleteMessage>(this, "ExerciseDeleteMessage", obj => exercisesView.OnAppearing());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            exercisesView.OnAppearingViewUpdate();
        }
    }
}
