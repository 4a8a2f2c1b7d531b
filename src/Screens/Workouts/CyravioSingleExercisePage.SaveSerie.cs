/*
 * Saves a finished exercise. SaveSerie bumps per-day counters in local settings and posts every
 * finished set to the server one at a time. It then sends the session's light-session details.
 * Only if every set post succeeded does it stop the timer, mark the exercise finished, drop its
 * cached sets and open the end-of-exercise page. ScrollToWorkoutLogModel moves the list to a given
 * set, and the two refresh helpers make the list redraw. State is shared through the
 * LocalDBManager, CurrentLog and App singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using Xamarin.Forms;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Calls BeginRefresh and then EndRefresh at once, so the list runs a refresh cycle;
        /// RefreshExerciseList below does exactly the same.
        /// </summary>
        private void UpdateItems()
        {
            ExerciseListView.BeginRefresh();
            ExerciseListView.EndRefresh();
        }

        private void RefreshExerciseList()
        {
            ExerciseListView.BeginRefresh();
            ExerciseListView.EndRefresh();
        }

        /// <summary>
        /// async void, so callers cannot await the scroll or see its exceptions; a null set does
        /// nothing.
        /// </summary>
        public async void ScrollToWorkoutLogModel(WorkoutLogSerieModelRef set)
        {
            if (set != null)
            {
                // The selection and scroll calls are queued onto the UI thread, so this may be
                // called from any thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform.Equals("iOS"))
                    {
                        ExerciseListView.SelectedItem = set;
                    }
                    // Scrolls twice: first so the set sits at the end, then after 100 ms with
                    // MakeVisible.
                    ExerciseListView.ScrollTo(set, Xamarin.Forms.ScrollToPosition.End, true);
                    await Task.Delay(100);
                    ExerciseListView.ScrollTo(set, Xamarin.Forms.ScrollToPosition.MakeVisible, true);
                });
            }
        }

        /// <summary>
        /// async void: the caller resumes at the first await and never sees failures, which are
        /// handled inside.
        /// </summary>
        public async void SaveSerie(ExerciseWorkSetsModel model)
        {
            try
            {
                // When offline it shows an alert and returns before any counter changes or any set
                // is sent.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                    return;
                }

                // The key embeds today's date as text, so each day has its own counter: a missing
                // entry becomes "1", and "4" becomes "5". Any error here is swallowed and the save
                // goes on.
                if (LocalDBManager.Instance.GetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date)) == null)
                {
                    LocalDBManager.Instance.SetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date), "1");
                }
                else
                {
                    int count = int.Parse(LocalDBManager.Instance.GetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date)).Value);
                    count++;
                    LocalDBManager.Instance.SetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date), string.Format("{0}", count));
                }

            }
            catch (Exception)
            {

            }

            // Starts true and is ANDed with each server result, so one failed set keeps it false.
            bool allsent = true;
            try
            {
                // Holds the RIR of the first work set and carries it to every later finished set.
                // Finished sets before that one, such as warm-ups, are sent with null.
                int? currentSetRIR = null;
                foreach (WorkoutLogSerieModelRef item in model)
                {
                    // Sets not marked finished are neither counted nor sent.
                    if (item.IsFinished)
                    {
                        if (item.IsFirstWorkSet)
                            currentSetRIR = item.RIR;
                        WorkoutLogSerieModelEx serieModel = new WorkoutLogSerieModelEx()
                        {
                            Exercice = new ExerciceModel()
                            {
                                Id = model.Id
                            },
                            Reps = item.Reps,
                            UserId = CurrentLog.Instance.ExerciseLog.UserId,
                            Weight = item.Weight,
                            RIR = currentSetRIR,
                            IsWarmups = item.IsWarmups
                        };

                        // The per-day Sets counter only counts finished non-warm-up sets, using
                        // the same key scheme as the exercise counter above.
                        if (!item.IsWarmups)
                        {
                            if (LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)) == null)
                            {
                                LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), "1");
                            }
                            else
                            {
                                int count = int.Parse(LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)).Value);
                                count++;
                                LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), string.Format("{0}", count));
                            }
                        }

                        // Each request is awaited in turn, so sets reach the server in list order.
                        BooleanModel isSent = await SolmeVelRestClient.Instance.AddWorkoutLogSerie(serieModel);

                        allsent = allsent && isSent.Result;
                    }
                }
                // Has its own try, so a failure here is swallowed and does not clear allsent.
                try
                {
                    DateTime? maxdate = null;
                    string style = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                    string exerciseid = string.Format("{0}", model.Id);
                    // MaxChallengeDate is sent as now only when the stored challenge value for
                    // this exercise and set style is "max"; otherwise it is null.
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exerciseid + style + "challenge") != null)
                    {
                        if (LocalDBManager.Instance.GetDBReco("RReps" + exerciseid + style + "challenge").Value == "max")
                        {

                            maxdate = DateTime.Now;


                        }
                    }
                    // The dictionary index throws if there is no recommendation for this exercise,
                    // and .Value throws if BodyPartId is null; both are caught just below.
                    await SolmeVelRestClient.Instance.AddUpdateExerciseUserLightSessionWithBodyPart(new LightSessionModel()
                    {
                        ExerciseId = model.Id,
                        IsLightSession = CurrentLog.Instance.RecommendationsByExercise[model.Id].IsLightSession,
                        MaxChallengeDate = maxdate,
                        IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,
                        BodypartId = model.BodyPartId.Value
                    });
                }
                catch (Exception)
                {

                }
            }
            catch (Exception e)
            {
                // Any failure while sending sets is reported with its stack trace and clears
                // allsent, so none of the finish steps below run.
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("FinishExercise", e.StackTrace ?? "");
                Crashes.TrackError(e, properties);
                allsent = false;
            }

            try
            {
                // Nothing in this block runs unless every finished set was accepted.
                if (allsent)
                {
                    if (Timer.Instance.State == "RUNNING")
                    {
                        await Timer.Instance.StopTimer();
                    }

                    // Adds the exercise only when no entry with the same Id exists, so repeated
                    // finishes add no duplicates.
                    if ((App.Current as App)?.FinishedExercices.FirstOrDefault(x => x.Id == model.Id) == null)
                    {
                        (App.Current as App)?.FinishedExercices.Add(GetExerciseModel(model));
                    }

                    // Both keys are stored as the time one day earlier, written as text.
                    LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "Normal", "" + (DateTime.Now.AddDays(-1)));

                    LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id + "RestPause", "" + (DateTime.Now.AddDays(-1)));

                    DependencyService.Get<IFirebase>().LogEvent("finished_exercise", "");

                    // Drops this exercise's cached sets, then saves the cleaned map through the
                    // app's workout context.
                    if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(model.Id))
                    {
                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(model.Id);
                    }
                    ((App)App.Current).WorkoutLogContext.WorkoutLogSeriesByExerciseRef = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef;
                    ((App)App.Current).WorkoutLogContext.SaveContexts();

                    // These CurrentLog fields are set before the push so the end page can read
                    // which exercise, and which page type, it came from.
                    CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(model);
                    CurrentLog.Instance.IsFromExercise = true;
                    CurrentLog.Instance.EndExerciseActivityPage = this.GetType();
                    // Marked sent, as the workout page does, so that neither a second finish nor
                    // "Finish and save workout" sends its sets again; the sets were already sent.
                    model.IsNextExercise = false;
                    model.IsFinished = true;
                    model.Clear();

                    // Pushed only after all the state above has been updated.
                    await PagesFactory.PushAsync<Screens.Exercises.EndExercisePage>(false);
                }
            }
            catch (Exception e)
            {
                // Any failure in the finish steps is logged and shown as a connection error,
                // whatever its actual cause.
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("FinishExerciseResultHandle", e.StackTrace ?? "");
                Crashes.TrackError(e, properties);

                await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }
    }
}
