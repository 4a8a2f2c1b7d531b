/*
 * Holds one exercise's settings as they are sent and received. It has notes; for reps, sets,
 * warm-ups and weight increments, an IsCustom flag next to the values that flag turns on; an
 * optional body part and equipment; and the unilateral and time-based flags. Weights use
 * MultiUnityWeight and counts are plain or nullable integers.
 */
namespace SolmeVelWebApiSharedModel
{
    /// <summary>An exercise's own settings.</summary>
    public class ExerciseSettingsModel
    {
        /// <summary>The exercise id.</summary>
        public long Id { get; set; }

        public string Notes { get; set; }

        public bool IsCustomIncrements { get; set; }

        public MultiUnityWeight Increments { get; set; }

        public MultiUnityWeight Min { get; set; }

        public MultiUnityWeight Max { get; set; }

        public bool IsCustomReps { get; set; }

        public int RepsMinValue { get; set; }

        public int RepsMaxValue { get; set; }

        public bool IsCustomSets { get; set; }

        /// <summary>True normal sets, false rest-pause, null pyramid.</summary>
        public bool? IsNormalSets { get; set; }

        public bool? IsBackOffSet { get; set; }

        public int? SetCount { get; set; }

        public bool IsCustomWarmups { get; set; }

        public int? WarmupsValue { get; set; }

        public long? BodyPartId { get; set; }

        public long? EquipmentId { get; set; }

        public bool IsUnilateral { get; set; }

        public bool IsTimeBased { get; set; }
    }
}
