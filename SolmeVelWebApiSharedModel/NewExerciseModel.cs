using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>Whether the user has logged an exercise before.</summary>
    public class NewExerciseModel
    {
        public bool IsNewExercise { get; set; }

        public DateTime? LastLogDate { get; set; }
    }
}
