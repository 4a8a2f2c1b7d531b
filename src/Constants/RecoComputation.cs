using System;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Constants
{
    // Weight arithmetic for the recommended sets.
    public static class RecoComputation
    {
        // value rounded to the nearest multiple of increment (kept as it is when increment is not
        // positive), then kept within min and max when they are given.
        public static decimal RoundToNearestIncrement(decimal value, decimal increment, decimal? min, decimal? max)
        {
            var rounded = increment > 0 ? Math.Round(value / increment, MidpointRounding.AwayFromZero) * increment : value;
            if (min.HasValue && rounded < min.Value)
                rounded = min.Value;
            if (max.HasValue && rounded > max.Value)
                rounded = max.Value;
            return rounded;
        }

        // The deload of a normal-sets recommendation: the weight 10% lower (or
        // RecommendationInKg when set) and half the work sets.
        public static RecommendationModel GetNormalDeload(RecommendationModel reco)
        {
            if (reco == null)
                return null;
            reco.Weight = DeloadWeight(reco);
            reco.Series = Math.Max(1, reco.Series / 2);
            reco.IsDeload = true;
            return reco;
        }

        // The deload of a rest-pause recommendation: the weight 10% lower (or RecommendationInKg
        // when set) and half the rest-pause mini sets.
        public static RecommendationModel GetRestPauseDeload(RecommendationModel reco)
        {
            if (reco == null)
                return null;
            reco.Weight = DeloadWeight(reco);
            reco.NbPauses = reco.NbPauses / 2;
            reco.IsDeload = true;
            return reco;
        }

        static MultiUnityWeight DeloadWeight(RecommendationModel reco)
        {
            if (reco.Weight == null)
                return null;
            var kg = reco.RecommendationInKg > 0 ? reco.RecommendationInKg : reco.Weight.Kg * 0.9m;
            kg = RoundToNearestIncrement(kg, reco.Increments?.Kg ?? 0m, reco.Min?.Kg, reco.Max?.Kg);
            return new MultiUnityWeight(kg, "kg", true);
        }
    }
}
