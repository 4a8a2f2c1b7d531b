/*
 * Handles set-level events on a workout exercise list: reacting to how hard a logged set was,
 * saving a set and moving on to the next one, and page lifecycle. UpdateSetTitleMessageTapped and
 * SaveSetMessageTapped both find the exercise group in exerciseItems that holds the given set.
 * They then change the following sets' weight, reps, titles and active or next flags in place, and
 * give the rest timer popup its next "reps x weight" label and App.PCWeight. SaveSetMessageTapped
 * can also open that popup, scroll the list, save the log context and offer to finish the
 * exercise. Mass unit and timer preferences come from LocalDBManager settings, and OnDisappearing
 * unsubscribes the page from six MessagingCenter messages.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SolmeVel.Constants;
using SolmeVel.Layout;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using SolmeVelWebApiSharedModel;
using System.Collections.Concurrent;
using SolmeVel.Message;
using Acr.UserDialogs;
using SolmeVel.Screens.Me;
using Newtonsoft.Json.Linq;
using SolmeVel.Controls;
using SolmeVel.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Plugin.Connectivity;
using SolmeVel.Resx;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Adjusts the sets after a just-logged set according to its RIR: the next set gets a new
        /// title, and an RIR of 0 lowers the load of every later set. Exceptions are caught per
        /// group and overall and then ignored, so a failure partway leaves some sets already
        /// changed.
        /// </summary>
        void UpdateSetTitleMessageTapped(WorkoutLogSerieModelRef models)
        {
			try{
				foreach (ExerciseWorkSetsModel item in exerciseItems)
				{
                    try{
						// Only the group holding the logged set is changed, and m is that set's
						// position in it.
						if (item.Contains(models))
						{
							var m = item.IndexOf(models);
							var IsFinishedSeries = false;
							
							// When the logged set is the last in its group there is no following
							// set, so nothing changes.
							if (item.Count > m + 1)
							{
								WorkoutLogSerieModelRef Nextset = (item[m + 1] as WorkoutLogSerieModelRef);
								// The title is set before the unilateral check, so on the second
								// side only the title changes and the continue skips the load
								// changes.
								Nextset.SetTitle = models.RIR == 0 ? "Ok, that was hard. Now let's try:" : "Got it! Now let's try:";
								
								if (item.IsUnilateral && !item.IsFirstSide) continue;
								// Only an RIR of 0 lowers the load, by weight for loaded exercises
								// and by reps for bodyweight ones.
								if (models.RIR == 0 && !item.IsBodyweight)
								{
									if (!item.IsPyramid)
									{
										for (int i = m + 1; i < item.Count; i++)
										{
											WorkoutLogSerieModelRef UpdateSet = (WorkoutLogSerieModelRef)item[i];
											// Non-pyramid sets always work in kg: 10% off the
											// current weight, then RoundToNearestIncrement with
											// the exercise's increment (1 when none is set) and
											// min/max. Example: 50 kg gives 45 kg before rounding.
											decimal PresetWeight = RecoComputation.RoundToNearestIncrement(UpdateSet.Weight.Kg - (UpdateSet.Weight.Kg * (decimal)0.1), (item.RecoModel.Increments == null ? 1 : item.RecoModel.Increments.Kg)
																									, item.RecoModel.Min?.Kg,
																									item.RecoModel.Max?.Kg);
											// When rounding cancels the 10% drop for the very next
											// set, IsFinishedSeries turns true and stays true for
											// the rest of the loop, so every later set loses a rep
											// instead of weight.
											if (RecoComputation.RoundToNearestIncrement(UpdateSet.Weight.Kg, (item.RecoModel.Increments == null ? 1 : item.RecoModel.Increments.Kg)
																									, item.RecoModel.Min?.Kg,
																									item.RecoModel.Max?.Kg) == PresetWeight && i == m + 1)
											{
												IsFinishedSeries = true;
											}
											// Reps drop by one only while above 1, so a 1-rep set
											// stays at 1.
											if (IsFinishedSeries)
											{
												((WorkoutLogSerieModelRef)item[i]).Reps -= ((WorkoutLogSerieModelRef)item[i]).Reps > 1 ? 1 : 0;
											}
											else
												((WorkoutLogSerieModelRef)item[i]).Weight = new MultiUnityWeight(PresetWeight,
																												"kg", true);
                                            // Only the immediate next set updates the timer label
                                            // and App.PCWeight. popup may be null when no timer
                                            // was opened, hence the null-conditional calls.
                                            if (i == m + 1)
                                            {
                                                popup?.SetTimerRepsSets(($"{UpdateSet.Reps} x {UpdateSet.WeightDouble:0.00} " + (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs") + " ").ReplaceWithDot());
                                                App.PCWeight = App.PCWeight = Convert.ToDecimal(UpdateSet.WeightDouble, CultureInfo.InvariantCulture);
                                                popup?.WeightCalculateAgain();
                                            }
										}
									}
									else
									{
										// Pyramid branch: skips finished sets, warm-ups and the
										// first work set, and works in the user's mass unit
										// instead of always kg.
										for (int i = m + 1; i < item.Count; i++)
										{
											WorkoutLogSerieModelRef UpdateSet = (WorkoutLogSerieModelRef)item[i];
											if (!UpdateSet.IsFinished)
                                            {
                                                if (!UpdateSet.IsWarmups && !UpdateSet.IsFirstWorkSet)
                                                {
                                                    WorkoutLogSerieModelRef SureRefrence = UpdateSet;

                                                    bool IsKG = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
                                                    // In lb the increment is passed through
                                                    // TruncateDecimal with 5 before rounding, and
                                                    // min/max come from the Lb values.
                                                    decimal PresetWeight = RecoComputation.RoundToNearestIncrement(IsKG ? (SureRefrence.Weight.Kg - (SureRefrence.Weight.Kg * (decimal)0.1)) : (SureRefrence.Weight.Lb - (SureRefrence.Weight.Lb * (decimal)0.1)),
                                                                                                                (item.RecoModel.Increments == null ? 1 :
                                                                                                                    (IsKG ? item.RecoModel.Increments.Kg : TruncateDecimal(item.RecoModel.Increments.Lb, 5)))
                                                                                                                 , IsKG ? item.RecoModel.Min?.Kg : item.RecoModel.Min?.Lb,
                                                                                                                IsKG ? item.RecoModel.Max?.Kg : item.RecoModel.Max?.Lb);
                                                    
                                                    var PresetWeightItem = new MultiUnityWeight(PresetWeight,
                                                                                                    IsKG ? "kg" : "lb", true);

                                                    // Unlike the kg-only branch, the current weight here
                                                    // is compared unrounded against the rounded reduced
                                                    // weight.
                                                    if ((IsKG ? UpdateSet.Weight.Kg : UpdateSet.Weight.Lb)
                                                        == PresetWeight && i == m + 1)
                                                    {
                                                        IsFinishedSeries = true;
                                                    }
                                                    if (IsFinishedSeries)
                                                    {
                                                        ((WorkoutLogSerieModelRef)UpdateSet).Reps -= ((WorkoutLogSerieModelRef)UpdateSet).Reps > 1 ? 1 : 0;
                                                    }
                                                    else
                                                        UpdateSet.Weight = PresetWeightItem;
                                                    if (i == m + 1)
                                                    {
                                                        popup?.SetTimerRepsSets(($"{UpdateSet.Reps} x {UpdateSet.WeightDouble:0.00} " + (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs") + " ").ReplaceWithDot());
                                                        App.PCWeight = App.PCWeight = Convert.ToDecimal(UpdateSet.WeightDouble, CultureInfo.InvariantCulture);
                                                        popup?.WeightCalculateAgain();
                                                    }
                                                }
											}
										}
									}
								}
								else if (models.RIR == 0 && item.IsBodyweight)
								{
									// Bodyweight sets lose 10% of their reps, floored, with a
									// floor of 1. Example: 12 gives 10.8, then 10; 1 gives 0.9,
									// then 0, which is raised to 1.
									for (int i = m + 1; i < item.Count; i++)
									{
										WorkoutLogSerieModelRef UpdateSet = (WorkoutLogSerieModelRef)item[i];
										int PresetReps = (int)Math.Floor((decimal)UpdateSet.Reps- ((decimal)UpdateSet.Reps * 0.1m));
                                        if (PresetReps < 1)
                                            PresetReps = 1;
										((WorkoutLogSerieModelRef)item[i]).Reps = PresetReps;
                                        if (i == m + 1)
                                        {
                                            // The label suffix depends on the set Id: one Id shows
                                            // "Fast", a range plus one other Id shows "Bands", and
                                            // all others show "Body". SaveSetMessageTapped uses
                                            // the same mapping.
                                            if (UpdateSet.Id == 16508)
                                            {
                                                popup?.SetTimerRepsSets(($"{UpdateSet.Reps}" + $" x {"Fast"} ").ReplaceWithDot());
                                            }
                                            else if ((UpdateSet.Id >= 16897 && UpdateSet.Id <= 16907) || UpdateSet.Id == 14279)
                                            {
                                                popup?.SetTimerRepsSets(($"{UpdateSet.Reps}" + $" x {"Bands"} ").ReplaceWithDot());
                                            }
                                            else
                                                popup?.SetTimerRepsSets(($"{UpdateSet.Reps}" + $" x {"Body"} ").ReplaceWithDot());
                                        }
									}
								}
							}
						}
					}catch(Exception){}
				}
			}catch(Exception){}
        }
        /// <summary>
        /// Reacts to a saved set. With IsFinished it hands the group to Finished_Clicked and
        /// returns at once. Otherwise it promotes the next unfinished set, opens the timer,
        /// scrolls, may ask to finish the exercise, then saves the log context.
        /// </summary>
        void SaveSetMessageTapped(WorkoutLogSerieModelRef models, bool IsFinished)
        {
			try{
				// An open context menu is closed before the list changes.
				if(contextMenuStack != null)
				{
					HideContextButton();
				}
				if (Device.RuntimePlatform.Equals("Android"))
				{
					// On Android the flag is flipped here and again after the loop, so it ends at
					// its starting value there, while on other platforms it ends flipped once.
					ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
				}
				foreach (ExerciseWorkSetsModel item in exerciseItems)
				{
					// Sets in every other group are deactivated, so only the saved set's group can
					// keep an active set.
					if (!item.Contains(models))
                    {
                        foreach (var lel in item)
                        {
                            ((WorkoutLogSerieModelRef)lel).IsActive = false;
                        }
                        continue;
					}
					if(IsFinished){
						// This return also skips the log context save and the iOS refresh further
						// down.
						Finished_Clicked(item);
						return;
					}
					else if(models.IsLastSet && models.IsUnilateral && models.IsFirstSide){
						var first = (item.First() as WorkoutLogSerieModelRef);
						App.PCWeight = Convert.ToDecimal(first.WeightDouble, CultureInfo.InvariantCulture);
						try{
							// timer_fullscreen defaults to "true" the first time it is read unset.
							if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen") == null)
							{
                                LocalDBManager.Instance.SetDBSetting("timer_fullscreen", "true");
							}
							first.IsActive = true;
						}catch(Exception){}
						if(item.Count > 1 && Device.RuntimePlatform.Equals("Android"))
						{
							var index = item.IndexOf(models);
							// On Android the list first scrolls to the set before the saved one,
							// or to the saved set itself when its index is 0 or 1. Example: index
							// 3 gives index 2, and index 1 stays 1.
							var itemBefore = (item[index > 1 ? index - 1 : index] as WorkoutLogSerieModelRef);
							ScrollToActiveSet(itemBefore, item);
						}
						ScrollToActiveSet(models, item);
                        // A second, animated scroll runs 200 ms later on the main thread so the
                        // saved set ends up visible.
                        Device.BeginInvokeOnMainThread(
                            async () =>{ await Task.Delay(200); ExerciseListView.ScrollTo(models, ScrollToPosition.MakeVisible, true); });
					}
					else if(models.IsLastSet){
						if(item.Count > 1 && Device.RuntimePlatform.Equals("Android"))
						{
							var index = item.IndexOf(models);
							var itemBefore = (item[index > 1 ? index - 1 : index] as WorkoutLogSerieModelRef);
							ScrollToActiveSet(itemBefore, item);
						}
						ScrollToActiveSet(models, item);
                        Device.BeginInvokeOnMainThread(
                            async () => { await Task.Delay(200); ExerciseListView.ScrollTo(models, ScrollToPosition.MakeVisible, true); });
					}
					// Sets are scanned in order, and any unfinished set makes isAllSetFinished
					// false. An unfinished set already flagged IsNext is passed over and the scan
					// goes on to the next unfinished one.
					bool isAllSetFinished = true;
					foreach (WorkoutLogSerieModelRef logSerieModel in item)
					{
						if (!logSerieModel.IsFinished)
						{
							isAllSetFinished = false;
							if (!logSerieModel.IsNext)
							{
								logSerieModel.IsNext = true;
								App.PCWeight = Convert.ToDecimal(logSerieModel.WeightDouble, CultureInfo.InvariantCulture);
								try
								{
                                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen") == null)
                                    {
                                        LocalDBManager.Instance.SetDBSetting("timer_fullscreen", "true");
                                    }
                                    // The popup opens only when timer_fullscreen is "true".
                                    // Otherwise the set is just marked active and scrolled to.
                                    if(LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true")
									{
										// Each save builds a new TimerPopup in the popup field,
										// which UpdateSetTitleMessageTapped later writes to.
										popup = new TimerPopup(item.IsPlate);
										popup.RemainingSeconds = LocalDBManager.Instance.GetDBSetting("timer_remaining")
                                                                               .Value;
                                        popup.popupTitle = "";
										if (logSerieModel.IsBodyweight)
                                        {
                                            if (logSerieModel.Id == 16508)
                                            {
                                                popup?.SetTimerRepsSets(($"{logSerieModel.Reps}" + $" x {(logSerieModel.IsWarmups ? "Brisk" : "Fast")} ").ReplaceWithDot());
                                            }
                                            else if ((logSerieModel.Id >= 16897 && logSerieModel.Id <= 16907) || logSerieModel.Id == 14279)
                                            {
                                                popup?.SetTimerRepsSets(($"{logSerieModel.Reps}" + $" x {"Bands"} ").ReplaceWithDot());
                                            }
                                           else
												popup?.SetTimerRepsSets(($"{logSerieModel.Reps}" + $" x {"Body"} ").ReplaceWithDot());
										}
										else
                                            popup?.SetTimerRepsSets(($"{logSerieModel.Reps} x {logSerieModel.WeightDouble:0.00} " + (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? "kg" : "lbs") + " ").ReplaceWithDot());
                                        popup.SetTimerText();
									    // The "Last time" line compares estimated one-rep maxes,
									    // both computed by ComputeOneRM on kg values: percent =
									    // (current - last) * 100 / current. Example: current 110,
									    // last 100 gives +9.09%.
									    if(logSerieModel.IsFirstWorkSet && item.RecoModel != null && item.RecoModel.FirstWorkSetWeight != null){
											var unitMass = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
											var firstWeight = ComputeOneRM(new MultiUnityWeight(unitMass ? item.RecoModel.FirstWorkSetWeight.Kg : item.RecoModel.FirstWorkSetWeight.Lb, unitMass ? "kg" : "lb", true).Kg, item.RecoModel.FirstWorkSetReps);
											var curWeight = ComputeOneRM(new MultiUnityWeight(unitMass ? logSerieModel.Weight.Kg : logSerieModel.Weight.Lb, unitMass ? "kg" : "lb", true).Kg, logSerieModel.Reps);
											var weighttxt = $"{Math.Round(unitMass ? item.RecoModel.FirstWorkSetWeight.Kg : item.RecoModel.FirstWorkSetWeight.Lb, 2)} {(unitMass ? "kg" : "lbs")}";
                                            if (logSerieModel.IsBodyweight)
                                            {
                                                // Bodyweight sets replace the weight text with the
                                                // same Id-based labels used for the timer.
                                                weighttxt = "Body";
                                                if (logSerieModel.Id == 16508)
                                                {
                                                    weighttxt = "Fast";
                                                }
                                                if ((logSerieModel.Id >= 16897 && logSerieModel.Id <= 16907) || logSerieModel.Id == 14279)
                                                {
                                                    weighttxt = "Bands";
                                                }
                                            }
											// The zero check avoids dividing by a zero current
											// one-rep max, and in that case no "Last time" text is
											// shown.
											if(curWeight != 0){
												var percent = ((curWeight - firstWeight) * 100) / curWeight;
												popup.SetLastTimeText($"{(percent >= 0 ? "+" : "")}{percent:0.00}%:", $"Last time: {item.RecoModel.FirstWorkSetReps} x {weighttxt}");
											}
										}
										// For time-based exercises the set's Reps is handed to
										// timeRemain as text, and TimerBased is set for each
										// opened popup.
										if(item.IsTimeBased){
											timeRemain = Convert.ToString(logSerieModel.Reps);
											TimerBased = true;
										}else{
											TimerBased = false;
										}
                                        // The push is not awaited, so activation and scrolling go
                                        // on while the popup animates in.
                                        PopupNavigation.Instance.PushAsync(popup, true);
									}
									logSerieModel.IsActive = true;
									// On Android a set after the first is reached by jumping,
									// without animation, to the end of the previous set, then
									// scrolling to the active set, then an animated scroll 200 ms
									// later.
									if(item.IndexOf(logSerieModel) > 0){
										if (Device.RuntimePlatform.Equals("Android"))
										{
											var index = item.IndexOf(logSerieModel);
											var old = item[index - 1] as WorkoutLogSerieModelRef;
                                            Device.BeginInvokeOnMainThread(
                                                async () =>
                                                                 {
													ExerciseListView.ScrollTo(old, ScrollToPosition.End, false); 
													ScrollToActiveSet(logSerieModel, item);

													await Task.Delay(200);
							
													ExerciseListView.ScrollTo(logSerieModel, ScrollToPosition.MakeVisible, true);
												});
										}else{
											ScrollToActiveSet(logSerieModel, item);
										}
									}else{
										ScrollToActiveSet(logSerieModel, item);
									}
								}catch (Exception){}

								// iOS gets an extra immediate animated scroll, outside the try
								// block.
								if (Device.RuntimePlatform.Equals("iOS"))
								{
									ExerciseListView.ScrollTo(logSerieModel, ScrollToPosition.MakeVisible, true);
								}

								// Stops after promoting one set, so at most one set becomes next
								// per save.
								break;
							}
						}
                    }
                    // The finish prompt appears only when every set is finished and the group is
                    // not on a unilateral first side. FinishExercise runs only when the user
                    // confirms.
                    if(isAllSetFinished && !item.IsFirstSide)
					{
						ConfirmConfig confirmConfig = new ConfirmConfig();
						confirmConfig.Title = "All sets done—finish exercise?";
						confirmConfig.OkText = "Finish exercise";
						confirmConfig.CancelText = AppResources.Cancel;
						confirmConfig.OnAction = async (bool ok) =>
						{
							if (ok)
							{
								FinishExercise(item);
							}
						};
						// Will display a native platform alert/action sheet/toast
						UserDialogs.Instance.Confirm(confirmConfig);
					}
				}
				// Flipped for every platform after the groups are processed.
				ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;               
				// The current log's series are copied into the app's WorkoutLogContext and saved,
				// and a failure here is ignored.
				try{
					(App.Current as App).WorkoutLogContext.WorkoutLogSeriesByExerciseRef = CurrentLog.Instance.WorkoutLogSeriesByExerciseRef;
					(App.Current as App).WorkoutLogContext.SaveContexts();
				}catch(Exception){}
				try{
					// On iOS a Begin/EndRefresh pair on the main thread makes the list redraw the
					// changed cells.
					if (Device.RuntimePlatform.Equals("iOS"))
					{
						Device.BeginInvokeOnMainThread(
									() =>
									{
										ExerciseListView.BeginRefresh();
										ExerciseListView.EndRefresh();
									});
					}
				}catch(Exception){}
			}catch(Exception){}
        }

        /// <summary>
        /// Being async void, errors cannot reach the caller, so everything after the base call sits
        /// in one try block. OpenExercises is cleared only after UpdateExerciseList finishes.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            try{
				CurrentLog.Instance.IsFromExercise = false;
                await UpdateExerciseList();
                OpenExercises.Clear();
                CurrentLog.Instance.IsFromEndExercise = false;
                // Today's start time is recorded as current ticks when the Time setting for today
                // is missing or null, or when no Exercises setting exists for today. Both keys are
                // built from DateTime.Now.Date.
                if (LocalDBManager.Instance.GetDBSetting("Time" + DateTime.Now.Date) == null || 
                    LocalDBManager.Instance.GetDBSetting("Time" + DateTime.Now.Date).Value == null || 
                    LocalDBManager.Instance.GetDBSetting("Exercises" + DateTime.Now.Date) == null)
                    LocalDBManager.Instance.SetDBSetting("Time" + DateTime.Now.Date, DateTime.Now.Ticks + "");
            }catch(Exception){
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try{
				// isAppear is cleared first, before any step that could throw.
				isAppear = false;
				try
				{
                    // The keyboard call has its own try so a failure there does not stop the
                    // unsubscribes below.
                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
				}
				catch (Exception){}
                // Each message type is unsubscribed under its own key, so the page stops getting
                // set events once it leaves the screen.
                MessagingCenter.Unsubscribe<SaveSetMessage>(this, "SaveSetMessage");
                MessagingCenter.Unsubscribe<UpdateSetTitleMessage>(this, "UpdateSetTitleMessage");
                MessagingCenter.Unsubscribe<DeleteSetMessage>(this, "DeleteSetMessage");
                MessagingCenter.Unsubscribe<CellUpdateMessage>(this, "CellUpdateMessage");
                MessagingCenter.Unsubscribe<WeightRepsUpdatedMessage>(this, "WeightRepsUpdatedMessage");
                MessagingCenter.Unsubscribe<AddSetMessage>(this, "AddSetMessage");
            }
            catch (Exception){}
        }

        /// <summary>
        /// True when a MeCombinePage is anywhere in the navigation stack, not only just below this
        /// page, or is the tab shown at its root.
        /// </summary>
        private bool IsFromMePage()
        {
            bool checkPage = false;
            // The scan stops at the first match. For a TabbedPage only the root of its current
            // tab's NavigationPage is checked.
            foreach (Page page in Navigation.NavigationStack)
                if (page is Screens.Me.MeCombinePage || ((page as TabbedPage)?.CurrentPage as NavigationPage)?.RootPage is Screens.Me.MeCombinePage)
                {
                    checkPage = true;
                    break;
                }
            return checkPage;
        }
    }
}
