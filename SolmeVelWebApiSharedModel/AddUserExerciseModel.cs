/*
 * Carries what the app sends to create an exercise for a user: the owner's username, the exercise
 * name, an optional body part, and the difficulty, bodyweight, unilateral and time-based flags.
 */
namespace SolmeVelWebApiSharedModel
{
    /// <summary>A request to create a user exercise.</summary>
    public class AddUserExerciseModel
    {
        public string Username { get; set; }

        public string ExerciseName { get; set; }

        public long? BodyPartId { get; set; }

        public bool IsBodyweight { get; set; }

        public bool IsEasy { get; set; }

        public bool IsMedium { get; set; }

        public bool IsUnilateral { get; set; }

        public bool IsTimeBased { get; set; }
    }
}
