/*
 * Holds the ExerciceModel list that a request for a user's exercises returns.
 */
using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's exercises.</summary>
    public class GetUserExerciseResponseModel
    {
        public List<ExerciceModel> Exercises { get; set; }
    }
}
