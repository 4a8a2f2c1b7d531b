using SolmeVelWebApiSharedModel;

namespace SolmeVel.Message
{
    // What the set rows of a workout list send to their page, each under its class name. model is
    // the row's set.

    // A set was saved; IsFinishExercise when it was the exercise's last.
    public class SaveSetMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }

        public bool IsFinishExercise { get; set; }
    }

    // The set's title must be written again.
    public class UpdateSetTitleMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }
    }

    // The set's weight or reps changed, so the estimated one-rep max changes: Weight and Reps are
    // the new values.
    public class OneRMChangedMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }

        public MultiUnityWeight Weight { get; set; }

        public int Reps { get; set; }
    }

    // The set is to be deleted.
    public class DeleteSetMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }
    }

    // The list must redraw its cells.
    public class CellUpdateMessage
    {
    }

    // The set's weight or reps were edited.
    public class WeightRepsUpdatedMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }
    }

    // A set is to be added after this one.
    public class AddSetMessage
    {
        public WorkoutLogSerieModelRef model { get; set; }
    }
}
