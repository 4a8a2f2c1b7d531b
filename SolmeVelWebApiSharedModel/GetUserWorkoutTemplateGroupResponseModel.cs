/*
 * Holds, under the name WorkoutOrders, the WorkoutTemplateGroupModel list returned for a user.
 */
using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's programs.</summary>
    public class GetUserWorkoutTemplateGroupResponseModel
    {
        public List<WorkoutTemplateGroupModel> WorkoutOrders { get; set; }
    }
}
