namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's settings sent to the web API; each call reads the fields it is about.</summary>
    public class UserInfosModel
    {
        /// <summary>"kg" or "lb".</summary>
        public string MassUnit { get; set; }

        public MultiUnityWeight BodyWeight { get; set; }

        public MultiUnityWeight Increments { get; set; }

        public MultiUnityWeight Min { get; set; }

        public MultiUnityWeight Max { get; set; }

        public int? WarmupsValue { get; set; }

        public int? SetCount { get; set; }

        /// <summary>True normal sets, false rest-pause, null pyramid.</summary>
        public bool? IsNormalSet { get; set; }

        public bool? IsBackOffSet { get; set; }

        public bool IsQuickMode { get; set; }

        public bool IsCardio { get; set; }
    }
}
