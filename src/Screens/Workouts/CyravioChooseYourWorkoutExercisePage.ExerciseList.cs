/*
 * Builds the exercise list for the current workout template and decides what happens to the
 * exercise marked as next. UpdateExerciseList fills the shared CurrentLog cache from the app's
 * workout contexts when that cache is empty. It then maps each template exercise to an
 * ExerciseWorkSetsModel, using the swap target where a swap is recorded, and marks finished items
 * from local settings. A known next exercise goes to FetchReco, after a light-session prompt if it
 * was last logged over 9 days ago; a new one goes to RunExercise, which prompts for weight or reps
 * before SetUpCompletePopup. The tap handlers open the add-exercises page, showing an explanatory
 * popup first until the user accepts it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using SolmeVel.Layout;
using Plugin.Connectivity;
using SolmeVel.Resx;
using SolmeVel.Helpers;
using Acr.UserDialogs;
using Plugin.Settings;
using System.Globalization;
using Plugin.SegmentedControl.Abstractions;
using SolmeVelWebApiSharedModel;
using SlideOverKit;
using Newtonsoft.Json;

namespace SolmeVel.Screens.Workouts
{
	public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
	{
		/// <summary>
		/// Rebuilds exerciseItems from CurrentLog.Instance.CurrentWorkoutTemplate and binds it to
		/// ExerciseListView. Any exception escaping the outer try ends in an internet-connection
		/// alert, and the list is then not bound.
		/// </summary>
		private async Task UpdateExerciseList()
		{
			// Items are collected in this local list; exerciseItems is emptied now and only
			// replaced once the loop has finished.
			ObservableCollection<ExerciseWorkSetsModel> exercises = new ObservableCollection<ExerciseWorkSetsModel>();
			exerciseItems = new ObservableCollection<ExerciseWorkSetsModel>();
			try
			{
				
				try
				{
					// The cache is filled only when it exists but is empty. If it is null, the
					// ContainsKey call below throws, the inner catch swallows it, and the template
					// keeps its own Exercises.
					if (CurrentLog.Instance.WorkoutsByExercise != null && CurrentLog.Instance.WorkoutsByExercise.Count == 0)
					{
						var newWork = ((App)App.Current).WorkoutListContexts.WorkoutsByExercise;
						if (newWork != null)
						{
							// Prefill cache if it's empty with local exercices
							CurrentLog.Instance.WorkoutsByExercise = newWork;
						}
					}
					LblWorkoutName.Text = CurrentLog.Instance.CurrentWorkoutTemplate.Label;
					// A cached entry for this template id replaces the template's exercise list,
					// so the loop below walks the cached list.
					if(CurrentLog.Instance.WorkoutsByExercise.ContainsKey(CurrentLog.Instance.CurrentWorkoutTemplate.Id))
					{
						CurrentLog.Instance.CurrentWorkoutTemplate.Exercises = CurrentLog.Instance.WorkoutsByExercise[CurrentLog.Instance.CurrentWorkoutTemplate.Id];
					}

				}
				catch (Exception ex)
				{
				}

				// One-based position used for CountNo, e.g. the second of five exercises reads "2
				// of 5". It advances once per template exercise, even when a swap fallback adds no
				// item.
				int count = 1;

				foreach (ExerciceModel ee in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
				{
					// IsNextExercise comes only from membership in OpenExercises; IsSelected
					// always starts false.
					ExerciseWorkSetsModel x = new ExerciseWorkSetsModel
					{
						Id = ee.Id,
						IsBodyweight = ee.IsBodyweight,
						IsEasy = ee.IsEasy,
						IsNextExercise = OpenExercises.Contains(ee.Id) ? true : false,
						IsSwapTarget = ee.IsSwapTarget,
						IsFinished = ee.IsFinished,
						IsSystemExercise = ee.IsSystemExercise,
						IsNormalSets =ee.IsNormalSets,
						IsUnilateral = ee.IsUnilateral,
						IsTimeBased = ee.IsTimeBased,
						IsMedium = ee.IsMedium,
						BodyPartId = ee.BodyPartId,
						Label = ee.Label,
						VideoUrl = ee.VideoUrl,
						WorkoutGroupId = ee.WorkoutGroupId,
						RepsMaxValue = ee.RepsMaxValue,
						RepsMinValue = ee.RepsMinValue,
						IsPlate = ee.IsPlate,
						Timer =ee.Timer,
						IsSelected = false,
						CountNo = string.Format("{0} of {1}", count, CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Count)
					};
					// SetStyle falls back to "RestPause" when unset, so for exercise 42 the
					// cleared reco key is "RReps42RestPausechallenge".
					string SetStyle = LocalDBManager.Instance.GetDBSetting("SetStyle")?.Value ?? "RestPause";
					LocalDBManager.Instance.SetDBReco("RReps" + ee.Id.ToString() + SetStyle +"challenge", "");


					//if the exercise has no running swap
					if (!((App)App.Current).SwapExericesContexts.Swaps.Any(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.SourceExerciseId == x.Id))
					{

                        // An exercise with no swap for this workout is never shown as a swap
                        // target, whatever its source flag says.
                        x.IsSwapTarget = false;

						// Ajout du statut Finished pour l'UI
						if (LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, x.Id)) != null
								&& LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, x.Id)).Value == "true")
						{
							// The finished key pairs template and exercise ids, e.g. template 7
							// and exercise 42 give "workout7exercise42". A value of "true" marks
							// the item finished and removes it as next.
							x.IsFinished = true;
							x.IsNextExercise = false;
						}

                        exercises.Add(x);
                    }
					else
					{
						try
						{

							// Takes the first matching swap. A null TargetExerciseId throws here
							// and falls into the catch below.
							long SwapExId = ((App)App.Current).SwapExericesContexts.Swaps.First(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id
									&& c.SourceExerciseId == x.Id).TargetExerciseId.Value;




							GetExerciseRequest request = new GetExerciseRequest();
							request.ExerciseId = SwapExId;

							// The target exercise is fetched from the server, and its finished
							// state is looked up under the target's id, not the source's.
							var ex = await SolmeVelRestClient.Instance.GetExercise(request);
							ExerciseWorkSetsModel ll = GetExerciseWorkSetModel(ex);
							// The position label still follows the source exercise's place in the
							// template.
							ll.CountNo = string.Format("{0} of {1}", count, CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Count);
							// Ajout du statut Finished pour l'UI
							if (LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, ll.Id)) != null
									&& LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, ll.Id)).Value == "true")
							{
								ll.IsFinished = true;
								ll.IsNextExercise = false;
							}
							ll.IsSwapTarget = true;
							exercises.Add(ll);
                        }
						catch (Exception bb)
						{
							// this case should never happen but rarely happen when the user press the back button

							var SwapefirstItem = ((App)App.Current).SwapExericesContexts.Swaps.First(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id
									&& c.SourceExerciseId == x.Id);

							// The fallback is built from details stored on the swap record. With
							// an empty Label nothing is added for this position.
							if (!string.IsNullOrEmpty(SwapefirstItem.Label))
							{
                                // IsNextExercise is checked against the target id, since the
                                // target replaces the source in the list.
                                ExerciseWorkSetsModel l = new ExerciseWorkSetsModel
                                {
                                    Id = SwapefirstItem.TargetExerciseId.Value,
                                    Label = SwapefirstItem.Label,
                                    IsBodyweight = SwapefirstItem.IsBodyweight,
                                    IsSwapTarget = true,
                                    IsSystemExercise = SwapefirstItem.IsSystemExercise,
                                    VideoUrl = SwapefirstItem.VideoUrl,
                                    IsEasy = SwapefirstItem.IsEasy,
                                    BodyPartId = SwapefirstItem.BodyPartId,
                                    IsUnilateral = SwapefirstItem.IsUnilateral,
                                    IsTimeBased = SwapefirstItem.IsTimeBased,
                                    IsPlate = SwapefirstItem.IsPlate,
                                    CountNo = string.Format("{0} of {1}", count, CurrentLog.Instance.CurrentWorkoutTemplate.Exercises.Count),
                                    IsNextExercise = OpenExercises.Contains(SwapefirstItem.TargetExerciseId.Value) ? true : false
                                };



                                l.IsSwapTarget = true;
								// Ajout du statut Finished pour l'UI
								if (LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, l.Id)) != null
										&& LocalDBManager.Instance.GetDBSetting(string.Format("workout{0}exercise{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, l.Id)).Value == "true")
								{
									l.IsFinished = true;
									l.IsNextExercise = false;
								}

                                exercises.Add(l);
                            }


						}

					}

					
					try
					{
						// Clears the per-body-part challenge setting. A null BodyPartId throws and
						// is caught, so the loop carries on to count++.
						LocalDBManager.Instance.SetDBSetting(string.Format("{0}Challenge{1}", CurrentLog.Instance.CurrentWorkoutTemplate.Id, ee.BodyPartId.Value), "");
					}
					catch (Exception hhh)
					{

					}
					// Count moves forward only after all of this exercise's branches have run.
					count++;
				}

				// If at least one item is finished and one is not, the first unfinished item is
				// also flagged next. For example, [finished, open, open] flags the second item.
				// With nothing finished, next flags come only from OpenExercises.
				ExerciseWorkSetsModel wl = exercises.Where(x => x.IsFinished == true).FirstOrDefault();
				ExerciseWorkSetsModel sw = exercises.Where(x => x.IsFinished == false).FirstOrDefault();
				if (wl != null && sw != null)
				{
                    sw.IsNextExercise = true;
                    ResetButtons();
                }


                // The finished list is published only now, so exerciseItems is never partly
                // filled.
                this.exerciseItems = exercises;

				        

				// Only the first item flagged next is acted on below.
				var nextExer = exerciseItems.Where(x => x.IsNextExercise == true).FirstOrDefault();

				// Ids 0 and -1 are left out; the finish tile added below has Id 0.
				if (nextExer != null && nextExer.Id != 0 && nextExer.Id != -1)
				{
					// The server reports whether the user has logged this exercise before and
					// when.
					var loginfos = await SolmeVelRestClient.Instance.IsNewExerciseWithSessionInfo(new ExerciceModel()
					{
						Id = nextExer.Id
					});

					if (loginfos != null)
					{
						if (!loginfos.IsNewExercise)
						{
							try
							{
								var LastLogDate = loginfos.LastLogDate;

								int? DaySinceLastSet = null;

								// Default settings are written before FetchReco, which may read
								// them.
								if(LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
								{
									LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
								}
								if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
								{
									LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
								}

								string BodyText = "";
								// Maps BodyPartId to a name for the prompt. Id 1 and unknown ids
								// leave BodyText empty, which switches the message to the exercise
								// label.
								switch (nextExer.BodyPartId)
								{
									case 1:
										break;
									case 2:
										BodyText = "Shoulders";
										break;
									case 3:
										BodyText = "Chest";
										break;
									case 4:
										BodyText = "Back";
										break;
									case 5:
										BodyText = "Biceps";
										break;
									case 6:
										BodyText = "Triceps";
										break;
									case 7:
										BodyText = "Abs";
										break;
									case 8:
										BodyText = "Legs";
										break;
									case 9:
										BodyText = "Calves";
										break;
									case 10:
										BodyText = "Neck";
										break;
									case 11:
										BodyText = "Forearm";
										break;
									default:
										break;
								}

								if (LastLogDate.HasValue)
								{
									


									// Whole days, truncated: 12.8 days gives 12. Gaps of 5 to 9
									// days pass straight to FetchReco with no prompt.
									int days = (int)(System.DateTime.Now - LastLogDate.Value).TotalDays;
									if (days >= 5 && days <= 9)
										DaySinceLastSet = days;

									// Si le dernier log est superieur à 9 jours on demande si on souhaite refaire une session light
									if (days > 9)
									{
										// With a body part name the message names it in lower
										// case; otherwise it uses the exercise label with the
										// resource "was" text.
										var confConfig = new ConfirmConfig
										{
											Title = "Light session?",
											Message = (!String.IsNullOrEmpty(BodyText) ? String.Format("The last time you trained {0} was {1} {2}", BodyText.ToLower(), days, AppResources.DaysAgoDoALightSessionToRecover) : String.Format("{0} {1} {2} {3} {4}", "The last time you trained", nextExer.Label, AppResources.was, days, AppResources.DaysAgoDoALightSessionToRecover)),
											OkText = AppResources.LightSession,
											CancelText = AppResources.Cancel
										};

										try
										{
											// Backdates the generation time by one day for both
											// set styles of this exercise, before the user
											// answers.
											LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + nextExer.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
											LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + nextExer.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());

										}
										catch (Exception vbv)
										{

										}

										// ExerciseLog is set before the dialog so the accept
										// branch can read the body part from it.
										CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
										CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(nextExer);
										// Waits for the user's answer before choosing the branch.
										bool isSessionLight = await UserDialogs.Instance.ConfirmAsync(confConfig);
										if (isSessionLight)
										{
											// The gap is capped at 50, so a 73-day gap becomes 50.
											if (days > 50)
											{
												days = 50;
											}
											DaySinceLastSet = days;
											// These App statics survive past this call. The check
											// further down lets a later exercise of the same
											// workout and body part reuse these days, even when
											// its own last log is recent.
											App.WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
											App.BodypartId = (int)CurrentLog.Instance.ExerciseLog.Exercice.BodyPartId.GetValueOrDefault();
											App.Days = days;
											if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
											{
												CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
											}
											// Dropping the cached series and RecoModel makes
											// FetchReco build the recommendation again for the new
											// day count.
											if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(nextExer.Id))
											{
												CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(nextExer.Id);
												nextExer.RecoModel = null;
											}

										}
										else
										{
											// Declining sets App.Days to 0, so the check further
											// down cannot carry light-session days forward.
											DaySinceLastSet = null;
											App.Days  = 0;

											// Si c'est pas une session light on vide le cache
											if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
											{
												CurrentLog.Instance.WorkoutLogSeriesByExerciseRef = new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
											}
											if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(nextExer.Id))
											{
												CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(nextExer.Id);
												nextExer.RecoModel = null;
											}
										}
									}
								}

								try
								{
									// A null BodyPartId throws here and is caught, leaving
									// DaySinceLastSet as it was.
									if (App.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id
										&& App.BodypartId == (int)(nextExer.BodyPartId.Value)
										&& App.Days > 9)
									{
										DaySinceLastSet = App.Days;
									}
								}
								catch (Exception bbb)
								{

								}

								
								// DaySinceLastSet is null, 5 to 9, or a light-session count up to
								// 50.
								await FetchReco(nextExer, DaySinceLastSet);
							}
							catch (Exception toto)
							{
								// Any failure in the steps above still loads a recommendation,
								// just without a day count.
								await FetchReco(nextExer, null);
							}
						}
						else
						{
							// A first-time exercise goes to RunExercise without waiting, so the
							// code below binds the list while its prompts are open.
							RunExercise(nextExer);
						}
					}
				}
                else if(exerciseItems.Count > 0 && !exerciseItems.First().IsFinished)
                {
                    // Runs when there is no usable next item: background data is prefetched for
                    // the first exercise if it is not finished.
                    FetchNextExerciseBackgroundData(exerciseItems.First());
                }

                // The finish-workout tile is added only once and has default Id 0, which
                // RunExercise ignores.
                if (exerciseItems.Where(x => x.IsFinishWorkoutExe).FirstOrDefault() == null)
                {
                    //add finish the workout tile
                    exerciseItems.Add(new ExerciseWorkSetsModel { IsFinishWorkoutExe = true });
                }

                // The list is bound only at the end, after all items and the finish tile are in
                // place.
                ExerciseListView.ItemsSource = exerciseItems;			   
			}
			catch (Exception e)
			{
				await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.Error);
			}
		}

		/// <summary>
		/// Copies fields from an ExerciceModel into a list item with IsSelected false. CountNo is
		/// left unset; callers fill it in.
		/// </summary>
		public ExerciseWorkSetsModel GetExerciseWorkSetModel(ExerciceModel ee)
		{
			return new ExerciseWorkSetsModel
			{
				Id = ee.Id,
				IsBodyweight = ee.IsBodyweight,
				IsEasy = ee.IsEasy,
				IsNextExercise = ee.IsNextExercise,
				IsSwapTarget = ee.IsSwapTarget,
				IsFinished = ee.IsFinished,
				IsSystemExercise = ee.IsSystemExercise,
				IsNormalSets = ee.IsNormalSets,
				IsUnilateral = ee.IsUnilateral,
				IsTimeBased = ee.IsTimeBased,
				IsMedium = ee.IsMedium,
				BodyPartId = ee.BodyPartId, 
				Label = ee.Label,
				VideoUrl = ee.VideoUrl,
				WorkoutGroupId = ee.WorkoutGroupId,
				RepsMaxValue = ee.RepsMaxValue,
				RepsMinValue = ee.RepsMinValue,
				Timer = ee.Timer,
				IsPlate = ee.IsPlate,
				IsSelected = false
			};
		}

		/// <summary>
		/// Copies a list item back into an ExerciceModel; IsSelected and CountNo are not carried
		/// over.
		/// </summary>
		public static ExerciceModel GetExerciseModel(ExerciseWorkSetsModel ee)
		{
			return new ExerciceModel
			{
				Id = ee.Id,
				IsBodyweight = ee.IsBodyweight,
				IsEasy = ee.IsEasy,
				IsNextExercise = ee.IsNextExercise,
				IsSwapTarget = ee.IsSwapTarget,
				IsFinished = ee.IsFinished,
				IsSystemExercise = ee.IsSystemExercise,
				IsNormalSets = ee.IsNormalSets,
				IsUnilateral = ee.IsUnilateral,
				IsTimeBased = ee.IsTimeBased,
				IsMedium = ee.IsMedium,
				BodyPartId = ee.BodyPartId,
				Label = ee.Label,
				VideoUrl = ee.VideoUrl,
				WorkoutGroupId = ee.WorkoutGroupId,
				RepsMaxValue = ee.RepsMaxValue,
				RepsMinValue = ee.RepsMinValue,
				Timer = ee.Timer,
				IsPlate = ee.IsPlate
			};
		}

        /// <summary>
        /// A tap on the list only closes the context menu, and only when that menu exists.
        /// </summary>
        private async void ListTapped(object sender, EventArgs args)
        {
            // Minimize context menu if it s visible
            if (this.contextMenuStack != null)
            {
                HideContextButton();
            }

        }

		/// <summary>
		/// Config.AddExercisesPopUp is the persistent "Got it" flag, and App.IsAddExercisesPopUp
		/// records that the popup has already appeared. Either answer opens the add page, but only
		/// OK stops the popup for good.
		/// </summary>
		private async void NewTapped(object sender, EventArgs args)
		{
		   
			try
			{
				if (!Config.AddExercisesPopUp)
				{
					if (App.IsAddExercisesPopUp)
					{
						AddExercises();
						return;
					}

					// Set before showing the popup, so a second tap goes straight to the page.
					App.IsAddExercisesPopUp = true;

					var ShowAddExePopUp = new ConfirmConfig()
					{
						Message = "Add or remove exercises and reorder on the fly.",
						Title = "Edit workout",
						OkText = AppResources.GotIt,
						CancelText = AppResources.RemindMe,
						OnAction = async (bool ok) => {
							if (ok)
							{
								Config.AddExercisesPopUp = true;

								AddExercises();
							}
							else
							{
								Config.AddExercisesPopUp = false;

								AddExercises();
							}
						}
					};
					await Task.Delay(100);
					// Confirm returns at once; the page is opened from OnAction after the user
					// answers.
					UserDialogs.Instance.Confirm(ShowAddExePopUp);
					return;

				}
				else
				{
					// The flag is set before the push, as AddExercises also does.
					CurrentLog.Instance.IsAddingExerciseLocally = true;
					await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
				}
			}
			catch (Exception eeee)
			{

			}
		}

		

		/// <summary>
		/// Shared by both popup answers and the repeat-tap path.
		/// </summary>
		private async void AddExercises()
		{
			CurrentLog.Instance.IsAddingExerciseLocally = true;
			await PagesFactory.PushAsync<AddExercisesToWorkoutPage>();
		}

		private void ChangeButtonsEmphasis()
		{
		}

		private void ResetButtons()
		{
		}
		

		/// <summary>
		/// Sets up ExerciseLog for a first-time exercise and starts the setup prompts. Id 0, the
		/// finish tile, is ignored.
		/// </summary>
		protected async Task RunExercise(ExerciseWorkSetsModel m)
		{
			if (m.Id == 0)
			{
				return;
			}

			// Records this page's type in the shared log along with the new exercise log.
			CurrentLog.Instance.EndExerciseActivityPage = this.GetType();

			CurrentLog.Instance.ExerciseLog = new WorkoutLogSerieModel();
			CurrentLog.Instance.ExerciseLog.Exercice = GetExerciseModel(m);

			// Si le poids du corps est déjà renseigné on prend pour les exercices générique au poids du poid
			try
			{

				// Bodyweight exercises with a stored body weight skip the weight prompt. The
				// stored value is parsed with the invariant culture and converted to kg using
				// massunit.
				if (m.IsBodyweight
					&& LocalDBManager.Instance.GetDBSetting("BodyWeight") != null)
				{
					var bodyWeight = new SolmeVelWebApiSharedModel.MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("BodyWeight").Value, CultureInfo.InvariantCulture), LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg;
					//Timetrial
					if (m.Id == 16508)
					{
						//kenkoslider
						SetUpCompletePopup(bodyWeight, m.Label, m, 29, true);
					}
					else
					{
						// Any other bodyweight exercise goes on to the reps prompt with the body
						// weight in kg.
						CyravioAskForReps(bodyWeight, m.Label, m);
					}
				}
				else
				{
					//Premier affichage de la popup pour demander le poids
					PromptConfig firsttimeExercise = new PromptConfig
					{
						InputType = Device.RuntimePlatform.Equals("Android") ? InputType.Phone : InputType.DecimalNumber,
						IsCancellable = true,
						Title = String.Format("{0} {1}", CurrentLog.Instance.ExerciseLog.Exercice.Label, AppResources.Setup),
						Message = m.IsBodyweight ? AppResources.WhatsYourBodyWeight : (m.IsTimeBased ? ("How many seconds can you " + m.Label + " very easily? I'll improve on your guess after your first workout.") : String.Format("{0} {1} {2}", AppResources.HowMuchCanYou, m.Label, AppResources.VeryEasily6TimesIWillImproveOnYourGuessAfterYourFirstWorkout)),
						Placeholder = "Tap to enter your weight",
						OkText = AppResources.Ok,
						MaxLength = 4,
						OnAction = async (weightResponse) =>
						{
							if (weightResponse.Ok)
							{
								// A comma is accepted as the decimal mark, so "72,5" reads as
								// 72.5. An empty answer or one below 1 closes without action.
								if (string.IsNullOrWhiteSpace(weightResponse.Value) || Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture) < 1)
								{
									return;
								}

								var tt = weightResponse.Value;
								tt = tt.Replace(",", ".");
								decimal weight1 = Convert.ToDecimal(tt, CultureInfo.InvariantCulture);
								if (m.IsBodyweight)
								{
									// Mise à jour générale du poids du corps
									LocalDBManager.Instance.SetDBSetting("BodyWeight", weight1.ToString(CultureInfo.InvariantCulture));
									// A new body weight is saved locally and then sent to the
									// server before reps are asked.
									await SolmeVelRestClient.Instance.SetUserBodyWeight(new UserInfosModel
									{
										BodyWeight = new SolmeVelWebApiSharedModel.MultiUnityWeight(weight1, LocalDBManager.Instance.GetDBSetting("massunit").Value, true)
									});

									CyravioAskForReps(new SolmeVelWebApiSharedModel.MultiUnityWeight(weight1, LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg, m.Label, m);
								}
								else
								{
									// For loaded exercises the entry is taken in the user's mass
									// unit, converted to kg, and passed with 6 reps, matching the
									// prompt's six-times wording.
									SetUpCompletePopup(new SolmeVelWebApiSharedModel.MultiUnityWeight(weight1, LocalDBManager.Instance.GetDBSetting("massunit").Value, true).Kg, m.Label, m, 6, false);
								}
							}
							else
							{
								// Cancelling clears the next flag on this item.
								m.IsNextExercise = false;
							}
						}
					};

					// The text-changed handler is attached before the prompt opens.
					firsttimeExercise.OnTextChanged += FirsttimeExercisePopup_OnTextChanged;
					var result = UserDialogs.Instance.Prompt(firsttimeExercise);					
				}
			}
			catch (Exception ee)
			{

			}

		}

		/// <summary>
		/// Asks how many reps the user can do easily at the given kg weight, then passes them to
		/// SetUpCompletePopup with the bodyweight flag set.
		/// </summary>
		protected async void CyravioAskForReps(decimal weight1, string exerciseName, ExerciseWorkSetsModel m)
		{
			try
			{
				if (m.Id == 16508)
				{
					//kenkoslider
					SetUpCompletePopup(weight1, exerciseName, m, 29, true);
				}
				else
				{
					PromptConfig askForRepsConfig = new PromptConfig
					{
						InputType = Device.RuntimePlatform.Equals("Android") ? InputType.Phone : InputType.DecimalNumber,
						IsCancellable = true,
						Title = m.Label + ": how many can you do easily?",
						Placeholder = "Enter how many",
						OkText = AppResources.Save,
						MaxLength = 4,
						OnAction = async (repsResponse) =>
						{
							if (repsResponse.Ok)
							{
								// An empty answer or one below 1 closes the prompt without action.
								if (string.IsNullOrWhiteSpace(repsResponse.Value) || Convert.ToDecimal(repsResponse.Value, CultureInfo.InvariantCulture) < 1)
								{
									return;
								}

								// The answer is read as a whole number of reps.
								var nbReps = Convert.ToInt32(repsResponse.Value, CultureInfo.InvariantCulture);
								SetUpCompletePopup(weight1, exerciseName, m, nbReps, true);
							}
							else
							{
								// Cancelling clears the next flag, as in the weight prompt.
								m.IsNextExercise = false;
							}
						}
					};
					// The same kind of text-changed hook as the weight prompt, but with the reps
					// handler.
					askForRepsConfig.OnTextChanged += ExerciseRepsPopup_OnTextChanged;
					var result = UserDialogs.Instance.Prompt(askForRepsConfig);
				}
			}
			catch (Exception ee)
			{

			}

		}
	}
}
