namespace SolmeVelWebApiSharedModel
{
    /// <summary>A workout's own settings.</summary>
    public class WorkoutTemplateSettingsModel
    {
        /// <summary>The workout template id.</summary>
        public long Id { get; set; }

        public string Notes { get; set; }

        public bool IsCustomReps { get; set; }

        public int RepsMinValue { get; set; }

        public int RepsMaxValue { get; set; }

        public bool IsCustomWorkSets { get; set; }

        public int? SetCount { get; set; }

        /// <summary>Null: the user default.</summary>
        public bool? IsBackOffSet { get; set; }
    }
}
