namespace SolmeVelWebApiSharedModel
{
    /// <summary>A yes/no answer of the web API.</summary>
    public class BooleanModel
    {
        public bool Result { get; set; }
    }
}
