/*
 * Shows the exercise stored in CurrentLog.VideoExercise as two labels, its name and its video URL,
 * refreshed each time the page is about to show.
 */
using SolmeVel.Layout;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts
{
    // The video of an exercise (CurrentLog.VideoExercise): its name and the video's address.
    public class ExerciseVideoPage : SolmeVelPage
    {
        readonly Label nameLabel = new Label { FontSize = 20 };
        readonly Label videoLabel = new Label();

        public ExerciseVideoPage()
        {
            Title = "Video";
            Content = new StackLayout { Padding = new Thickness(20), Children = { nameLabel, videoLabel } };
        }

        public override void OnBeforeShow()
        {
            base.OnBeforeShow();
            // Read on every show, so an exercise set before the push appears here; with no
            // exercise both labels are empty.
            nameLabel.Text = CurrentLog.Instance.VideoExercise?.Label;
            videoLabel.Text = CurrentLog.Instance.VideoExercise?.VideoUrl;
        }
    }
}
