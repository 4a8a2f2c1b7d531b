namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request to delete a logged workout, or one exercise of it.</summary>
    public class DeleteWorkoutLogExerciseModel
    {
        public long WorkoutLogId { get; set; }

        public long WorkoutLogExerciseId { get; set; }
    }
}
