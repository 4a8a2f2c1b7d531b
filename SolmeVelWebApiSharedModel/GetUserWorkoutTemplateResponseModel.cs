/*
 * Holds the WorkoutTemplateModel list returned for a user's workouts.
 */
using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's workouts.</summary>
    public class GetUserWorkoutTemplateResponseModel
    {
        public List<WorkoutTemplateModel> Workouts { get; set; }
    }
}
