/*
 * Drives a settings screen. OnAppearing reads the locally stored settings, writes defaults for any
 * that are missing, and sets the page's switches, entries and plate list to match. The click and
 * change handlers write the user's choices back to local storage and send them to the server. Set
 * style is kept as two keys, SetStyle and IsPyramid, and the RestPause, Normal and Pyramid methods
 * only recolour buttons, so loading and clicking share them. Plates are stored per unit as one
 * delimited string that GeneratePlatesArray turns into list rows, and ChangingWorkout saves the
 * current workout, clears the in-memory workout state and returns to the root page.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Localize;
using SolmeVel.Message;
using SolmeVel.Resx;
using SolmeVelWebApiSharedModel;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Toast;
using Acr.UserDialogs;
using Plugin.Connectivity;

namespace SolmeVel.Screens.User
{
    public partial class SettingsPage : SolmeVelPage, IActiveAware
    {
   
        /// <summary>
        /// Reassigns the page's labels, button texts and placeholders from AppResources so they
        /// follow the current culture, then calls OnAppearing directly so switches, entries and
        /// plate rows are rebuilt from storage in the same pass.
        /// </summary>
        void RefreshLocalized()
        {
            LblRepRange.Text = AppResources.REPRANGE;
            LblYourProgressFaster.Text = AppResources.YouProgressFasterWhenYouChangeRepsOftenChooseARangeYourRepsWillChangeAutomaticallyEveryWorkout;
            LearnMoreAboutRepFocusLink.Text = AppResources.LearnMore;
            Lbl512Reps.Text = AppResources.FiveToTwelveReps;
            Lbl815Reps.Text = AppResources.EightToFifteenReps;
            Lbl1220Reps.Text = AppResources.TwelveToTwentyReps;
            LblCustom.Text = AppResources.Custom;
            LblMin.Text = AppResources.Min;
            LblMax.Text = AppResources.Max;
            SaveCustomRepsButton.Text = AppResources.SaveCustomReps;
            LblSetStyle.Text = AppResources.Sets.ToUpper();
            LblUnits.Text = AppResources.UNITS;
            Increments.Text = AppResources.Increments;
            LblBackgroundImage.Text = AppResources.BACKGROUNDIMAGE;
            LblMale.Text = AppResources.Male;
            LblFemale.Text = AppResources.Female;
            LblSolmeVel.Text = AppResources.TorroRia;
            LblNoImage.Text = AppResources.NoImage;
            LblLanguage.Text = AppResources.LANGUAGE;
            SaveIncrementsButton.Text = AppResources.SaveIncrements;
            LblKg.Text = AppResources.Kg;
            LblLbs.Text = AppResources.Lbs;
            UnitEntry.Placeholder = AppResources.TapToSet;
            LblMaxIncrements.Text = AppResources.MaxWeight;
            LblMinIncrements.Text = AppResources.MinWeight;
            LblQuickMode.Text = AppResources.TwoWorkSetsPerExercise;
            Lbl30minMode.Text = AppResources.ThirtyMinMode;
            // This button text is a fixed string, so it stays in English whatever the language.
            SaveWarmupButton.Text = "Save warm-ups";
            LblHowManyWarmups.Text = AppResources.WarmUpSets;
            WarmupEntry.Placeholder = AppResources.TapToSet;
            OnAppearing();
        }

        /// <summary>
        /// Finishes the current workout. Order matters: the connection is checked first, then a
        /// saved QuickMode is restored, the workout is saved and its label and id are stored, and
        /// only then is the in-memory workout cleared, since those stores read the template that is
        /// about to be nulled.
        /// </summary>
        async void ChangingWorkout()
        {
            try
            {
                // Without a connection nothing is saved or cleared, and the user only sees an
                // alert.
                if (CrossConnectivity.Current.IsConnected == false)
                {
                    await UserDialogs.Instance.AlertAsync(
                        AppResources.PleaseCheckInternetConnection,
                        AppResources.ConnectionError);
                    return;
                }
                try
                {
                    // A value kept under OlderQuickMode is moved back into QuickMode and the old
                    // key is emptied, so it is restored once. A failure here is ignored and the
                    // save still runs.
                    if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                    {
                        LocalDBManager.Instance.SetDBSetting("QuickMode", LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value);
                        LocalDBManager.Instance.SetDBSetting("OlderQuickMode", null);
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    // When the group's RequiredWorkoutToLevelUp equals 999, each exercise's
                    // per-workout setting, keyed as workout{templateId}exercise{exerciseId}, is
                    // set to false. The page then returns to root without calling the server or
                    // clearing workout state. For template 5 and exercise 12 the key is
                    // workout5exercise12. If reading the group throws, the catch skips this exit
                    // and the normal save runs.
                    if (CurrentLog.Instance.CurrentWorkoutTemplateGroup.RequiredWorkoutToLevelUp == 999)
                    {
                        foreach (ExerciceModel ex in CurrentLog.Instance.CurrentWorkoutTemplate.Exercises)
                        {
                            LocalDBManager.Instance.SetDBSetting("workout" + CurrentLog.Instance.CurrentWorkoutTemplate.Id + "exercise" + ex.Id, "false");
                        }
                        await PagesFactory.PopToRootAsync(false);
                        return;
                    }
                }
                catch (Exception e)
                {
                }
                // The Result flag decides only whether listeners get UpdatedWorkoutMessage; the
                // last label and id are stored either way.
                var responseFrequency = await SolmeVelRestClient.Instance.SaveWorkoutV2(12645);
                try
                {
                    if (responseFrequency.Result)
                    {
                        MessagingCenter.Send(new UpdatedWorkoutMessage(), "UpdatedWorkoutMessage");
                    }
                    LocalDBManager.Instance.SetDBSetting("last_workout_label", CurrentLog.Instance.CurrentWorkoutTemplate.Label);
                    LocalDBManager.Instance.SetDBSetting("lastDoneProgram", CurrentLog.Instance.CurrentWorkoutTemplate.Id.ToString());
                    var isSystem = CurrentLog.Instance.CurrentWorkoutTemplate.IsSystemExercise;
                }
                catch (Exception e)
                { }
                CurrentLog.Instance.CurrentWorkoutTemplate = null;
                CurrentLog.Instance.WorkoutTemplateCurrentExercise = null;
                CurrentLog.Instance.WorkoutStarted = false;
                // firstname may be missing; the ?. then yields null and the title shows only the
                // GotIt text followed by a space and an exclamation mark.
                var firstname = LocalDBManager.Instance.GetDBSetting("firstname")?.Value;
                try
                {
                    // The alert is shown without awaiting, and the pop to root happens in OnAction
                    // when the user taps OK. If building or showing the alert throws, the catch
                    // pops to root at once so the page does not stay open.
                    var config = new AlertConfig
                    {
                        Title = $"{AppResources.GotIt} {firstname}!",
                        Message = $"Your next workout will be Bodyweight 1.",
                        OkText = AppResources.Ok,
                        OnAction = async () =>
                        {
                            await PagesFactory.PopToRootAsync(false);
                        }
                    };
                    UserDialogs.Instance.Alert(config);
                }
                catch (Exception e)
                {
                    await PagesFactory.PopToRootAsync(false);
                }
                
            }
            catch (System.Exception ex)
            {
                // Any other failure above, including the server save, ends here with the
                // connection-error alert and no pop to root.
                await UserDialogs.Instance.AlertAsync(
                    AppResources.PleaseCheckInternetConnection,
                    AppResources.ConnectionError);
            }
        }

        /// <summary>
        /// Without a stored email the method stops after the base call and the screen name, leaving
        /// every control as it was.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IFirebase>().SetScreenName("settings_page");
            if (LocalDBManager.Instance.GetDBSetting("email") == null)
                return;
            // massunit and reprange are read without a null check, so they are expected to exist
            // whenever email does. Each switch is on only when its stored string matches exactly,
            // so an unknown value leaves every switch in the group off.
            KgSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg";
            LbsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb";

            BuildMuscle.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscle";
            BuildMuscleBurnFat.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == "BuildMuscleBurnFat";
            FatBurning.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == "FatBurning";
            Custom.IsToggled = LocalDBManager.Instance.GetDBSetting("reprange").Value == "Custom";
            if (LocalDBManager.Instance.GetDBSetting("workout_increments") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_increments").Value != null)
                {
                    // Weights are stored as kg text. A comma is read as a dot and the text is
                    // parsed with the invariant culture, so "2,5" becomes 2.5 kg, and the entry
                    // shows the Kg or Lb form of that weight depending on massunit. The else below
                    // runs only when the setting row is missing; a row with a null value leaves
                    // the entry text untouched.
                    var weightIncrements = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_increments").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    UnitEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg"
                    ? $"{weightIncrements.Kg}"
                    : $"{weightIncrements.Lb}";
                }
            }
            else
                UnitEntry.Text = "";
            // Same kg storage and display rule as the increments above.
            if (LocalDBManager.Instance.GetDBSetting("workout_max") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_max").Value != null)
                {
                    var weightMax = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_max").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    MaxEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg"
                      ? $"{weightMax.Kg}"
                        : $"{weightMax.Lb}";
                }
            }
            else
                MaxEntry.Text = "";
            if (LocalDBManager.Instance.GetDBSetting("workout_min") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("workout_min").Value != null)
                {
                    var weightMin = new MultiUnityWeight(Convert.ToDecimal(LocalDBManager.Instance.GetDBSetting("workout_min").Value.Replace(",", "."), CultureInfo.InvariantCulture), "kg", true);
                    MinEntry.Text = LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg"
                      ? $"{weightMin.Kg}"
                        : $"{weightMin.Lb}";
                }
            }
            else
                MinEntry.Text = "";
            // Warm-up and work-set counts are shown as stored, with no parsing.
            if (LocalDBManager.Instance.GetDBSetting("warmups") != null)
                WarmupEntry.Text = Convert.ToString(LocalDBManager.Instance.GetDBSetting("warmups").Value);
            else
                WarmupEntry.Text = "";
            if (LocalDBManager.Instance.GetDBSetting("WorkSetCount") != null)
                SetEntry.Text = Convert.ToString(LocalDBManager.Instance.GetDBSetting("WorkSetCount").Value);
            else
                SetEntry.Text = "";
            // Each default is written before the matching Value read below, which would otherwise
            // find no row. English is the default language.
            if (LocalDBManager.Instance.GetDBSetting("AppLanguage") == null)
                LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
            EnglishSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "en";
            SwedishSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "sv";
            // The codes compared here are en, sv, fr-FR and de-CH; setLocale builds a CultureInfo
            // from the same stored value.
            FrenchSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "fr-FR";
            GermanSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("AppLanguage").Value == "de-CH";
            if (LocalDBManager.Instance.GetDBSetting("SetStyle") == null)
                LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
            if (LocalDBManager.Instance.GetDBSetting("QuickMode") == null)
                LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
            if (LocalDBManager.Instance.GetDBSetting("BackOffSet") == null)
                LocalDBManager.Instance.SetDBSetting("BackOffSet", "true");
            BackOffSetSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("BackOffSet").Value == "true";
            if (LocalDBManager.Instance.GetDBSetting("Cardio") == null)
                LocalDBManager.Instance.SetDBSetting("Cardio", "false");
            CardioSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Cardio").Value == "true";
   
            // Pyramid is stored as SetStyle Normal plus IsPyramid true, so Normal is split by
            // IsPyramid. A SetStyle other than Normal or RestPause leaves the button colours
            // unchanged. These calls only recolour; nothing is sent to the server.
            if (LocalDBManager.Instance.GetDBSetting("SetStyle").Value == "Normal")
            {
                if (LocalDBManager.Instance.GetDBSetting("IsPyramid") != null && LocalDBManager.Instance.GetDBSetting("IsPyramid").Value == "true")
                {
                    Pyramid();
                }
                else
                {
                    Normal();
                }

            }
            else if (LocalDBManager.Instance.GetDBSetting("SetStyle").Value == "RestPause")
                RestPause();
            QuickModewitch.IsToggled = LocalDBManager.Instance.GetDBSetting("QuickMode").Value == "true";
            // The custom range stack is visible only while the Custom rep range is on.
            if (Custom.IsToggled)
                LoadCustomReps();
            else
                CustomRepsStack.IsVisible = false;
            // Only the switch matching the stored image is turned on; the others are not turned
            // off here. An unrecognised file name turns on the no-image switch, and a missing row
            // touches none of them.
            if (LocalDBManager.Instance.GetDBSetting("BackgroundImage") != null)
            {
                if (LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "Background2.png")
                    MaleSwitch.IsToggled = true;
                else if (LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "BackgroundFemale.png")
                    FemaleSwitch.IsToggled = true;
                else if (LocalDBManager.Instance.GetDBSetting("BackgroundImage").Value == "SolmeVelLogo.png")
                    MuscleLogoSwitch.IsToggled = true;
                else
                    NoImageSwitch.IsToggled = true;

            }
            // Equipment filtering defaults to off and each equipment type defaults to on.
            if (LocalDBManager.Instance.GetDBSetting("Equipment") == null)
                LocalDBManager.Instance.SetDBSetting("Equipment", "false");
            if (LocalDBManager.Instance.GetDBSetting("ChinUp") == null)
                LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
            if (LocalDBManager.Instance.GetDBSetting("Dumbbell") == null)
                LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
            if (LocalDBManager.Instance.GetDBSetting("Plate") == null)
                LocalDBManager.Instance.SetDBSetting("Plate", "true");
            if (LocalDBManager.Instance.GetDBSetting("Pully") == null)
                LocalDBManager.Instance.SetDBSetting("Pully", "true");
            OnlyEquipForSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Equipment").Value == "true";
            ChinUpSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("ChinUp").Value == "true";
            DumbbellsSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Dumbbell").Value == "true";
            PlatesSwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Plate").Value == "true";
            PullySwitch.IsToggled = LocalDBManager.Instance.GetDBSetting("Pully").Value == "true";
            // If either plate list is missing, both are rewritten with defaults. Each entry is
            // Key_Value_IsSystem, and entries are joined by |, as parsed in GeneratePlatesArray.
            if (LocalDBManager.Instance.GetDBSetting("PlatesKg") == null || LocalDBManager.Instance.GetDBSetting("PlatesLb") == null)

            {
                var PlateskgDB = "25_20_True|20_20_True|15_20_True|10_20_True|5_20_True|2.5_20_True|1.25_20_True";
                LocalDBManager.Instance.SetDBSetting("PlatesKg", PlateskgDB);
                var PlateslbDB = "45_20_True|35_20_True|25_20_True|10_20_True|5_20_True|2.5_20_True";
                LocalDBManager.Instance.SetDBSetting("PlatesLb", PlateslbDB);
            }
            // Any unit other than kg shows the lb list.
            if (LocalDBManager.Instance.GetDBSetting("massunit").Value == "kg")
                GeneratePlatesArray("PlatesKg");
            else
                GeneratePlatesArray("PlatesLb");
        }

        /// <summary>
        /// Highlights the rest-pause button with the theme blue and clears the normal and pyramid
        /// buttons; the stored style is not touched.
        /// </summary>
        void RestPause()
        {
            LblRestPauseSets.Text = AppResources.RestPauseSetsAreHarderButMakeYourWorkouts59Faster;
            BtnNormal.BackgroundColor = Color.Transparent;
            NormalGradient.BackgroundGradientStartColor = Color.Transparent;
            NormalGradient.BackgroundGradientEndColor = Color.Transparent;
            RestPauseGradient.BackgroundGradientStartColor = AppThemeConstants.BlueColor;
            RestPauseGradient.BackgroundGradientEndColor = AppThemeConstants.BlueColor;
            BtnNormal.TextColor = Color.FromHex("#0C2432");
            BtnRestPause.TextColor = Color.White;
            BtnPyramid.TextColor = Color.FromHex("#0C2432");
            PyramidGradient.BackgroundGradientStartColor = Color.Transparent;
            PyramidGradient.BackgroundGradientEndColor = Color.Transparent;
            BtnPyramid.BackgroundColor = Color.Transparent;
        }

        /// <summary>
        /// The server call is not awaited, so the local SetStyle and IsPyramid are written right
        /// away whatever its outcome.
        /// </summary>
        public async void BtnRestPauseClicked(object sender, EventArgs args)
        {
            UpdateSetSetyle(false);
            LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
            LocalDBManager.Instance.SetDBSetting("IsPyramid", "false");
            RestPause();
        }

        void Normal()
        {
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

        public async void BtnNormalClicked(object sender, EventArgs args)
        {
            UpdateSetSetyle(true);
            LocalDBManager.Instance.SetDBSetting("SetStyle", "Normal");
            LocalDBManager.Instance.SetDBSetting("IsPyramid", "false");
            Normal();
        }
        void Pyramid()
        {
            LblRestPauseSets.Text = "Pyramid sets increase reps from set to set";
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
        /// Stored as Normal with IsPyramid true, which OnAppearing reads back into the pyramid
        /// highlight.
        /// </summary>
        void BtnPyramid_Clicked(object sender, EventArgs e)
        {
            UpdateSetSetyle(null);
            LocalDBManager.Instance.SetDBSetting("SetStyle", "Normal");
            LocalDBManager.Instance.SetDBSetting("IsPyramid", "true");
            Pyramid();
        }
        /// <summary>
        /// Only the trailing row with Id -1, added by GeneratePlatesArray, opens the new-plate
        /// entry; tapping a real plate does nothing here. The selection is reset after each tap.
        /// </summary>
        void PlatesListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (PlatesListView.SelectedItem == null)
                return;
            var item = (PlateModel)e.Item;
            if (item.Id == -1)
            {
                NewPlates();
            }
            PlatesListView.SelectedItem = null;
        }
        /// <summary>
        /// Only clears the selection; a tapped dumbbell row triggers nothing else.
        /// </summary>
        void DumbbellsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (DumbbellsListView.SelectedItem == null)
                return;
            var item = (DumbellModel)e.Item;
            DumbbellsListView.SelectedItem = null;
        }

        /// <summary>
        /// Rebuilds both list sources from the stored plate string for the given unit key and sizes
        /// the list views to their row counts.
        /// </summary>
        async void GeneratePlatesArray(string weightType)
        {
            // Callers must make sure the key exists, since a missing row would fail at Value.
            // OnAppearing writes defaults first and UpdateMassUnit checks for the row.
            var plates = LocalDBManager.Instance.GetDBSetting(weightType);
            var platesVal = plates.Value;
            // Both lists are cleared and rebuilt, and the dumbbell list ends up holding only its
            // tap-to-add row.
            platesItems.Clear();
            dumbellsItems.Clear();
            foreach (var v in platesVal.Split('|'))
            {
                var l = v.Split('_');
                var plate = new PlateModel();
                // Entries that do not split into exactly three parts are skipped. For
                // "2.5_20_True", Key is "2.5", Value is 20 and IsSystemPlates is true. The middle
                // part must parse as an integer.
                if (l.Length == 3)
                {
                    plate.Key = l[0];
                    plate.Value = int.Parse(l[1]);
                    plate.IsSystemPlates = l[2] == "True" ? true : false;
                    plate.WeightType = LocalDBManager.Instance.GetDBSetting("massunit").Value;
                    platesItems.Add(plate);
                }
            }
            // This Id -1 row is the one PlatesListView_ItemTapped turns into a NewPlates call.
            platesItems.Add(new PlateModel { Key = AppResources.TapToEnterNewPlates, Id = -1 });
            dumbellsItems.Add(new DumbellModel { Key = "Tap to enter new dumbbell", Id = -1 });
            // Each row gets 45 units of height. The seven default kg plates plus the add row give
            // 8 × 45 = 360, and the lone dumbbell row gives 45.
            PlatesListView.HeightRequest = platesItems.Count * 45;
            DumbbellsListView.HeightRequest = dumbellsItems.Count * 45;
        }


        /// <summary>
        /// Sends the five equipment switches as they stand when called; nothing is stored locally
        /// here.
        /// </summary>
        async void SetUserEquipmentSettings()
        {
            await SolmeVelRestClient.Instance.SetUserEquipmentSettings(new EquipmentModel
            {
                IsEquipmentEnabled = OnlyEquipForSwitch.IsToggled,
                IsChinUpBarEnabled = ChinUpSwitch.IsToggled,
                IsDumbbellEnabled = DumbbellsSwitch.IsToggled,
                IsPlateEnabled = PlatesSwitch.IsToggled,
                IsPullyEnabled = PullySwitch.IsToggled,
            });
        }
        /// <summary>
        /// Sends only the cardio switch state; the local Cardio setting is not written here.
        /// </summary>
        async void SetUserCardio()
        {
            await SolmeVelRestClient.Instance.SetUserCardio(new UserInfosModel
            {
                IsCardio = CardioSwitch.IsToggled
            });
        }
        /// <summary>
        /// The server update is awaited before the plate list is rebuilt, so if it throws, the list
        /// keeps the old unit.
        /// </summary>
        async void UpdateMassUnit(string unit)
        {
            await SolmeVelRestClient.Instance.SetUserMassUnit(new UserInfosModel
            {
                MassUnit = unit
            });
            // The plates list follows the unit, so SaveEquipments writes it under the same unit. The
            // page's first load switches the unit before it writes the default plates, and builds
            // the list itself once they are written.
            var plates = unit == "kg" ? "PlatesKg" : "PlatesLb";
            if (LocalDBManager.Instance.GetDBSetting(plates) != null)
                GeneratePlatesArray(plates);
        }
        /// <summary>
        /// The local BackOffSet value is written only after the server call returns, so a failed
        /// call leaves the stored value unchanged.
        /// </summary>
        async void UpdateBackOffSet()
        {
            await SolmeVelRestClient.Instance.SetUserBackOffSet(new UserInfosModel
            {
                IsBackOffSet = BackOffSetSwitch.IsToggled
            });
            LocalDBManager.Instance.SetDBSetting("BackOffSet", BackOffSetSwitch.IsToggled ? "true" : "false");
        }
        /// <summary>
        /// The nullable flag carries three states: true for normal, false for rest-pause and null
        /// for pyramid.
        /// </summary>
        async void UpdateSetSetyle(bool? IsNormal)
        {
            await SolmeVelRestClient.Instance.SetUserSetStyle(new UserInfosModel
            {
                IsNormalSet = IsNormal
            });
        }

        /// <summary>
        /// Applies the stored AppLanguage as the platform locale and the resource culture, then
        /// broadcasts LocalizeUpdated so listeners can redraw. Nothing happens when no ILocalize
        /// service is registered. A stored code that CultureInfo does not accept makes the
        /// CultureInfo constructor throw.
        /// </summary>
        void setLocale()
        {
            var ls = DependencyService.Get<ILocalize>();
            if (ls != null)
            {
                ls.SetLocale(new CultureInfo(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value));
                ResourceLoader.Instance.SetCultureInfo(new CultureInfo(LocalDBManager.Instance.GetDBSetting("AppLanguage").Value));
                MessagingCenter.Send(new LanguageChangeMessage(), "LocalizeUpdated");
            }
        }

        /// <summary>
        /// If either reps row is missing, reading Value throws and the catch shows the
        /// connection-error alert without awaiting. The custom stack is still shown, with whatever
        /// the labels then hold.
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
                UserDialogs.Instance.AlertAsync(
                    AppResources.PleaseCheckInternetConnection,
                    AppResources.ConnectionError);
            }
            CustomRepsStack.IsVisible = true;

        }

        void PlateItems_Unfocused(object sender, FocusEventArgs e)
        {
            var platingEntry = (Entry)sender;
            var plate = (PlateModel)platingEntry.BindingContext;
        }

        /// <summary>
        /// Keeps the entry to a number with at most two decimals by dropping the last character of
        /// any text that does not match. For example, 12.345 becomes 12.34 and 12a becomes 12.
        /// Setting Text raises this handler again, so the trimmed text is checked once more. Empty
        /// text is left as is.
        /// </summary>
        void UnitEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (!Regex.IsMatch(e.NewTextValue.Replace(",", "."), @"^\d+(?:[\.,]\d{0,2})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(e.NewTextValue))
            {
                entry.Text = e.NewTextValue.Substring(0, e.NewTextValue.Length - 1);
            }
        }

        void OnCancelClicked(System.Object sender, System.EventArgs e)
        {
            // Relies on the button's parent StackLayout having at least four children.
            // Children 0–2 are hidden and child 3 is shown.
            var stackLayout = (StackLayout)((Button)sender).Parent;
            stackLayout.Children[0].IsVisible = false;
            stackLayout.Children[1].IsVisible = false;
            stackLayout.Children[2].IsVisible = false;
            stackLayout.Children[3].IsVisible = true;
        }
        /// <summary>
        /// Opens the row's action controls: system plates show children 0 and 1, other plates show
        /// children 0 to 2, and child 3 is hidden in both cases. OnCancelClicked reverses this.
        /// </summary>
        void OnContextMenuClicked(System.Object sender, System.EventArgs e)
        {
            var stackLayout = (StackLayout)((Button)sender).Parent;
            var model = (PlateModel)((Button)sender).CommandParameter;
            if (model.IsSystemPlates)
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
        /// Hides the action controls first; sender is the same button, so OnCancelClicked finds the
        /// same parent. System plates keep their weight and go straight to AskForEditCounts.
        /// </summary>
        public void OnEdit(object sender, EventArgs e)
        {
            var button = (Button)sender;
            var model = (PlateModel)button.CommandParameter;
            OnCancelClicked(sender, e);
            if (model.IsSystemPlates)
            {
                AskForEditCounts(model);
                return;
            }
            string weightType = LocalDBManager.Instance.GetDBSetting("massunit").Value == "lb"
                           ? "lbs"
                           : "kg";
            // Android gets the phone keypad and other platforms the decimal one. Each keystroke
            // passes through FirsttimeExercisePopup_OnTextChanged.
            var config = new PromptConfig
            {
                InputType = Device.RuntimePlatform.Equals("Android") ? Acr.UserDialogs.InputType.Phone : Acr.UserDialogs.InputType.DecimalNumber,
                IsCancellable = true,
                Title = AppResources.EditPlateWeight ?? "",
                Message = $"{AppResources.EnterWeights} {AppResources._in} {weightType}",
                Text = model.Key.ToString().ReplaceWithDot(),
                OkText = AppResources.Edit,
                OnAction = weightResponse =>
                {
                    // Empty input or a negative number ends the edit with no change. Otherwise the
                    // value parsed with commas read as dots, 2.5 for "2,5", becomes the Key, and
                    // AskForEditCounts follows.
                    if (string.IsNullOrWhiteSpace(weightResponse.Value) || Convert.ToDecimal(weightResponse.Value, CultureInfo.InvariantCulture) < 0)
                        return;
                    var convertedValToDouble = Convert.ToDecimal(weightResponse.Value.Replace(",", "."), CultureInfo.InvariantCulture);
                    model.Key = convertedValToDouble.ToString().ReplaceWithDot();
                    AskForEditCounts(model);
                }
            };
            config.OnTextChanged += FirsttimeExercisePopup_OnTextChanged;
            UserDialogs.Instance.Prompt(config);
        }

        private void FirsttimeExercisePopup_OnTextChanged(PromptTextChangedArgs obj)
        {
            // Allows up to five decimals. After trimming, the text is parsed with the comma read
            // as a dot, and a failed parse leaves result at 0, so the prompt then shows "0".
            if (!Regex.IsMatch(obj.Value.Replace(",", "."), @"^\d+(?:[\.,]\d{0,5})?$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)) && !string.IsNullOrEmpty(obj.Value))
            {
                // For example, 1.123456 is cut to 1.12345 and then replaced by the text of the
                // parsed number.
                obj.Value = obj.Value.Substring(0, obj.Value.Length - 1);
                double result;
                double.TryParse(obj.Value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
                obj.Value = result.ToString();
            }
        }
    }
}
