/*
 * Handles the per-row action menu of the workout's exercise list and the choice of which set the
 * list focuses. A row's menu button shows a stack of action buttons. The open stack is kept in
 * contextMenuStack, so opening another row first closes the previous one, and each action closes
 * its own stack when it finishes. Deload and challenge are opposite flags in the local reco store,
 * keyed by exercise id and set style; toggling one clears the other, drops that exercise's cached
 * sets and calls FetchReco to rebuild them. ScrollToSnap publishes the focused set through
 * MainTabbedPage.ActiveSet and a GotoSetMessage, and it records a target set id in prevSetNumber.
 */
#region Imports

using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Dependencies;
using SolmeVel.Resx;
using SolmeVel.Screens.Exercises;
using SolmeVelWebApiSharedModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.ComponentModel;
using ExerciseModel = SolmeVel.Layout.ExerciseModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using SolmeVel.Screens.Workouts;
using Microsoft.AppCenter.Crashes;
using Plugin.Settings;
using Plugin.Toast;

#endregion

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Estimates a one-rep max as weight × (1 + 0.0333 × reps). For example, 100 for 10 reps
        /// gives 100 + 0.333 × 100 = 133.3. Zero reps returns the weight unchanged.
        /// </summary>
        public decimal ComputeOneRM(decimal weight, int reps)
        {
            // The factor 0.0333 × reps is computed as a double, and only that product is cast to
            // decimal before it is multiplied by the weight.
            return (decimal) (0.0333*reps)*weight + weight;
        }

        private async void ScrollToActiveSet(WorkoutLogSerieModelRef set, ExerciseWorkSetsModel m)
        {
            if (CurrentLog.Instance.IsSessionContinued && MainTabbedPage.ActiveSet != null
                                                       && CurrentLog.Instance.WorkoutTemplateCurrentExercise != null &&
                                                       MainTabbedPage.ActiveSet.ExerciseRef == CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id
                                                       && MainTabbedPage.ActiveSet.SetNumber < 2
                                                       && !MainTabbedPage.ActiveSet.IsCompleted)
            {
            }
        }

        /// <summary>
        /// Picks the set the list should jump to, and a target set id kept in prevSetNumber. The
        /// snap target comes first. Then come up to three fallback searches over incomplete sets of
        /// exercise m, tried in order, and the done flag stops later searches once a target is
        /// found.
        /// </summary>
        private void ScrollToSnap(List<WorkoutLogSerieModelRef> setList,ExerciseWorkSetsModel m)
        {
            try
            {
                // All the work runs as one queued action on the UI thread, after this method has
                // returned, so the surrounding try only covers the queuing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The snap target is the first set flagged IsSnapTarget whose style matches
                    // the row. It stays null when none matches, and that null is what enables the
                    // later fallback searches.
                    MainTabbedPage.ActiveSet =
                        setList.FirstOrDefault(x => x.IsSnapTarget && x.SetStyle == m.SetStyle);
                    bool showActiveSet = ShowActiveSet(m);
                    
                    // Sent even when ActiveSet is null, so receivers must handle a message that
                    // carries no set.
                    WeakReferenceMessenger.Default.Send(new GotoSetMessage() {Set = MainTabbedPage.ActiveSet});

                    // First search: incomplete "normal" sets numbered 1 for this exercise. This
                    // runs whether or not a snap target was found.
                    List<WorkoutLogSerieModelRef> L2 =
                        setList.Where(x =>
                            !x.IsCompleted && x.SetNumber == 1 && x.WorkSetTypeRef == "normal" &&
                            x.ExerciseRef == m.Id).ToList();
                    // snap is the first set of the current candidate list. valTarget is the
                    // lowest-Id incomplete set that shares snap's exercise, mini set number and
                    // parent set number, and whose SetStyle and WorkSetTypeRef both equal the
                    // row's set style.
                    WorkoutLogSerieModelRef snap, valTarget;
                    bool done = false;
                    if (L2.Any())
                    {
                        snap = L2.FirstOrDefault();
                        // OrderBy(Id) makes "first" mean the lowest Id, so the earliest created
                        // matching set wins whatever order setList is in.
                        valTarget =
                            setList.OrderBy(x => x.Id).FirstOrDefault(x => x.ExerciseRef == snap.ExerciseRef 
                                                                                                           && x.SetStyle == m.SetStyle
                                                                                                           && x.WorkSetTypeRef == m.SetStyle
                                                                                                           && x.MiniSetNumber == snap.MiniSetNumber 
                                                                                                           && x.ParentSetNumber == snap.ParentSetNumber 
                                                                                                           && !x.IsCompleted);



                        if (valTarget != null)
                        {
                            // A match records its Id and sets done, which keeps the later searches
                            // from overwriting it.
                            prevSetNumber = valTarget.Id;
                            done = true;
                        }
                    }

                    // The second and third searches run only when no snap target was found.
                    if (MainTabbedPage.ActiveSet == null)
                    {
                        // Second search: any incomplete set numbered above 1 for this exercise,
                        // whatever its type.
                        L2 =
                            setList.Where(x =>
                                !x.IsCompleted && x.SetNumber > 1 &&
                                x.ExerciseRef == m.Id).ToList();
                        if (L2.Any())
                        {
                            if (!done)
                            {
                                snap = L2.FirstOrDefault();
                                
                                valTarget =
                                    setList.OrderBy(x => x.Id).FirstOrDefault(x => x.ExerciseRef == snap.ExerciseRef 
                                                                                                                   && x.SetStyle == m.SetStyle
                                                                                                                   && x.WorkSetTypeRef == m.SetStyle
                                                                                                                   && x.MiniSetNumber == snap.MiniSetNumber 
                                                                                                                   && x.ParentSetNumber == snap.ParentSetNumber 
                                                                                                                   && !x.IsCompleted);
                                if (valTarget != null)
                                {
                                    prevSetNumber = valTarget.Id;
                                    done = true;
                                }
                            }

                            // If the lookup above found nothing, an ExWeightChangedMessage is
                            // sent, and then the same lookup with the same criteria is tried
                            // again.
                            if (!done)
                            {
                                WeakReferenceMessenger.Default.Send(new ExWeightChangedMessage());
                                snap = L2.FirstOrDefault();
                                valTarget =
                                    setList.OrderBy(x => x.Id).FirstOrDefault(x => x.ExerciseRef == snap.ExerciseRef 
                                                                                                                   && x.SetStyle == m.SetStyle
                                                                                                                   && x.WorkSetTypeRef == m.SetStyle
                                                                                                                   && x.MiniSetNumber == snap.MiniSetNumber 
                                                                                                                   && x.ParentSetNumber == snap.ParentSetNumber 
                                                                                                                   && !x.IsCompleted);
                                if (valTarget != null)
                                {
                                    prevSetNumber = valTarget.Id;
                                    done = true;
                                }
                            }
                        }
                    }
                    // Third search: incomplete sets numbered 1 or below, tried only when nothing
                    // has matched so far. It does not set done because no search follows it.
                    if (MainTabbedPage.ActiveSet == null)
                    {
                        L2 =
                            setList.Where(x =>
                                !x.IsCompleted && x.SetNumber <= 1 &&
                                x.ExerciseRef == m.Id).ToList();
                        if (L2.Any() && !done)
                        {
                            snap = L2.FirstOrDefault();
                            valTarget =
                                setList.OrderBy(x => x.Id).FirstOrDefault(x => x.ExerciseRef == snap.ExerciseRef 
                                                                                                               && x.SetStyle == m.SetStyle
                                                                                                               && x.WorkSetTypeRef == m.SetStyle
                                                                                                               && x.MiniSetNumber == snap.MiniSetNumber 
                                                                                                               && x.ParentSetNumber == snap.ParentSetNumber 
                                                                                                               && !x.IsCompleted);
                            if (valTarget != null)
                            {
                                prevSetNumber = valTarget.Id;
                            }
                        }
                    }
                });
            }
            catch (Exception exc)
            {
                
            }
        }

        /// <summary>
        /// This Method is called when binding of cell is changed
        /// Sets the height of the cell from its ExerciseWorkSetsModel binding context
        /// </summary>
        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            // This calls the page's base handler, not the cell's; the cell is reached only through
            // sender.
            base.OnBindingContextChanged();
            // Row height is 115 by default and 90 for the finish-workout row. It is reset on every
            // rebind because cells are reused for other items.
            try
            {
                ((ViewCell) sender).Height = 115;
                ExerciseWorkSetsModel workoutListItemModel = (ExerciseWorkSetsModel) ((ViewCell) sender).BindingContext;
                // The binding context can be null while a recycled cell is being cleared, so the
                // height is checked against the model only when the model is present.
                if (workoutListItemModel != null && workoutListItemModel.IsFinishWorkoutExe)
                {
                    ((ViewCell) sender).Height = 90;
                }

                // On iOS the cell is asked to re-measure so that the new height is applied to a
                // cell already on screen.
                if (Device.RuntimePlatform.Equals("iOS"))
                {
                    ((ViewCell) sender).ForceUpdateSize();
                }
            }
            catch(Exception exc)
            {
            }
        }
        /// <summary>
        /// Toggles deload for the tapped exercise. When the flag is unset or empty, the user is
        /// asked to confirm; when it is set, it is cleared without asking. Either way the challenge
        /// flag is cleared and the recommendation is rebuilt.
        /// </summary>
        private async void OnDeload(object sender, EventArgs e)
        {
            try
            {
                ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
                DBSettingModel setStyleSetting = LocalDBManager.Instance.GetDBSetting("SetStyle");
                string setStyle = setStyleSetting.Value;
                // The key joins the prefix, the id, the set style and the suffix with no
                // separator. With id 42 and a set style of "Normal" it is "RReps42NormalDeload".
                String exId = String.Format("{0}", (m.Id));
                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload") == null
                    || LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload").Value == "")
                {
                    ConfirmConfig config = new ConfirmConfig()
                    {
                        Title = "Deload",
                        Message = "2 work sets and 5-10% less weight. Helps you recover. Deload?",
                        OkText = "Deload",
                        CancelText = AppResources.Cancel
                    };
                    var userPrefsResult = await UserDialogs.Instance.ConfirmAsync(config);
                    if (userPrefsResult)
                    {
                        // "deload" is the value the color checks below and in OnContextMenuClicked
                        // treat as active. Cancelling stores an empty string, which they treat as
                        // inactive.
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "Deload", "deload");
                    }
                    else
                    {
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "Deload", "");
                    }
                }
                else
                {
                    // Turning deload off also clears the flag on the row's current recommendation
                    // model, as well as the stored value.
                    m.RecoModel.IsDeload = false;
                    LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "Deload", ""
                    );
                }

                // Deload and challenge cannot both be on, so choosing either one clears the other.
                LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "");
                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef =
                        new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                }

                // Removing the cached sets and clearing the row makes FetchReco build them again
                // under the new flag instead of reusing the old ones.
                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                    m.Clear();
                }

                // Child 3 of the open menu shows deload state and child 4 shows challenge state:
                // green #72DF40 when active, pale yellow #ECFF92 otherwise. No color is set when a
                // key has never been stored.
                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload").Value == "deload")
                    {
                        contextMenuStack.Children[3].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        contextMenuStack.Children[3].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }

                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge").Value == "max")
                    {
                        contextMenuStack.Children[4].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        contextMenuStack.Children[4].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }

                // Called last, after the flags and the cache are both reset.
                FetchReco(m);
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Mirror of OnDeload for the challenge flag, whose active value is "max". Unlike OnDeload,
        /// clearing the flag here does not touch RecoModel.
        /// </summary>
        private async void OnChallenge(object sender, EventArgs e)
        {
            try
            {
                ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
                DBSettingModel setStyleSetting = LocalDBManager.Instance.GetDBSetting("SetStyle");
                string setStyle = setStyleSetting.Value;
                String exId = String.Format("{0}", (m.Id));
                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge") == null
                    || LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge").Value == "")
                {
                    ConfirmConfig config = new ConfirmConfig()
                    {
                        Title = "Challenge",
                        Message = "Feeling strong? 10-15% more reps. Be safe: stop before your form breaks down.",
                        OkText = AppResources.Challenge,
                        CancelText = AppResources.Cancel
                    };
                    var userPrefsResult = await UserDialogs.Instance.ConfirmAsync(config);
                    if (userPrefsResult)
                    {
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", "max");
                    }
                    else
                    {
                        LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", ""
                        );
                    }
                }
                else
                {
                    LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "challenge", ""
                    );
                }

                // Choosing or cancelling a challenge always clears deload, including when the
                // challenge was only just switched off.
                LocalDBManager.Instance.SetDBReco("RReps" + exId + setStyle + "Deload", "");
                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef == null)
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef =
                        new Dictionary<long, ObservableCollection<WorkoutLogSerieModelRef>>();
                }

                if (CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.ContainsKey(m.Id))
                {
                    CurrentLog.Instance.WorkoutLogSeriesByExerciseRef.Remove(m.Id);
                    m.Clear();
                }

                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload").Value == "deload")
                    {
                        contextMenuStack.Children[3].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        contextMenuStack.Children[3].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }

                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge").Value == "max")
                    {
                        contextMenuStack.Children[4].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        contextMenuStack.Children[4].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }

                FetchReco(m);
            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Closes any open menu, stores the row's exercise in CurrentLog for the video page, and
        /// forces landscape on iOS before navigating.
        /// </summary>
        private async void OnVideo(object sender, EventArgs e)
        {
            if (contextMenuStack != null)
            {
                HideContextButton();
            }

            CurrentLog.Instance.VideoExercise =
                GetExerciseModel((ExerciseWorkSetsModel) ((Button) sender).CommandParameter);
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                DependencyService.Get<IOrientationService>().Landscape();
            }

            await PagesFactory.PushAsync<ExerciseVideoPage>(true);

            // This runs only after the awaited push returns. The sender's stack is closed again
            // even though HideContextButton may already have hidden it.
            OnCancelClicked(sender, e);
        }

        /// <summary>
        /// Builds a SwapExerciseContext describing the exercise to replace and shares it through
        /// CurrentLog.SwapContext instead of passing it to the page it pushes.
        /// </summary>
        private async void OnSwap(object sender, EventArgs e)
        {
            try
            {
                SwapExerciseContext c = new SwapExerciseContext();
                // Needs a current workout template; if there is none, the null access is caught
                // and nothing is pushed.
                c.WorkoutId = CurrentLog.Instance.CurrentWorkoutTemplate.Id;
                c.SourceExerciseId = ((ExerciseWorkSetsModel) ((Button) sender).CommandParameter).Id;
                c.SourceBodyPartId = ((ExerciseWorkSetsModel) ((Button) sender).CommandParameter).BodyPartId;
                ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
                c.Label = m.Label;
                c.IsBodyweight = m.IsBodyweight;
                c.IsSystemExercise = m.IsSystemExercise;
                c.IsEasy = m.IsEasy;
                c.VideoUrl = m.VideoUrl;
                c.BodyPartId = m.BodyPartId;
                c.IsUnilateral = m.IsUnilateral;
                c.IsTimeBased = m.IsTimeBased;
                CurrentLog.Instance.SwapContext = c;
                await PagesFactory.PushAsync<Exercises.ChooseYourCustomExercisePage>(false);

                OnCancelClicked(sender, e);
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Removes the saved swap whose target is this row's exercise in the current workout,
        /// persists the swap list, then reloads the exercise list.
        /// </summary>
        private async void OnRestore(object sender, EventArgs e)
        {
            try
            {
                ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
                // First throws when no swap matches, so the catch ends the handler and the menu
                // stays open.
                SwapExerciseContext swapExerciseContext =
                    ((App)Application.Current).SwapExericesContexts.Swaps.First(s =>
                        s.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id &&
                        s.TargetExerciseId == m.Id);
                ((App)Application.Current).SwapExericesContexts.Swaps.Remove(swapExerciseContext);
                ((App)Application.Current).SwapExericesContexts.SaveContexts();

                OnCancelClicked(sender, e);
                // Closing the menu comes before the list reload, because the reload may replace
                // the row that owns this menu.
                await UpdateExerciseList();
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Resets the exercise on the server, then backdates both NbRepsGeneratedTime entries by
        /// one day. Being async void, it cannot be awaited, so callers cannot tell when it has
        /// finished.
        /// </summary>
        public async void ResetExercisesAction(ExerciceModel model)
        {

            await SolmeVelRestClient.Instance.ResetExercise(model);
            // The time is stored with DateTime.ToString, so its format follows the device's
            // current culture.
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + model.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());
        }

        /// <summary>
        /// Opens the settings page for the row's exercise after setting it as CurrentLog's current
        /// exercise.
        /// </summary>
        public async void OnReset(object sender, EventArgs e)
        {
            ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
            CurrentLog.Instance.WorkoutTemplateCurrentExercise = GetExerciseModel(m);
            // Exercises with a video URL, and system exercises, use ExerciseSettingsPage; all
            // others use ExerciseCustomSettingsPage.
            if (!String.IsNullOrEmpty(m.VideoUrl) || m.IsSystemExercise)
            {
                await PagesFactory.PushAsync<ExerciseSettingsPage>();
            }
            else
            {
                await PagesFactory.PushAsync<ExerciseCustomSettingsPage>();
            }

            // Set after the awaited push returns, so the page sees the flag once the settings page
            // has been pushed.
            IsSettingsChanged = true;

            OnCancelClicked(sender, e);
        }

        /// <summary>
        /// Closes the menu stored in contextMenuStack. It shows the row's children 1 and 2 again,
        /// hides action buttons 0–5, shows the menu button at 6, and then forgets the stack.
        /// </summary>
        private void HideContextButton()
        {
            try
            {
                // Assumes the stack's parent is a StackLayout with at least three children and
                // that the stack has seven. An index or cast failure is caught and leaves
                // contextMenuStack set.
                var parentNode = (StackLayout) contextMenuStack.Parent;
                parentNode.Children[1].IsVisible = true;
                parentNode.Children[2].IsVisible = true;

                contextMenuStack.Children[0].IsVisible = false;
                contextMenuStack.Children[1].IsVisible = false;
                contextMenuStack.Children[2].IsVisible = false;
                contextMenuStack.Children[3].IsVisible = false;
                contextMenuStack.Children[4].IsVisible = false;
                contextMenuStack.Children[5].IsVisible = false;

                contextMenuStack.Children[6].IsVisible = true;
                // Clearing the reference means the next menu open does not try to close this row
                // again.
                contextMenuStack = null;
            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// Closes the menu that holds the tapped button, using the same layout as
        /// HideContextButton. It does not clear contextMenuStack and has no try, so a sender
        /// outside a menu stack throws.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            var current = (StackLayout) ((Button) sender).Parent;
            var parentNode = (StackLayout) current.Parent;
            parentNode.Children[1].IsVisible = true;
            parentNode.Children[2].IsVisible = true;

            current.Children[0].IsVisible = false;
            current.Children[1].IsVisible = false;
            current.Children[2].IsVisible = false;
            current.Children[3].IsVisible = false;
            current.Children[4].IsVisible = false;
            current.Children[5].IsVisible = false;

            current.Children[6].IsVisible = true;
        }

        /// <summary>
        /// Opens the tapped row's menu. Any other open menu is closed first, so only one is visible
        /// at a time.
        /// </summary>
        private void OnContextMenuClicked(object sender, EventArgs e)
        {
            if (contextMenuStack != null)
            {
                HideContextButton();
            }

            var current = (StackLayout) ((Button) sender).Parent;
            ExerciseWorkSetsModel m = (ExerciseWorkSetsModel) ((Button) sender).CommandParameter;
            // Only the next exercise hides the row's children 1 and 2 and gets deload and
            // challenge buttons, colored from the stored flags.
            if (m.IsNextExercise)
            {
                var parentNode = (StackLayout) current.Parent;
                parentNode.Children[1].IsVisible = false;
                parentNode.Children[2].IsVisible = false;
                DBSettingModel setStyleSetting = LocalDBManager.Instance.GetDBSetting("SetStyle");
                string setStyle = setStyleSetting.Value;
                String exId = String.Format("{0}", (m.Id));
                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "Deload").Value == "deload")
                    {
                        current.Children[3].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        current.Children[3].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }

                if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge") != null)
                {
                    if (LocalDBManager.Instance.GetDBReco("RReps" + exId + setStyle + "challenge").Value == "max")
                    {
                        current.Children[4].BackgroundColor = Color.FromHex("#72DF40");
                    }
                    else
                    {
                        current.Children[4].BackgroundColor = Color.FromHex("#ECFF92");
                    }
                }
            }

            // Child 0 appears only when the exercise has a video URL.
            current.Children[0].IsVisible =
                !String.IsNullOrEmpty(((ExerciseWorkSetsModel) ((Button) sender).CommandParameter).VideoUrl);
            // Children 1 and 2 are exclusive: child 1 when the exercise is not a swap target,
            // child 2 when it is.
            current.Children[1].IsVisible = !m.IsSwapTarget;
            current.Children[2].IsVisible = m.IsSwapTarget;
            // Children 3 and 4 are shown only for the next exercise, which is the same case in
            // which they were colored above.
            current.Children[3].IsVisible = m.IsNextExercise;
            current.Children[4].IsVisible = m.IsNextExercise;
            current.Children[5].IsVisible = true;

            current.Children[6].IsVisible = false;
            // Remembered so that the next menu open, or a video action, can close this menu
            // through HideContextButton.
            contextMenuStack = current;
        }
    }
}
