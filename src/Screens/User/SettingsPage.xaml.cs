/*
 * Builds the settings screen: its constructor binds two list views, adds a Toggled or Clicked
 * handler to each control, fills in missing equipment defaults and subscribes to language changes.
 * Handlers write each choice as a string to LocalDBManager's key/value settings, and some also
 * send it to the server through SolmeVelRestClient. Most training changes then call
 * LocalDBManager.ResetReco. Several groups of switches (mass unit, rep range, language, background
 * image) stay exclusive because their handlers set each other's IsToggled, which raises those
 * switches' own handlers in turn.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using SolmeVel.Message;
using System.Collections.ObjectModel;
using FFImageLoading.Forms;
using Plugin.Toast;
using Plugin.LatestVersion;
using System.Linq;
using SolmeVelWebApiSharedModel;
using Xamarin.Essentials;
using System.Globalization;
using Microsoft.AppCenter.Crashes;
using SolmeVel.Layout;
using SolmeVel.Constants;
using Rg.Plugins.Popup.Extensions;

namespace SolmeVel.Screens.User
{
    public partial class SettingsPage : SolmeVelPage, IActiveAware
    {
        /// <summary>
        /// Bound as ItemsSource of the two list views in the constructor, so items added to or
        /// removed from these collections show in the lists without rebinding.
        /// </summary>
        public ObservableCollection<PlateModel> platesItems = new ObservableCollection<PlateModel>();
        public ObservableCollection<DumbellModel> dumbellsItems = new ObservableCollection<DumbellModel>();

        /// <summary>
        /// Backing value for IsActive, which starts false.
        /// </summary>
        bool _isActive;
        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => _isActive;
            // Assigning the current value again raises no IsActiveChanged, so listeners only hear
            // real changes.
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    IsActiveChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public SettingsPage()
        {
            // Must run first: it creates the named controls that every following statement uses.
            InitializeComponent();

            this.Title = "Settings";

            PlatesListView.ItemsSource = platesItems;
            // Each list gets the template returned by its own call to CreateSettingsItemTemplate,
            // and taps on a row go to the matching ItemTapped handler.
            PlatesListView.ItemTemplate = CreateSettingsItemTemplate();
            PlatesListView.ItemTapped += PlatesListView_ItemTapped;

            DumbbellsListView.ItemsSource = dumbellsItems;
            DumbbellsListView.ItemTemplate = CreateSettingsItemTemplate();
            DumbbellsListView.ItemTapped += DumbbellsListView_ItemTapped;

            // Kg and lb are kept as a pair with exactly one switch on. Turning kg on turns lb off;
            // lb's handler then sets kg to true, which it already is, so that switch raises no new
            // Toggled and the chain stops.
            KgSwitch.Toggled += (sender, e) =>
            {
                if (KgSwitch.IsToggled)
                {
                    LbsSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("massunit", "kg");
                    UpdateMassUnit("kg");
                }
                else
                {
                    // Turning kg off directly turns lb on, and lb's handler then stores "lb" and
                    // calls UpdateMassUnit, so the unit is never left unset.
                    LbsSwitch.IsToggled = true;
                }
            };

            LbsSwitch.Toggled += (sender, e) =>
            {
                if (LbsSwitch.IsToggled)
                {
                    KgSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("massunit", "lb");
                    UpdateMassUnit("lb");
                }
                else
                {
                    KgSwitch.IsToggled = true;
                }
            };

            BackOffSetSwitch.Toggled += (sender, e) =>
            {
                // Stored as the literal strings "true" or "false" before UpdateBackOffSet runs, so
                // that method sees the new value.
                LocalDBManager.Instance.SetDBSetting("BackOffSet", BackOffSetSwitch.IsToggled ? "true" : "false");
                UpdateBackOffSet();
            };

            // Android gets the telephone keypad and other platforms the numeric one for the three
            // weight entries that SaveIncrementsButton parses.
            UnitEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;
            MinEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;
            MaxEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;

            // Three preset rep ranges and Custom form one group. Only turning a preset on acts: it
            // clears the other three, hides the custom editor, stores the range name with its
            // minimum and maximum (here 5 to 12), sends both to the server and resets
            // recommendations. Turning a preset off does nothing by itself.
            BuildMuscle.Toggled += (sender, e) =>
            {
                if (BuildMuscle.IsToggled)
                {
                    BuildMuscleBurnFat.IsToggled = false;
                    FatBurning.IsToggled = false;
                    Custom.IsToggled = false;
                    CustomRepsStack.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
                    LocalDBManager.Instance.SetDBSetting("repsminimum", "5");
                    LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SingleIntegerModel { IntValue = 5 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SingleIntegerModel { IntValue = 12 });
                    LocalDBManager.Instance.ResetReco();
                }
            };
            // Same pattern as BuildMuscle with the range 8 to 15.
            BuildMuscleBurnFat.Toggled += (sender, e) =>
            {
                if (BuildMuscleBurnFat.IsToggled)
                {
                    BuildMuscle.IsToggled = false;
                    FatBurning.IsToggled = false;
                    Custom.IsToggled = false;
                    CustomRepsStack.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscleBurnFat");
                    LocalDBManager.Instance.SetDBSetting("repsminimum", "8");
                    LocalDBManager.Instance.SetDBSetting("repsmaximum", "15");
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SingleIntegerModel { IntValue = 8 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SingleIntegerModel { IntValue = 15 });
                    LocalDBManager.Instance.ResetReco();
                }
            };
            // Same pattern as BuildMuscle with the range 12 to 20.
            FatBurning.Toggled += (sender, e) =>
            {
                if (FatBurning.IsToggled)
                {
                    BuildMuscleBurnFat.IsToggled = false;
                    BuildMuscle.IsToggled = false;
                    Custom.IsToggled = false;
                    CustomRepsStack.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("reprange", "FatBurning");
                    LocalDBManager.Instance.SetDBSetting("repsminimum", "12");
                    LocalDBManager.Instance.SetDBSetting("repsmaximum", "20");
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SingleIntegerModel { IntValue = 12 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SingleIntegerModel { IntValue = 20 });
                    LocalDBManager.Instance.ResetReco();
                }
            };
            // Custom stores only the range name; the numbers come from LoadCustomReps and the plus
            // and minus buttons, and reach the server only when SaveCustomRepsButton is pressed.
            // Turning Custom off only hides its editor.
            Custom.Toggled += (sender, e) =>
            {
                if (Custom.IsToggled)
                {
                    BuildMuscleBurnFat.IsToggled = false;
                    FatBurning.IsToggled = false;
                    BuildMuscle.IsToggled = false;
                    LoadCustomReps();
                    LocalDBManager.Instance.SetDBSetting("reprange", "Custom");
                }
                else CustomRepsStack.IsVisible = false;
            };
            // Fills in only settings that have no row yet, so values the user already chose
            // survive each new construction of the page. Equipment filtering starts off and every
            // item of equipment starts available.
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
            OnlyEquipForSwitch.Toggled += (sender, e) =>
            {
                // Shows or hides the equipment options and stores the flag before
                // SetUserEquipmentSettings runs, so that method reads the new state.
                if (OnlyEquipForSwitch.IsToggled)
                {
                    OnlyEquipment.IsVisible = true;
                    LocalDBManager.Instance.SetDBSetting("Equipment", "true");
                }
                else
                {
                    LocalDBManager.Instance.SetDBSetting("Equipment", "false");
                    OnlyEquipment.IsVisible = false;
                }

                SetUserEquipmentSettings();
            };

            // Plates and dumbbells cannot both be turned off without a prompt. Turning plates off
            // while dumbbells are already off asks whether to switch to a bodyweight program;
            // accepting calls ChangingWorkout and then stores "false" as usual.
            PlatesSwitch.Toggled += async (sender, e) =>
            {
                if (PlatesSwitch.IsToggled)
                {
                    PlatesListView.IsVisible = true;
                    LocalDBManager.Instance.SetDBSetting("Plate", "true");
                }
                else
                {
                    if (!DumbbellsSwitch.IsToggled)
                    {
                        var confirmConfig = new ConfirmConfig
                        {
                            Title = "Bodyweight program",
                            Message = "No plates no dumbbells? No problem! ",
                            OkText = "Bodyweight",
                            CancelText = SolmeVel.Resx.AppResources.Cancel
                        };
                        if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(confirmConfig))
                        {
                            ChangingWorkout();
                        }
                        else
                        {
                            // Setting the switch back on raises this handler again on its "on"
                            // branch, which shows the list, stores "true" and calls
                            // SetUserEquipmentSettings; the return keeps this outer call from
                            // storing "false" afterwards.
                            PlatesSwitch.IsToggled = true;
                            LocalDBManager.Instance.SetDBSetting("Plate", "true");
                            return;
                        }
                    }

                    // Reached when dumbbells are still on or the bodyweight prompt was accepted.
                    PlatesListView.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("Plate", "false");
                }

                SetUserEquipmentSettings();
            };
            PullySwitch.Toggled += (sender, e) =>
            {
                // Pulley, chin-up and cardio are independent switches: each stores its own "true"
                // or "false" and then calls the update method for that setting.
                if (PullySwitch.IsToggled)
                {
                    LocalDBManager.Instance.SetDBSetting("Pully", "true");
                }
                else
                {
                    LocalDBManager.Instance.SetDBSetting("Pully", "false");

                }

                SetUserEquipmentSettings();
            };
            ChinUpSwitch.Toggled += (sender, e) =>
            {
                if (ChinUpSwitch.IsToggled)
                {
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                }
                else
                {
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "false");
                }

                SetUserEquipmentSettings();
            };
            CardioSwitch.Toggled += (sender, e) =>
            {
                if (CardioSwitch.IsToggled)
                {
                    LocalDBManager.Instance.SetDBSetting("Cardio", "true");

                }
                else
                {
                    LocalDBManager.Instance.SetDBSetting("Cardio", "false");
                }
                SetUserCardio();
            };
            // Mirror of the plates handler with the two switches swapped: turning dumbbells off
            // while plates are off asks the same question, and cancelling turns dumbbells back on
            // through this same handler.
            DumbbellsSwitch.Toggled += async (sender, e) =>
            {
                if (DumbbellsSwitch.IsToggled)
                {
                    DumbbellsListView.IsVisible = true;
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                }
                else
                {

                    if (!PlatesSwitch.IsToggled)
                    {
                        var config = new ConfirmConfig
                        {
                            Title = "Bodyweight program",
                            Message = "No plates no dumbbells? No problem! ",
                            OkText = "Bodyweight",
                            CancelText = SolmeVel.Resx.AppResources.Cancel
                        };
                        bool answer = await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync(config);
                        if (answer)
                        {
                            ChangingWorkout();
                        }
                        else
                        {
                            DumbbellsSwitch.IsToggled = true;
                            LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                            return;
                        }
                    }

                    DumbbellsListView.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "false");
                }

                SetUserEquipmentSettings();
            };
            /*** Language ***/
            EnglishSwitch.Toggled += (sender, e) =>
            {
                // The four language switches form one group. Turning English on clears the other
                // three and stores "en"; turning English off does nothing here, because the switch
                // that is turning on stores its own code.
                if (EnglishSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = false;
                    FrenchSwitch.IsToggled = false;
                    GermanSwitch.IsToggled = false;
                    
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };

            // When Swedish turns off, the branches look for the switch now on. If French was just
            // turned on, its switch is already true, so setting it again is a no-op; the code is
            // stored again and setLocale runs again. If none is on, English is turned on, whose
            // own handler also stores "en".
            SwedishSwitch.Toggled += (sender, e) =>
            {
                if (SwedishSwitch.IsToggled)
                {
                    EnglishSwitch.IsToggled = false;
                    FrenchSwitch.IsToggled = false;
                    GermanSwitch.IsToggled = false;
                    // Only the Swedish branch also stores AppLanguageName.
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "sv");
                    LocalDBManager.Instance.SetDBSetting("AppLanguageName", "Swedish");
                    setLocale();
                } 
                else if(GermanSwitch.IsToggled)
                {
                    GermanSwitch.IsToggled =true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "de-CH");
                    setLocale();
                }
                else if(FrenchSwitch.IsToggled)
                {
                    FrenchSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "fr-FR");
                    setLocale();
                }
                else
                {
                    EnglishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };

            // Same scheme as Swedish: on clears the others and stores "fr-FR"; off with no other
            // language on falls back to English.
            FrenchSwitch.Toggled += (sender, e) =>
            {
                if (FrenchSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = false;
                    EnglishSwitch.IsToggled = false;
                    GermanSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "fr-FR");
                    setLocale();
                }
                else if (GermanSwitch.IsToggled)
                {
                    GermanSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "de-CH");
                    setLocale();
                }
                else if(SwedishSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "sv");
                    setLocale();
                }
                else
                {
                    EnglishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };

            // Same scheme. When German turns off because French came on, this branch clears
            // Swedish and English rather than setting French, and stores "fr-FR" once more.
            GermanSwitch.Toggled += (sender, e) =>
            {
                if (GermanSwitch.IsToggled)
                {
                    EnglishSwitch.IsToggled = false;
                    SwedishSwitch.IsToggled = false;
                    FrenchSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "de-CH");
                    setLocale();
                }
                else if (FrenchSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = false;
                    EnglishSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "fr-FR");
                    setLocale();
                }
                else if (SwedishSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "sv");
                    setLocale();
                }
                else
                {
                    EnglishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };
            /*** Rep ***/
            RepsMinimumLess.Clicked += (sender, e) =>
            {
                // The labels hold the current custom range as text, so each button reads them back
                // as integers. These four buttons change only the local settings; the server
                // learns the range from SaveCustomRepsButton.
                var min = Convert.ToInt32(RepsMinimumLabel.Text);
                var max = Convert.ToInt32(RepsMaximumLabel.Text);
                // 5 is the floor: from 6 a click gives 5, while at 5 the alert shows and 5 is
                // written back unchanged. The alert is not awaited, so the label and setting are
                // written at once.
                if (min <= 5)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, SolmeVel.Resx.AppResources.LessThan5Reps);
                }
                else
                    min--;
                RepsMinimumLabel.Text = min.ToString();
                LocalDBManager.Instance.SetDBSetting("repsminimum", RepsMinimumLabel.Text);
            };
            RepsMinimumMore.Clicked += (sender, e) =>
            {
                var min = Convert.ToInt32(RepsMinimumLabel.Text);
                var max = Convert.ToInt32(RepsMaximumLabel.Text);
                // The minimum may not rise above the maximum: with 12 and 12 the alert shows and
                // nothing is written. Below that, 30 is the ceiling, so 29 becomes 30 and 30 stays
                // 30.
                if (min >= max)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseIncreaseMaxRepsToIncreaseMinimumRepsFurther);
                    return;
                }
                if (min >= 30)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, SolmeVel.Resx.AppResources.MoreThan30Reps);
                }
                else
                    min++;
                RepsMinimumLabel.Text = min.ToString();
                LocalDBManager.Instance.SetDBSetting("repsminimum", RepsMinimumLabel.Text);
            };

            RepsMaximumLess.Clicked += (sender, e) =>
            {
                var min = Convert.ToInt32(RepsMinimumLabel.Text);
                var max = Convert.ToInt32(RepsMaximumLabel.Text);
                // The maximum may not drop below the minimum: with 8 and 8 the click only alerts.
                // Otherwise 5 is the floor, as for the minimum.
                if (max <= min)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseDecreaseMinimumRepsToDecreaseMaxRepsFurther);
                    return;
                }
                if (max <= 5)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, SolmeVel.Resx.AppResources.LessThan5Reps);
                }
                else
                    max--;
                RepsMaximumLabel.Text = max.ToString();
                LocalDBManager.Instance.SetDBSetting("repsmaximum", RepsMaximumLabel.Text);
            };
            RepsMaximumMore.Clicked += (sender, e) =>
            {
                var min = Convert.ToInt32(RepsMinimumLabel.Text);
                var max = Convert.ToInt32(RepsMaximumLabel.Text);
                // 30 is the ceiling: 29 becomes 30, and at 30 the alert shows and 30 is written
                // back.
                if (max >= 30)
                {
                    UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.SetsOfMoreThan30RepsAreRatherPainfulTakeALongTimeToDoAndDoNotBuildMuscleFasterForBestResultsMaxRepsIs30, SolmeVel.Resx.AppResources.MoreThan30Reps);
                }
                else
                    max++;
                RepsMaximumLabel.Text = max.ToString();
                LocalDBManager.Instance.SetDBSetting("repsmaximum", RepsMaximumLabel.Text);
            };
            SaveCustomRepsButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // The minimum is sent before the maximum, and recommendations are reset only
                    // after both calls finish. Any failure, including a label that does not parse,
                    // skips the rest and shows the connection alert.
                    int min = Convert.ToInt32(RepsMinimumLabel.Text);
                    int max = Convert.ToInt32(RepsMaximumLabel.Text);
                    await SolmeVelRestClient.Instance.SetRepsMinimum(new SingleIntegerModel { IntValue = min });
                    await SolmeVelRestClient.Instance.SetRepsMaximum(new SingleIntegerModel { IntValue = max });
                    LocalDBManager.Instance.ResetReco();
                }
                catch (Exception)
                {
                    await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
                }
            };

            SaveSetCountButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // An empty entry clears the custom work-set count, sending null to the server
                    // and storing null locally.
                    if (!string.IsNullOrEmpty(SetEntry.Text))
                    {
                        // The text passes through ReplaceWithDot before int.Parse; text that
                        // int.Parse rejects throws into the catch, which shows nothing and leaves
                        // the stored count as it was.
                        var count = int.Parse(SetEntry.Text.ReplaceWithDot());
                        // Accepted counts run from 2 to 99: 1 or 100 shows the alert and nothing
                        // is sent or stored.
                        if (count < 2 || count > 99)
                        {
                            await UserDialogs.Instance.AlertAsync("At least 2 work sets", null, "Ok");
                            return;
                        }
                        await SolmeVelRestClient.Instance.SetUserSetCount(new UserInfosModel
                        {
                            SetCount = count
                        });
                        // Written locally only after the server call returns, so a failed request
                        // leaves the old local value.
                        LocalDBManager.Instance.SetDBSetting("WorkSetCount", SetEntry.Text.ReplaceWithDot());
                    }
                    else
                    {
                        await SolmeVelRestClient.Instance.SetUserSetCount(new UserInfosModel
                        {
                            SetCount = null
                        });
                        LocalDBManager.Instance.SetDBSetting("WorkSetCount", null);
                    }
                    LocalDBManager.Instance.ResetReco();
                }
                catch (Exception ex)
                {
                }
            };

            SaveWarmupButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // Same flow as the set count, with 0 to 99 accepted and an empty entry
                    // clearing the value; here any failure shows the connection alert.
                    if (!string.IsNullOrEmpty(WarmupEntry.Text))
                    {
                        int count = int.Parse(WarmupEntry.Text.ReplaceWithDot());
                        if (count < 0 || count > 99)
                        {
                            await UserDialogs.Instance.AlertAsync("Warmup set from 0 to 99", null, "Ok");
                            return;
                        }


                        // The entry is parsed a second time for the request; it gives the same
                        // number already range-checked.
                        await SolmeVelRestClient.Instance.SetCustomWarmups(new UserInfosModel
                        {
                            WarmupsValue = int.Parse(WarmupEntry.Text.ReplaceWithDot())
                        });
                        LocalDBManager.Instance.SetDBSetting("warmups", WarmupEntry.Text.ReplaceWithDot());
                    }
                    else
                    {
                        await SolmeVelRestClient.Instance.SetCustomWarmups(new UserInfosModel
                        {
                            WarmupsValue = null
                        });
                        LocalDBManager.Instance.SetDBSetting("warmups", null);
                    }
                    LocalDBManager.Instance.ResetReco();
                }
                catch (Exception)
                {
                    await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
                }
            };

            SaveIncrementsButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // Each weight stays null unless its entry gives a usable number, and a null is
                    // sent to the server as is.
                    MultiUnityWeight increment = null;
                    MultiUnityWeight max = null;
                    MultiUnityWeight min = null;
                    // The values to store, written once the pair is accepted.
                    var stored = new System.Collections.Generic.Dictionary<string, string>();

                    if (!string.IsNullOrEmpty(UnitEntry.Text))
                    {
                        // Commas become dots and parsing is culture-invariant, so "2,5" and "2.5"
                        // both give 2.5. A non-numeric entry throws into the catch below, which
                        // stops the remaining saves with the connection alert.
                        decimal value = Convert.ToDecimal(UnitEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        // A value of 0 leaves the increment null and adds no key for it, so the
                        // stored increment keeps its old value; only an empty entry stores null.
                        // Kg.ToString follows the current culture, so commas are turned into dots
                        // before storing.
                        if (!string.IsNullOrEmpty(value.ToString()) && !value.ToString().Equals("0"))
                        {
                            increment = new MultiUnityWeight(value, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                            // The value is read in the current mass unit and stored in its Kg
                            // form, so 5 entered in lb is not stored as 5.
                            stored["workout_increments"] = increment.Kg.ToString().Replace(",", ".");
                        }
                    }
                    else
                    {
                        stored["workout_increments"] = null;
                    }
                    if (!string.IsNullOrEmpty(MaxEntry.Text))
                    {
                        decimal valueMax = Convert.ToDecimal(MaxEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(valueMax.ToString()) && !valueMax.ToString().Equals("0"))
                        {
                            // Same rule as the increment: 0 leaves max null and unstored.
                            max = new MultiUnityWeight(valueMax, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                            stored["workout_max"] = max.Kg.ToString().Replace(",", ".");
                        }
                    }
                    else
                    {
                        stored["workout_max"] = null;
                    }
                    if (!string.IsNullOrEmpty(MinEntry.Text))
                    {
                        decimal valueMin = Convert.ToDecimal(MinEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        // Unlike the other two, the minimum has no zero check, so 0 is accepted
                        // and stored.
                        if (!string.IsNullOrEmpty(valueMin.ToString()))
                        {
                            min = new MultiUnityWeight(valueMin, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                            stored["workout_min"] = min.Kg.ToString().Replace(",", ".");
                        }
                    }
                    else
                    {
                        stored["workout_min"] = null;
                    }

                    // A refused pair stores nothing: min 50 and max 40 in the same unit alert and
                    // stop here.
                    if (min != null && max != null && min.Kg > max.Kg)
                    {
                        await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.MinValueShouldNotGreaterThenMax, SolmeVel.Resx.AppResources.Error);
                        return;
                    }
                    // All accepted keys are written together, so the store never holds one value
                    // of a refused pair without the other.
                    foreach (var setting in stored)
                        LocalDBManager.Instance.SetDBSetting(setting.Key, setting.Value);
                    LocalDBManager.Instance.ResetReco();
                    // The server call runs after the local writes and the reset; if it fails, the
                    // catch shows the connection alert but the local values stay written.
                    await SolmeVelRestClient.Instance.SetUserIncrements(new UserInfosModel
                    {
                        Increments = increment,
                        Max = max,
                        Min = min
                    });
                }
                catch (Exception ex)
                {
                    await UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.PleaseCheckInternetConnection, SolmeVel.Resx.AppResources.ConnectionError);
                }
            };

            QuickModewitch.Toggled += async (sender, e) =>
            {
                // The value sent starts as the switch state.
                bool val = QuickModewitch.IsToggled;
                if (QuickModewitch.IsToggled)
                {
                    // When OlderQuickMode has a value, that value is sent whichever way the switch
                    // moved, and QuickMode is not stored. Example: OlderQuickMode "false" with the
                    // switch turned on sends false. Without it, QuickMode is stored to match the
                    // switch.
                    if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                    {
                        val = LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value == "true";
                    }
                    else
                        LocalDBManager.Instance.SetDBSetting("QuickMode", "true");

                }
                else
                {
                    if (LocalDBManager.Instance.GetDBSetting("OlderQuickMode") != null && LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value != null)
                    {
                        val = LocalDBManager.Instance.GetDBSetting("OlderQuickMode").Value == "true";
                    }
                    else
                        LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                }
                // This handler has no try/catch, so a failing request escapes it and ResetReco is
                // not reached.
                await SolmeVelRestClient.Instance.SetUserQuickMode(new UserInfosModel
                {
                    IsQuickMode = val
                });
                LocalDBManager.Instance.ResetReco();
            };
            // The four background switches form one group with one image name stored for the
            // switch that is on. Each handler sends BackgroundImageUpdated on every toggle,
            // including the "off" toggles caused by another switch, so one tap can send the
            // message several times.
            MaleSwitch.Toggled += (sender, e) =>
            {
                if (MaleSwitch.IsToggled)
                {
                    FemaleSwitch.IsToggled = false;
                    NoImageSwitch.IsToggled = false;
                    MuscleLogoSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "Background2.png");
                }
                else if (FemaleSwitch.IsToggled)
                {
                    // The other switch is already on; setting it to true again raises nothing, and
                    // its own handler has stored its image.
                    FemaleSwitch.IsToggled = true;
                }
                else if (MuscleLogoSwitch.IsToggled)
                {
                    MuscleLogoSwitch.IsToggled = true;
                }
                else
                {
                    // Turning the last switch off falls back to no image, whose handler stores the
                    // black background.
                    NoImageSwitch.IsToggled = true;
                }
                MessagingCenter.Send(this, "BackgroundImageUpdated");
            };
            FemaleSwitch.Toggled += (sender, e) =>
            {
                if (FemaleSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = false;
                    NoImageSwitch.IsToggled = false;
                    MuscleLogoSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "BackgroundFemale.png");
                }
                else if (MaleSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = true;
                }
                else if (MuscleLogoSwitch.IsToggled)
                {
                    MuscleLogoSwitch.IsToggled = true;
                }
                else
                {
                    NoImageSwitch.IsToggled = true;
                }
                MessagingCenter.Send(this, "BackgroundImageUpdated");
            };

            MuscleLogoSwitch.Toggled += (sender, e) =>
            {
                if (MuscleLogoSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = false;
                    FemaleSwitch.IsToggled = false;
                    NoImageSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "SolmeVelLogo.png");
                }
                else if (MaleSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = true;
                }
                else if (FemaleSwitch.IsToggled)
                {
                    FemaleSwitch.IsToggled = true;
                }
                else
                {
                    NoImageSwitch.IsToggled = true;
                }
                MessagingCenter.Send(this, "BackgroundImageUpdated");
            };

            // Unlike the other three, this handler also stores the image name in its "off"
            // branches, so the stored name matches whichever switch ends up on.
            NoImageSwitch.Toggled += (sender, e) =>
            {
                if (NoImageSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = false;
                    FemaleSwitch.IsToggled = false;
                    MuscleLogoSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "Backgroundblack.png");
                }
                else if (MaleSwitch.IsToggled)
                {
                    MaleSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "Background2.png");
                }
                else if (FemaleSwitch.IsToggled)
                {
                    FemaleSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "BackgroundFemale.png");
                }
                else
                {
                    // With nothing else on, turning "no image" off falls back to the logo switch,
                    // whose handler also stores the logo image and sends the message.
                    MuscleLogoSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "SolmeVelLogo.png");
                }
                MessagingCenter.Send(this, "BackgroundImageUpdated");
            };
            // Tapping the link only shows an explanation of rep ranges and changes no setting.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // handle the tap
                UserDialogs.Instance.AlertAsync(SolmeVel.Resx.AppResources.LowRepsBuildMoreStrengthHighRepsAreEasierOnYourJoints, SolmeVel.Resx.AppResources.AllRepsBuildMuscle);
            };
            LearnMoreAboutRepFocusLink.GestureRecognizers.Add(tapGestureRecognizer);

            // Texts are set once now and again on each LocalizeUpdated message from a
            // LanguageChangeMessage sender, with this page as the subscriber.
            RefreshLocalized();
            MessagingCenter.Subscribe<SolmeVel.Message.LanguageChangeMessage>(
            this, "LocalizeUpdated", (obj) =>
            {
                RefreshLocalized();
            });
            WorkoutReminderButton.Clicked += Reminder_Click;
        }
    }
}
