using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A single date and time sent to the web API (for example the account's creation date).</summary>
    public class DateTimeModel
    {
        public DateTime Value { get; set; }
    }
}
