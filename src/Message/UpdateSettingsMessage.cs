namespace SolmeVel.Message
{
    // Sent under "UpdateSettingsMessage" to make the settings view reload its values.
    public class UpdateSettingsMessage
    {
    }
}
