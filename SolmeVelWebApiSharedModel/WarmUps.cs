namespace SolmeVelWebApiSharedModel
{
    /// <summary>One warm-up set of a recommendation.</summary>
    public class WarmUps
    {
        public int WarmUpReps { get; set; }

        public MultiUnityWeight WarmUpWeightSet { get; set; }
    }
}
