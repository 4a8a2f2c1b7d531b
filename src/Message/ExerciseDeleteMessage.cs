namespace SolmeVel.Message
{
    // Sent under "ExerciseDeleteMessage" after a custom exercise was deleted.
    public class ExerciseDeleteMessage
    {
    }
}
