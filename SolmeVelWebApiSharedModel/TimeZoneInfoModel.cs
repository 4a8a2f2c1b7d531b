namespace SolmeVelWebApiSharedModel
{
    /// <summary>The phone's time zone, sent so that the web API counts days as the user sees them.</summary>
    public class TimeZoneInfoModel
    {
        /// <summary>The zone's id on the phone, for example "Europe/Stockholm" or "UTC".</summary>
        public string TimeZoneId { get; set; }

        /// <summary>The zone's offset from UTC now, in minutes (60 for UTC+1, -300 for UTC-5).</summary>
        public int UtcOffsetMinutes { get; set; }
    }
}
