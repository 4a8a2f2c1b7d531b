namespace SolmeVelWebApiSharedModel
{
    /// <summary>The units a weight can be given in.</summary>
    public enum WeightUnities
    {
        kg,
        lb
    }
}
