namespace SolmeVel.Message
{
    // Sent under "LocalizeUpdated" after the app's language changed; receivers reload their texts.
    public class LanguageChangeMessage
    {
    }
}
