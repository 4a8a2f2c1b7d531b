using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request for one exercise's statistics.</summary>
    public class GetUserWorkoutLogAverageForExerciseRequest
    {
        public long ExerciseId { get; set; }

        /// <summary>How far back to look; zero for the last workouts.</summary>
        public TimeSpan PeriodSinceToday { get; set; }
    }
}
