/*
 * Backs the settings screen by copying values from the local settings store into its switches,
 * entries and plate list, and by writing plate edits back. RefreshLocalized resets every label
 * from the current resources and then runs OnAppearing, which seeds defaults for missing keys and
 * reads the rest. The plate inventory is stored as one pipe-separated string per mass unit;
 * GeneratePlatesArray parses it into platesItems, the edit, add and delete prompts change that
 * collection, and SaveEquipments turns it back into a string. The "massunit" setting decides which
 * of the two plate keys is read and written, so both directions always use the same key.
 */
using System;
using SolmeVel.Helpers;
using System.Globalization;
using SolmeVel.Constants;
using Plugin.Settings;
using System.Collections.Generic;
using SolmeVel.Localize;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using SolmeVel.Message;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.User
{
    public partial class SettingsView : ContentView
    {
        /// <summary>
        /// Reassigns every label and placeholder from the current resource culture, so a language
        /// change shows without rebuilding the view; the set-style header is upper-cased with the
        /// current culture.
        /// </summary>
        private void RefreshLocalized()
        {
            LblRepRange.Text = Resx.AppResources.REPRANGE;
            LblYourProgressFaster.Text = Resx.AppResources.YouProgressFasterWhenYouChangeRepsOftenChooseARangeYourRepsWillChangeAutomaticallyEveryWorkout;
            LearnMoreAboutRepFocusLink.Text = Resx.AppResources.LearnMore;
            Lbl512Reps.Text = Resx.AppResources.FiveToTwelveReps;
            Lbl815Reps.Text = Resx.AppResources.EightToFifteenReps;
            Lbl1220Reps.Text = Resx.AppResources.TwelveToTwentyReps;
            LblCustom.Text = Resx.AppResources.Custom;
            LblMin.Text = Resx.AppResources.Min;
            LblMax.Text = Resx.AppResources.Max;
            SaveCustomRepsButton.Text = Resx.AppResources.SaveCustomReps;
            LblSetStyle.Text = Resx.AppResources.Sets.ToUpper();
            LblRestPauseSets.Text = Resx.AppResources.RestPauseSetsAreHarderButMakeYourWorkouts59Faster;
            LblNormalSets.Text = Resx.AppResources.NormalSets;
            LblRestPasue.Text = Resx.AppResources.RestPauseSets;
            LblUnits.Text = Resx.AppResources.UNITS;
            Increments.Text = Resx.AppResources.Increments;
            LblBackgroundImage.Text = Resx.AppResources.BACKGROUNDIMAGE;
            LblMale.Text = Resx.AppResources.Male;
            LblFemale.Text = Resx.AppResources.Female;
            LblSolmeVel.Text = Resx.AppResources.TorroRia;
            LblNoImage.Text = Resx.AppResources.NoImage;
            LblLanguage.Text = Resx.AppResources.LANGUAGE;
            SaveIncrementsButton.Text = Resx.AppResources.SaveIncrements;
            LblKg.Text = Resx.AppResources.Kg;
            LblLbs.Text = Resx.AppResources.Lbs;
            UnitEntry.Placeholder = Resx.AppResources.TapToSet;
            LblMaxIncrements.Text = Resx.AppResources.MaxWeight;
            LblMinIncrements.Text = Resx.AppResources.MinWeight;
            LblQuickMode.Text = Resx.AppResources.TwoWorkSetsPerExercise;
            Lbl30minMode.Text = Resx.AppResources.ThirtyMinMode;
            SaveWarmupButton.Text = Resx.AppResources.SaveWarmUps;
            LblHowManyWarmups.Text = Resx.AppResources.WarmUpSets;
            WarmupEntry.Placeholder = Resx.AppResources.TapToSet;

            // Runs last so switch states and entry values are read from the store again after the
            // labels have been reset.
            OnAppearing();
        }

        /// <summary>
        /// Loads nothing and seeds no defaults when there is no "email" setting. Past that guard
        /// the code reads the Value of "massunit" and "reprange" without a null check, so both keys
        /// must already exist for a signed-in user.
        /// </summary>
        private void OnAppearing()
        {

            if(LocalDBManager.Instance.GetDBSetting("email") == null)
            {
                return;
            }

            // Each switch is set by exact equality, so a unit other than "kg" or "lb" leaves both
            // switches off.
            KgSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
            LbsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb";

            // At most one rep-range switch turns on, the one whose EnumReps name matches the
            // stored text; an unknown value turns them all off.
            BuildMuscle.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == EnumReps.BuildMuscle.ToString();
            BuildMuscleBurnFat.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == EnumReps.BuildMuscleBurnFat.ToString();
            FatBurning.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == EnumReps.FatBurning.ToString();
            Custom.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == EnumReps.Custom.ToString();

            // If the key exists but its Value is null, the entry keeps whatever text it had; it is
            // cleared only when the key is missing.
            if(LocalDBManager.Instance.GetDBSetting("workout_increments") != null)
            {
                if(LocalDBManager.Instance.GetDBSetting("workout_increments").Value != null)
                {
                    // The stored value is read as kilograms. Commas become dots before the
                    // invariant-culture parse, so "2,5" and "2.5" both give 2.5, and the entry
                    // then shows the Kg or Lb property depending on the current unit.
                    var dbWeightInCorrectUnit = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_increments").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    UnitEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? string.Format("{0}", dbWeightInCorrectUnit.Kg) : string.Format("{0}", dbWeightInCorrectUnit.Lb);
                }
            }
            else
            {
                UnitEntry.Text = "";
            }

            // Same read-and-convert pattern as the increments above, applied to the maximum
            // weight.
            if (LocalDBManager.Instance.GetDBSetting("workout_max") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_max").Value != null)
                {
                    var dbWeightInCorrectUnit = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_max").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    MaxEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? string.Format("{0}", dbWeightInCorrectUnit.Kg) : string.Format("{0}", dbWeightInCorrectUnit.Lb);
                }
            }
            else
            {
                MaxEntry.Text = "";
            }

            // Same pattern again, for the minimum weight.
            if (LocalDBManager.Instance.GetDBSetting("workout_min") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_min").Value != null)
                {
                    var dbWeightInCorrectUnit = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_min").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    MinEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg" ? string.Format("{0}", dbWeightInCorrectUnit.Kg) : string.Format("{0}", dbWeightInCorrectUnit.Lb);
                }
            }
            else
            {
                MinEntry.Text = "";
            }

            // The warm-up count is shown as the stored text, with no unit conversion.
            if (LocalDBManager.Instance.GetDBSetting("warmups") != null)
            {
                WarmupEntry.Text = Convert.ToString(LocalDBManager.Instance.GetDBSetting("warmups").Value);
            }
            else
            {
                WarmupEntry.Text = "";
            }

            // The language is seeded with "en" before the reads below, which access Value
            // directly. Only four culture codes map to switches, so any other stored code leaves
            // every language switch off.
            if(LocalDBManager.Instance.GetDBSetting("AppLanguage") == null)
            {
                LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
            }
            EnglishSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "en";
            SwedishSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "sv";
            FrenchSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "fr-FR";
            GermanSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "de-CH";

            // Defaults are written to the store rather than only shown, so after the first visit
            // the set style reads as rest-pause and quick mode as off.
            if (LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
            {
                LocalDBManager.Instance.SetDBSetting("SetStyle", EnumSetStyle.RestPause.ToString());
            }

            if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
            {
                LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
            }

            
            NormalSetsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("SetStyle").Value == EnumSetStyle.Normal.ToString();
            RestPauseSetsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("SetStyle").Value == EnumSetStyle.RestPause.ToString();
            QuickModewitch.IsToggled = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true";

            // The custom min/max panel appears only when the custom rep range is selected;
            // LoadCustomReps both fills it and makes it visible.
            if (Custom.IsToggled)
            {
               LoadCustomReps();
            }
            else
            {
               CustomRepsStack.IsVisible = false;
            }


            // Only one switch is turned on here, and none is turned off. The three known file
            // names pick their switch, and any other stored value picks "no image". When the key
            // is missing, no switch is changed.
            if(LocalDBManager.Instance.GetDBSetting("BackgroundImage") != null)
            {
                if(LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "Background2.png")
                {
                    MaleSwitch.IsToggled = true;
                }
                else if (LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "BackgroundFemale.png")
                {
                    FemaleSwitch.IsToggled = true;
                }
                else if (LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "SolmeVelLogo.png")
                {
                    MuscleLogoSwitch.IsToggled = true;
                }
                else
                {
                    NoImageSwitch.IsToggled = true;
                }
            }

            // Equipment flags are stored as the strings "true" and "false". The restriction flag
            // defaults to off and each equipment kind defaults to on.
            if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
            {
                LocalDBManager.Instance.SetDBSetting("Equipment", "false");
            }
            if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
            {
                LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
            }
            if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
            {
                LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
            }
            if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
            {
                LocalDBManager.Instance.SetDBSetting("Plate", "true");
            }
            if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
            {
                LocalDBManager.Instance.SetDBSetting("Pully", "true");
            }


            OnlyEquipForSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Equipment").Value == "true";
            ChinUpSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("ChinUp").Value == "true";
            DumbbellsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Dumbbell").Value == "true"; ;
            PlatesSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Plate").Value == "true"; ;
            PullySwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Pully").Value == "true"; ;

            // If either plate key is missing, both are rewritten, so an existing list for the
            // other unit is replaced too. Each entry has the form weight_count_isSystem, and
            // entries are joined with '|'. For example, "2.5_20_True" is a 2.5 plate, 20 of them,
            // marked as a system plate.
            if (LocalDBManager.Instance.GetDBSetting("PlatesKg") == null || LocalDBManager.Instance.GetDBSetting("PlatesLb") == null)
            {
                string platesKg = "25_20_True|20_20_True|15_20_True|10_20_True|5_20_True|2.5_20_True|1.25_20_True";
                LocalDBManager.Instance.SetDBSetting("PlatesKg", platesKg);
                string platesLb = "45_20_True|35_20_True|25_20_True|10_20_True|5_20_True|2.5_20_True";
                LocalDBManager.Instance.SetDBSetting("PlatesLb", platesLb);
            }

            // Any unit other than "kg" loads the pound list, matching the choice SaveEquipments
            // makes when it writes.
            if (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg")
            {
                GeneratePlatesArray("PlatesKg");
            }
            else
            {
               GeneratePlatesArray("PlatesLb");
            }


        }

        /// <summary>
        /// Only the trailing placeholder row, which has Id -1, starts the add-plate prompts; taps
        /// on real plates do nothing here. The selection is cleared afterwards so the row does not
        /// stay highlighted.
        /// </summary>
        private void PlatesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (PlatesListView.SelectedItem == null)
            {
                return;
            }

            var selectedItem = (PlateModel)e.Item;

            if (selectedItem.Id == -1)
            {
                NewPlates();
            }

            PlatesListView.SelectedItem = null;
        }

        /// <summary>
        /// Clears the selection after a tap. GeneratePlatesArray puts only the placeholder row into
        /// dumbellsItems.
        /// </summary>
        private void DumbbellsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (DumbbellsListView.SelectedItem == null)
            {
                return;
            }

            var selectedItem = (DumbellModel)e.Item;

            var dumbbell = selectedItem.Id;

            DumbbellsListView.SelectedItem = null;
        }



        /// <summary>
        /// Rebuilds both collections from one stored plate string. A segment is used only if it
        /// splits into exactly three parts; Int32.Parse throws on a count that is not an integer.
        /// IsSystemPlates is true only for the exact text "True", which is how SaveEquipments
        /// writes a bool. Parsed plates keep their weight as a string Key and get no Id, which sets
        /// them apart from the Id -1 placeholder.
        /// </summary>
        private async void GeneratePlatesArray(string weightType)
        {
            var plates = LocalDBManager.Instance.GetDBSetting(weightType).Value;

            platesItems.Clear();

            dumbellsItems.Clear();

            var platesStringList = plates.Split('|');
            foreach (var item in platesStringList)
            {
                var plate = item.Split('_');

                PlateModel equipment = new PlateModel();

                if (plate.Length == 3)
                {
                    equipment.Key = plate[0];
                    equipment.Value = Int32.Parse(plate[1]);
                    equipment.IsSystemPlates = plate[2] == "True" ? true : false;
                    equipment.WeightType = LocalDBManager.Instance.GetDBSetting("massunit").Value;
                    platesItems.Add(equipment);
                }

            }

            // The placeholder must stay the last item, because AddPlatesCounts inserts at Count -
            // 1 and SaveEquipments skips Id -1.
            platesItems.Add(new PlateModel() { Key = Resx.AppResources.TapToEnterNewPlates, Id = -1 });

            dumbellsItems.Add(new DumbellModel() { Key = "Tap to enter new dumbbell", Id = -1 });

            // Each row gets 45 units of height. For example, seven kg plates plus the placeholder
            // make 8 rows, which gives 360.
            PlatesListView.HeightRequest = platesItems.Count * 45;

            DumbbellsListView.HeightRequest = dumbellsItems.Count * 45;
        }

        /// <summary>
        /// Sends only the unit, in a new UserInfosModel, to the server. Because the method is async
        /// void, callers cannot await it or observe its failure.
        /// </summary>
        private async void UpdateMassUnit(string unit)
        {
            await SolmeVelRestClient.Instance.SetUserMassUnit(new SolmeVelWebApiSharedModel.UserInfosModel() { MassUnit = unit });
        }


        /// <summary>
        /// Applies the stored language to the platform localizer and to ResourceLoader, then
        /// broadcasts "LocalizeUpdated" so subscribers can refresh their text. Nothing happens if
        /// no ILocalize is registered. The CultureInfo constructor throws for a culture name it
        /// does not know.
        /// </summary>
        private void setLocale()
        {
            var locator = DependencyService.Get<ILocalize>();
            if (locator != null)
            {
                locator.SetLocale(new CultureInfo(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value));
                ResourceLoader.Instance.SetCultureInfo(new CultureInfo(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value));

                // Update translations
                MessagingCenter.Send(new LanguageChangeMessage(), "LocalizeUpdated");
            }
        }

        /// <summary>
        /// Shows the stored rep bounds as text. Any exception, such as reading Value from a missing
        /// key, raises the connection-error alert, which is not awaited. The panel is made visible
        /// either way.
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
                UserDialogs.Instance.AlertAsync(Resx.AppResources.PleaseCheckInternetConnection, Resx.AppResources.ConnectionError);
            }

            CustomRepsStack.IsVisible = true;
        }

        private void PlateItems_Unfocused(object sender, FocusEventArgs e)
        {
            var plateEntry = (sender as Entry);
            var plateItem = (PlateModel)plateEntry.BindingContext;
        }

        /// <summary>
        /// Allows digits with at most one separator and two decimals, and an empty value. On a
        /// mismatch it drops the last character. Setting Text raises TextChanged again, so the text
        /// keeps being trimmed until it matches; for example, "2.555" becomes "2.55".
        /// </summary>
        private void UnitEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Entry entry = ((Entry)sender);

            if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
            {
                entry.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }


        }

        /// <summary>
        /// The button's parent stack is taken to have four children in a fixed order. This hides
        /// the first three and shows the fourth, which collapses the row menu that
        /// OnContextMenuClicked opened.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            var stackLayout = (StackLayout)((Button)sender).Parent;
            stackLayout.Children[0].IsVisible = false;
            stackLayout.Children[1].IsVisible = false;
            stackLayout.Children[2].IsVisible = false;
            stackLayout.Children[3].IsVisible = true;
        }

        /// <summary>
        /// The row menu shows children 0 and 1 for every plate, and child 2 only for plates the
        /// user added; child 3 is hidden while the menu is open.
        /// </summary>
        private void OnContextMenuClicked(object sender, EventArgs e)
        {
            var stackLayout = (StackLayout)((Button)sender).Parent;

            var plateItem = (PlateModel)((Button)sender).CommandParameter;

            if (plateItem.IsSystemPlates)
            {
                stackLayout.Children[0].IsVisible = true;
                stackLayout.Children[1].IsVisible = true;
                stackLayout.Children[2].IsVisible = false;
                stackLayout.Children[3].IsVisible = false;
            }
            else
            {
                stackLayout.Children[0].IsVisible = true;
                stackLayout.Children[1].IsVisible = true;
                stackLayout.Children[2].IsVisible = true;
                stackLayout.Children[3].IsVisible = false;
            }
        }

        /// <summary>
        /// Collapses the row menu first, since sender is a button in that same stack. System plates
        /// can only have their count changed. User plates are asked for a weight first, then a
        /// count.
        /// </summary>
        public void OnEdit(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var plate = (PlateModel)button.CommandParameter;
            OnCancelClicked(sender, e);

            if (plate.IsSystemPlates)
            {
                AskForEditCounts(plate);
                return;
            }

            var ugnitLabel = LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb" ? "lbs" : "kg";

            var popup = new PromptConfig()
            {
                InputType = Device.RuntimePlatform.Equals("Android") ? Acr.UserDialogs.InputType.Phone : InputType.DecimalNumber,
                IsCancellable = true,
                Title = Resx.AppResources.EditPlateWeight ?? "",
                Message = Resx.AppResources.EnterWeights + " " + Resx.AppResources._in + " " + ugnitLabel,
                Text = plate.Key.ToString().ReplaceWithDot(),
                OkText = Resx.AppResources.Edit,

                OnAction = (weightResponse) =>
                {
                    // Weights below 1 are ignored, so "0.5" leaves the plate unchanged. The
                    // comma-to-dot step lets "2,5" parse as 2.5.
                    if (string.IsNullOrWhiteSpace(weightResponse.Value)
                        || Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture) < 1)
                    {
                        return;
                    }
                    var plate_external_weight = Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    // Key changes before the count prompt opens. If that prompt is cancelled, the
                    // new weight stays in memory and is saved only at the next SaveEquipments.
                    plate.Key = ((decimal)plate_external_weight).ToString().ReplaceWithDot();

                    AskForEditCounts(plate);

                },
            };

            popup.OnTextChanged += FirsttimeExercisePopup_OnTextChanged;


            UserDialogs.Instance.Prompt(popup);
        }

        /// <summary>
        /// Allows up to five decimals. On a mismatch it drops the last character and reparses with
        /// double.TryParse, so a remainder it cannot parse becomes "0". For example, "1.234567" is
        /// cut to "1.23456" before it is reparsed.
        /// </summary>
        private void FirsttimeExercisePopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            if (!Regex.IsMatch(obj.Value.Replace(",", "."), @"^\d+(?:[\.,]\d{0,5})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(obj.Value))
            {
                obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
                double value;
                double.TryParse(obj.Value, out value);
                obj.Value = value.ToString();
            }
        }

        /// <summary>
        /// Allows whole numbers only; the empty optional group adds nothing. A typed non-digit is
        /// removed, so "12a" becomes "12".
        /// </summary>
        private void ExerciseRepsPopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            if (!Regex.IsMatch(obj.Value, @"^\d+(?:)?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(obj.Value))
            {

                obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
                double value;
                double.TryParse(obj.Value, out value);
                obj.Value = value.ToString();
            }
        }



        /// <summary>
        /// A confirmed delete removes only user-added plates; confirming on a system plate changes
        /// nothing. The list height is recomputed before the remaining plates are saved.
        /// </summary>
        public void OnDelete(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var plate = (PlateModel)button.CommandParameter;


            var confirm = new ConfirmConfig();
            confirm.Title = Resx.AppResources.DeletePlates;
            confirm.Message = string.Format("{0} \"{1}\"?", Resx.AppResources.PermanentlyDelete, plate.Label);
            confirm.OkText = Resx.AppResources.Delete;
            confirm.CancelText = Resx.AppResources.Cancel;
            confirm.OnAction = (obj) =>
            {
                if (obj)
                {
                    if (!plate.IsSystemPlates)
                    {
                        platesItems.Remove(plate);
                        PlatesListView.HeightRequest = platesItems.Count * 45;

                        SaveEquipments();
                    }
                }
            };

            UserDialogs.Instance.Confirm(confirm);
        }


        /// <summary>
        /// Edits the count in place on the item in platesItems, so SaveEquipments picks it up. Zero
        /// passes the check here. A value like "2.5" passes the decimal check, but Convert.ToInt32
        /// throws on it; the empty catch swallows that and the count stays unchanged.
        /// </summary>
        private void AskForEditCounts(PlateModel m)
        {
            var popup = new PromptConfig()
            {
                InputType = InputType.Number,
                IsCancellable = true,
                Title = string.Format("{0}", Resx.AppResources.EditPlateCount),
                Message = Resx.AppResources.EnterNewCount,
                Placeholder = Resx.AppResources.TapToEnterHowMany,
                Text = m.Value.ToString(),
                OkText = Resx.AppResources.Edit,

                OnAction = (weightResponse) =>
                {
                    if (string.IsNullOrWhiteSpace(weightResponse.Value)
                        || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 0)
                    {
                        return;
                    }

                    try
                    {
                        var exercisePopupHowMany = Convert.ToInt32(weightResponse.Value, CultureInfo.InvariantCulture);
                        m.Value = exercisePopupHowMany;

                        SaveEquipments();
                    }
                    catch (Exception)
                    {

                    }

                },

            };

            popup.OnTextChanged += ExerciseRepsPopup_OnTextChanged;

            UserDialogs.Instance.Prompt(popup);
        }

        /// <summary>
        /// The new plate is not added to the list until a count is accepted in AddPlatesCounts, so
        /// cancelling either prompt discards it.
        /// </summary>
        private async void NewPlates()
        {

            var newPlate = new PlateModel();

            var ugnitLabel = LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb" ? "lbs" : "kg";

            newPlate.WeightType = ugnitLabel;

            var popup = new PromptConfig()
            {
                InputType = Device.RuntimePlatform.Equals("Android") ? Acr.UserDialogs.InputType.Phone : InputType.DecimalNumber,
                IsCancellable = true,
                Title = Resx.AppResources.AddPlateWeight ?? "",
                Message = Resx.AppResources.EnterWeights + " " + Resx.AppResources._in + " " + ugnitLabel,
                Placeholder = Resx.AppResources.EnterWeights,
                OkText = Resx.AppResources.Add,

                OnAction = (weightResponse) =>
                {
                    // Same check as editing: empty input or a weight below 1 ends the flow.
                    if (string.IsNullOrWhiteSpace(weightResponse.Value)
                        || Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture) < 1)
                    {
                        return;
                    }
                    var plate_external_weight = Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    newPlate.Key = ((decimal)plate_external_weight).ToString().ReplaceWithDot();

                    AddPlatesCounts(newPlate);

                },
            };

            popup.OnTextChanged += FirsttimeExercisePopup_OnTextChanged;

            UserDialogs.Instance.Prompt(popup);
        }

        /// <summary>
        /// Requires a count of at least 1. Passing the decimal check is not enough, since a
        /// fractional count is dropped when the integer conversion throws. The plate is marked as
        /// user-added, so it gets the edit and delete menu and survives deletion rules.
        /// </summary>
        private async void AddPlatesCounts(PlateModel m)
        {
            var popup = new PromptConfig()
            {
                InputType = InputType.Number,
                IsCancellable = true,
                Title = string.Format("{0}", Resx.AppResources.AddPlateCount),
                Message = Resx.AppResources.EnterNewCount,
                Placeholder = Resx.AppResources.TapToEnterHowMany,
                OkText = Resx.AppResources.Add,

                OnAction = async (weightResponse) =>
                {
                    if (string.IsNullOrWhiteSpace(weightResponse.Value)
                        || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 1)
                    {
                        return;
                    }

                    try
                    {
                        var plate_count = Convert.ToInt32(weightResponse.Value, CultureInfo.InvariantCulture);
                        m.Value = plate_count;
                        m.IsSystemPlates = false;

                        // Inserting at Count - 1 keeps the placeholder last. For example, seven
                        // plates plus the placeholder give Count 8, so the new plate goes in at
                        // index 7.
                        platesItems.Insert(platesItems.Count - 1, m);
                        PlatesListView.HeightRequest = platesItems.Count * 45;

                        SaveEquipments();

                    }
                    catch (Exception)
                    {

                    }

                },

            };

            popup.OnTextChanged += ExerciseRepsPopup_OnTextChanged;

            UserDialogs.Instance.Prompt(popup);
        }

        /// <summary>
        /// Writes to the same unit-specific key that OnAppearing reads. The bool is formatted as
        /// "True" or "False", which is the form GeneratePlatesArray checks for.
        /// </summary>
        private void SaveEquipments()
        {
            if (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg")
            {
                string platesKg = "";
                foreach (PlateModel plate in platesItems)
                {
                    // Skips the placeholder and puts '|' only between entries. For example, two
                    // plates give "10_4_False|5_2_True".
                    if (plate.Id != -1)
                    {
                        if (platesKg != "")
                        {
                            platesKg += "|";
                        }
                        platesKg += string.Format("{0}_{1}_{2}", plate.Key, plate.Value, plate.IsSystemPlates);
                    }
                }
                // If every plate was deleted, an empty string is stored. The key then exists, so
                // OnAppearing does not reseed defaults, and parsing yields one segment that fails
                // the three-part check; only the placeholder appears.
                LocalDBManager.Instance.SetDBSetting("PlatesKg", platesKg);
            }
            else
            {
                string platesLb = "";
                foreach (PlateModel plate in platesItems)
                {
                    if (plate.Id != -1)
                    {
                        if (platesLb != "")
                        {
                            platesLb += "|";
                        }
                        // Same serialization for the pound list, stored under its own key.
                        platesLb += string.Format("{0}_{1}_{2}", plate.Key, plate.Value, plate.IsSystemPlates);
                    }
                }
                LocalDBManager.Instance.SetDBSetting("PlatesLb", platesLb);
            }
        }
    }
}
