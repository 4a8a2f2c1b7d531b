namespace SolmeVel.Message
{
    // Sent under "UpdatedWorkoutMessage" after a workout or program was saved or changed.
    public class UpdatedWorkoutMessage
    {
    }
}
