/*
 * Shows and edits the settings of the workout template held in
 * CurrentLog.Instance.WorkoutTemplateSettings: notes, a custom reps range, a custom work-set count
 * and a three-way back-off choice. OnBeforeShow fetches the stored settings from
 * SolmeVelRestClient and fills the controls, with IsLoading set so that the switch events this
 * raises do not write back. Most edits then call SaveCustomSettings, which rebuilds a whole
 * WorkoutTemplateSettingsModel from the current controls and the BackOff field and sends it with
 * AddUpdateWorkoutSettings. The page can also delete the workout: it first removes the workout
 * from its group's order, then deletes it on the server and navigates back.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVelWebApiSharedModel;
using System.Collections.Generic;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutSettingsPage : SolmeVelPage
	{
        /// <summary>
        /// True while OnBeforeShow fills the controls, so that SaveCustomSettings ignores the
        /// Toggled events that setting the switches raises.
        /// </summary>
        bool IsLoading;
        /// <summary>
        /// Back-off choice: 0 for default, 1 for yes, 2 for no. SaveCustomSettings maps these to
        /// IsBackOffSet values of null, true and false.
        /// </summary>
        int BackOff;
        public WorkoutSettingsPage()
        {
            InitializeComponent();
            RefreshLocalized();
            DeleteButton.Clicked += DeleteButton_Clicked;
            #region Reps
            // Switching on reloads the min and max labels from the local settings store before
            // showing them; in both directions the new switch state is saved at once.
            CustomRepsSwitch.Toggled += async (sender, e) =>
            {
                if (CustomRepsSwitch.IsToggled)
                {
                    LoadCustomReps();
                    RepsStack.IsVisible = true;
                }
                else
                {
                    RepsStack.IsVisible = false;
                }
                SaveCustomSettings();
            };


            // The four rep buttons only change the labels; the values reach the server on the next
            // SaveCustomSettings call. Each button keeps both values within 5 to 30 and keeps min
            // no greater than max. Example: with min 12 and max 12, pressing min-more shows an
            // alert and returns, so the label stays at 12.
            RepsMinimumLess.Clicked += (sender, e) =>
            {
                int min = Convert.ToInt32(RepsMinimumLabel.Text);
                int max = Convert.ToInt32(RepsMaximumLabel.Text);
                // At 5 the value is left unchanged, and the label is rewritten with the same
                // number after the alert.
                if (min > 5)
                {
                    min--;
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);

                }
                RepsMinimumLabel.Text = min.ToString();
            };
            RepsMinimumMore.Clicked += (sender, e) =>
            {
                int min = Convert.ToInt32(RepsMinimumLabel.Text);
                int max = Convert.ToInt32(RepsMaximumLabel.Text);

                // Checked before the upper bound, so a min equal to max is refused even when it is
                // below 30.
                if (min >= max)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseIncreaseMaxRepsToIncreaseMinimumRepsFurther);
                    return;
                }


                if (min < 30)
                {
                    min++;
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, AppResources.MoreThan30Reps);
                }
                RepsMinimumLabel.Text = min.ToString();
            };

            RepsMaximumLess.Clicked += (sender, e) =>
            {
                int min = Convert.ToInt32(RepsMinimumLabel.Text);
                int max = Convert.ToInt32(RepsMaximumLabel.Text);

                // Checked first, so a max equal to min cannot go lower even when it is above 5.
                if (max <= min)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseDecreaseMinimumRepsToDecreaseMaxRepsFurther);
                    return;
                }
                if (max > 5)
                {
                    max--;
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);
                }
                RepsMaximumLabel.Text = max.ToString();
            };


            RepsMaximumMore.Clicked += (sender, e) =>
            {
                int min = Convert.ToInt32(RepsMinimumLabel.Text);
                int max = Convert.ToInt32(RepsMaximumLabel.Text);


                // Increasing max needs no check against min, because a larger max keeps min no
                // greater than max.
                if (max < 30)
                {
                    max++;
                }
                else
                {
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherPainfulTakeALongTimeToDoAndDoNotBuildMuscleFasterForBestResultsMaxRepsIs30, AppResources.MoreThan30Reps);
                }
                RepsMaximumLabel.Text = max.ToString();
            };


            #endregion
            #region Worksets - Obsolete
            // Shows or hides StackWarmup and saves straight away, as the reps switch does.
            WorksetSwitch.Toggled += async (sender, e) =>
            {
                if (WorksetSwitch.IsToggled)
                {
                    StackWarmup.IsVisible = true;
                }
                else
                {
                    StackWarmup.IsVisible = false;
                }
                SaveCustomSettings();
            };
            #endregion
            #region SaveBtns

            // Any exception thrown while the save is being started is reported as a connection
            // error.
            SaveCustomRepsButton.Clicked += async (sender, e) =>
            {
                try
                {
                    SaveCustomSettings();
                }
                catch (Exception)
                {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
                }
            };
            // A count outside 2 to 99 stops the save with an alert. An empty entry still saves,
            // and SaveCustomSettings then turns custom work sets off. A parse failure is caught
            // and nothing is saved.
            SaveSetButton.Clicked += async (sender, e) =>
            {
                try
                {
                    if (!String.IsNullOrEmpty(WorksetEntry.Text))
                    {
                        int number = int.Parse($"{WorksetEntry.Text}".ReplaceWithDot());
                        if (number < 2 || number > 99)
                        {
                            await UserDialogs.Instance.AlertAsync("At least 2 work sets", null, "Ok");
                            return;
                        }
                        SaveCustomSettings();
                    }
                    else
                    {
                        SaveCustomSettings();
                    }
                }
                catch (Exception)
                {

                }
            };
            #endregion
            // Relabels the page whenever the language changes while this page is subscribed.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj =>
            {
                RefreshLocalized();
            });
        }

        /// <summary>
        /// Saves when focus leaves the back-off picker.
        /// </summary>
        async void BackOffPicker_Unfocused(object sender, FocusEventArgs e)
        {
            SaveCustomSettings();
        }

        /// <summary>
        /// Fills the reps labels from the local database settings "repsminimum" and "repsmaximum".
        /// Any failure to read them is shown as a connection error alert.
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
                UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);
            }
        }

        /// <summary>
        /// Most labels come from AppResources, so they follow the current language. The work-set
        /// labels use fixed English text.
        /// </summary>
        private void RefreshLocalized()
        {
            LblNotes.Text = AppResources.Notes;
            LblSettings.Text = AppResources.SettingsUppercase;
            LblCustomReps.Text = AppResources.UseCustomReps;
            LblCustomWarmUp.Text = "Use custom sets";
            LblHowManyWarmups.Text = "Work sets";
            LblMin.Text = AppResources.Min;
            LblMax.Text = AppResources.Max;
            SaveCustomRepsButton.Text = AppResources.SaveCustomReps;
            DeleteButton.Text = AppResources.DeleteWorkout;
            LblMore.Text = AppResources.MoreUppercase;
        }

        /// <summary>
        /// Each time the page is shown, the controls are rebuilt from the server copy of the
        /// settings. If no copy is returned, they are reset to defaults.
        /// </summary>
        public async override void OnBeforeShow()
        {
            base.OnBeforeShow();
            DependencyService.Get<IFirebase>().SetScreenName("workout_settings_page");
            Title = CurrentLog.Instance.WorkoutTemplateSettings.Label;
            // System exercises hide the custom settings section.
            if (CurrentLog.Instance.WorkoutTemplateSettings.IsSystemExercise)
            {
                #region Record
                StackCustom.IsVisible = false;
                #endregion
            }
            else
            {
                StackCustom.IsVisible = true;
            }
            // Set before the first control change and cleared only after the last, so every
            // Toggled handler that fires while loading skips its save.
            IsLoading = true;
            WorkoutTemplateSettingsModel model = await SolmeVelRestClient.Instance.GetWorkoutSettings(
                new WorkoutTemplateSettingsModel
                {
                    Id = CurrentLog.Instance.WorkoutTemplateSettings.Id
                });
            // Workouts in a featured program cannot be deleted here, so the delete button and its
            // label are hidden.
            if (CurrentLog.Instance.CurrentWorkoutTemplateGroup != null && CurrentLog.Instance.CurrentWorkoutTemplateGroup.IsFeaturedProgram)
            {
                LblMore.IsVisible = DeleteButton.IsVisible = false;
            }
            else
            {
                LblMore.IsVisible = DeleteButton.IsVisible = true;
            }
            if (model != null)
            {
                NotesEnrty.Text = model.Notes;
                CustomRepsSwitch.IsToggled = model.IsCustomReps;
                // When custom reps are off, the labels keep their earlier text, which
                // LoadCustomReps may already have set from the switch's Toggled event.
                if (model.IsCustomReps)
                {
                    RepsMinimumLabel.Text = model.RepsMinValue.ToString();
                    RepsMaximumLabel.Text = model.RepsMaxValue.ToString();
                }
                // A missing IsBackOffSet selects the default button. True selects yes and false
                // selects no, matching the BackOff codes.
                if (!model.IsBackOffSet.HasValue)
                {
                    DefaultClick();
                }
                else
                {
                    if (model.IsBackOffSet.Value)
                    {
                        YesClicked();
                    }
                    else
                    {
                        NoClicked();
                    }
                }
                #region Worksets - Obsolete
                // The count is shown only when custom work sets are on; otherwise the entry keeps
                // its earlier text.
                WorksetSwitch.IsToggled = model.IsCustomWorkSets;
                if (WorksetSwitch.IsToggled)
                {
                    WorksetEntry.Text = Convert.ToString(model.SetCount);
                }
                #endregion
            }
            else
            {
                // No stored settings: every control is reset and the reps range comes from the
                // local database instead.
                NotesEnrty.Text = "";
                CustomRepsSwitch.IsToggled = false;
                WorksetSwitch.IsToggled = false;
                WorksetEntry.Text = "";
                LoadCustomReps();
                DefaultClick();
            }
            IsLoading = false;
        }

        /// <summary>
        /// Both appearing and disappearing close the keyboard if the notes entry still has focus.
        /// </summary>
        protected override void OnDisappearing()
        {
            DismissKeyboard();
        }

        protected override void OnAppearing()
        {
            DismissKeyboard();
        }

        private void DismissKeyboard()
        {
            if (NotesEnrty.IsFocused)
            {
                NotesEnrty.Unfocus();
            }
        }


        /// <summary>
        /// Saves the notes, and all other settings, when focus leaves the notes entry.
        /// </summary>
        void NotesEntry_Unfocused(object sender, FocusEventArgs e)
        {
            SaveCustomSettings();
        }

        /// <summary>
        /// The model is captured before the dialog opens. The delete runs only when the user
        /// confirms, and OnAction then receives true.
        /// </summary>
        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            var model = CurrentLog.Instance.WorkoutTemplateSettings;
            UserDialogs.Instance.Confirm(new ConfirmConfig
            {
                Title = AppResources.DeleteWorkout,
                Message = $"{AppResources.PermanentlyDelete} \"{model.Label}\"?",
                OkText = AppResources.Delete,
                CancelText = AppResources.Cancel,
                OnAction = (obj) =>
                {
                    if (obj)
                    {
                        DeleteWorkoutTemplateAction(model);
                    }
                }
            });
        }

        /// <summary>
        /// Takes the workout out of its group's order first, then deletes the template. Navigation
        /// and the UpdatedWorkoutMessage broadcast happen only when the server reports success.
        /// </summary>
        private async void DeleteWorkoutTemplateAction(WorkoutTemplateModel model)
        {
            await WorkoutIsInProgram(model);
            var request = await SolmeVelRestClient.Instance.DeleteWorkoutTemplateModel(model);
            if (request.Result)
            {
                MessagingCenter.Send(new UpdatedWorkoutMessage(), "UpdatedWorkoutMessage");
                // Count - 2 is the page under this one, so the stack must hold at least two pages.
                // Returns to the group list if that page is one, otherwise to the custom workout
                // list, shown again so that it reloads without the deleted workout.
                if (PagesFactory.GetNavigation().Navigation.NavigationStack[PagesFactory.GetNavigation().Navigation.NavigationStack.Count - 2] is ChooseYourWorkoutTemplateInGroup)
                {
                    await PagesFactory.PopToPage<ChooseYourWorkoutTemplateInGroup>();
                }
                else
                {
                    await PagesFactory.PushAsync<ChooseYourCustomWorkoutPage>();
                }
            }
        }

        /// <summary>
        /// Keeps only digits in the set entry. After commas are changed to dots, text that does not
        /// match is cut by its last character. Example: typing "12a" leaves "12". Empty text is
        /// always allowed.
        /// </summary>
        private void SetEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(e.NewTextValue.Replace(",", "."), "^\\d+(?:\\d{0,2})?$",
        System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
            {
                (sender as Entry).Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }

        /// <summary>
        /// Sends the current group's order without this workout and then stores the shortened list
        /// locally. Any exception is swallowed, including a null current group, so the delete goes
        /// ahead either way.
        /// </summary>
        private async Task WorkoutIsInProgram(WorkoutTemplateModel model)
        {
            try
            {
                var list = CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates;
                var temp = new List<WorkoutTemplateModel>();
                foreach (var item in list)
                {
                    // Compared with !=, so this removes the entry that the operator treats as
                    // equal to model. Every other entry is kept in its original order.
                    if (item != model)
                    {
                        temp.Add(item);
                    }
                }
                var newGroup = new WorkoutTemplateGroupModel()
                {
                    Id = CurrentLog.Instance.CurrentWorkoutTemplateGroup.Id,
                    WorkoutTemplates = temp
                };
                await SolmeVelRestClient.Instance.CreateNewWorkoutTemplateOrder(newGroup);
                // The local list is replaced only after the server call returns without throwing.
                CurrentLog.Instance.CurrentWorkoutTemplateGroup.WorkoutTemplates = temp;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a complete settings model from the controls on every call, so each save
        /// overwrites all fields on the server. It returns at once while IsLoading is set.
        /// </summary>
        private async void SaveCustomSettings()
        {
            if (IsLoading)
            {
                return;
            }
            var model = new WorkoutTemplateSettingsModel()
            {
                Id = CurrentLog.Instance.WorkoutTemplateSettings.Id,
                Notes = NotesEnrty.Text,
                IsCustomReps = CustomRepsSwitch.IsToggled,
                IsCustomWorkSets = WorksetSwitch.IsToggled,
            };
            // The reps range is sent only when custom reps are on. Showing RepsStack here keeps it
            // visible after a save.
            if (CustomRepsSwitch.IsToggled)
            {
                int min = Convert.ToInt32(RepsMinimumLabel.Text);
                int max = Convert.ToInt32(RepsMaximumLabel.Text);
                model.RepsMinValue = min;
                model.RepsMaxValue = max;
                RepsStack.IsVisible = true;
            }
            // An empty entry turns custom work sets off in the request even though the switch
            // stays on. A number outside 2 to 99 leaves SetCount unassigned.
            if (WorksetSwitch.IsToggled)
            {
                if (!String.IsNullOrEmpty(WorksetEntry.Text))
                {
                    int number = int.Parse($"{WorksetEntry.Text}".ReplaceWithDot());
                    if (number >= 2 && number <= 99)
                    {
                        model.SetCount = number;
                    }
                }
                else
                {
                    model.SetCount = null;
                    model.IsCustomWorkSets = false;
                }
            }
            if (BackOff == 0)
            {
                model.IsBackOffSet = null;
            }
            else if (BackOff == 1)
            {
                model.IsBackOffSet = true;
            }
            else
            {
                model.IsBackOffSet = false;
            }

			// The result of the call is not read, so a failed save gives the user no message from
			// here.
			await SolmeVelRestClient.Instance.AddUpdateWorkoutSettings(model);
        }

        /// <summary>
        /// Each of the three back-off buttons updates the highlight and BackOff, then saves.
        /// OnBeforeShow calls only the highlight methods.
        /// </summary>
        void BtnDefault_Clicked(object sender, EventArgs e)
        {
            DefaultClick();
            SaveCustomSettings();

        }

        void BtnYes_Clicked(object sender, EventArgs e)
        {
            YesClicked();
            SaveCustomSettings();

        }

        void BtnNo_Clicked(object sender, EventArgs e)
        {
            NoClicked();
            SaveCustomSettings();

        }

        /// <summary>
        /// Each of these three methods sets BackOff and highlights one button with a blue gradient
        /// and white text. The other two buttons get transparent backgrounds and dark text.
        /// </summary>
        void DefaultClick()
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

        /// <summary>
        /// Selects yes, so SaveCustomSettings sends IsBackOffSet as true.
        /// </summary>
        void YesClicked()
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

        /// <summary>
        /// Selects no, so SaveCustomSettings sends IsBackOffSet as false.
        /// </summary>
        void NoClicked()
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
    }
}
