namespace SolmeVelWebApiSharedModel
{
    /// <summary>A single text value.</summary>
    public class StringModel
    {
        public string Value { get; set; }
    }
}
