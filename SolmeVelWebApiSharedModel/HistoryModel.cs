using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A logged workout with its exercises.</summary>
    public class HistoryModel
    {
        public List<HistoryExerciseModel> Exercises { get; set; }
    }
}
