namespace SolmeVelWebApiSharedModel
{
    /// <summary>The equipment the user has, used to pick workouts that fit it.</summary>
    public class EquipmentModel
    {
        /// <summary>True when only workouts for the equipment below are wanted.</summary>
        public bool IsEquipmentEnabled { get; set; }

        public bool IsChinUpBarEnabled { get; set; }

        public bool IsPullyEnabled { get; set; }

        public bool IsPlateEnabled { get; set; }

        public bool IsDumbbellEnabled { get; set; }
    }
}
