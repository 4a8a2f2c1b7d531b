namespace SolmeVel.Model
{
    // The email providers the app knows by name.
    public class ProviderEmail
    {
        public static readonly ProviderEmail Space_Glow = new ProviderEmail("space_glow");

        ProviderEmail(string emailProvider)
        {
            EmailProvider = emailProvider;
        }

        public string EmailProvider { get; }
    }
}
