using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A workout: a named list of exercises.</summary>
    public class WorkoutTemplateModel
    {
        /// <summary>-1 until saved.</summary>
        public long Id { get; set; }

        public string Label { get; set; }

        /// <summary>True for a workout of the catalogue.</summary>
        public bool IsSystemExercise { get; set; }

        public List<ExerciceModel> Exercises { get; set; }

        public WorkoutTemplateSettingsModel WorkoutSettingsModel { get; set; }
    }
}
