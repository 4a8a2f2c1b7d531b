/*
 * Builds the user settings panel and wires every control on it: switches, reps buttons and save
 * buttons persist choices as string keys through LocalDBManager, and some also send values to the
 * server through the REST client's singleton. Most switches form exclusive groups whose handlers
 * flip each other, relying on Toggled firing only when a value actually changes, so each cascade
 * stops after a step or two. Rep limits are kept in the label texts and read back on every press,
 * while the save buttons parse entry text, write to the server and to local settings, and call
 * ResetReco. Two message subscriptions rerun OnAppearing and RefreshLocalized when other parts of
 * the app post settings or language updates.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using SolmeVel.Message;
using Xamarin.Forms.Xaml;
using System.Globalization;
using Acr.UserDialogs;
using SolmeVel.Resx;
using SolmeVel.Constants;

namespace SolmeVel.Screens.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        /// <summary>
        /// Serves as PlatesListView's ItemsSource; because it is an ObservableCollection, items
        /// added or removed later appear in the list without reassigning the source. Nothing in
        /// this constructor fills it.
        /// </summary>
        public ObservableCollection<PlateModel> platesItems = new ObservableCollection<PlateModel>();
        /// <summary>
        /// Has the same role for DumbbellsListView; each list gets its own template from a separate
        /// LoadDataTemplate call.
        /// </summary>
        public ObservableCollection<DumbellModel> dumbellsItems = new ObservableCollection<DumbellModel>();

        /// <summary>
        /// All behaviour is attached here. Handlers are wired before the missing equipment keys get
        /// their defaults, and RefreshLocalized runs last, after every handler exists.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();

            // Any UpdateSettingsMessage posted elsewhere makes this view run its OnAppearing logic
            // again, even when the view is not actually appearing.
            MessagingCenter.Subscribe<UpdateSettingsMessage>(this, "UpdateSettingsMessage",
            (obj) =>
            {
                OnAppearing();
            });

            PlatesListView.ItemsSource = platesItems;
            PlatesListView.ItemTemplate = LoadDataTemplate();
            PlatesListView.ItemTapped += PlatesListView_ItemTapped;
            DumbbellsListView.ItemsSource = dumbellsItems;
            DumbbellsListView.ItemTemplate = LoadDataTemplate();
            DumbbellsListView.ItemTapped += DumbbellsListView_ItemTapped;

            // Kg and Lbs act as a two-way pair. Turning Kg on turns Lbs off, and Lbs's handler
            // then sets Kg on again, which changes nothing. Turning Kg off instead turns Lbs on,
            // and Lbs's handler stores "lb" and calls UpdateMassUnit, so switching either one off
            // selects the other.
            KgSwitch.Toggled += (sender, e) =>
            {
                if (KgSwitch.IsToggled)
                {
                    LbsSwitch.IsToggled = false;
                    // massunit is written before UpdateMassUnit is called. The increments save
                    // below reads this same setting.
                    LocalDBManager.Instance.SetDBSetting("massunit", "kg");
                    UpdateMassUnit("kg");
                }
                else
                    LbsSwitch.IsToggled = true;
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
                    KgSwitch.IsToggled = true;
            };

            // Android gets the telephone keypad and every other platform the numeric one; all
            // three weight entries use the same rule.
            UnitEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;
            MinEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;
            MaxEntry.Keyboard = Device.RuntimePlatform.Equals("Android") ? Keyboard.Telephone : Keyboard.Numeric;

            // The three preset rep ranges act as radio options. Switching one on turns the other
            // two presets and Custom off, hides the custom rep controls, and stores the preset's
            // range both locally and on the server. Switching a preset off does nothing, so all
            // four options can end up off. For example, BuildMuscle stores repsminimum 5 and
            // repsmaximum 12.
            BuildMuscle.Toggled += (sender, e) =>
            {
                if (BuildMuscle.IsToggled)
                {
                    BuildMuscleBurnFat.IsToggled = false;
                    FatBurning.IsToggled = false;
                    Custom.IsToggled = false;
                    CustomRepsStack.IsVisible = false;
                    // reprange records which option was chosen, while repsminimum and repsmaximum
                    // hold the numbers as strings. The server receives the same two numbers.
                    LocalDBManager.Instance.SetDBSetting("reprange", "BuildMuscle");
                    LocalDBManager.Instance.SetDBSetting("repsminimum", "5");
                    LocalDBManager.Instance.SetDBSetting("repsmaximum", "12");
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 5 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 12 });
                }
            };
            // Same pattern as BuildMuscle, with a range of 8 to 15 reps.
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
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 8 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 15 });
                }
            };
            // Same pattern as BuildMuscle, with a range of 12 to 20 reps.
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
                    SolmeVelRestClient.Instance.SetRepsMinimum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 12 });
                    SolmeVelRestClient.Instance.SetRepsMaximum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = 20 });
                }
            };
            // Custom writes no rep numbers itself: LoadCustomReps runs first, and then reprange
            // becomes "Custom". Turning Custom off only hides the custom controls, and a preset
            // that switches Custom off also passes through that branch.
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
                else
                    CustomRepsStack.IsVisible = false;
            };

            // If null set default value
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

            // Shows or hides the OnlyEquipment section and stores "true" or "false" under
            // Equipment, the key that was given a default of "false" just above.
            OnlyEquipForSwitch.Toggled += (sender, e) =>
            {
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
            };
            // The Plates and Dumbbells switches also hide their list views when off. The Pully and
            // ChinUp switches only store their flags.
            PlatesSwitch.Toggled += (sender, e) =>
            {
                if (PlatesSwitch.IsToggled)
                {
                    PlatesListView.IsVisible = true;
                    LocalDBManager.Instance.SetDBSetting("Plate", "true");
                }
                else
                {
                    PlatesListView.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("Plate", "false");
                }
            };
            PullySwitch.Toggled += (sender, e) =>
            {
                if (PullySwitch.IsToggled)
                    LocalDBManager.Instance.SetDBSetting("Pully", "true");
                else
                    LocalDBManager.Instance.SetDBSetting("Pully", "false");
            };
            ChinUpSwitch.Toggled += (sender, e) =>
            {
                if (ChinUpSwitch.IsToggled)
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "true");
                else
                    LocalDBManager.Instance.SetDBSetting("ChinUp", "false");

            };
            DumbbellsSwitch.Toggled += (sender, e) =>
            {
                if (DumbbellsSwitch.IsToggled)
                {
                    DumbbellsListView.IsVisible = true;
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "true");
                }
                else
                {
                    DumbbellsListView.IsVisible = false;
                    LocalDBManager.Instance.SetDBSetting("Dumbbell", "false");
                }
            };
            // The four language switches form a radio group that settles through cascading Toggled
            // events. This handler has no branch for switching English off, so doing that directly
            // can leave no language selected.
            EnglishSwitch.Toggled += (sender, e) =>
            {
                if (EnglishSwitch.IsToggled)
                {
                    SwedishSwitch.IsToggled = false;
                    FrenchSwitch.IsToggled = false;
                    GermanSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };
            // When Swedish goes off, the handler picks whichever language switch is still on and
            // falls back to English. Example: the user turns German on while Swedish is on.
            // German's handler sets Swedish off, this handler sees German on, stores "de-CH" and
            // calls setLocale, and then German's handler stores "de-CH" and calls setLocale again.
            SwedishSwitch.Toggled += (sender, e) =>
            {
                if (SwedishSwitch.IsToggled)
                {
                    EnglishSwitch.IsToggled = false;
                    FrenchSwitch.IsToggled = false;
                    GermanSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "sv");
                    // Only this branch writes AppLanguageName; switching to another language
                    // leaves the stored name unchanged.
                    LocalDBManager.Instance.SetDBSetting("AppLanguageName", "Swedish");
                    setLocale();
                }
                else if (GermanSwitch.IsToggled)
                {
                    // German is already on at this point, so this assignment leaves the switch
                    // unchanged and raises no new event.
                    GermanSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "de-CH");
                    setLocale();
                }
                else if (FrenchSwitch.IsToggled)
                {
                    FrenchSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "fr-FR");
                    setLocale();
                }
                else
                {
                    // Fallback when no other language is on: switching English on runs its
                    // handler, which stores "en" and calls setLocale, and then this branch does
                    // both once more.
                    EnglishSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("AppLanguage", "en");
                    setLocale();
                }
            };
            // Mirrors the Swedish handler, with French as the switch that goes on or off.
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
            // Follows the same pattern. The French branch clears Swedish and English again instead
            // of re-setting French.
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
                    // Reached when French was switched on while German was on: French's handler
                    // turned German off before it stored "fr-FR" itself.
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

            // The four reps buttons read both numbers back from the labels, so the labels hold the
            // working values. The minimum stops at 5: at 5 the alert shows, the value stays 5, and
            // "5" is still written to repsminimum. None of these buttons send values to the
            // server; only SaveCustomRepsButton does.
            RepsMinimumLess.Clicked += (sender, e) =>
            {
                // Convert.ToInt32 turns a null label text into 0, and text that is not a whole
                // number throws.
                int repsMinimum = Convert.ToInt32(RepsMinimumLabel.Text);
                int repsMaximum = Convert.ToInt32(RepsMaximumLabel.Text);
                if (repsMinimum > 5)
                    repsMinimum--;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);
                RepsMinimumLabel.Text = repsMinimum.ToString();
                LocalDBManager.Instance.SetDBSetting("repsminimum", Convert.ToString(RepsMinimumLabel.Text));
            };
            RepsMinimumMore.Clicked += (sender, e) =>
            {
                int repsMinimum = Convert.ToInt32(RepsMinimumLabel.Text);
                int repsMaximum = Convert.ToInt32(RepsMaximumLabel.Text);
                // Raising the minimum is refused while it equals or exceeds the maximum, and that
                // path returns without writing. Example: min 12 with max 12 shows the alert and
                // stores nothing; min 11 with max 12 becomes 12, and "12" is stored. The 30 limit
                // applies only when the minimum is at least 30 and still below the maximum.
                if (repsMinimum >= repsMaximum)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseIncreaseMaxRepsToIncreaseMinimumRepsFurther);
                    return;
                }
                else if (repsMinimum < 30)
                    repsMinimum++;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, AppResources.MoreThan30Reps);
                RepsMinimumLabel.Text = repsMinimum.ToString();
                LocalDBManager.Instance.SetDBSetting("repsminimum", Convert.ToString(RepsMinimumLabel.Text));
            };
            RepsMaximumLess.Clicked += (sender, e) =>
            {
                int repsMinimum = Convert.ToInt32(RepsMinimumLabel.Text);
                int repsMaximum = Convert.ToInt32(RepsMaximumLabel.Text);
                // The check against the minimum runs before the floor of 5. Example: min 8 with
                // max 9 lowers max to 8; min 8 with max 8 shows the alert and returns without a
                // write.
                if (repsMaximum <= repsMinimum)
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseDecreaseMinimumRepsToDecreaseMaxRepsFurther);
                    return;
                }
                else if (repsMaximum > 5)
                    repsMaximum--;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);
                RepsMaximumLabel.Text = repsMaximum.ToString();
                LocalDBManager.Instance.SetDBSetting("repsmaximum", Convert.ToString(RepsMaximumLabel.Text));
            };
            RepsMaximumMore.Clicked += (sender, e) =>
            {
                int repsMinimum = Convert.ToInt32(RepsMinimumLabel.Text);
                int repsMaximum = Convert.ToInt32(RepsMaximumLabel.Text);
                // The maximum stops at 30: at 30 the alert shows and "30" is written again. The
                // minimum is read here but not used.
                if (repsMaximum < 30)
                    repsMaximum++;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherPainfulTakeALongTimeToDoAndDoNotBuildMuscleFasterForBestResultsMaxRepsIs30, AppResources.MoreThan30Reps);
                RepsMaximumLabel.Text = repsMaximum.ToString();
                LocalDBManager.Instance.SetDBSetting("repsmaximum", Convert.ToString(RepsMaximumLabel.Text));
            };

            // Sends the two label values to the server in order, minimum first. If either call
            // throws, the catch shows the connection alert; if the second call fails, the minimum
            // has already been sent.
            SaveCustomRepsButton.Clicked += async (sender, e) =>
            {
                try
                {
                    int repsMinimum = Convert.ToInt32(RepsMinimumLabel.Text);
                    int repsMaximum = Convert.ToInt32(RepsMaximumLabel.Text);
                    await SolmeVelRestClient.Instance.SetRepsMinimum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = repsMinimum });
                    await SolmeVelRestClient.Instance.SetRepsMaximum(new SolmeVelWebApiSharedModel.SingleIntegerModel() { IntValue = repsMaximum });
                }
                catch (Exception) {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);}
            };
            SaveWarmupButton.Clicked += async (sender, e) =>
            {
                try
                {
                    // int.Parse accepts only whole numbers. Text such as "2.5" throws, the catch
                    // shows an alert, and nothing is saved.
                    if (!string.IsNullOrEmpty(WarmupEntry.Text))
                    {
                        // The server call comes first, so if it throws, the catch runs and the
                        // local warmups setting keeps its old value. An empty entry clears the
                        // value on both sides, and ResetReco runs after either branch.
                        await SolmeVelRestClient.Instance.SetCustomWarmups(new SolmeVelWebApiSharedModel.UserInfosModel()
                        {
                            WarmupsValue = int.Parse(WarmupEntry.Text.ReplaceWithDot())
                        });
                        LocalDBManager.Instance.SetDBSetting("warmups", WarmupEntry.Text.ReplaceWithDot());
                    }
                    else
                    {
                        await SolmeVelRestClient.Instance.SetCustomWarmups(new SolmeVelWebApiSharedModel.UserInfosModel()
                        {
                            WarmupsValue = null
                        });
                        LocalDBManager.Instance.SetDBSetting("warmups", null);
                    }
                    LocalDBManager.Instance.ResetReco();
                }
                catch(Exception) {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);}
            };
            // Each of the three entries has its commas turned into dots and is parsed with the
            // invariant culture, so "2,5" and "2.5" both give 2.5. An empty entry clears its
            // stored setting and leaves its object null. Text that is not a number throws, and the
            // catch shows the connection alert.
            SaveIncrementsButton.Clicked += async (sender, e) =>
            {
                try
                {
                    SolmeVelWebApiSharedModel.MultiUnityWeight Increments = null;
                    SolmeVelWebApiSharedModel.MultiUnityWeight Max = null;
                    SolmeVelWebApiSharedModel.MultiUnityWeight Min = null;

                    if (!string.IsNullOrEmpty(UnitEntry.Text))
                    {
                        decimal unitKg = Convert.ToDecimal(UnitEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        // An entry that prints as "0" leaves Increments null, and the stored
                        // workout_increments then keeps its earlier value.
                        if (!string.IsNullOrEmpty(unitKg.ToString()) && !unitKg.ToString().Equals("0"))
                        {
                            Increments = new SolmeVelWebApiSharedModel.MultiUnityWeight(unitKg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                            // The Kg value is printed in the current culture and any comma is
                            // replaced, so a culture that prints 2,5 still stores "2.5".
                            LocalDBManager.Instance.SetDBSetting("workout_increments", Increments.Kg.ToString().Replace(",", "."));
                        }
                    }
                    else
                        LocalDBManager.Instance.SetDBSetting("workout_increments", null);

                    if (!string.IsNullOrEmpty(MaxEntry.Text))
                    {
                        decimal maxKg = Convert.ToDecimal(MaxEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        if (!string.IsNullOrEmpty(maxKg.ToString()) && !maxKg.ToString().Equals("0"))
                        {
                            // massunit must already be stored. If the setting is null, this line
                            // throws and the catch stops the rest of the save with an alert.
                            Max = new SolmeVelWebApiSharedModel.MultiUnityWeight(maxKg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        }
                    }
                    else
                        LocalDBManager.Instance.SetDBSetting("workout_max", null);

                    if (!string.IsNullOrEmpty(MinEntry.Text))
                    {
                        decimal minKg = Convert.ToDecimal(MinEntry.Text.Replace(",", "."), CultureInfo.InvariantCulture);
                        // Unlike the increment and max checks, this has no zero test, so a minimum
                        // of 0 still builds a Min object.
                        if (!string.IsNullOrEmpty(minKg.ToString()))
                        {
                            Min = new SolmeVelWebApiSharedModel.MultiUnityWeight(minKg, LocalDBManager.Instance.GetDBSetting("massunit").Value, true);
                        }
                    }
                    else
                        LocalDBManager.Instance.SetDBSetting("workout_min", null);

                    // By this point the local workout_increments setting is already written, so
                    // returning here skips the min and max writes, ResetReco and the server update.
                    // Example: Min 60 and Max 40 alerts, and neither is stored locally.
                    if (Min != null && Max != null && Min.Kg > Max.Kg)
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.MinValueShouldNotGreaterThenMax, AppResources.Error);
                        return;
                    }
                    // Max and Min are stored locally only after the order check above has passed.
                    if (Max != null)
                        LocalDBManager.Instance.SetDBSetting("workout_max", Max.Kg.ToString().Replace(",", "."));
                    if (Min != null)
                        LocalDBManager.Instance.SetDBSetting("workout_min", Min.Kg.ToString().Replace(",", "."));

                    // ResetReco runs before the server update, so if SetUserIncrements throws, the
                    // local values and the reset stay in place and only the alert shows.
                    LocalDBManager.Instance.ResetReco();
                    await SolmeVelRestClient.Instance.SetUserIncrements(new SolmeVelWebApiSharedModel.UserInfosModel()
                    {
                        Increments = Increments, Max = Max, Min = Min
                    });
                }
                catch (Exception) {
                    await UserDialogs.Instance.AlertAsync(AppResources.PleaseCheckInternetConnection, AppResources.ConnectionError);}
            };



            // Normal and RestPause form a two-way pair like Kg and Lbs: switching one off turns
            // the other on, and SetStyle ends as either "Normal" or "RestPause".
            NormalSetsSwitch.Toggled += (sender, e) =>
            {
                if (NormalSetsSwitch.IsToggled)
                {
                    RestPauseSetsSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("SetStyle", "Normal");
                }
                else
                {
                    RestPauseSetsSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
                }
            };
            RestPauseSetsSwitch.Toggled += (sender, e) =>
            {
                if (RestPauseSetsSwitch.IsToggled)
                {
                    NormalSetsSwitch.IsToggled = false;
                    LocalDBManager.Instance.SetDBSetting("SetStyle", "RestPause");
                }
                else
                {
                    NormalSetsSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("SetStyle", "Normal");
                }
            };

            // The QuickMode flag is stored locally first and then sent to the server with the
            // switch's current state.
            QuickModewitch.Toggled += async (sender, e) =>
            {
                if (QuickModewitch.IsToggled)
                    LocalDBManager.Instance.SetDBSetting("QuickMode", "true");
                else
                    LocalDBManager.Instance.SetDBSetting("QuickMode", "false");
                await SolmeVelRestClient.Instance.SetUserQuickMode(new SolmeVelWebApiSharedModel.UserInfosModel()
                {
                    IsQuickMode = QuickModewitch.IsToggled
                });
            };

            // The four background switches form a radio group with a fallback when one is switched
            // off. Turning Male off with no other switch on turns NoImage on; NoImage's handler
            // stores Backgroundblack.png and sends BackgroundImageUpdated, and then this handler
            // sends it again. One user action can therefore send the message more than once.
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
                    FemaleSwitch.IsToggled = true;
                else if (MuscleLogoSwitch.IsToggled)
                    MuscleLogoSwitch.IsToggled = true;
                else
                    NoImageSwitch.IsToggled = true;

                // Sent on every toggle, including switching off, with this view as the sender.
                MessagingCenter.Send<SettingsView>(this, "BackgroundImageUpdated");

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
                    MaleSwitch.IsToggled = true;
                else if (MuscleLogoSwitch.IsToggled)
                    MuscleLogoSwitch.IsToggled = true;
                else
                    NoImageSwitch.IsToggled = true;

                MessagingCenter.Send<SettingsView>(this, "BackgroundImageUpdated");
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
                    MaleSwitch.IsToggled = true;
                else if (FemaleSwitch.IsToggled)
                    FemaleSwitch.IsToggled = true;
                else
                    NoImageSwitch.IsToggled = true;

                MessagingCenter.Send<SettingsView>(this, "BackgroundImageUpdated");
            };
            // NoImage is the only background switch whose off branches store an image name
            // themselves. Example: turning Male on while NoImage is on runs this handler with Male
            // already on, so it stores Background2.png, and Male's handler then stores the same
            // name. With no other switch on, turning NoImage off falls back to the muscle logo.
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
                    MuscleLogoSwitch.IsToggled = true;
                    LocalDBManager.Instance.SetDBSetting("BackgroundImage", "SolmeVelLogo.png");
                }
                MessagingCenter.Send<SettingsView>(this, "BackgroundImageUpdated");
            };

            // Tapping the rep-focus link only shows an alert; nothing is stored.
            var repFocusLinkTapped = new TapGestureRecognizer();
            repFocusLinkTapped.Tapped += (s, e) =>
            {
                UserDialogs.Instance.AlertAsync(AppResources.LowRepsBuildMoreStrengthHighRepsAreEasierOnYourJoints, AppResources.AllRepsBuildMuscle);
            };
            LearnMoreAboutRepFocusLink.GestureRecognizers.Add(repFocusLinkTapped);
            // Runs once here so the text matches the current language, and again on each
            // LocalizeUpdated message.
            RefreshLocalized();
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated",
            (obj) =>
            {
                RefreshLocalized();
            });
        }
    }
}
