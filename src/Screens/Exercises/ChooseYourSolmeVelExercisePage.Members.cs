using System.Threading.Tasks;
using SolmeVel.Helpers;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Exercises
{
    // What the pieces of the page use and none of them defines.
    public partial class ChooseYourSolmeVelExercisePage
    {
        // Trains the exercise on its own: its chart and today's sets (ExerciseChartPage), then
        // the sets are logged (SaveSetPage) and the end of the exercise comes back to this page.
        async Task RunExercise(ExerciceModel exercise)
        {
            CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel { Exercice = exercise };
            CurrentLog.Instance.EndExerciseActivityPage = GetType();
            await PagesFactory.PushAsync<ExerciseChartPage>(false);
        }
    }
}
