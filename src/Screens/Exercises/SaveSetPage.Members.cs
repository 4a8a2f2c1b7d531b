using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.Exercises
{
    // What the pieces of the set page use and none of them defines: how hard the first work set
    // was, and the exercise's sets sent to the server when it is finished.
    public partial class SaveSetPage
    {
        // How hard the set just saved was: the reps left in reserve, which that set and the sets
        // after it carry.
        void hsu()
        {
            var config = new ActionSheetConfig();
            config.SetTitle(AppResources.NowPleaseTellMeHowHardThatWas);
            foreach (var (text, rir) in new[] { (AppResources.ThatWasVeryVeryHard, 0), (AppResources.ICouldHaveDone12MoreRep, 1), (AppResources.ICouldHaveDone34MoreReps, 3),
                (AppResources.IcouldHaveDone56MoreReps, 5), (AppResources.ICouldHaveDone7PMoreReps, 7) })
            {
                config.Add(text, () =>
                {
                    RIR = rir;
                    var lastSet = workoutLogSerieModel.LastOrDefault();
                    if (lastSet != null)
                        lastSet.RIR = rir;
                });
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        // "Finish and save": the sets of the exercise (both sides of a unilateral one) go to the
        // server; the recommendation is fetched anew next time, and the end of the exercise shows
        // the result.
        async void PushToDataServer()
        {
            var exercise = CurrentLog.Instance.ExerciseLog.Exercice;
            var sets = new List<WorkoutLogSerieModel>();
            if (isSecondSide && Side1SetworkoutLogSerieModel != null)
                sets.AddRange(Side1SetworkoutLogSerieModel);
            sets.AddRange(workoutLogSerieModel);
            if (sets.Count > 0 && !(await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(sets)).Result)
            {
                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                return;
            }
            try
            {
                var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                await SolmeVelRestClient.Instance.AddUpdateExerciseUserLightSessionWithBodyPart(new LightSessionModel
                {
                    ExerciseId = exercise.Id,
                    BodypartId = exercise.BodyPartId ?? 0,
                    WorkoutId = CurrentLog.Instance.IsFromExercise ? null : CurrentLog.Instance.CurrentWorkoutTemplate?.Id,
                    IsLightSession = CurrentLog.Instance.RecommendationsByExercise[exercise.Id].IsLightSession,
                    MaxChallengeDate = LocalDBManager.Instance.GetDBReco("RReps" + exercise.Id + setStyle + "challenge")?.Value == "max" ? DateTime.Now : (DateTime?)null,
                    IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode")?.Value == "true"
                });
            }
            catch (Exception)
            {
            }
            CurrentLog.Instance.LastSerieModelList = sets;
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + exercise.Id + "Normal", DateTime.Now.AddDays(-1).ToString());
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + exercise.Id + "RestPause", DateTime.Now.AddDays(-1).ToString());
            if (Timer.Instance.State == "RUNNING")
                await Timer.Instance.StopTimer();
            // The next time the exercise is done starts with no sets, on its first side; the sets
            // sent are not sent again when the page is finished once more.
            CurrentLog.Instance.WorkoutLogSeriesByExercise.Remove(exercise.Id);
            workoutLogSerieModel.Clear();
            Side1SetworkoutLogSerieModel = null;
            isFirstSide = isSecondSide = false;
            await PagesFactory.PushAsync<EndExercisePage>(false);
        }
    }
}
