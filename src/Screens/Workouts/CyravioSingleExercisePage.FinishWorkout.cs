/*
 * Ends a workout from the single-exercise page and handles taps on its series list. FinishWorkout
 * restores an earlier quick-mode setting and saves the workout on the server. It then clears
 * per-exercise flags and swap leftovers from local settings and the shared CurrentLog, posts a
 * congratulation message and returns to the root page. Finish_Workout reacts to a tapped list item
 * by hiding any open context menu and, for a finished series, toggling flags so the list redraws
 * that cell. Several steps sit in empty catch blocks so a failure there does not stop the rest of
 * the flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace SolmeVel.Screens.Workouts
{
	public partial class CyravioSingleExercisePage : SolmeVelPage
	{
      private async void FinishWorkout()
      {
         try
         {
            // When an OlderQuickMode value exists, it is copied back into QuickMode and then
            // cleared, so the restore happens only once.
            if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
            {
               LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
               LocalDBManager.Instance.SetDBSetting("OlderQuickMode", null);
            }
         }
         catch (Exception ex)
         {
         }

         try
         {
            // When RequiredWorkoutToLevelUp equals 999, only the exercise flags are reset and the
            // page pops to root, with no server save and no message.
            if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp == 999)
            {
               foreach (var exercise in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
               {
                  LocalDBManager.Instance.SetDBSetting($"workout{exercise.Id}", "false");
               }

               await PagesFactory.PopToRootAsync(false);
               return;
            }
         }
         catch (Exception ex)
         {
         }

         // The save and the two settings below read CurrentWorkoutTemplate, so they must run
         // before it is cleared further down.
         var saveWorkoutInfo = await SolmeVelRestClient.Instance.SaveGetWorkoutInfo(CurrentLog.Instance.CurrentWorkoutTemplate.Id);

         LocalDBManager.Instance.SetDBSetting("last_workout_label", CurrentLog.Instance.CurrentWorkoutTemplate.Label);
         LocalDBManager.Instance.SetDBSetting("lastDoneProgram", CurrentLog.Instance.CurrentWorkoutTemplate.Id.ToString());

         // For each exercise, its logged series are dropped from the in-memory map and its workout
         // flag is set to "false". If a swap exists for this workout and exercise, the swapped-in
         // target is also reset and removed from FinishedExercices.
         foreach (var exerciceModel in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
         {
            if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(exerciceModel.Id))
            {
               CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(exerciceModel.Id);
            }

            LocalDBManager.Instance.SetDBSetting($"workout{exerciceModel.Id}", "false");

            try
            {
               if (((App)App.Current).SwapExericesContexts.Swaps.Any(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id 
                                                                       && c.SourceExerciseId == exerciceModel.Id))
               {
                  // The First call uses the same predicate as the Any check above, so a match
                  // exists. If TargetExerciseId has no value, .Value throws and the surrounding
                  // catch skips the rest for this exercise.
                  var targetExerciseId = ((App)App.Current).SwapExericesContexts.Swaps.First(c =>
                     c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id
                     && c.SourceExerciseId== exerciceModel.Id).TargetExerciseId.Value;

                  var targetExercise = (App.Current as App)?.FinishedExercices.FirstOrDefault(x => x.Id == targetExerciseId);
                  if (targetExercise != null)
                  {
                     //Set the state of the target exercise
                     LocalDBManager.Instance.SetDBSetting($"workout{targetExerciseId}", "false");   
                     (App.Current as App)?.FinishedExercices.Remove(targetExercise);
                  }
               }
            }
            catch (Exception e)
            {
            }
         }

         // Clearing these ends the session in CurrentLog, and it has to come after the loop
         // because the loop reads CurrentWorkoutTemplate.
         CurrentLog.Instance.CurrentWorkoutTemplate = null;
         CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
         CurrentLog.Instance.WorkoutStarted = false;


         var firstname = LocalDBManager.Instance.GetDBSetting("firstname").Value;

         var popupMessage = AppResources.Congratulations + " " + firstname + "!";

         try
         {
            // For example, a RemainingToLevelUp of 3 appends the level-up sentence with 3 in it.
            // At 0 or below, only the congratulation text is sent.
            if (saveWorkoutInfo != null && saveWorkoutInfo.RecommendedProgram != null)
            {
               if (saveWorkoutInfo.RecommendedProgram.RemainingToLevelUp > 0)
               {
                  popupMessage += $" {AppResources.YouAre1WorkoutCloserToNewExercisesYourProgramWillLevelUpIn} {saveWorkoutInfo.RecommendedProgram.RemainingToLevelUp} {AppResources.WorkoutsFullStop}";
               }
            }

            // The message is posted only when the save returned a result, but navigation to root
            // happens either way, including from the catch.
            if (saveWorkoutInfo != null)
            {
               MessagingCenter.Send(new FinishWorkoutMessage()
               {
                  PopupMessage = popupMessage,
               }, nameof(FinishWorkoutMessage));
            }

            await PagesFactory.PopToRootAsync(false);
         }
         catch (Exception e)
         {
            await PagesFactory.PopToRootAsync(false);
         }
      }

      private async void Finish_Workout(object sender, ItemTappedEventArgs e)
      {
         try
         {
            if (contextMenuStack != null)
            {
               HideContextButton();
            }

            if (Device.RuntimePlatform.Equals("iOS"))
            {
               Device.BeginInvokeOnMainThread(() =>
               {
                  ExerciseListView.BeginRefresh();
                  ExerciseListView.EndRefresh();
               });
            }
           
            var serieRef = (WorkoutLogSerieModelRef)e.Item;
            if (serieRef != null)
            {
               // A tap on an unfinished series clears the selection so no highlight remains, and
               // does nothing else.
               if (!serieRef.IsFinished)
               {
                  if (ExerciseListView.SelectedItem != null)
                     ExerciseListView.SelectedItem = null;

                  return;
               }

               //Force update cell
               serieRef.IsFinished = true;
               serieRef.IsEditing = true;
               serieRef.IsNext = true;
               // IsCellUpdated is toggled rather than set, so each tap changes its value. On
               // platforms other than iOS it is toggled a second time below.
               ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;

               if (Device.RuntimePlatform.Equals("iOS"))
               {
                  // On iOS, flipping the size flag and reassigning ItemsSource makes the list
                  // re-measure the tapped cell.
                  serieRef.IsSizeChanged = !serieRef.IsSizeChanged;
                  ExerciseListView.ItemsSource = exerciseItems;
               }
               else
               {
                  ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
               }
            }

            // The iOS refresh runs both before and after the updates, each time queued on the main
            // thread.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
               Device.BeginInvokeOnMainThread(() =>
               {
                  ExerciseListView.BeginRefresh();
                  ExerciseListView.EndRefresh();
               });
            }
         }
         catch (Exception exc)
         {
            
         }
      }
	}
}
