/*
 * Shows and saves per-exercise settings for the exercise held in
 * CurrentLog.Instance.WorkoutTemplateCurrentExercise. OnBeforeShow fetches the saved settings from
 * the REST client and fills the entries, switches and set-style and back-off choices, or clears
 * them when nothing comes back. SaveCustomSettings reads those controls back into an
 * ExerciseSettingsModel and sends it. The note entry losing focus and the three back-off buttons
 * trigger that save. The fields style and BackOff carry the chosen set style and back-off choice
 * between the loader, the button handlers and the save. IsLoading stays true while the controls
 * are being filled, and the save is skipped during that time.
 */
using System;
using System.Text.RegularExpressions;

using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Screens.Workouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Exercises
{
    public partial class ExerciseSettingsPage : SolmeVelPage
    {
        /// <summary>
        /// Runs before the page is shown and loads the current exercise's settings into the
        /// controls.
        /// </summary>
        public override async void OnBeforeShow()
        {
            base.OnBeforeShow();
            // Bodyweight exercises hide the pyramid option, a separator and the weight
            // increment/min/max block; other exercises show them again, since the same page
            // instance may be reused.
            if (CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsBodyweight)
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
            Title = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Label;
            // While this is true, SaveCustomSettings returns at once, so filling the controls
            // below does not send partial values back.
            IsLoading = true;
            VideoInstructionButton.IsVisible = !string.IsNullOrEmpty(CurrentLog.Instance.WorkoutTemplateCurrentExercise.VideoUrl);

            var settings = await SolmeVelRestClient.Instance.GetExerciseSettings(new SolmeVelWebApiSharedModel.ExerciseSettingsModel
            {
                Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id
            });
            // Gives the exercise a "TimeBase" + id local setting with the value "false" when none
            // exists yet; an existing value is left untouched.
            if (LocalDBManager.Instance.GetDBSetting("TimeBase" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString()) == null)
            {
                LocalDBManager.Instance.SetDBSetting("TimeBase" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString(), "false");
            }
            if (settings != null)
            {
                NotesEnrty.Text = settings.Notes;
                IncrementSwitch.IsToggled = settings.IsCustomIncrements;
                // Weights come as a pair of kg and lb values; the one matching the "massunit"
                // setting is shown, e.g. Increments.Kg 2.5 is shown as "2.5" when massunit is
                // "kg". A missing value shows as an empty entry.
                if (settings.Increments != null)
                    UnitEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? $"{settings.Increments.Kg}" : $"{settings.Increments.Lb}";
                else
                {
                    UnitEntry.Text = "";
                }
                if (settings.Min != null)
                    MinEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? $"{settings.Min.Kg}" : $"{settings.Min.Lb}";
                else
                {
                    MinEntry.Text = "";
                }
                if (settings.Max != null)
                    MaxEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? $"{settings.Max.Kg}" : $"{settings.Max.Lb}";
                else
                {
                    MaxEntry.Text = "";
                }
                SetEntry.Text = Convert.ToString(settings.SetCount);
                CustomRepsSwitch.IsToggled = settings.IsCustomReps;
                CustomSetsSwitch.IsToggled = settings.IsCustomSets;
                // The rep labels are only overwritten when custom reps are on; otherwise they keep
                // whatever text they already had.
                if (settings.IsCustomReps)
                {
                    
                    RepsMinimumLabel.Text = settings.RepsMinValue.ToString();
                    RepsMaximumLabel.Text = settings.RepsMaxValue.ToString();

                }

                WarmupSwitch.IsToggled = settings.IsCustomWarmups;
                if (settings.IsCustomWarmups)
                    WarmupEntry.Text = Convert.ToString(settings.WarmupsValue);
                else
                {
                    WarmupEntry.Text = "";
                }

                CustomSetsSwitch.IsToggled = settings.IsCustomSets;
                // Choosing the set style: IsNormalSets null on a non-bodyweight exercise picks
                // Pyramid, true picks NormalStyle, and false, or null on a bodyweight exercise,
                // falls to RestPasue. Custom sets off also picks RestPasue.
                if (settings.IsCustomSets)
                {
                    if (settings.IsNormalSets == null && !CurrentLog.Instance.WorkoutTemplateCurrentExercise.IsBodyweight)
                    {
                        Pyramid();
                    }
                    else if (settings.IsNormalSets == true)
                    {
                        NormalStyle();
                    }
                    else
                    {
                        RestPasue();
                    }
                }
                else
                {
                    RestPasue();
                }

                // IsBackOffSet null, true and false map to the Default, Yes and No buttons,
                // matching how SaveCustomSettings maps BackOff 0, 1 and 2 back.
                if (settings.IsBackOffSet == null)
                {
                    DefaultClick();
                }
                else
                {
                    if (settings.IsBackOffSet.Value)
                    {
                        YesClicked();
                    }
                    else
                    {
                        NoClicked();
                    }
                }
            }
            else
            {
                // With no settings returned, every field is cleared and the defaults are applied.
                // The rep labels then come from the local "repsminimum"/"repsmaximum" settings.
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
                RestPasue();
                DefaultClick();
                LblRestPauseSets.Text = AppResources.RestPauseSetsAreHarderButMakeYourWorkouts59Faster;
                LoadCustomReps();
            }
            IsLoading = false;
        }
        protected override void OnAppearing()
        {
            DismissKeyboard();
            // Reports the screen name through the platform IFirebase service obtained from the
            // DependencyService.
            DependencyService.Get<IFirebase>().SetScreenName("exercise_settings_page");
        }
        /// <summary>
        /// Stores yesterday's time under both the "Normal" and "RestPause" NbRepsGeneratedTime keys
        /// for this exercise, so any stored generation time for it becomes a day old.
        /// </summary>
        private void ResetReco()
        {
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "Normal", DateTime.Now.AddDays(-1).ToString());
            LocalDBManager.Instance.SetDBReco("NbRepsGeneratedTime" + CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id.ToString() + "RestPause", DateTime.Now.AddDays(-1).ToString());

        }
        /// <summary>
        /// Removes focus from the text entries so the soft keyboard closes. Any exception thrown
        /// while unfocusing is caught and discarded.
        /// </summary>
        private void DismissKeyboard()
        {
            try
            {
                UnitEntry.Unfocus();
                MinEntry.Unfocus();
                MaxEntry.Unfocus();
                WarmupEntry.Unfocus();

                // The notes entry is only unfocused when it actually has focus.
                if (NotesEnrty.IsFocused)
                {
                    NotesEnrty.Unfocus();
                }



            }
            catch (Exception ex)
            {

            }
        }
        private void NotesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            SaveCustomSettings();
        }
        /// <summary>
        /// The exercise is read from the button's CommandParameter, and the reset only runs when
        /// the user confirms the dialog.
        /// </summary>
        private void ResetButton_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var model = (SolmeVelWebApiSharedModel.ExerciceModel)button.CommandParameter;
            Acr.UserDialogs.UserDialogs.Instance.Confirm(new Acr.UserDialogs.ConfirmConfig
            {
                Title = AppResources.ResetExercise,
                Message = AppResources.AreYouSureYouWantToResetThisExerciseAndDeleteAllItsHistoryThisCannotBeUndone,
                OkText = AppResources.Reset,
                CancelText = AppResources.Cancel,

                OnAction = (obj) =>
                {
                    if (obj)
                    {
                        ResetExercisesAction(model);
                    }
                }
            });
        }

        /// <summary>
        /// Fills the rep labels from local settings. If either setting is missing, GetDBSetting can
        /// return null (OnBeforeShow checks for that), and the .Value access then throws into the
        /// catch, which shows a connection alert.
        /// </summary>
        public void LoadCustomReps()
        {
            try
            {
                RepsMinimumLabel.Text = LocalDBManager.Instance.GetDBSetting("repsminimum").Value;
                RepsMaximumLabel.Text = LocalDBManager.Instance.GetDBSetting("repsmaximum").Value;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }
        /// <summary>
        /// Builds the reset request from the id of CurrentLog's current exercise, then backdates
        /// the stored generation times through ResetReco.
        /// </summary>
        public async void ResetExercisesAction(SolmeVelWebApiSharedModel.ExerciceModel model)
        {
            await SolmeVelRestClient.Instance.ResetExercise(new SolmeVelWebApiSharedModel.ExerciceModel
            {
                Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id
            });
            ResetReco();
        }
        /// <summary>
        /// Hands the current exercise to the video page through CurrentLog before pushing it. The
        /// button is only visible when the exercise has a VideoUrl.
        /// </summary>
        private async void VideoInstructionButton_Clicked(object sender, EventArgs e)
        {
            CurrentLog.Instance.VideoExercise = CurrentLog.Instance.WorkoutTemplateCurrentExercise;
            await PagesFactory.PushAsync<ExerciseVideoPage>(false);

        }
        private void UnitEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            {
                // Accepts digits optionally followed by a separator and at most two decimals, with
                // commas treated as dots. Typing "12.345" fails, so the last character is dropped
                // to give "12.34". Setting Text raises TextChanged again, so the trimmed text is
                // checked once more. Empty text always passes.
                if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
                    ((Entry)sender).Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }
        /// <summary>
        /// Collects the page's controls into one settings model and sends it. It is called after
        /// notes lose focus and after each back-off button.
        /// </summary>
        private async void SaveCustomSettings()
        {
            if (IsLoading)
                return;

            var settingsModel = new SolmeVelWebApiSharedModel.ExerciseSettingsModel
            {
                Id = CurrentLog.Instance.WorkoutTemplateCurrentExercise.Id,
                Notes = NotesEnrty.Text,
                IsCustomIncrements = IncrementSwitch.IsToggled,
            };
            // Runs before validation, so the generation times are backdated even when the min/max
            // check below stops the save.
            ResetReco();
            if (WarmupSwitch.IsToggled &&
                !string.IsNullOrEmpty(WarmupEntry.Text))
            {
                var warmupValue = Convert.ToInt32(WarmupEntry.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                if (!string.IsNullOrEmpty(warmupValue.ToString()))
                {
                    settingsModel.IsCustomWarmups = true;
                    settingsModel.WarmupsValue = warmupValue;
                }
            }

            // Increment, min and max are only sent when custom increments are on. Each is
            // converted from the displayed unit into a MultiUnityWeight using the "massunit"
            // setting.
            if (IncrementSwitch.IsToggled)
            {
                if (!string.IsNullOrEmpty(UnitEntry.Text))
                {
                    var incValue = Convert.ToDecimal(UnitEntry.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                    // A value whose text form is "0" is not sent as an increment. For example,
                    // "2,5" becomes 2.5m and is kept, while "0" is dropped.
                    if (!string.IsNullOrEmpty(incValue.ToString()) && !incValue.ToString().Equals("0"))
                    {
                        var increments = new SolmeVelWebApiSharedModel.MultiUnityWeight(incValue, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        settingsModel.Increments = increments;
                    }
                }
                if (!string.IsNullOrEmpty(MinEntry.Text))
                {
                    var minValue = Convert.ToDecimal(MinEntry.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                    if (!string.IsNullOrEmpty(minValue.ToString()))
                    {
                        var min = new SolmeVelWebApiSharedModel.MultiUnityWeight(minValue, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        settingsModel.Min = min;
                    }
                }
                if (!string.IsNullOrEmpty(MaxEntry.Text))
                {
                    var maxValue = Convert.ToDecimal(MaxEntry.Text.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                    // Max has the same "0" exclusion as increments; min does not, so a minimum of
                    // 0 is sent.
                    if (!string.IsNullOrEmpty(maxValue.ToString()) && !maxValue.ToString().Equals("0"))
                    {
                        var max = new SolmeVelWebApiSharedModel.MultiUnityWeight(maxValue, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        settingsModel.Max = max;
                    }
                }
                if (settingsModel.Max != null && settingsModel.Min != null)
                {
                    // Both weights were built from the same unit, so comparing their Kg values is
                    // enough. For example, min 100 with max 80 shows an error and returns without
                    // sending anything.
                    if (settingsModel.Min.Kg > settingsModel.Max.Kg)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.MinValueShouldNotGreaterThenMax, AppResources.Error);
                        return;
                    }
                }
            }

            
            settingsModel.IsCustomReps = CustomRepsSwitch.IsToggled;
            settingsModel.IsCustomSets = CustomSetsSwitch.IsToggled;
            if (CustomRepsSwitch.IsToggled)
            {
                // The rep range is taken from the label texts, which were filled either from the
                // server settings or from LoadCustomReps.
                var minValue = Convert.ToInt32(RepsMinimumLabel.Text);
                var maxValue = Convert.ToInt32(RepsMaximumLabel.Text);
                settingsModel.RepsMinValue = minValue;
                settingsModel.RepsMaxValue = maxValue;

                RepsStack.IsVisible = true;
            }
            if (CustomSetsSwitch.IsToggled)
            {
                // style 0 maps to IsNormalSets false, 1 to true, and any other value to null,
                // which OnBeforeShow reads back as Pyramid on non-bodyweight exercises.
                if (style==0)
                    settingsModel.IsNormalSets = false;
                else if(style==1)
                    settingsModel.IsNormalSets = true;
                else
                    settingsModel.IsNormalSets = null;
            }

            if (!string.IsNullOrEmpty(SetEntry.Text))
            {
                // Only counts from 2 to 99 are stored. For example, "1" or "150" leaves SetCount
                // unset in the model, and "12" stores 12. An empty entry sends null.
                int val = int.Parse(SetEntry.Text.ReplaceWithDot());
                if (val >= 2 && val <= 99)
                    settingsModel.SetCount = val;
            }
            else
                settingsModel.SetCount = null;

            // BackOff 0 is sent as null, 1 as true and anything else as false.
            if (BackOff == 0)
                settingsModel.IsBackOffSet = null;
            else if (BackOff == 1)
                settingsModel.IsBackOffSet = true;
            else
                settingsModel.IsBackOffSet = false;

            await SolmeVelRestClient.Instance.AddUpdateUserDefaultExerciseSettings(settingsModel);
        }

        /// <summary>
        /// Each back-off button first updates the highlight and the BackOff value, then saves, so
        /// the save reads the new choice.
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
        void BtnNo_Clicked(object sender, System.EventArgs e)
        {
            NoClicked();
            SaveCustomSettings();
        }
        /// <summary>
        /// The three back-off methods each set BackOff and highlight one button with the blue
        /// gradient and white text, while the other two get transparent gradients and dark text.
        /// </summary>
        private void DefaultClick()
        {
            BackOff = 0;
            BtnYes.BackgroundColor = Color.Transparent;
            YesGradient.BackgroundGradientStartColor = Color.Transparent;
            YesGradient.BackgroundGradientEndColor = Color.Transparent;
            DefaultGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            DefaultGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;
            BtnYes.TextColor = Color.FromHex("#0C2432");
            BtnDefault.TextColor = Color.White;
            BtnNo.TextColor = Color.FromHex("#0C2432");
            NoGradient.BackgroundGradientStartColor = Color.Transparent;
            NoGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnNo.BackgroundColor = Color.Transparent;
        }
        private void YesClicked()
        {
            BackOff = 1;

            BtnYes.BackgroundColor = Color.Transparent;
            BtnYes.TextColor = Color.White;
            BtnDefault.TextColor = Color.FromHex("#0C2432");
            YesGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            YesGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;

            DefaultGradient.BackgroundGradientStartColor = Color.Transparent;
            DefaultGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnNo.TextColor = Color.FromHex("#0C2432");
            NoGradient.BackgroundGradientStartColor = Color.Transparent;
            NoGradient.BackgroundGradientEndColor = Color.Transparent;
        }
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
            NoGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;
        }

        /// <summary>
        /// Accepts only whole numbers; the optional group adds nothing beyond \d+. Typing "3a"
        /// fails, so the last character is dropped to give "3". A comma is turned into a dot before
        /// matching and fails the same way.
        /// </summary>
        void SetEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            {
                if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:\d{0,2})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
                    ((Entry)sender).Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }
    }
}
