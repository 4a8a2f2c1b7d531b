/*
 * Describes one logged set: its exercise, its user, its time, its reps and weight, whether it was
 * a warm-up, and the optional reps in reserve.
 */
using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A logged set.</summary>
    public class WorkoutLogSerieModel
    {
        public long Id { get; set; }

        public ExerciceModel Exercice { get; set; }

        public string UserId { get; set; }

        public DateTime LogDate { get; set; }

        public int Reps { get; set; }

        public MultiUnityWeight Weight { get; set; }

        public bool IsWarmups { get; set; }

        /// <summary>Reps in reserve.</summary>
        public int? RIR { get; set; }
    }
}
