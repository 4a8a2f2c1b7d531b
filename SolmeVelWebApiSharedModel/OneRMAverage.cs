using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>One point of the strength chart: the average estimated one-rep max on a day.</summary>
    public class OneRMAverage
    {
        public DateTime Date { get; set; }

        public MultiUnityWeight Average { get; set; }

        /// <summary>Work sets done that day.</summary>
        public int Worksets { get; set; }
    }
}
