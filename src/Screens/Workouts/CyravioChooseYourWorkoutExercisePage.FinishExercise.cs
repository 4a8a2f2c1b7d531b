/*
 * Handles the end of an exercise and the confirm dialogs for changing or saving a workout on the
 * workout exercise page. FinishExercise checks connectivity, bumps per-day counters in the local
 * settings store, and sends the finished sets to the server. It then records the light-session
 * state and, if logging succeeded, marks the exercise done locally, saves the context and pushes
 * the end-of-exercise page. The confirm dialogs pass the user's answer to ChangeWorkoutConfirmed
 * or SaveWorkoutConfirmed. Most failures are swallowed, and the main ones are reported to Crashes.
 */
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Settings;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

using SolmeVel.Layout;
using SolmeVel.Screens.Exercises;

namespace SolmeVel.Screens.Workouts
{
	public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage
	{
		/// <summary>
		/// Callback for the change-workout dialog: OK runs ChangingWorkout, while cancel pops the
		/// current page without animation.
		/// </summary>
		async void ChangeWorkoutConfirmed(bool ok)
		{
			if (ok)
			{
				ChangingWorkout();
			}
			else
			{
				await PagesFactory.PopAsync(false);
			}
		}

		/// <summary>
		/// Callback for the finish-and-save dialog; only OK acts, reusing the finish-workout tap
		/// handler with this page as sender.
		/// </summary>
		async void SaveWorkoutConfirmed(bool ok)
		{
			if (ok)
			{
				FinishWorkout_Tapped(this, EventArgs.Empty);
			}
		}

		async void CheckExercise1RM(long id)
		{
			try
			{
				CurrentLog.Instance.Exercise1RM.ContainsKey(id);
			}
			catch (Exception)
			{
			}
		}

		async void ConfirmChangeWorkout()
		{
			try
			{
				// The message embeds the current template's label; OnAction receives true for OK
				// and false for cancel.
				ConfirmConfig config = new ConfirmConfig()
				{
					Message = "Change program and do " + CurrentLog.Instance.CurrentWorkoutTemplate.Label + " next?",
					Title = "",
					OkText = "Select workout",
					CancelText = AppResources.Cancel,
					OnAction = ChangeWorkoutConfirmed
				};
				// The user's choice is handled later through OnAction, not by this method.
				UserDialogs.Instance.Confirm(config);
			}
			catch (Exception)
			{
			}
		}

		async void FinishExercise(ExerciseWorkSetsModel model)
		{
			try
			{
				// With no network, the method alerts and returns before any counter or log is
				// touched.
				if (!CrossConnectivity.Current.IsConnected)
				{
					await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
					return;
				}
				try
				{
					// The key includes today's date, so each calendar day has its own counter; for
					// example, the third exercise finished on a day stores "3".
					if (LocalDBManager.Instance.GetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date)) == null)
					{
						LocalDBManager.Instance.SetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date), "1");
					}
					else
					{
						int exercisesCount = int.Parse(LocalDBManager.Instance.GetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date)).Value);
						exercisesCount++;
						LocalDBManager.Instance.SetDBSetting(string.Format("Exercises{0}", DateTime.Now.Date), string.Format("{0}", exercisesCount));
					}
				}
				catch (Exception)
				{
				}

				// Starts true and becomes false only on a false server response or an exception in
				// the logging block; it gates every local completion step below.
				bool result = true;
				try
				{
					CurrentLog.Instance.EndExerciseActivityPage = GetType();
					// Set from the first work set and carried onto that set and every finished set
					// after it; finished sets before it get null.
					int? rir = null;
					List<WorkoutLogSerieModel> serieModelList = new List<WorkoutLogSerieModel>();
					foreach (WorkoutLogSerieModelRef serie in model)
					{
						if (serie.IsFinished)
						{
							if (serie.IsFirstWorkSet)
							{
								rir = serie.RIR;
							}
							WorkoutLogSerieModelEx serieModel = new WorkoutLogSerieModelEx()
							{
								Exercice = new ExerciceModel() { Id = model.Id },
								Reps = serie.Reps,
								UserId = CurrentLog.Instance.ExerciseLog.UserId,
								Weight = serie.Weight,
								RIR = rir,
								IsWarmups = serie.IsWarmups
							};
							// Warm-ups are still sent to the server but are not counted in the
							// daily Sets counter.
							if (!serie.IsWarmups)
							{
								if (LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)) == null)
								{
									LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), "1");
								}
								else
								{
									int setsCount = int.Parse(LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)).Value);
									setsCount++;
									LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), string.Format("{0}", setsCount));
								}
							}
							serieModelList.Add(serieModel);
						}
					}
					// With no finished sets there is no server call and result stays true, so the
					// exercise still completes.
					if (serieModelList.Count > 0)
					{
						BooleanModel response = await SolmeVelRestClient.Instance.AddWorkoutLogSerieList(serieModelList);
						result = result && response.Result;
						CurrentLog.Instance.LastSerieModelList = serieModelList;
					}

					DateTime? maxChallengeDate = null;
					try
					{
						string setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
						string exerciseId = string.Format("{0}", model.Id);
						// maxChallengeDate is set only when the stored recommendation for this
						// exercise and set style reads "max".
						if (LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + setStyle + "challenge") != null && LocalDBManager.Instance.GetDBReco("RReps" + exerciseId + setStyle + "challenge").Value == "max")
						{
							maxChallengeDate = DateTime.Now;
						}
						// Not awaited and its result is unchecked; errors raised while building
						// the model, such as a null BodyPartId, are swallowed without changing
						// result.
						SolmeVelRestClient.Instance.AddUpdateExerciseUserLightSessionWithBodyPart(new LightSessionModel()
						{
							ExerciseId = model.Id,
							IsLightSession = CurrentLog.Instance.RecommendationsByExercise[model.Id].IsLightSession,
							MaxChallengeDate = maxChallengeDate,
							BodypartId = model.BodyPartId.Value,
							IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true",
							WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id
						});
					}
					catch (Exception)
					{
					}
				}
				catch (Exception ex)
				{
					// Any other failure in logging is tracked with its stack trace and sets result
					// false, so no local completion happens.
					var properties = new Dictionary<string, string>
					{
						{ "FinishExercise", ex.StackTrace ?? "" }
					};
					Crashes.TrackError(ex, properties);
					result = false;
				}

				try
				{
					if (result)
					{
						if (Timer.Instance.State == "RUNNING")
						{
							await Timer.Instance.StopTimer();
						}
						// Adds the exercise to the app's finished list only if no entry with the
						// same Id exists.
						if ((Application.Current as App)?.FinishedExercices.FirstOrDefault(x => x.Id == model.Id) == null)
						{
							(Application.Current as App)?.FinishedExercices.Add(GetExerciseModel(model));
						}
						// Marks this exercise as done for the current workout template.
						LocalDBManager.Instance.SetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, model.Id), "true");
						// Both generation times for this exercise are set to one day before now.
						LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
						LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());
						DependencyService.Get<IFirebase>().LogEvent("finished_exercise", "");
						// Drops this exercise's in-progress series, then saves the context so the
						// removal persists.
						if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(model.Id))
						{
							CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(model.Id);
						}
						((App)Application.Current).WorkoutLogContext.WorkoutLogSeriesByExerciseRef = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef;
						((App)Application.Current).WorkoutLogContext.SaveContexts();
						CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(model);
						CurrentLog.Instance.IsFromExercise = false;
						// Flags are set and the model cleared before EndExercisePage is pushed.
						model.IsNextExercise = false;
						model.IsFinished = true;
						model.Clear();
						await PagesFactory.PushAsync<EndExercisePage>(false);

						// Picks the first unfinished exercise on the page and fetches its data
						// only when it has no recommendation yet.
						ExerciseWorkSetsModel nextExercise = exerciseItems.Where(x => !x.IsFinished).FirstOrDefault();
						if (nextExercise != null && nextExercise.RecoModel == null)
						{
							FetchNextExerciseBackgroundData(nextExercise);
						}
					}
				}
				catch (Exception ex)
				{
					// A failure here is reported and shown as a connection alert, even though some
					// local steps may already have run.
					var properties = new Dictionary<string, string>
					{
						{ "FinishExerciseResultHandle", ex.StackTrace ?? "" }
					};
					Crashes.TrackError(ex, properties);
					await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
				}
			}
			catch (Exception)
			{
			}
		}

		async void ConfirmFinishAndSave()
		{
			try
			{
				// The title embeds the template label, and OK routes to SaveWorkoutConfirmed.
				ConfirmConfig config = new ConfirmConfig()
				{
					Title = "Finish and save " + CurrentLog.Instance.CurrentWorkoutTemplate.Label + "?",
					OkText = "Finish and save",
					CancelText = AppResources.Cancel,
					OnAction = SaveWorkoutConfirmed
				};
				UserDialogs.Instance.Confirm(config);
			}
			catch (Exception)
			{
			}
		}
	}
}
