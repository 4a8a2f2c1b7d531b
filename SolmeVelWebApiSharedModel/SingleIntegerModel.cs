namespace SolmeVelWebApiSharedModel
{
    /// <summary>A single whole number sent to the web API (for example the reps minimum or maximum).</summary>
    public class SingleIntegerModel
    {
        public int IntValue { get; set; }
    }
}
