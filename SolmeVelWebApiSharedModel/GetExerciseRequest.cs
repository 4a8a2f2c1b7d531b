namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request for one exercise.</summary>
    public class GetExerciseRequest
    {
        public long ExerciseId { get; set; }
    }
}
