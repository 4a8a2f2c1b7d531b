using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>An estimated one-rep max on a date.</summary>
    public class OneRMModel
    {
        public long ExerciseId { get; set; }

        public DateTime OneRMDate { get; set; }

        public MultiUnityWeight OneRM { get; set; }

        public DateTime? LastLogDate { get; set; }
    }
}
