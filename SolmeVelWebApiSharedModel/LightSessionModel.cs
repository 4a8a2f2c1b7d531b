using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>Whether the next session of an exercise is a light one.</summary>
    public class LightSessionModel
    {
        public long ExerciseId { get; set; }

        public long BodypartId { get; set; }

        public long? WorkoutId { get; set; }

        public bool IsLightSession { get; set; }

        public DateTime? MaxChallengeDate { get; set; }

        public bool IsQuickMode { get; set; }
    }
}
