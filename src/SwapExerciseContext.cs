/*
 * Plain settable data with no logic or checks: only WorkoutId is non-nullable, while the source,
 * target and body part ids may each be null, so readers must handle their absence.
 */
namespace SolmeVel
{
    // An exercise of a workout swapped for another one.
    public class SwapExerciseContext
    {
        public long WorkoutId { get; set; }
        public long? SourceExerciseId { get; set; }
        public long? SourceBodyPartId { get; set; }
        public long? TargetExerciseId { get; set; }
        public long? BodyPartId { get; set; }
        public string Label { get; set; }
        public string VideoUrl { get; set; }
        public bool IsBodyweight { get; set; }
        public bool IsSystemExercise { get; set; }
        public bool IsEasy { get; set; }
        public bool IsUnilateral { get; set; }
        public bool IsTimeBased { get; set; }
        public bool IsPlate { get; set; }
    }
}
