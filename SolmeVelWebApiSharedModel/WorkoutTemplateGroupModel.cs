using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A program: an ordered group of workouts, with its level-up rule.</summary>
    public class WorkoutTemplateGroupModel
    {
        /// <summary>-1 until saved.</summary>
        public long Id { get; set; }

        public string Label { get; set; }

        public List<WorkoutTemplateModel> WorkoutTemplates { get; set; }

        public bool IsFeaturedProgram { get; set; }

        public long ProgramId { get; set; }

        /// <summary>The program that follows this one; -1 for none.</summary>
        public long? NextProgramId { get; set; }

        /// <summary>Workouts needed to move on to the next program.</summary>
        public int RequiredWorkoutToLevelUp { get; set; }

        public int RemainingToLevelUp { get; set; }

        public int? Level { get; set; }
    }
}
