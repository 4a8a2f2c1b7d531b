namespace SolmeVel.Message
{
    // Sent under "HomeOptionsMessage" to answer the home chat with one of its options, by its text.
    public class HomeOptionsMessage
    {
        public string Options { get; set; }
    }
}
