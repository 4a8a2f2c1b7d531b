/*
 * Part of the workout exercise page that handles taps and fetches recommendations in the
 * background. FetchNextExerciseBackgroundData gets a recommendation for an exercise, either from a
 * local cache that lasts one day or from one of three REST calls, and stores it on the exercise
 * model. The tap handlers hide the context menu where one is open, update shared CurrentLog state
 * and then push popups or pages, or change list cells in place. State is shared through the
 * CurrentLog and LocalDBManager singletons, the App instance and page fields such as
 * contextMenuStack and exerciseItems.
 */
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using Plugin.Connectivity;
using Plugin.GoogleClient.Shared;
using Plugin.Settings;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
	public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage
    {
        /// <summary>
        /// This is async void, so callers cannot await it or see its failures; every exception is
        /// swallowed by the outer try, and the model is left as it was up to the failing step. The
        /// result is written into m.RecoModel and also cached under "Reco" + id + SetStyle. For
        /// example, id 42 with style "Normal" gives "Reco42Normal" and
        /// "NbRepsGeneratedTime42Normal".
        /// </summary>
        async void FetchNextExerciseBackgroundData(ExerciseWorkSetsModel m)
        {
            try
            {
                // Ids 0 and -1 are skipped before any network request is made.
                if (m.Id == 0 || m.Id == -1)
                {
                    return;
                }

                var exi = await SolmeVelRestClient.Instance.IsNewExerciseWithSessionInfoWithoutLoader(new ExerciceModel { Id = m.Id });
                // Nothing happens when the server call returns null or reports a new exercise, so
                // only exercises with earlier history get a recommendation here.
                if (exi != null && !exi.IsNewExercise)
                {
                    try
                    {
                        long? workoutPlanId = null;
                        try
                        {
                            // When there is no current workout template, the exception is
                            // swallowed and workoutPlanId stays null, which is then sent as the
                            // WorkoutId.
                            workoutPlanId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                        }
                        catch (Exception) {}

                        var lastLogDate = exi.LastLogDate;
                        int? numberOfDaysSinceLastSession = null;
                        if (lastLogDate != null)
                        {
                            // Whole days since the last log, truncated: 4.9 days counts as 4. A
                            // value from 5 to 9 is kept, above 9 the method returns without
                            // fetching, and below 5 it goes on with a null day count.
                            var days = (int)(DateTime.Now - (DateTime)lastLogDate).TotalDays;
                            if (days >= 5 && days <= 9)
                            {
                                numberOfDaysSinceLastSession = days;
                            }

                            if (days > 9)
                            {
                                return;
                            }
                        }

                        var setStyle = LocalDBManager.Instance.GetDBSetting("SetStyle").Value;
                        var exId = $"{m.Id}";


                        // The NbRepsGeneratedTime entry holds an expiry time, written at the end
                        // of this method as now plus one day. While that time is still in the
                        // future, the cached recommendation is reused and no request is made.
                        if (LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime" + exId + setStyle) != null)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime" + exId + setStyle).Value))
                                {
                                    if (Convert.ToDateTime(LocalDBManager.Instance.GetDBReco("NbRepsGeneratedTime" + exId + setStyle).Value) > DateTime.Now)
                                    {
                                        var reco = RecoContext.GetReco("Reco" + exId + setStyle);
                                        if (reco != null)
                                        {
                                            m.RecoModel = reco;
                                        }
                                    }
                                    else if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef != null && CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                                    {
                                        CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                                    }
                                }
                            }
                            catch (Exception) {}
                        }

                        long? swapedExId = null;
                        try
                        {    
                            // For a swap target, the first swap recorded for the current workout
                            // that targets this exercise gives the source exercise id. Any failure
                            // leaves swapedExId null.
                            if (m.IsSwapTarget)
                            {
                                if (((App)Application.Current).SwapExericesContexts.Swaps.Any(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.TargetExerciseId == m.Id))
                                {
                                    swapedExId = ((App)Application.Current).SwapExericesContexts.Swaps.First(c => c.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && c.TargetExerciseId == m.Id).SourceExerciseId.Value;
                                }
                            }
                        }
                        catch (Exception) {}

                        // IsPyramid is given the default "false" so that its Value can be read in
                        // the branch below.
                        if (LocalDBManager.Instance.GetDBSetting("IsPyramid") == null)
                        {
                            LocalDBManager.Instance.SetDBSetting("IsPyramid", "false");
                        }

                        if (m.RecoModel == null)
                        {
                            // Exercise 16508 always takes the Normal path, whatever the set style,
                            // and the pyramid check excludes it. All other exercises follow the
                            // stored SetStyle.
                            if (LocalDBManager.Instance.GetDBSetting("SetStyle").Value == "Normal" || m.Id == 16508)
                            {
                                //Normal
                                if (LocalDBManager.Instance.GetDBSetting("IsPyramid").Value == "true" && m.IsBodyweight && m.Id != 16508)
                                {
                                    // Normal style with pyramid enabled on a bodyweight exercise
                                    // uses the rest-pause endpoint.
                                    m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExerciseWithoutDeload(new GetRecommendationForExerciseModel()
                                    {
                                        Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                                        ExerciseId = m.Id,
                                        IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,

                                        LightSessionDays = numberOfDaysSinceLastSession != null && numberOfDaysSinceLastSession > 9 ? numberOfDaysSinceLastSession : null,
                                        WorkoutId = workoutPlanId,
                                        SwapedExId = swapedExId
                                    });
                                }
                                else
                                {
                                    // Other Normal-style cases use the normal endpoint.
                                    m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationNormalRIRForExerciseWithoutLoaderWithoutDeload(new GetRecommendationForExerciseModel()
                                    {
                                        Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                                        ExerciseId = m.Id,
                                        IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,

                                        LightSessionDays = numberOfDaysSinceLastSession != null && numberOfDaysSinceLastSession > 9 ? numberOfDaysSinceLastSession : null,
                                        WorkoutId = workoutPlanId,
                                        SwapedExId = swapedExId
                                    });
                                }
                            }
                            else
                            {
                                // Any set style other than "Normal" uses the rest-pause endpoint
                                // without a loader.
                                m.RecoModel = await SolmeVelRestClient.Instance.GetRecommendationRestPauseRIRForExerciseWithoutLoaderWithoutDeload(new GetRecommendationForExerciseModel()
                                {
                                    Username = LocalDBManager.Instance.GetDBSetting("email").Value,
                                    ExerciseId = m.Id,
                                    IsQuickMode = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true" ? true : false,

                                    LightSessionDays = numberOfDaysSinceLastSession != null && numberOfDaysSinceLastSession > 9 ? numberOfDaysSinceLastSession : null,
                                    WorkoutId = workoutPlanId,
                                    SwapedExId = swapedExId
                                });
                            }
                        }
                        

                        // A recommendation from either the cache or the server is normalized and
                        // written back to the cache. This refreshes the expiry even when the
                        // cached value was reused.
                        if (m.RecoModel != null)
                        {
                            // A deload recommendation is never also marked as a max challenge.
                            if (m.RecoModel.IsDeload)
                            {
                                m.RecoModel.IsMaxChallenge = false;

                            }

                            m.RecoModel.IsLightSession = false;

                            // Reps and NbRepsPauses are clamped to at least 1, so 0 and -3 both
                            // become 1.
                            if (m.RecoModel.Reps <= 0)
                            {
                                m.RecoModel.Reps = 1;
                            }

                            if (m.RecoModel.NbRepsPauses <= 0)
                            {
                                m.RecoModel.NbRepsPauses = 1;
                            }

                            RecoContext.SaveContexts("Reco" + exId + setStyle, m.RecoModel);
                            // The expiry is stored as a DateTime string, which Convert.ToDateTime
                            // parses on the next call. If parsing fails, the catch there skips the
                            // cache check.
                            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + exId + setStyle, DateTime.Now.AddDays(1).ToString());
                        }



                    }
                    catch (Exception) {}
                }

            }
            catch (Exception) {}
        }

        /// <summary>
        /// Shows a confirm dialog. Only a confirmed tap with isLink set opens linkUrl; declining,
        /// or a dialog with no link, does nothing more.
        /// </summary>
        private async void MakePopup(string title, string message, string cancelTitle, string OkTitle, bool isLink = false, string linkUrl = "")
        {
            ConfirmConfig confirmConfig = new ConfirmConfig
            {
                Title = title,
                Message = message,
                OkText = OkTitle,
                CancelText = AppResources.GotIt,
                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        if (isLink)
                        {
                            // Device.OpenUri hands the URL to the platform to open.
                            Device.OpenUri(new Uri(linkUrl));
                        }
                    }
                }
            };
            UserDialogs.Instance.Confirm(confirmConfig);
        }

        private async void PlateTapped(object sender, EventArgs e)
        {
            try
            {
                // Hiding the keyboard goes through a dependency service. If that fails, the
                // exception is ignored and the popup still opens.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
            catch (Exception) {}

            // App.PCWeight is copied into the shared CurrentLog before the plate calculator popup
            // is pushed.
            CurrentLog.Instance.CurrentWeight = App.PCWeight;

            var popupPage = new PlateCalculatorPopup();
            await PopupNavigation.Instance.PushAsync(popupPage);
        }

        private async void TimerTapped(object sender, EventArgs e)
        {
            // The timer tap hands off to SlideTimerAction.
            SlideTimerAction();
        }

        private async void ExerciseListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // An open context menu is closed before the tap is handled.
            if (contextMenuStack != null)
            {

                HideContextButton();
            }

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // On iOS, the list is refreshed on the main thread at the start of every tap.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ExerciseListView.BeginRefresh();
                    ExerciseListView.EndRefresh();
                });
            }

            try
            {
                // The handler stops when no item is selected.
                if (this.ExerciseListView.SelectedItem == null)
                {
                    return;
                }

                // The cell changes are queued on the main thread and run after the code that
                // queues them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var item = (WorkoutLogSerieModelRef)e.Item;
                    if(item != null)
                    {
                        // Only items already marked finished go on. For others, the selection is
                        // cleared and nothing changes.
                        if (!item.IsFinished)
                        {
                            if (this.ExerciseListView.SelectedItem != null)
                            {
                                this.ExerciseListView.SelectedItem = null;
                            }
                            return;
                        }
                        
                        // A finished item is put into editing and next state.
                        item.IsFinished = true;
                        item.IsEditing = true;
                        item.IsNext = true;

                        if (Device.RuntimePlatform.Equals("iOS"))
                        {
                            // On iOS, the item's IsSizeChanged flag is flipped and ItemsSource is
                            // set to exerciseItems again so the list picks up the change. Other
                            // platforms flip ExerciseListView.IsCellUpdated instead.
                            item.IsSizeChanged = !item.IsSizeChanged;
                            ExerciseListView.ItemsSource = exerciseItems;
                        }
                        else
                        {
                            ExerciseListView.IsCellUpdated = !ExerciseListView.IsCellUpdated;
                        }

                    }
                });

                // The selection is cleared so that tapping the same row again still raises
                // ItemTapped.
                if (this.ExerciseListView.SelectedItem != null)
                {
                    this.ExerciseListView.SelectedItem = null;
                }



            }
            catch (Exception) {}
        }

        private async void PicktorialTapped(object sender, EventArgs e)
        {
            try
            {
                if (contextMenuStack != null)
                {
                    HideContextButton();
                }

                // The tapped view's BindingContext must be an ExerciseWorkSetsModel. If the cast
                // fails, the exception is swallowed.
                var mod = (ExerciseWorkSetsModel)((BindableObject)sender).BindingContext;

                // Exercises without a VideoUrl do nothing.
                if (!string.IsNullOrEmpty(mod.VideoUrl))
                {
                    // The converted exercise model is stored on CurrentLog before
                    // ExerciseVideoPage is pushed.
                    CurrentLog.Instance.VideoExercise = GetExerciseModel(mod);

                    await PagesFactory.PushAsync<ExerciseVideoPage>(false);
                }


            }
            catch (Exception) {}
        }
    }
}
