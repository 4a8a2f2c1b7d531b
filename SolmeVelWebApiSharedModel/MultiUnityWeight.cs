using System;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>A weight known in both kilograms and pounds.</summary>
    public class MultiUnityWeight
    {
        /// <summary>Pounds in one kilogram.</summary>
        public const decimal LbPerKg = 2.20462262m;

        /// <summary>For the JSON serializer.</summary>
        public MultiUnityWeight()
        {
        }

        /// <summary>
        /// A weight of <paramref name="value"/> in <paramref name="unit"/> ("kg" or "lb"; any
        /// other text counts as kg). The value stays exact in its own unit; with
        /// <paramref name="round"/> the other unit is rounded to two decimals.
        /// </summary>
        public MultiUnityWeight(decimal value, string unit, bool round = true)
            : this(value, string.Equals(unit?.Trim(), "lb", StringComparison.OrdinalIgnoreCase) || string.Equals(unit?.Trim(), "lbs", StringComparison.OrdinalIgnoreCase) ? WeightUnities.lb : WeightUnities.kg, round)
        {
        }

        /// <summary>A weight of <paramref name="value"/> in <paramref name="unit"/>.</summary>
        public MultiUnityWeight(decimal value, WeightUnities unit, bool round = true)
        {
            if (unit == WeightUnities.lb)
            {
                Lb = value;
                Kg = round ? Math.Round(value / LbPerKg, 2) : value / LbPerKg;
            }
            else
            {
                Kg = value;
                Lb = round ? Math.Round(value * LbPerKg, 2) : value * LbPerKg;
            }
        }

        public decimal Kg { get; set; }

        public decimal Lb { get; set; }

        public override string ToString()
        {
            return $"{Kg} kg / {Lb} lb";
        }
    }
}
