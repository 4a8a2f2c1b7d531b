using System;
using System.Collections.Generic;

namespace SolmeVelWebApiSharedModel
{
    /// <summary>The user's statistics: strength averages, sets per workout, counts and program info.</summary>
    public class GetUserWorkoutLogAverageResponse
    {
        public List<OneRMAverage> Averages { get; set; }

        /// <summary>The exercises the averages are computed over.</summary>
        public List<ExerciceModel> AverageExercises { get; set; }

        /// <summary>Every exercise the user has logged.</summary>
        public List<ExerciceModel> AllExercises { get; set; }

        /// <summary>Work sets done in each recent workout, newest first.</summary>
        public List<int> Sets { get; set; }

        /// <summary>The date of each entry of Sets.</summary>
        public List<DateTime> SetsDate { get; set; }

        public int WorkoutCount { get; set; }

        public int LastMonthWorkoutCount { get; set; }

        public int ExerciseCount { get; set; }

        public DateTime? LastWorkoutDate { get; set; }

        public int LastConsecutiveWorkoutDays { get; set; }

        /// <summary>Lifetime totals.</summary>
        public HistoryExerciseModel HistoryExerciseModel { get; set; }

        public GetUserProgramInfoResponseModel GetUserProgramInfoResponseModel { get; set; }

        /// <summary>The newest app version code.</summary>
        public int LatestVersionCode { get; set; }
    }
}
