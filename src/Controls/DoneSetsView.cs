using System.Linq;
using SolmeVel.Message;
using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The list of sets on screen: Refresh has it show its rows again (CellUpdateMessage).
    public static class DoneSetsView
    {
        public static void Refresh() => MessagingCenter.Send(new CellUpdateMessage(), nameof(CellUpdateMessage));
    }

    // The demo's exercises once one is done (ConfirmPopup): the next one is opened on its sets.
    public class ExerciseCombinationView
    {
        readonly DemoExercise done;
        readonly int nextExerciseId;

        public ExerciseCombinationView(DemoExercise done, int nextExerciseId)
        {
            this.done = done;
            this.nextExerciseId = nextExerciseId;
        }

        public void GoToNextExercise()
        {
            done.Clear();
            done.IsNextExercise = false;
            var next = DemoUser.User.Exercises.FirstOrDefault(e => e.Id == nextExerciseId);
            if (next == null || next.IsNextExercise)
                return;
            foreach (var set in next.Sets)
                next.Add(set);
            next.IsNextExercise = true;
        }

        public void Refresh() => DoneSetsView.Refresh();
    }
}
