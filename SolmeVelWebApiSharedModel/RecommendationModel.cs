using System;
using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>The recommended sets for an exercise.</summary>
    public class RecommendationModel
    {
        /// <summary>Work sets.</summary>
        public int Series { get; set; }

        public int Reps { get; set; }

        public MultiUnityWeight Weight { get; set; }

        /// <summary>Rest-pause mini sets.</summary>
        public int NbPauses { get; set; }

        /// <summary>Reps of each rest-pause mini set.</summary>
        public int NbRepsPauses { get; set; }

        public List<WarmUps> WarmUpsList { get; set; }

        public MultiUnityWeight Increments { get; set; }

        public MultiUnityWeight Min { get; set; }

        public MultiUnityWeight Max { get; set; }

        /// <summary>The first work set of the last session.</summary>
        public MultiUnityWeight FirstWorkSetWeight { get; set; }

        public int FirstWorkSetReps { get; set; }

        public MultiUnityWeight BackOffSetWeight { get; set; }

        public decimal RecommendationInKg { get; set; }

        /// <summary>The one-rep max change since the last session, as a fraction.</summary>
        public decimal OneRMPercentage { get; set; }

        public DateTime? LastLogDate { get; set; }

        public bool IsDeload { get; set; }

        public bool IsMaxChallenge { get; set; }

        public bool IsLightSession { get; set; }

        public bool IsPyramid { get; set; }

        public bool IsNormalSets { get; set; }

        public bool IsBodyweight { get; set; }

        public bool IsEasy { get; set; }
    }
}
