namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request for an exercise's one-rep max history.</summary>
    public class GetOneRMforExerciseModel
    {
        public string Username { get; set; }

        /// <summary>"kg" or "lb".</summary>
        public string Massunit { get; set; }

        public long ExerciseId { get; set; }
    }
}
