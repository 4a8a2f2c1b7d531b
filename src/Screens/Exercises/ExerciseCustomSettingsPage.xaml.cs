/*
 * Loads the saved custom settings of the exercise in
 * CurrentLog.Instance.WorkoutTemplateCurrentExercise, shows them in this page's switches, entries,
 * pickers and highlighted button groups, and sends the whole set back to the server after edits.
 * OnBeforeShow fetches the settings and fills the controls while IsLoading is true, so
 * SaveCustomSettings returns at once until loading ends. The style and BackOff fields hold the
 * chosen set style and back-off option. The highlight helpers set these fields, and
 * SaveCustomSettings turns them into nullable flags. Delete and reset ask for confirmation first
 * and then call the REST client; a delete also drops a matching swap entry and pops back through
 * navigation depending on which pages lie below this one.
 */
using Acr.UserDialogs;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using SolmeVel.Constants;
using SolmeVel.Screens.Workouts;

namespace SolmeVel.Screens.Exercises
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExerciseCustomSettingsPage : SolmeVelPage
    {
        /// <summary>
        /// Highlights the Normal button, clears the rest-pause and pyramid highlights, and records
        /// the choice in style for the next save.
        /// </summary>
        private void NormalStyle()
        {
            // SaveCustomSettings saves style 1 as IsNormalSets = true.
            style = 1;
            
            LblRestPauseSets.Text = "Normal sets take more time, but build more strength";
            BtnRestPause.BackgroundColor = Color.Transparent;
            BtnNormal.TextColor = Color.White;
            BtnRestPause.TextColor = Color.FromHex("#0C2432");
            NormalGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            NormalGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;
            RestPauseGradient.BackgroundGradientStartColor = Color.Transparent;
            RestPauseGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnPyramid.TextColor = Color.FromHex("#0C2432");
            PyramidGradient.BackgroundGradientStartColor = Color.Transparent;
            PyramidGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnPyramid.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// The highlight runs first because SaveCustomSettings reads the style field it sets.
        /// </summary>
        void BtnPyramid_Clicked(System.Object sender, System.EventArgs e)
        {
            Pyramid();
            SaveCustomSettings();
        }

        /// <summary>
        /// Sets style 2, which SaveCustomSettings saves as IsNormalSets = null; OnBeforeShow reads
        /// that null back as pyramid only for exercises that are not bodyweight.
        /// </summary>
        private void Pyramid()
        {
            LblRestPauseSets.Text = "Pyramid sets increase reps from set to set";
            style = 2;
            BtnRestPause.BackgroundColor = Color.Transparent;
            BtnRestPause.TextColor = Color.FromHex("#0C2432");
            BtnNormal.TextColor = Color.FromHex("#0C2432");
            NormalGradient.BackgroundGradientStartColor = Color.Transparent;
            NormalGradient.BackgroundGradientEndColor = Color.Transparent;
            RestPauseGradient.BackgroundGradientStartColor = Color.Transparent;
            RestPauseGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnPyramid.TextColor = Color.White;
            PyramidGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            PyramidGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;
        }

        /// <summary>
        /// Runs as async void, so callers do not wait for the server fetch; controls keep their
        /// earlier values until it returns.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();

            // Bodyweight exercises get no pyramid option and no weight-increment section.
            if (CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsBodyweight == true)
            {
                PyramidGradient.IsVisible = false;
                BxSaperator2.IsVisible = false;
                MainIncrementStack.IsVisible = false;
            }
            else
            {
                PyramidGradient.IsVisible = true;
                BxSaperator2.IsVisible = true;
                MainIncrementStack.IsVisible = true;
            }


            base.Title = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Label;
            // While IsLoading is true, SaveCustomSettings returns early, so the values written
            // into controls below are not saved straight back.
            IsLoading = true;
            var exercisesettings = await SolmeVelRestClient.Instance.GetExerciseSettings(new ExerciseSettingsModel()
            {
                Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id
            }
            );

            // A null result means no saved settings; the else branch fills defaults from the
            // exercise model and local settings.
            if (exercisesettings != null)
            {
                NotesEnrty.Text = exercisesettings.Notes;

                IncrementSwitch.IsToggled = exercisesettings.IsCustomIncrements;


                if (exercisesettings.Increments != null)
                {
                    // Weights are shown in the user's "massunit" setting: exactly "kg" picks the
                    // Kg value, and any other value picks Lb.
                    UnitEntry.Text = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg") ? $"{exercisesettings.Increments.Kg}" : $"{exercisesettings.Increments.Lb}";
                }

                else
                {

                    UnitEntry.Text = "";
                }

                if (exercisesettings.Min != null)
                {
                    MinEntry.Text = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg") ? $"{exercisesettings.Min.Kg}" : $"{exercisesettings.Min.Lb}";
                }

                else
                {
                    MinEntry.Text = "";
                }

                if (exercisesettings.Max != null)

                {
                    MaxEntry.Text = (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg") ? $"{exercisesettings.Max.Kg}" : $"{exercisesettings.Max.Lb}";
                }

                else

                {
                    MaxEntry.Text = "";
                }


                CustomRepsSwitch.IsToggled = exercisesettings.IsCustomReps;
                CustomSetsSwitch.IsToggled = exercisesettings.IsCustomSets;



                // The reps labels are only overwritten when custom reps are on; otherwise they
                // keep whatever text they already had.
                if (exercisesettings.IsCustomReps == true)
                {
                    RepsMinimumLabel.Text = exercisesettings.RepsMinValue.ToString();
                    RepsMaximumLabel.Text = exercisesettings.RepsMaxValue.ToString();
                }


                WarmupSwitch.IsToggled = exercisesettings.IsCustomWarmups;

                if (exercisesettings.IsCustomWarmups == true)
                {
                    WarmupEntry.Text = Convert.ToString(exercisesettings.WarmupsValue);
                }
                else
                {
                    WarmupEntry.Text = "";
                }



                CustomSetsSwitch.IsToggled = exercisesettings.IsCustomSets;

                // Style choice: with custom sets on, a null IsNormalSets on a non-bodyweight
                // exercise gives pyramid, true gives normal, and false (or null on a bodyweight
                // exercise) gives rest-pause. With custom sets off, rest-pause is always shown.
                if (exercisesettings.IsCustomSets == true)
                {
                    if (!exercisesettings.IsNormalSets.HasValue && !CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsBodyweight)
                    {
                        Pyramid();
                    }else
                    {
                        if (exercisesettings.IsNormalSets == true)
                        {
                            NormalStyle();
                        }
                        else
                        {
                            RestPasue();
                        }
                    }
                }
                else
                {
                    RestPasue();
                }

                // Null, true and false map to the Default, Yes and No buttons, matching BackOff
                // values 0, 1 and 2 in SaveCustomSettings.
                if (!exercisesettings.IsBackOffSet.HasValue)
                {
                    DefaultClick();
                }
                else if ((bool)exercisesettings.IsBackOffSet)
                {
                    YesClicked();
                }
                else
                {
                    NoClicked();
                }

                if (exercisesettings.BodyPartId != null)
                {
                    // Reverse lookup by value. If no entry matches, FirstOrDefault returns the
                    // default pair, so the picker gets the key type's default value.
                    var v = DurationToDays.Where(x => x.Value == (int)exercisesettings.BodyPartId).FirstOrDefault();
                    BodyPartPicker.SelectedItem = v.Key;
                }

                if (exercisesettings.EquipmentId != null)
                {
                    var e = EquipmentsToIds.Where(x => x.Value == (int)exercisesettings.EquipmentId).FirstOrDefault();
                    EquipmentPicker.SelectedItem = e.Key;
                }
                else
                {
                    // Index 0 is the entry SaveCustomSettings saves as no equipment (null).
                    EquipmentPicker.SelectedIndex = 0;
                }

                // SetCount is nullable, so a null count goes through the object overload and shows
                // as empty text.
                SetEntry.Text = Convert.ToString(exercisesettings.SetCount);
                UnilateralSwitch.IsToggled = exercisesettings.IsUnilateral;
                TimebaseSwitch.IsToggled = exercisesettings.IsTimeBased;


            }
            else
            {

                // Defaults when nothing is saved: entries are empty, switches are off, the
                // unilateral and time-based flags come from the exercise model, rest-pause and
                // default back-off are highlighted, and the reps labels come from local settings.
                UnitEntry.Text = "";
                NotesEnrty.Text = "";
                MinEntry.Text = "";
                MaxEntry.Text = "";
                WarmupEntry.Text = "";
                SetEntry.Text = "";
                WarmupSwitch.IsToggled = false;
                CustomRepsSwitch.IsToggled = false;
                CustomSetsSwitch.IsToggled = false;
                IncrementSwitch.IsToggled = false;
                UnilateralSwitch.IsToggled = CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsUnilateral;
                TimebaseSwitch.IsToggled = CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsTimeBased;
                RestPasue();
                DefaultClick();

                if (CurrentLog.Instance.WorkoutTemplateCurrentExercise.BodyPartId != null)
                {
                    var v = DurationToDays.Where(x => x.Value == CurrentLog.Instance.WorkoutTemplateCurrentExercise.BodyPartId).FirstOrDefault();
                    BodyPartPicker.SelectedItem = v.Key;
                }
                // Fills the reps labels from the local "repsminimum" and "repsmaximum" settings.
                LoadCustomReps();
            }

            // Saving is enabled again only after every control has been set.
            IsLoading = false;
        }

        /// <summary>
        /// Removes focus from the entries when the page goes away.
        /// </summary>
        protected override void OnDisappearing()
        {
            DismissKeyboard();
        }

        protected override void OnAppearing()
        {
            DismissKeyboard();

            // Reports the screen name through the IFirebase implementation resolved by
            // DependencyService.
            DependencyService.Get<IFirebase>().SetScreenName("custom_exercise_settings_page");
        }

        /// <summary>
        /// Any exception from unfocusing is swallowed, so closing the keyboard can never stop the
        /// page from appearing or disappearing.
        /// </summary>
        private void DismissKeyboard()
        {
            try
            {
                this.UnitEntry.Unfocus();
                this.MinEntry.Unfocus();
                this.MaxEntry.Unfocus();
                this.WarmupEntry.Unfocus();

                // The notes entry is unfocused only when it has focus, unlike the other entries.
                if (this.NotesEnrty.IsFocused)
                {
                    this.NotesEnrty.Unfocus();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Notes are saved when the entry loses focus, not on every keystroke.
        /// </summary>
        void NotesEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            SaveCustomSettings();
        }
       

        
        /// <summary>
        /// The exercise is captured before the dialog opens, so the delete targets the exercise
        /// that was current when the button was tapped.
        /// </summary>
        void DeleteButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var model = CurrentLog.Instance.WorkoutTemplateCurrentExercise;
            var config = new ConfirmConfig
            {
                Title = AppResources.DeleteExercise,
                Message = $"{AppResources.PermanentlyDelete} \"{model.Label}\"?",
                OkText = AppResources.Delete,
                CancelText = AppResources.Cancel,
                OnAction = obj =>
                {
                    if (obj == true)
                    {
                        DeleteExercisesAction(model);
                    }
                }
            };

            // Confirm does not block. OnAction runs later and deletes only when the user picks OK
            // (true).
            UserDialogs.Instance.Confirm(config);
        }
        
        /// <summary>
        /// Removes the swap entry first, then deletes on the server, then navigates back. The page
        /// to return to depends on the pages beneath this one in the stack.
        /// </summary>
        public async void DeleteExercisesAction( ExerciceModel model)
        {


            try
            {
                var exo = model;
                // First throws when no swap for this workout targets the exercise; the empty catch
                // swallows that, so the server delete still runs.
                var t = ((App)Application.Current).SwapExericesContexts.Swaps.First(s => s.WorkoutId == CurrentLog.Instance.CurrentWorkoutTemplate.Id && s.TargetExerciseId == exo.Id);
                if (((App)Application.Current).SwapExericesContexts.Swaps.Contains(t))
                {
                    ((App)Application.Current).SwapExericesContexts.Swaps.Remove(t);
                    ((App)Application.Current).SwapExericesContexts.SaveContexts();
                }
            }
            catch (Exception)
            {

            }


            // Navigation happens only when the server reports success; on failure the page stays
            // open and no message is shown.
            var ret = await SolmeVelRestClient.Instance.DeleteExercise(model);
            if (ret.Result)
            {
                try
                {
                    // When the exercise is a swap target, the flags are set for the page below and
                    // only this page is popped.
                    if (CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsSwapTarget)
                    {
                        CurrentLog.Instance.IsAddingExerciseLocally = true;
                        CurrentLog.Instance.IsAddedExercises = true;
                        await PagesFactory.PopAsync(false);
                        return;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    // Count - 2 is the page directly below this one and Count - 3 is the page
                    // below that. If the stack is too short, the index throws and the catch pops
                    // one page.
                    if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2] is CyravioSingleExercisePage)
                    {
                        if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 3] is AllExercisePage)
                        {
                            // The message is sent before popping so that subscribers can update
                            // their lists before the target page shows again.
                            MessagingCenter.Send(new ExerciseDeleteMessage(), "ExerciseDeleteMessage");

                            await PagesFactory.PopToPage<AllExercisePage>(false);
                        }
                        else
                        {
                            await PagesFactory.PopAsync(false);
                        }
                    }

                    else if (this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2] is CyravioChooseYourWorkoutExercisePage)
                    {
                        MessagingCenter.Send(new ExerciseDeleteMessage(), "ExerciseDeleteMessage");

                        // The two pops remove this page and the CyravioChooseYourWorkoutExercisePage
                        // beneath it.
                        await PagesFactory.PopAsync(false);
                        await PagesFactory.PopAsync(false);
                    }
                    else if (CurrentLog.Instance.ExerciseSettingsPage.FullName.Contains("AllExercisesView"))
                    {
                        MessagingCenter.Send(new ExerciseDeleteMessage(), "ExerciseDeleteMessage");

                        await PagesFactory.PopToPage<AllExercisePage>(false);
                    }
                    else
                    {

                        // In every other case, the app returns to ChooseYourCustomExercisePage.
                        await PagesFactory.PopToPage<ChooseYourCustomExercisePage>(false);
                    }
                }
                catch (Exception exception)
                {
                    // The exception is discarded; popping one page is the fallback for any
                    // navigation failure above.
                    _ = exception;
                    await PagesFactory.PopAsync(false);
                }
            }
        }

        /// <summary>
        /// The model comes from the button's CommandParameter and is handed on to
        /// ResetExercisesAction after confirmation.
        /// </summary>
        void ResetButton_Clicked(System.Object sender, System.EventArgs e)
        {
            var button = (Button)sender;
            var model = (ExerciceModel)button.CommandParameter;
            var config = new ConfirmConfig
            {
                Title = AppResources.ResetExercise,
                Message = AppResources.AreYouSureYouWantToResetThisExerciseAndDeleteAllItsHistoryThisCannotBeUndone,
                OkText = AppResources.Reset,
                CancelText = AppResources.Cancel,
                OnAction = obj =>
                {
                    if (obj == true)
                    {
                        ResetExercisesAction(model);
                    }
                }
            };

            UserDialogs.Instance.Confirm(config);
        }

        /// <summary>
        /// The request is built from the current exercise's Id, not from the model passed in.
        /// </summary>
        public async void ResetExercisesAction(ExerciceModel model)
        {
            await SolmeVelRestClient.Instance.ResetExercise(new ExerciceModel()
            {
                Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id
            });
            // The local timestamps are reset after the server call returns, whatever its result.
            ResetReco();
        }

        /// <summary>
        /// Writes yesterday's local time (DateTime.Now minus one day, in the current culture's
        /// format) under two keys per exercise. For exercise Id 42, the keys are
        /// "NbRepsGeneratedTime42Normal" and "NbRepsGeneratedTime42RestPause".
        /// </summary>
        private void ResetReco()
        {
            var n = LocalDBManager.Instance;
            n.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
            n = LocalDBManager.Instance;
            n.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());
        }

        /// <summary>
        /// Copies the user's default reps range from local settings into the two reps labels.
        /// </summary>
        public void LoadCustomReps()
        {
            try
            {
                RepsMinimumLabel.Text = LocalDBManager.Instance.GetDBSetting("repsminimum").Value;
                RepsMaximumLabel.Text = LocalDBManager.Instance.GetDBSetting("repsmaximum").Value;

            }
            catch (Exception)
            {
                // Any exception from the lookups shows a connection-error alert. The alert is not
                // awaited, so the method returns at once.
                UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }

        /// <summary>
        /// Allows digits with at most two decimals, with a comma or dot as separator. On a failed
        /// match, the last character is dropped. For example, "12.345" becomes "12.34", and "12."
        /// is allowed.
        /// </summary>
        private void UnitEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
            {
                // Setting Text raises TextChanged again, so the check repeats on the shortened
                // text until it matches or the text is empty.
                if (!string.IsNullOrEmpty(e.NewTextValue))
                    ((Entry)sender).Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// Builds a complete settings model from the current controls on every call, not just the
        /// field that changed, and sends it with AddUpdateExerciseSettings.
        /// </summary>
        private async void SaveCustomSettings()
        {
            if (IsLoading == true) return;


            var exercisesettings = new ExerciseSettingsModel();
            exercisesettings.Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id;
            exercisesettings.Notes = NotesEnrty.Text;
            exercisesettings.IsCustomIncrements = IncrementSwitch.IsToggled;
            // Runs before any validation, so even a save that is later rejected resets the local
            // timestamps.
            ResetReco();
            if (WarmupSwitch.IsToggled == true && !string.IsNullOrEmpty(WarmupEntry.Text))
            {

                // The warmup count is parsed as an integer with the invariant culture after commas
                // are replaced by dots.
                int value = Convert.ToInt32(WarmupEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);

                if (!String.IsNullOrEmpty(Convert.ToString(value)))
                {

                    exercisesettings.IsCustomWarmups = true;
                    exercisesettings.WarmupsValue = value;

                }
            }

            // Increment, minimum and maximum are only sent when the increment switch is on. Each
            // is entered in the user's mass unit, and that unit is passed to MultiUnityWeight.
            if (IncrementSwitch.IsToggled == true)
            {
                if (!string.IsNullOrEmpty(UnitEntry.Text))
                {
                    var valuekg = Convert.ToDecimal(UnitEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                    // An increment whose string form is "0" is not sent. The minimum has no such
                    // check, so a minimum of 0 is kept.
                    if (!string.IsNullOrEmpty(valuekg.ToString()) && !valuekg.ToString().Equals("0"))
                    {

                        MultiUnityWeight w = new MultiUnityWeight(valuekg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        exercisesettings.Increments = w;
                    }
                }

                if (!string.IsNullOrEmpty(MinEntry.Text))
                {
                    var valueminkg = Convert.ToDecimal(MinEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(valueminkg.ToString()))
                    {

                        MultiUnityWeight w = new MultiUnityWeight(valueminkg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        exercisesettings.Min = w;
                    }
                }

                if (!string.IsNullOrEmpty(MaxEntry.Text))
                {
                    var valuemaxkg = Convert.ToDecimal(MaxEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                    if (!string.IsNullOrEmpty(valuemaxkg.ToString()) && !valuemaxkg.ToString().Equals("0"))
                    {

                        MultiUnityWeight w = new MultiUnityWeight(valuemaxkg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        exercisesettings.Max = w;
                    }
                }
                // Comparing the Kg values makes the check independent of the display unit. For
                // example, min 50 and max 40 show an error and return before anything is sent.
                if (exercisesettings.Max != null && exercisesettings.Min != null)
                {
                    if (exercisesettings.Min.Kg > exercisesettings.Max.Kg)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.MinValueShouldNotGreaterThenMax, AppResources.Error);
                        return;
                    }
                }
            }

            // The chosen body part is also written onto the in-memory exercise model, so other
            // screens see it without reloading.
            if (BodyPartPicker.SelectedIndex != -1)
            {
                var v = DurationToDays.Where(x => x.Key.Equals(BodyPartPicker.SelectedItem)).FirstOrDefault();
                exercisesettings.BodyPartId = v.Value;
                CurrentLog.Instance.WorkoutTemplateCurrentExercise.BodyPartId = v.Value;
            }
            exercisesettings.IsCustomReps = CustomRepsSwitch.IsToggled;
            exercisesettings.IsCustomSets = CustomSetsSwitch.IsToggled;
            // Custom reps are read back from the labels, which hold whole numbers set elsewhere on
            // the page.
            if (CustomRepsSwitch.IsToggled == true)
            {
                var reps_minimum = Convert.ToInt32(RepsMinimumLabel.Text);
                var reps_maximum = Convert.ToInt32(RepsMaximumLabel.Text);
                exercisesettings.RepsMinValue = reps_minimum;
                exercisesettings.RepsMaxValue = reps_maximum;

                RepsStack.IsVisible = true;

            }

            // When custom sets are off, IsNormalSets is left at the model's default. Style 0 is
            // saved as false, 1 as true, and any other value as null.
            if (CustomSetsSwitch.IsToggled == true)
            {

                if (style == 0)
                {
                    exercisesettings.IsNormalSets = false;
                }

                else if (style == 1)
                {
                    exercisesettings.IsNormalSets = true;
                }
                else
                {
                    exercisesettings.IsNormalSets = null;
                }
            }

            // BackOff values 0, 1 and 2 become null, true and false, the reverse of the mapping in
            // OnBeforeShow.
            if (BackOff == 0)
            {
                exercisesettings.IsBackOffSet = null;
            }
            else if (BackOff == 1)
            {
                exercisesettings.IsBackOffSet = true;
            }
            else
            {
                exercisesettings.IsBackOffSet = false;
            }

            // Index 0 and no selection (-1) both mean no equipment. Otherwise the mapped id is
            // sent, and the exercise's IsPlate flag is set true only when that id is 3.
            if (EquipmentPicker.SelectedIndex == -1 || EquipmentPicker.SelectedIndex == 0)
            {
                exercisesettings.EquipmentId = null;
            }
            else
            {
                var v = EquipmentsToIds.Where(x => x.Key.Equals(EquipmentPicker.SelectedItem)).FirstOrDefault();
                exercisesettings.EquipmentId = v.Value;
                CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsPlate = v.Value == 3 ? true : false;
            }

            // Only counts from 2 to 99 are sent; a count outside that range leaves SetCount at the
            // model default, and empty text sends null.
            if (!string.IsNullOrEmpty(SetEntry.Text))
            {
                var set_count = int.Parse(SetEntry.Text.ReplaceWithDot());
                if(set_count >= 2 && set_count <= 99)
                {
                    exercisesettings.SetCount = set_count;

                }
            }
            else
            {
                exercisesettings.SetCount = null;
            }

            exercisesettings.IsUnilateral = UnilateralSwitch.IsToggled;
            exercisesettings.IsTimeBased = TimebaseSwitch.IsToggled;

            // The result of the update is not checked.
            await SolmeVelRestClient.Instance.AddUpdateExerciseSettings(exercisesettings);
        }

        
        /// <summary>
        /// Each back-off button first sets BackOff and its highlight, then saves, so the save reads
        /// the new choice.
        /// </summary>
        void BtnDefault_Clicked(System.Object sender, System.EventArgs e)
        {
            DefaultClick();
            SaveCustomSettings();
        }

        void BtnYes_Clicked(System.Object sender, System.EventArgs e)
        {
            YesClicked();
            SaveCustomSettings();
        }

        void BtnNo_Clicked(System.Object sender, System.EventArgs e)
        {
            NoClicked();
            SaveCustomSettings();
        }

        /// <summary>
        /// Sets BackOff 0 (saved as IsBackOffSet = null) and highlights only the Default button.
        /// </summary>
        private void DefaultClick()
        {
            BackOff = 0;
            BtnYes.BackgroundColor = Color.Transparent;
            YesGradient.BackgroundGradientStartColor = Color.Transparent;
            YesGradient.BackgroundGradientEndColor = Color.Transparent;
            DefaultGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            DefaultGradient.BackgroundGradientEndColor =  AppThemeConstants.BlueColor;
            BtnYes.TextColor = Color.FromHex("#0C2432");
            BtnDefault.TextColor = Color.White;
            BtnNo.TextColor = Color.FromHex("#0C2432");
            NoGradient.BackgroundGradientStartColor = Color.Transparent;
            NoGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnNo.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// Sets BackOff 1 (saved as true) and highlights only the Yes button.
        /// </summary>
        private void YesClicked()
        {
            BackOff = 1;
            BtnYes.BackgroundColor = Color.Transparent;
            BtnYes.TextColor = Color.White;
            BtnDefault.TextColor = Color.FromHex("#0C2432");
            YesGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            YesGradient.BackgroundGradientEndColor =  AppThemeConstants.BlueColor;
            DefaultGradient.BackgroundGradientStartColor = Color.Transparent;
            DefaultGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnNo.TextColor = Color.FromHex("#0C2432");
            NoGradient.BackgroundGradientStartColor = Color.Transparent;
            NoGradient.BackgroundGradientEndColor = Color.Transparent;
        }

        /// <summary>
        /// Sets BackOff 2 (saved as false) and highlights only the No button.
        /// </summary>
        private void NoClicked()
        {
            BackOff = 2;
            BtnDefault.BackgroundColor = Color.Transparent;
            BtnDefault.TextColor = Color.FromHex("#0C2432");
            BtnYes.TextColor = Color.FromHex("#0C2432");
            YesGradient.BackgroundGradientStartColor = Color.Transparent;
            YesGradient.BackgroundGradientEndColor = Color.Transparent;
            DefaultGradient.BackgroundGradientStartColor = Color.Transparent;
            DefaultGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnNo.TextColor = Color.White;
            NoGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            NoGradient.BackgroundGradientEndColor =  AppThemeConstants.BlueColor;
        }



    }
}
