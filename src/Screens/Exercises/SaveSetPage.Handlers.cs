/*
 * Handles the set-logging page's input and buttons. The weight and reps entries keep currentWeight
 * and currentReps up to date, and SaveSet_Clicked turns those values into a WorkoutLogSerieModelEx
 * appended to workoutLogSerieModel. For working sets it also counts today's sets in local
 * settings, then starts the rest timer and may show a full-screen timer popup. Row buttons edit or
 * delete a set, then raise SetLabel on every row and refresh the top labels. Finished_Clicked
 * moves unilateral exercises from side 1 to side 2 before asking to save. The stepper buttons
 * detach the TextChanged handlers while writing the entries, so the fields and the fields they
 * feed stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Views;
using SolmeVelWebApiSharedModel;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SolmeVel.Screens.Exercises
{
    public partial class SaveSetPage : SolmeVelPage
    {
        /// <summary>
        /// Restores the default look: Save Set gets a white border, and Finished and Superset go
        /// back to blue text on a transparent background. Superset's corner radius and border
        /// colour keep whatever ChangeButtonsEmphasis set, but a zero border width leaves them
        /// without visible effect. Finished_Clicked calls this after swapping in the empty side-2
        /// list.
        /// </summary>
        void ResetButtons()
        {
            // reset "Save Set" button attributes
            SaveSet.BorderColor = Color.White;

            // reset Finished button
            FinishedButton.TextColor = AppThemeConstants.BlueColor;
            FinishedButton.BackgroundColor = Color.Transparent;

            // reset Superset button attributes
            SupersetButton.BackgroundColor = Color.Transparent;
            SupersetButton.BorderWidth = 0;
            SupersetButton.TextColor = AppThemeConstants.BlueColor;
            SupersetButton.FontAttributes = FontAttributes.None;
        }

        /// <summary>
        /// Reverses ResetButtons by moving emphasis away from Save Set. Finished becomes filled
        /// blue with white text, and Superset becomes bold with a 2-wide blue outline and rounded
        /// corners.
        /// </summary>
        void ChangeButtonsEmphasis()
        {
            // Change "Save Set" button attributes
            SaveSet.BorderColor = Color.Transparent;

            // Change Finished button attributes
            FinishedButton.TextColor = Color.White;
            FinishedButton.BackgroundColor = AppThemeConstants.BlueColor;

            // Change Superset button attributes
            SupersetButton.FontAttributes = FontAttributes.Bold;
            SupersetButton.BorderWidth = 2;
            SupersetButton.CornerRadius = 5;
            SupersetButton.TextColor = AppThemeConstants.BlueColor;
            SupersetButton.BorderColor = AppThemeConstants.BlueColor;
        }

        /// <summary>
        /// Removes focus from whichever entry holds it as the page goes away.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (this.RepsEntry.IsFocused)
                this.RepsEntry.Unfocus();
            if (this.WeightEntry.IsFocused)
                this.WeightEntry.Unfocus();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Clears any focus left on the entries when the page is shown again.
            if (this.RepsEntry.IsFocused)
                this.RepsEntry.Unfocus();
            if (this.WeightEntry.IsFocused)
                this.WeightEntry.Unfocus();

            // The plate tip shows only while the setting equals 2. "Got it" stores 3 and "Remind
            // me" stores 1, so either answer stops the tip from showing at the next appearance
            // unless the value is set back to 2.
            if (Config.ShowPlateCalculatorPopup == 2)
            {
                // The app-wide flag is raised before the dialog is requested.
                App.IsPlatePopup = true;

                ConfirmConfig plateConfirm = new ConfirmConfig
                {
                    Title = "Stop doing plate math",
                    Message = "Not sure how to load the bar? Tap the plate icon (top right) to see which plates to use.",
                    OkText = AppResources.GotIt,
                    CancelText = AppResources.RemindMe,
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            Config.ShowPlateCalculatorPopup = 3;
                        }
                        else
                        {
                            Config.ShowPlateCalculatorPopup = 1;
                        }
                    },

                };
                // The confirm call is not awaited, so the welcome check below runs at once and
                // both dialogs can be requested in the same appearance.
                UserDialogs.Instance.Confirm(plateConfirm);
            }

            if (!Config.ShowWelcomePopUp4)
            {
                // App.IsWelcomePopup4 limits the welcome dialog to one request while it stays
                // true. Returning here only skips that dialog, because nothing else follows in the
                // method.
                if (App.IsWelcomePopup4)
                    return;
                App.IsWelcomePopup4 = true;

                var ShowWelcomePopUp4 = new ConfirmConfig()
                {
                    Message = AppResources.ShowWelcomePopUp4Message,
                    Title = AppResources.ShowWelcomePopUp4Title,
                    OkText = AppResources.GotIt,
                    CancelText = AppResources.RemindMe,
                    OnAction = async (ok) =>
                    {
                        if (ok)
                        {
                            Config.ShowWelcomePopUp4 = true;
                        }
                        else
                        {
                            // "Remind me" keeps the setting false, so the dialog can be requested
                            // again once App.IsWelcomePopup4 is cleared.
                            Config.ShowWelcomePopUp4 = false;
                        }
                    }
                };
                // Waits 100 ms before requesting the welcome dialog.
                await Task.Delay(100);
                UserDialogs.Instance.Confirm(ShowWelcomePopUp4);
            }
        }

        /// <summary>
        /// The row button's CommandParameter carries the set to edit. The row's menu is first
        /// collapsed through OnCancelClicked. The weight prompt is prefilled in the user's unit,
        /// rounded to two decimals, and a valid answer leads on to the reps prompt.
        /// </summary>
        public void OnEdit(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var model = (WorkoutLogSerieModelEx)button.CommandParameter;

            OnCancelClicked(sender, e);

            // A "lb" mass unit is shown to the user as "lbs"; any other value is shown as "kg".
            string UnitSystem = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb") ? "lbs" : "kg";
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                InputType = Device.RuntimePlatform.Equals("Android") ? InputType.Phone : InputType.DecimalNumber,
                IsCancellable = true,
                Title = AppResources.Edit + " " + model.Exercice.Label,
                Message = AppResources.EnterWeights + " " + AppResources._in + " " + UnitSystem,
                Text = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb") ? Math.Round(model.Weight.Lb, 2).ToString().ReplaceWithDot() : Math.Round(model.Weight.Kg, 2).ToString().ReplaceWithDot(),
                OkText = AppResources.Edit,
                OnAction = async (weightResponse) =>
                {
                    if (!weightResponse.Ok || string.IsNullOrWhiteSpace(weightResponse.Value)) return;
                    // Cancel, empty answers and weights below 1 leave the set unchanged and skip
                    // the reps prompt.
                    decimal weight = Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    if (weight < 1) return;

                    // The weight is replaced before reps are asked, so it stays changed even if
                    // the reps prompt is later cancelled.
                    model.Weight = new MultiUnityWeight(weight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                    AskForEditReps(model);
                },

                OnTextChanged = FirsttimeExercisePopup_OnTextChanged
            });
        }

        async void AskForEditReps(WorkoutLogSerieModelEx m)
        {
            UserDialogs.Instance.Prompt(new PromptConfig
            {
                InputType = InputType.Number,
                IsCancellable = true,
                Title = string.Format("{0} {1}", AppResources.Edit, m.Exercice.Label),
                Message = AppResources.EnterNewReps,
                Placeholder = AppResources.TapToEnterHowMany,
                Text = m.Reps.ToString(),
                OkText = AppResources.Edit,
                OnAction = (repsResponse) =>
                {
                    // Cancel and an empty answer keep the reps; the new weight shows all the same.
                    if (repsResponse.Ok && !string.IsNullOrWhiteSpace(repsResponse.Value))
                        m.Reps = Convert.ToInt32(repsResponse.Value);

                    // Raising SetLabel on every row lets the bound labels re-read their text on
                    // the main thread. UpdateTopLabels runs right away, without waiting for that
                    // queued work.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (WorkoutLogSerieModelEx model in workoutLogSerieModel)
                        {
                            model.OnPropertyChanged("SetLabel");
                        }
                    });
                    this.UpdateTopLabels();
                },
                OnTextChanged = ExerciseRepsPopup_OnTextChanged
            });
        }

        /// <summary>
        /// Removes the set by its current position, then refreshes every remaining row and the top
        /// labels.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var model = (WorkoutLogSerieModelEx)button.CommandParameter;

            this.workoutLogSerieModel.RemoveAt(this.workoutLogSerieModel.IndexOf(model));

            Device.BeginInvokeOnMainThread(() =>
            {
                foreach (WorkoutLogSerieModelEx wlsModel in workoutLogSerieModel)
                {
                    wlsModel.OnPropertyChanged("SetLabel");
                }
            });

            UpdateTopLabels();
        }

        /// <summary>
        /// While the text is empty or ends with a separator, currentReps keeps its previous value.
        /// </summary>
        void RepsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.RepsEntry.Text.EndsWith(",") || this.RepsEntry.Text.EndsWith(".") || String.IsNullOrEmpty(this.RepsEntry.Text))
                return;

            // Separators are stripped rather than parsed, so "1,2" becomes 12.
            currentReps = Convert.ToInt32(this.RepsEntry.Text.Replace(",", "").Replace(".", ""));

        }

        /// <summary>
        /// Relies on the button's parent StackLayout having at least four children. It hides the
        /// first three and shows the fourth, the reverse of OnContextMenuClicked.
        /// </summary>
        void OnCancelClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var stackLayout = (StackLayout)button.Parent;

            stackLayout.Children[0].IsVisible = false;
            stackLayout.Children[1].IsVisible = false;
            stackLayout.Children[2].IsVisible = false;

            stackLayout.Children[3].IsVisible = true;
        }

        /// <summary>
        /// Shows the first three children of the row's StackLayout and hides the fourth.
        /// </summary>
        void OnContextMenuClicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var stackLayout = (StackLayout)button.Parent;

            stackLayout.Children[0].IsVisible = true;
            stackLayout.Children[1].IsVisible = true;
            stackLayout.Children[2].IsVisible = true;

            stackLayout.Children[3].IsVisible = false;
        }

        /// <summary>
        /// The position is computed from the list at call time and made 1-based. The third set
        /// returns 3, and after an earlier set is deleted the same set returns 2.
        /// </summary>
        int GetIndex(WorkoutLogSerieModelEx wl)
        {
            return this.workoutLogSerieModel.IndexOf(wl) + 1;
        }

        /// <summary>
        /// The current weight is stored in CurrentLog.Instance.CurrentWeight before the plate
        /// calculator popup is created and pushed with animation.
        /// </summary>
        async void ShowPlateCalculater()
        {
            CurrentLog.Instance.CurrentWeight = currentWeight;
            PlateCalculatorPopup plateCalculatorPopup = new PlateCalculatorPopup();
            await PopupNavigation.Instance.PushAsync(plateCalculatorPopup, true);
        }

        async void SaveSet_Clicked(object sender, EventArgs e)
        {
            // A set is saved when either the weight or the reps are positive. Otherwise the tap
            // only refreshes the top labels.
            if (this.currentWeight > 0 || this.currentReps > 0)
            {
                // Warm-up counts and timer values come from the recommendation stored under the
                // current exercise's id.
                var reco = CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id];

                // IsWarmups is decided by the count before the add. With two warm-ups, the first
                // two saved sets are warm-ups and the third is not.
                WorkoutLogSerieModelEx serieModel = new WorkoutLogSerieModelEx
                {
                    Exercice = new ExerciceModel()
                    {
                        Id = CurrentLog.Instance.ExerciseLog.Exercice.Id
                    },
                    Reps = this.currentReps,
                    UserId = CurrentLog.Instance.ExerciseLog.UserId,
                    Weight = new MultiUnityWeight(this.currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true),
                    RIR = RIR,
                    IsWarmups = (workoutLogSerieModel.Count < reco.WarmUpsList.Count),
                };

                // Only working sets raise the daily counter.
                if (workoutLogSerieModel.Count >= reco.WarmUpsList.Count)
                {
                    try
                    {
                        // The key holds today's date. The first working set of the day stores "1"
                        // and each later one adds one; any failure in this bookkeeping is ignored.
                        if (LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)) == null)
                            LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), "1");
                        else
                        {
                            int value = int.Parse(LocalDBManager.Instance.GetDBSetting(string.Format("Sets{0}", DateTime.Now.Date)).Value);
                            value++;
                            LocalDBManager.Instance.SetDBSetting(string.Format("Sets{0}", DateTime.Now.Date), string.Format("{0}", value));
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // The callback captures serieModel and calls GetIndex at each use, so the number
                // follows the set's current position.
                serieModel.OnGetIndex += () =>
                {
                    return GetIndex(serieModel).ToString();
                };

                this.workoutLogSerieModel.Add(serieModel);

                // After the add, the list scrolls so the last item is visible.
                object lastItem = SetListView.ItemsSource.Cast<object>().LastOrDefault();
                this.SetListView.ScrollTo(lastItem, ScrollToPosition.MakeVisible, true);

                // An unset timer_autostart setting is treated as "true" and stored.
                if (LocalDBManager.Instance.GetDBSetting("timer_autostart") == null)
                    LocalDBManager.Instance.SetDBSetting("timer_autostart", "true");

                if (LocalDBManager.Instance.GetDBSetting("timer_autostart").Value == "true")
                {
                    // A running timer is stopped before the new countdown is set up.
                    if (Timer.Instance.State == "RUNNING")
                    {
                        await Timer.Instance.StopTimer();
                    }

                    // The count now includes the new set. With two warm-ups, the first save gets
                    // 40 seconds (30 for bodyweight) and the second gets 55; the third save falls
                    // through to the later branches.
                    if (reco.WarmUpsList.Count >= this.workoutLogSerieModel.Count)
                    {
                        string ResTimeWarmup = (reco.WarmUpsList.Count == this.workoutLogSerieModel.Count) ? "55" : (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight) ? "30" : "40";
                        LocalDBManager.Instance.SetDBSetting("timer_remaining", ResTimeWarmup);
                        this.timeRemain = ResTimeWarmup;
                    }
                    else if (LocalDBManager.Instance.GetDBSetting("timer_autoset").Value == "true")
                    {
                        // With timer_autoset on, the rest time comes from CurrentLog's
                        // recommendation for this exercise, and the same value is computed twice:
                        // once for the setting and once for timeRemain.
                        LocalDBManager.Instance.SetDBSetting("timer_remaining", CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false).ToString());
                        this.timeRemain = CurrentLog.Instance.GetRecommendationRestTime(CurrentLog.Instance.ExerciseLog.Exercice.Id, false, CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsNormalSets, false).ToString();
                    }
                    else
                    {
                        // Otherwise the value in TimerEntry is used as given.
                        LocalDBManager.Instance.SetDBSetting("timer_remaining", this.TimerEntry);
                        this.timeRemain = TimerEntry;
                    }

                    // The timer starts only after timer_remaining has been written.
                    Timer.Instance.StartTimer();

                    try
                    {
                        // The visible page is either a SolmeVelPage or a MainTabbedPage, whose
                        // current tab's top page is used. Any layout that doesn't fit is ignored
                        // by the empty catch.
                        if ((((NoAnimationNavigationPage)Application.Current.MainPage).CurrentPage) is SolmeVelPage)
                        {
                            ((SolmeVelPage)((NoAnimationNavigationPage)Application.Current.MainPage).CurrentPage).HideTimerIcon();
                        }
                        else
                        {
                            ((SolmeVelPage)((MainTabbedPage)((NoAnimationNavigationPage)Application.Current.MainPage).CurrentPage).CurrentPage.Navigation.NavigationStack[((MainTabbedPage)((NoAnimationNavigationPage)Application.Current.MainPage).CurrentPage).CurrentPage.Navigation.NavigationStack.Count - 1]).HideTimerIcon();
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // An unset timer_fullscreen setting is treated as "true" and stored.
                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen") == null)
                        LocalDBManager.Instance.SetDBSetting("timer_fullscreen", "true");

                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true")
                    {
                        // The popup appears only while sets remain in the plan of warm-ups plus
                        // Series plus NbPauses. With 2 warm-ups, 3 series and 0 pauses, saves one
                        // to four show it and the fifth does not.
                        if (this.workoutLogSerieModel.Count < CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].WarmUpsList.Count + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses)
                        {
                            {
                                // The popup is kept in the popup field, and TimerBased records
                                // whether the exercise is time based; OnTimerDone reads both.
                                popup = new TimerPopup(false);
                                TimerBased = CurrentLog.Instance.ExerciseLog.Exercice.IsTimeBased;
                                // timer_remaining is copied into the popup and written back
                                // unchanged.
                                popup.RemainingSeconds = LocalDBManager.Instance.GetDBSetting("timer_remaining").Value;
                                LocalDBManager.Instance.SetDBSetting("timer_remaining", popup.RemainingSeconds);

                                popup.popupTitle = "";

                                popup.SetTimerText();
                                // The timer's remaining seconds are parsed from the same string,
                                // so "55" becomes 55.
                                Timer.Instance.Remaining = int.Parse(popup.RemainingSeconds);

                                // The push is not awaited.
                                PopupNavigation.Instance.PushAsync(popup, true);
                            }
                        }
                    }
                }
            }
            // Runs on every tap, whether or not a set was saved.
            this.UpdateTopLabels();
        }

        /// <summary>
        /// For time-based exercises, the end of the rest countdown starts a second "Work"
        /// countdown. Its length in seconds is taken from the reps entry, so "30" gives a 30-second
        /// work timer. Any exception, such as text that cannot be parsed, is swallowed.
        /// </summary>
        async void OnTimerDone()
        {
            try
            {
                if (this.TimerBased)
                {
                    if (LocalDBManager.Instance.GetDBSetting("timer_fullscreen").Value == "true")
                    {
                        // Uses the same planned-set limit as SaveSet_Clicked, so no work countdown
                        // follows the final planned set.
                        if (this.workoutLogSerieModel.Count < CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].WarmUpsList.Count + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Series + CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].NbPauses)
                        {
                            await Task.Delay(100);
                            // TimerBased is cleared first, so the end of this work countdown does
                            // not start another one.
                            this.TimerBased = false;
                            popup = new TimerPopup(false);
                            LocalDBManager.Instance.SetDBSetting("timer_remaining", this.RepsEntry.Text);
                            popup.popupTitle = "Work";
                            popup?.SetTimerRepsSets("");
                            popup.RemainingSeconds = LocalDBManager.Instance.GetDBSetting("timer_remaining").Value;
                            Timer.Instance.Remaining = int.Parse(popup.RemainingSeconds);
                            PopupNavigation.Instance.PushAsync(popup, true);
                            Timer.Instance.StartTimer();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A trailing separator keeps the previous weight while the user types "62.". Commas become
        /// dots and spaces are removed before the invariant parse, so "1 000,5" gives 1000.5. Blank
        /// text, and any text that fails to parse, set the weight to 0.
        /// </summary>
        void WeightEntry_TextChanged(object sender, TextChangedEventArgs e)
        {

            try
            {

                if (!this.WeightEntry.Text.EndsWith(",") && !this.WeightEntry.Text.EndsWith("."))
                {

                    if (!string.IsNullOrEmpty(this.WeightEntry.Text.Trim()))
                    {
                        var newText = this.WeightEntry.Text.Replace(",", ".");
                        newText = newText.Replace(" ", "");
                        this.currentWeight = Convert.ToDecimal(newText, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        this.currentWeight = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                this.currentWeight = 0;
            }
        }

        /// <summary>
        /// The handler is detached while the text is written, so the new text is not parsed back.
        /// currentReps is the value the text is built from.
        /// </summary>
        void RepsMore_Clicked(object sender, EventArgs e)
        {
            this.RepsEntry.TextChanged -= this.RepsEntry_TextChanged;
            this.currentReps += 1;
            this.RepsEntry.Text = string.Format("{0}", this.currentReps);
            this.RepsEntry.TextChanged += this.RepsEntry_TextChanged;
        }

        void RepsLess_Clicked(object sender, EventArgs e)
        {
            // Reps never go below 1 through this button; at 1 the tap does nothing.
            if (this.currentReps <= 1)
                return;

            this.RepsEntry.TextChanged -= this.RepsEntry_TextChanged;
            this.currentReps -= 1;

            this.RepsEntry.Text = string.Format("{0}", this.currentReps);
            this.RepsEntry.TextChanged += this.RepsEntry_TextChanged;
        }

        /// <summary>
        /// Adds weightStep. For bodyweight exercises the new value is also sent as the user's body
        /// weight, and the handler stays detached until after that await.
        /// </summary>
        async void WeightMore_Clicked(object sender, EventArgs e)
        {
            this.WeightEntry.TextChanged -= this.WeightEntry_TextChanged;
            this.currentWeight += this.weightStep;

            if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight)
            {
                await SolmeVelRestClient.Instance.SetUserBodyWeight(new UserInfosModel()
                {
                    BodyWeight = new MultiUnityWeight(this.currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true)
                });
            }
            // The weight is written with two decimals, so 62.5 is shown as 62.50 after
            // ReplaceWithDot.
            this.WeightEntry.Text = String.Format("{0:0.00}", this.currentWeight).ReplaceWithDot();
            this.WeightEntry.TextChanged += this.WeightEntry_TextChanged;

        }

        private async void WeightEntry_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving the field sends the typed weight as body weight, but only for bodyweight
            // exercises and only when the weight is non-zero.
            if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight && this.currentWeight != 0)
            {
                await SolmeVelRestClient.Instance.SetUserBodyWeight(new UserInfosModel()
                {
                    BodyWeight = new MultiUnityWeight(this.currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true)
                });
            }
        }

        async void WeightLess_Clicked(object sender, EventArgs e)
        {
            // A step that would bring the weight to zero or below is refused. With a weight of 2.5
            // and a step of 2.5, the tap does nothing.
            if (this.currentWeight - this.weightStep <= 0)
                return;

            this.WeightEntry.TextChanged -= this.WeightEntry_TextChanged;
            this.currentWeight -= this.weightStep;
            if (CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].IsBodyweight)
            {
                await SolmeVelRestClient.Instance.SetUserBodyWeight(new UserInfosModel()
                {
                    BodyWeight = new MultiUnityWeight(this.currentWeight, LocalDBManager.Instance.GetDBSetting("massunit").Value, true)
                });
            }
            this.WeightEntry.Text = String.Format("{0:0.00}", this.currentWeight).ReplaceWithDot();
            this.WeightEntry.TextChanged += this.WeightEntry_TextChanged;
        }

        async void Finished_Clicked(object sender, EventArgs e)
        {
            // Depends on the button showing exactly "Finish side 1" for a unilateral exercise. Any
            // other text goes straight to the save confirmation.
            if (this.FinishedButton.Text == "Finish side 1" && CurrentLog.Instance.ExerciseLog.Exercice.IsUnilateral)
            {
                if (this.isSecondSide)
                    this.isSecondSide = false;
                // Once the label changes, the next tap reaches the save confirmation.
                this.FinishedButton.Text = AppResources.FinishExercise;

                // On the first side, the side-1 list is kept in Side1SetworkoutLogSerieModel. A
                // new empty list then becomes the list shown and is stored under the exercise id,
                // and return skips the save confirmation.
                if (CurrentLog.Instance.ExerciseLog.Exercice.IsUnilateral && this.isFirstSide)
                {
                    this.isFirstSide = false;
                    this.isSecondSide = true;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (CurrentLog.Instance.WorkoutLogSeriesByExercise.ContainsKey(CurrentLog.Instance.ExerciseLog.Exercice.Id))
                        {

                            this.Side1SetworkoutLogSerieModel = this.workoutLogSerieModel;

                            this.workoutLogSerieModel = new ObservableCollection<WorkoutLogSerieModelEx>();
                            this.SetListView.ItemsSource = this.workoutLogSerieModel;

                            // The existing entry is removed first, so Add does not meet the same
                            // key again. All of this happens only when the id is already present.
                            CurrentLog.Instance.WorkoutLogSeriesByExercise.Remove(CurrentLog.Instance.ExerciseLog.Exercice.Id);
                            CurrentLog.Instance.WorkoutLogSeriesByExercise.Add((CurrentLog.Instance.ExerciseLog.Exercice.Id), this.workoutLogSerieModel);
                            this.UpdateTopLabels();
                            this.ResetButtons();
                        }
                    });

                    var W2Alert = new AlertConfig
                    {
                        Title = "Well done! Now do all sets for side 2",
                        OkText = AppResources.Ok,
                    };

                    UserDialogs.Instance.Alert(W2Alert);
                    return;
                }
            }

            // Only confirming the dialog calls PushToDataServer; cancelling leaves everything as
            // it was.
            ConfirmConfig ExerciseFinished = new ConfirmConfig
            {
                Title = "Finish exercise?",
                Message = "Are you sure you are finished and want to save this exercise?",
                OkText = "Finish and save",
                CancelText = AppResources.Cancel,

                OnAction = async (ok) =>
                {
                    if (ok)
                    {
                        this.PushToDataServer();
                    }
                }
            };
            UserDialogs.Instance.Confirm(ExerciseFinished);
        }

        /// <summary>
        /// Despite its name, rounds to the nearest multiple of step with a 60% threshold. For 63.7
        /// with step 2.5: 25 × 2.5 = 62.5, and 1.2 is not above 1.5, so the result is 62.5; 64.1
        /// leaves 1.6, so the result is 65. The value is returned unchanged when a
        /// workout_increments setting or the exercise's Increments exists, when step is 0, for 1,
        /// 2, 3, 8 and 12 with step 1 or 0.25, or on any exception.
        /// </summary>
        public static decimal RoundDownToNearestIncrement(decimal numToRound, decimal step)
        {
            try
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_increments") != null || CurrentLog.Instance.RecommendationsByExercise[CurrentLog.Instance.ExerciseLog.Exercice.Id].Increments != null)
                    return numToRound;

                if (step == 0)
                    return numToRound;

                if (step == 1 || step == 0.25M)
                    if (numToRound == 1 || numToRound == 2 || numToRound == 3 || numToRound == 8 || numToRound == 12)
                        return numToRound;

                // The long cast drops the fraction, which rounds toward zero.
                decimal roundedDown = ((long)(numToRound / step)) * step;
                decimal result = roundedDown;
                if (numToRound - roundedDown > step * 0.6M)
                {
                    result += step;
                }
                return result;
            }
            catch (Exception ex)
            {
                return numToRound;
            }
        }

        /// <summary>
        /// Uses the same rounding and exceptions as RoundDownToNearestIncrement but only checks the
        /// workout_increments setting, not the exercise's own Increments.
        /// </summary>
        public static decimal RoundDownToNearest(decimal numToRound, decimal step)
        {
            try
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_increments") != null)
                    return numToRound;

                if (step == 0)
                    return numToRound;

                if (step == 1 || step == 0.25M)
                    if (numToRound == 1 || numToRound == 2 || numToRound == 3 || numToRound == 8 || numToRound == 12)
                        return numToRound;

                decimal roundedDown = ((long)(numToRound / step)) * step;
                decimal result = roundedDown;
                if (numToRound - roundedDown > step * 0.6M)
                {
                    result += step;
                }
                return result;
            }
            catch (Exception ex)
            {
                return numToRound;
            }
        }
    }
}
