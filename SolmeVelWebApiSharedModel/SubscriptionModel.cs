namespace SolmeVelWebApiSharedModel
{
    /// <summary>A purchase, reported to the web API.</summary>
    public class SubscriptionModel
    {
        public string Email { get; set; }
    }
}
