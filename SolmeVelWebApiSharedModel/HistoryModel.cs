using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A logged workout with its exercises.</summary>
    public class HistoryModel
    {
        /// <summary>The id of the workout log the exercise was logged in.</summary>
        public long WorkoutLogId { get; set; }

        public List<HistoryExerciseModel> Exercises { get; set; }
    }
}
