namespace SolmeVel.Message
{
    // Sent under "FinishWorkoutMessage" when a workout is finished; the home chat shows PopupMessage.
    public class FinishWorkoutMessage
    {
        public string PopupMessage { get; set; }
    }
}
