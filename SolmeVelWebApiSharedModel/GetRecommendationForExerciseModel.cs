namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request for the recommendation of an exercise.</summary>
    public class GetRecommendationForExerciseModel
    {
        public string Username { get; set; }

        public long ExerciseId { get; set; }

        public long? WorkoutId { get; set; }

        /// <summary>The exercise swapped for this one, if any.</summary>
        public long? SwapedExId { get; set; }

        public bool IsQuickMode { get; set; }

        /// <summary>Days since the last session, when long enough for a light session.</summary>
        public int? LightSessionDays { get; set; }
    }
}
