/*
 * Runs the workout exercise page's appearance logic, ending or switching a workout, and finishing
 * an exercise's sets. OnAppearing subscribes to set and exercise messages and hides the keyboard.
 * It then either confirms a workout change or handles the pending states kept in CurrentLog: a
 * settings reload, locally added exercises, the welcome prompt, the return from an ended exercise,
 * and an all-finished check. ChangingWorkout saves the current template, clears the shared
 * CurrentLog workout state, and returns to the root page. Finished_Clicked handles a finished
 * exercise in one of three ways: it moves a unilateral exercise to its second side, re-saves
 * edited sets, or confirms finishing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Globalization;
using Plugin.Toast;
using SolmeVel.Helpers;
using SolmeVel.Message;
using Acr.UserDialogs;
using Newtonsoft.Json;
using SolmeVel.Resx;
using SolmeVel.Views;
using System.Threading.Tasks;
using SolmeVel.Layout;
using SolmeVel.Constants;
using System.Runtime.CompilerServices;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Records the analytics screen name before any other setup, so it is logged even if a
            // later step throws.
            _firebase.SetScreenName("cyravio_workout_exercise");

            try
            {
                isAppear = true;

                // Each handler forwards message data to a page method. SaveSetMessage also passes
                // whether the whole exercise is finishing.
                MessagingCenter.Subscribe<SaveSetMessage>(this, "SaveSetMessage", (obj) =>
                {
                    SaveSetMessageTapped(obj.model, obj.IsFinishExercise);
                });

                MessagingCenter.Subscribe<UpdateSetTitleMessage>(this, "UpdateSetTitleMessage", (obj) =>
                {
                    UpdateSetTitleMessageTapped(obj.model);
                });

                MessagingCenter.Subscribe<OneRMChangedMessage>(this, "OneRMChangedMessage", (obj) =>
                {
                    UpdateOneRM(obj.model, obj.Weight, obj.Reps);
                });
				
                MessagingCenter.Subscribe<DeleteSetMessage>(this, "DeleteSetMessage", (obj) =>
                {
                    DeleteSetMessageTapped(obj.model);
                });

                MessagingCenter.Subscribe<CellUpdateMessage>(this, "CellUpdateMessage", (obj) =>
                {
                    // Flipping IsCellUpdated, rather than setting it to a fixed value, means every
                    // message changes the property and triggers a cell refresh.
                    ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                });

                MessagingCenter.Subscribe<WeightRepsUpdatedMessage>(this, "WeightRepsUpdatedMessage", (obj) =>
                {
                    UpdateWeoghtRepsMessageTapped(obj.model);
                });

                MessagingCenter.Subscribe<AddSetMessage>(this, "AddSetMessage", (obj) =>
                {
                    AddSetMessageTapped(obj.model);
                });
                // ResignedField runs on a background task without being awaited, so the page keeps
                // loading while it runs.
                Task.Factory.StartNew(async () =>
                {
                    (SlideMenu as RightSideMasterPage).ResignedField();
                });
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            }
            catch (Exception e)
            {

            }

            try
            {
                // Coming from the Me page only runs ConfirmChangeWorkout, and every list-refresh
                // step below is skipped.
                if (IsFromMePage())
                {
                    ConfirmChangeWorkout();
				}
				else
                {
                    if (IsSettingsChanged)
                    {
						try
                        {
                            // Open exercises are cleared and the flag is reset before the dialog
                            // shows. Cancelling the reload therefore still drops them, and the
                            // prompt will not appear again.
                            OpenExercises.Clear();
                            IsSettingsChanged = false;

						var config = new ConfirmConfig()
						{
							Message = "Reload " +
							CurrentLog.Instance.WorkoutTemplateCurrentExercise.Label + "?",
							Title = "Settings changed",
							OkText = "Reload",
							CancelText = AppResources.Cancel,
							OnAction = async ok =>
							{
                                if (ok)
                                {
                                    // Only the exercise whose Id matches CurrentLog's current
                                    // exercise is reloaded. If none matches, choosing Reload does
                                    // nothing.
                                    var model = exerciseItems.Where(x => x.Id == CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id).FirstOrDefault();

                                    if (model != null)
									{
                                        model.RecoModel = null;
										Timer.Instance.StopTimer();

                                        // The per-exercise set cache is created lazily, so
                                        // ContainsKey below never runs on a null dictionary.
                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                                        {
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                                        }

                                        // Only an exercise with cached sets has them dropped and
                                        // its generation timestamps moved one day back. For Id 42,
                                        // the keys are "NbRepsGeneratedTime42Normal" and
                                        // "NbRepsGeneratedTime42RestPause".
                                        if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(model.Id))
                                        {
                                            CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(model.Id);
                                            model.Clear();
                                            try
                                            {
                                                LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
                                                LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());
                                            }
                                            catch (Exception)
                                            {

                                            }

                                            model.RecoModel = null;
                                        }

                                        // On iOS, the list is refreshed on the main thread so the
                                        // cleared exercise redraws.
                                        if (Device.RuntimePlatform.Equals("iOS"))
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                ExerciseListView.BeginRefresh();
                                                ExerciseListView.EndRefresh();
                                            });
                                        }

										// A throwaway Button carries the exercise as its
										// BindingContext, so CellHeaderTapped runs as if that
										// exercise's header were tapped.
										var button = new Button();
										button.BindingContext = model;
										                                            CellHeaderTapped(button, null);
									}
								}
							}
						};
						// Because the delay is awaited, the rest of OnAppearing waits about 100 ms
						// before the dialog opens. The dialog itself does not block.
						await Task.Delay(100);
						Acr.UserDialogs.UserDialogs.Instance.Confirm(config);
                        }
                        catch(Exception)
                        {
                            
                        }

					}

					// The list is only rebuilt when both flags are set, and both are cleared
					// afterwards so the next appearance skips the reload.
					if (CurrentLog.Instance.IsAddingExerciseLocally && CurrentLog.Instance.IsAddedExercises)
					{
                        OpenExercises.Clear();
	                    await UpdateExerciseList();
	                    CurrentLog.Instance.IsAddingExerciseLocally = false;
						CurrentLog.Instance.IsAddedExercises = false;
					}
					if (!Config.ShowWelcomePopUp2 && !App.IsWelcomePopup2)
					{
                        // The outer condition already skips this block once the prompt has
                        // shown, so later steps of this method still run.
                        if (App.IsWelcomePopup2){
                            return;
                        }
                        // The flag is set before the dialog opens, so the prompt shows at most
                        // once while App.IsWelcomePopup2 stays true.
                        App.IsWelcomePopup2 = true;

						var config0 = new ConfirmConfig()
						{
							Message = AppResources.ShowWelcomePopUp2Messagge,
							Title = AppResources.ShowWelcomePopUp2Title,
							OkText = AppResources.GotIt,
							CancelText = AppResources.RemindMe,
							OnAction = async ok =>
							{
								if (ok)
								{
									// Got it stores true, which stops the outer condition from
									// ever passing again. Remind me stores false, so the prompt
									// can return once App.IsWelcomePopup2 is false again.
									Config.ShowWelcomePopUp2 = true;
								}
								else
								{
									Config.ShowWelcomePopUp2 = false;
								}
							}
						};
						await Task.Delay(100);
						Acr.UserDialogs.UserDialogs.Instance.Confirm(config0);
					}

					try
					{
						// Any leftover swap context is dropped each time the page appears.
						if (CurrentLog.Instance.SwapContext != null)
						{
							CurrentLog.Instance.SwapContext = null;
						}
					}
					catch (Exception) { }
					try
					{
						// This runs only on the first appearance after an exercise ends. The flag
						// is cleared at once so it runs a single time.
						if (CurrentLog.Instance.IsFromEndExercise && exerciseItems.Count > 0)
						{
							CurrentLog.Instance.IsFromEndExercise = false;

							ExerciseListView.ItemsSource = exerciseItems;

                            // Each query picks the first match in list order. For example, with
                            // exercises A (finished), B and C (unfinished, none marked next), B
                            // becomes the next exercise.
                            var finishedExercise = exerciseItems.Where(x => x.IsFinished == true).FirstOrDefault();
							var unfinishedExercise = exerciseItems.Where(x => x.IsFinished == false).FirstOrDefault();
							var nextExercise = exerciseItems.Where(x => x.IsNextExercise == true).FirstOrDefault();

                            if (finishedExercise != null && unfinishedExercise != null && nextExercise == null)
                            {
                                //next exercise
                                unfinishedExercise.IsNextExercise = true;
                                // An exercise that already has a recommendation only refetches it.
                                // Otherwise its header tap is simulated to load and expand it.
                                if (unfinishedExercise.RecoModel != null)
								{
									FetchReco(unfinishedExercise);
                                }
                                else
                                {
									var button = new Button();
									button.BindingContext = unfinishedExercise;
									CellHeaderTapped(button, null);
								}
                            }
                            else if (nextExercise != null && nextExercise.Count > 0)
							{
								var setList = new List<WorkoutLogSerieModelRef>();
								foreach (WorkoutLogSerieModelRef ice in nextExercise)
								{
									setList.Add(ice);
								}
								ScrollToSnap(setList, nextExercise);
							}
						}

					}
					catch (Exception)
					{

					}


					try
					{
						// This looks for a real exercise that is still open. Items flagged
						// IsFinishWorkoutExe are the finish-workout entry, not exercises.
						var all_not_finished_exercise = exerciseItems.Where(x => x.IsFinished == false && x.IsFinishWorkoutExe == false).FirstOrDefault();
						var finishExeSeries = exerciseItems.Where(x => x.IsFinishWorkoutExe == true).FirstOrDefault();

						// The finish prompt needs every real exercise finished, a non-empty list,
						// and a finish-workout entry present.
						if (all_not_finished_exercise == null && exerciseItems.Count > 0)
						{
							if (finishExeSeries != null)
							{
								// The finish-workout entry is marked finished before the prompt,
								// so it stays finished even if the user cancels.
								exerciseItems.Where(x => x.IsFinishWorkoutExe == true).FirstOrDefault().IsFinished = true;
								try
								{
									var config0 = new ConfirmConfig
									{
										Message = "Finish and save workout?",
										Title = "All exercises finished",
										OkText = "Finish and save",
										CancelText = AppResources.Cancel,
										OnAction = async ok =>
										{
											if (ok)
											{
                                                FinishWorkout_Tapped(this, EventArgs.Empty);
											}
										}
									};
									UserDialogs.Instance.Confirm(config0);
								}
								catch (Exception)
								{

								}
							}
						}


					}
					catch (Exception)
					{
					}

					// The list source is assigned again at the end, so the view shows the current
					// exerciseItems after every step above.
					ExerciseListView.ItemsSource = exerciseItems;
				}


			}
			catch (Exception)
			{

			}
            



		}

		/// <summary>
		/// Ends the current workout template and sends the user back to the root page. It restores
		/// the saved quick-mode setting, then either marks the exercises as not done or saves the
		/// workout, and finally clears CurrentLog's workout state.
		/// </summary>
		async void ChangingWorkout()
		{
			try
			{
				try
				{
					// A quick-mode value backed up under OlderQuickMode is copied back to
					// QuickMode, and the backup is cleared so it is restored only once.
					if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
					{
						LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
						LocalDBManager.Instance.SetDBSetting("OlderQuickMode", null);
					}
				}
				catch (Exception)
				{

				}


				try
				{
					// For this group value, each exercise's setting is set to "false" and the
					// method returns without saving. For template 5 and exercise 12, the key is
					// "workout5exercise12".
					if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp == 999)
					{
						foreach(var ex in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises){
							LocalDBManager.Instance.SetDBSetting($"workout{CurrentLog.Instance.CurrentWorkoutTemplate.Id}exercise{ex.Id}", "false");
						}
						await PagesFactory.PopToRootAsync();
						return;
					}
				}
				catch (Exception)
				{

				}

				// The save is awaited before any state is cleared. If it throws, the outer catch
				// skips the rest, and the template stays in CurrentLog.
				var saveTask = await SolmeVelRestClient.Instance.SaveWorkoutV2(CurrentLog.Instance.CurrentWorkoutTemplate.Id);
                try
                {
                    // Other pages receive UpdatedWorkoutMessage only when the server reports
                    // success. The last-workout settings are written either way.
                    if (saveTask.Result)
					{
						MessagingCenter.Send(new UpdatedWorkoutMessage(), "UpdatedWorkoutMessage");
					}
                    LocalDBManager.Instance.SetDBSetting("last_workout_label",CurrentLog.Instance.CurrentWorkoutTemplate.Label);
                    LocalDBManager.Instance.SetDBSetting("lastDoneProgram", CurrentLog.Instance.CurrentWorkoutTemplate.Id.ToString());

                    var isSystemExercise = CurrentLog.Instance.CurrentWorkoutTemplate.IsSystemExercise;

                }
                catch (Exception)
                {

                }

                // The label is read before the template is cleared, because the alert below needs
                // it.
                string activatedGroupName = CurrentLog.Instance.CurrentWorkoutTemplate.Label;
                CurrentLog.Instance.CurrentWorkoutTemplate = null;
				CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
				CurrentLog.Instance.WorkoutStarted = false;

				var firstname = LocalDBManager.Instance.GetDBSetting("firstname").Value;
				//UserDialog
				try
				{
					var config0 = new AlertConfig
					{
						Title = AppResources.GotIt + " " + firstname + "!",
						Message = "Your next workout will be " + activatedGroupName + ".",
						OkText = AppResources.Ok,
						OnAction = async () =>
						{
							// Returning to the root page waits until the user dismisses the alert.
							await PagesFactory.PopToRootAsync();
						}
					};
					UserDialogs.Instance.Alert(config0);
				}
				catch (Exception e)
				{
					// If the alert cannot be shown, the page still returns to the root page.
					await PagesFactory.PopToRootAsync();
				}

			}
			catch (Exception)
			{

			}

		}

		/// <summary>
		/// Handles the finish action for one exercise. A unilateral exercise on its first side
		/// moves to side two. An already-finished exercise re-saves its sets. Any other exercise
		/// asks for confirmation before FinishExercise runs.
		/// </summary>
		async void Finished_Clicked(ExerciseWorkSetsModel model)
		{
			try
			{
                if (model.IsFirstSide && model.IsUnilateral)
				{
                    //unilateral exercise
                    model.IsFirstSide = false;


					var setList = new List<WorkoutLogSerieModelRef>();
					// Every set is reset to side two, unfinished, inactive and not editing, so the
					// same sets are logged again for the second side.
					foreach (WorkoutLogSerieModelRef setItem in model)
					{
                        
                        setItem.IsFirstSide = false;
						setItem.IsFinished = false;

						setItem.IsNext = false;
						setItem.IsActive = false;

						setItem.IsEditing = false;
						setList.Add(setItem);
					}

					// The first set becomes the active next set, and its weight seeds
					// App.PCWeight.
					var nextModel = (WorkoutLogSerieModelRef)model.First();
					nextModel.IsNext = true;
					nextModel.IsActive = true;

					App.PCWeight = Convert.ToDecimal(nextModel.WeightDouble, CultureInfo.InvariantCulture);
					ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
					// A missing timer_autoset setting defaults to "true" before it is read.
					if (LocalDBManager.Instance.GetDBSetting("timer_autoset") == null)
					{
						LocalDBManager.Instance.SetDBSetting("timer_autoset", "true");
					}
					if (LocalDBManager.Instance.GetDBSetting("timer_autoset").Value == "true")
					{
						// The full-screen timer popup opens only when that setting is "true" and
						// the timer is already running. It shows the remaining seconds and the
						// next set.
						if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true" && Timer.Instance.State == "RUNNING")
						{
							popup = new TimerPopup(model.IsPlate);


							popup.RemainingSeconds = Convert.ToString(Timer.Instance.Remaining);

							popup.popupTitle = "";
							if (nextModel.IsBodyweight)
							{
								if (popup != null)
								{
									popup.SetTimerRepsSets(string.Format("{0} x Body", nextModel.Reps).ReplaceWithDot());
									popup.SetReadyForTitle();
								}
							}
							else
							{
								if (popup != null)
								{
									// Arguments are reordered by index: 8 reps at 60 kg give "8 x
									// 60.00 kg ". The unit is lbs for any massunit other than
									// "kg".
									popup.SetTimerRepsSets(string.Format("{2} x {0:0.00} {1} ", nextModel.WeightDouble, LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs", nextModel.Reps).ReplaceWithDot());
									popup.SetReadyForTitle();
								}
							}
							popup.SetTimerText();
							TimerBased = false;
							Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, true);
						}
					}
					else
					{
						// When auto-set is off, the global time is saved as timer_remaining
						// instead of opening a popup.
						LocalDBManager.Instance.SetDBSetting("timer_remaining", App.globalTime.ToString());
					}

					ScrollToSnap(setList, model);
					if (Device.RuntimePlatform.Equals("iOS"))
					{
						// On iOS, flipping IsSizeChanged on the first set makes its cell
						// re-layout. Other platforms scroll that set to the top on the main
						// thread.
						setList.First().IsSizeChanged = !setList.First().IsSizeChanged;
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ExerciseListView.ScrollTo(setList.First(), ScrollToPosition.Start, false);
						});
					}

					// The side-two alert shows only when the full-screen timer is off.
					if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value != "true")
					{
						var tconfig = new AlertConfig
						{
							Title = "Well done! Now do all sets for side 2",
							OkText = AppResources.Ok
						};
						UserDialogs.Instance.Alert(tconfig);
					}
					return;
				}else if (model.IsFinished)
				{
					//update
					foreach (WorkoutLogSerieModelRef item in model)
					{
                        // Each set is sent to the server one at a time, with its current reps and
                        // weight, under the same log Id.
                        var tWorkoutLogSerieModel = new WorkoutLogSerieModel
						{
							Id = item.Id,
							Reps = item.Reps,
							Weight = item.Weight,
							Exercice = GetExerciseModel(model)
						};

						await SolmeVelRestClient.Instance.EditWorkoutLogSeries(tWorkoutLogSerieModel);
                    }
                    // After re-saving, the exercise loses its next flag and its loaded sets, and
                    // the list refreshes.
                    model.IsNextExercise = false;
					model.Clear();
					ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
				}
				else
				{
					var config = new ConfirmConfig
					{
						Title = "Finish and save " + model.Label + "?",
						OkText = "Finish and save",
						CancelText = AppResources.Cancel,
						OnAction = async ok =>
						{
							if (ok)
							{
                                // FinishExercise runs only after the user confirms. Cancel leaves
                                // the exercise unchanged.
                                FinishExercise(model);
							}
						}
					};
					UserDialogs.Instance.Confirm(config);
				}


			}
			catch (Exception)
			{

			}
		}
    }
}
