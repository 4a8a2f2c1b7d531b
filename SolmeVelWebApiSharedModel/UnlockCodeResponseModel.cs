namespace SolmeVelWebApiSharedModel
{
    /// <summary>The answer to an unlock code.</summary>
    public class UnlockCodeResponseModel
    {
        /// <summary>True when the code unlocked a program.</summary>
        public bool Status { get; set; }

        public string Message { get; set; }
    }
}
