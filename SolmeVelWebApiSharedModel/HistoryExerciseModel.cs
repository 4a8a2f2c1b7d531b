using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>An exercise's logged sets, or in the statistics the user's totals.</summary>
    public class HistoryExerciseModel
    {
        public List<WorkoutLogSerieModel> Sets { get; set; }

        /// <summary>Total weight lifted.</summary>
        public MultiUnityWeight TotalWeight { get; set; }

        public int TotalWorkoutCompleted { get; set; }
    }
}
