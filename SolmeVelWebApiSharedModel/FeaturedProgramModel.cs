namespace SolmeVelWebApiSharedModel
{
    /// <summary>An unlock code for a featured program.</summary>
    public class FeaturedProgramModel
    {
        public string UnlockCode { get; set; }
    }
}
