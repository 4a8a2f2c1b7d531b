// In-app steps of the Me tests (MeTests.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SolmeVelWebApiSharedModel;
using Xunit;

namespace SolmeVel.Tests
{
    public static partial class InApp
    {
        // Overhead press (231) a week ago; overhead press and squat (221) an hour ago.
        public static async Task LogAWorkoutAWeekAgoAndTwoExercisesToday(Phone.Phone phone)
        {
            var sets = new List<WorkoutLogSerieModel> { Set(231, 40, DateTime.UtcNow.AddDays(-7)), Set(231, 40, DateTime.UtcNow.AddDays(-7)) };
            sets.AddRange(Enumerable.Range(0, 3).Select(i => Set(231, 45, DateTime.UtcNow.AddHours(-1))));
            sets.AddRange(Enumerable.Range(0, 2).Select(i => Set(221, 60, DateTime.UtcNow.AddHours(-1).AddMinutes(1))));
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(sets)).Result);
        }

        // Squat (221) 40 days ago.
        public static async Task LogASquatFortyDaysAgo(Phone.Phone phone) =>
            Assert.True((await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(new List<WorkoutLogSerieModel> { Set(221, 60, DateTime.UtcNow.AddDays(-40)) })).Result);

        // Another phone of the user deletes the workout of a week ago.
        public static async Task TheWorkoutOfAWeekAgoIsDeletedElsewhere(Phone.Phone phone)
        {
            var weekAgo = (await SolmeVelRestClient.Instance.GetLastExerciseHistory(231)).Last().WorkoutLogId;
            Assert.True((await SolmeVelRestClient.Instance.DeleteWorkoutLog(new DeleteWorkoutLogExerciseModel { WorkoutLogId = weekAgo })).Result);
        }
    }
}
