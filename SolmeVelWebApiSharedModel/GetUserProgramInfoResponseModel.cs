namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's current program and next workout.</summary>
    public class GetUserProgramInfoResponseModel
    {
        public WorkoutTemplateModel NextWorkoutTemplate { get; set; }

        public WorkoutTemplateGroupModel RecommendedProgram { get; set; }
    }
}
