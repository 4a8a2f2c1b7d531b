/*
 * Builds a four-set exercise log for the exercise currently held in CurrentLog, sends it through
 * the shared REST client, and then calls FetchReco with the given work-set model. Bodyweight logs
 * keep one weight and lower the reps by one per set, while other logs raise the first weight by 1%
 * and lower each later set by 2% at constant reps.
 */
using System;
using System.ComponentModel;
using SolmeVel.Layout;
using SolmeVelWebApiSharedModel;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Set up complete history after adding a new complete set
        /// </summary>
        /// <param name="weight1">First serie weight</param>
        protected async void SetUpCompletePopup(
            decimal weight1, string exerciseName, ExerciseWorkSetsModel exe, int reps = 6, bool IsBodyweight = false)
        {
            try
            {
                NewExerciceLogModel n = new NewExerciceLogModel();
                n.ExerciseId = (int) CurrentLog.Instance.ExerciseLog.Exercice.Id;
                n.Username = LocalDBManager.Instance.GetDBSetting("email").Value;
                // On the bodyweight path every set uses weight1 unchanged and the reps drop by one
                // per set, so reps 6 gives 6, 5, 4 and 3.
                if (IsBodyweight)
                {
                    n.Weight1 = new MultiUnityWeight(weight1, "kg");
                    n.Reps1 = reps.ToString();
                    n.Weight2 = new MultiUnityWeight(weight1, "kg");
                    n.Reps2 = (reps - 1).ToString();
                    n.Weight3 = new MultiUnityWeight(weight1, "kg");
                    n.Reps3 = (reps - 2).ToString();
                    n.Weight4 = new MultiUnityWeight(weight1, "kg");
                    n.Reps4 = (reps - 3).ToString();
                }
                else
                {
                    // The first set is 1% above the passed weight, and each later set is 2% below
                    // the one before it: 100 gives 101, 98.98, 97.0004 and 95.060392, all at the
                    // same reps.
                    weight1 = weight1 + weight1/100;
                    decimal nWeight2 = weight1 - (2 * weight1 / 100);
                    decimal nWeight3 = nWeight2 -(2 * nWeight2/100);
                    decimal nWeight4 = nWeight3 -(2 * nWeight3 / 100);
                    n.Weight1 = new MultiUnityWeight(weight1, "kg");
                    n.Reps1 = reps.ToString();
                    n.Weight2 = new MultiUnityWeight(nWeight2, "kg");
                    n.Reps2 = reps.ToString();
                    n.Weight3 = new MultiUnityWeight(nWeight3, "kg");
                    n.Reps3 = reps.ToString();
                    n.Weight4 = new MultiUnityWeight(nWeight4, "kg");
                    n.Reps4 = reps.ToString();
                }

                // FetchReco runs only after this save completes; if the request throws, the catch
                // block skips it.
                await SolmeVelRestClient.Instance.AddNewExerciseLogWithMoreSet(n);
                FetchReco(exe);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
