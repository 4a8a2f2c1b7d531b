namespace SolmeVel.Constants
{
    // The goals a rep range can be set for; the name is what the "reprange" setting stores.
    public enum EnumReps
    {
        BuildMuscle,
        BuildMuscleBurnFat,
        FatBurning,
        Custom
    }

    // The set styles; the name is what the "SetStyle" setting stores.
    public enum EnumSetStyle
    {
        Normal,
        RestPause
    }
}
