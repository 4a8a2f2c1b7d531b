/*
 * Carries one log request for an exercise and a user, with up to four weight and reps pairs
 * numbered 1 to 4. The reps are sent as text, not numbers, while the weights use MultiUnityWeight.
 */
namespace SolmeVelWebApiSharedModel
{
    /// <summary>Up to four sets of an exercise, logged at once.</summary>
    public class NewExerciceLogModel
    {
        public int ExerciseId { get; set; }

        public string Username { get; set; }

        public MultiUnityWeight Weight1 { get; set; }

        public string Reps1 { get; set; }

        public MultiUnityWeight Weight2 { get; set; }

        public string Reps2 { get; set; }

        public MultiUnityWeight Weight3 { get; set; }

        public string Reps3 { get; set; }

        public MultiUnityWeight Weight4 { get; set; }

        public string Reps4 { get; set; }
    }
}
