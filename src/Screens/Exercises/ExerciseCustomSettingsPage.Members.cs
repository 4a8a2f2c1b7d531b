/*
 * Sets up the custom exercise page in a fixed order. InitializeComponent creates the controls,
 * RefreshLocalized gives them their texts, the pickers get their names, and only then are the
 * handlers attached, so filling the pickers saves nothing. Nearly every control change ends in
 * SaveCustomSettings. The set style buttons update style and the highlight before they call it. A
 * language change message runs RefreshLocalized again.
 */
using System.Collections.Generic;
using System.Linq;
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Exercises
{
    // What the pieces of the settings page of a custom exercise use and none of them defines: the
    // constructor that wires the controls InitializeComponent builds, the controls, the body part
    // and equipment lists and the rest-pause button.
    public partial class ExerciseCustomSettingsPage
    {
        /// <summary>
        /// Null until InitializeComponent assigns them, which is why the constructor calls it
        /// before touching any of them.
        /// </summary>
        Label LblNotes, LblSettings, LblBodyParts, LblEquipment, LblCustomReps, LblMin, RepsMinimumLabel, LblMax, RepsMaximumLabel, LblExercise, LblCustomSet,
            BtnRestPause, BtnNormal, BtnPyramid, LblRestPauseSets, LblCustomWarmUp, LblHowManyWarmups, LblCustomIncrements, Min, Increments, Max, LblSetCount,
            LblBackOffSets, BtnDefault, BtnNo, BtnYes, LblBackOffSetDesc, LblUnilateral, LblMore;
        SolmeVelEditor NotesEnrty;
        Picker BodyPartPicker, EquipmentPicker;
        Switch CustomRepsSwitch, TimebaseSwitch, CustomSetsSwitch, WarmupSwitch, IncrementSwitch, UnilateralSwitch;
        StackLayout RepsStack, SetsStack, StackWarmup, MainIncrementStack, StackIncrements;
        SolmeVelButton RepsMinimumLess, RepsMinimumMore, RepsMaximumLess, RepsMaximumMore, SaveCustomRepsButton, SaveWarmupButton, SaveIncrementsButton,
            SaveSetCountButton, ResetButton, DeleteButton;
        PancakeView RestPauseGradient, NormalGradient, PyramidGradient, DefaultGradient, NoGradient, YesGradient;
        BoxView BxSaperator2;
        DrEntry WarmupEntry, MinEntry, UnitEntry, MaxEntry, SetEntry;

        // True while OnBeforeShow fills the controls: nothing is saved then.
        bool IsLoading;

        // The set style: 0 rest-pause, 1 normal, 2 pyramid.
        int style;

        // The back-off set: 0 default, 1 yes, 2 no.
        int BackOff;

        // The body parts an exercise can train, by name, with their ids.
        readonly Dictionary<string, int> DurationToDays = new Dictionary<string, int>
        {
            { "Abs", 7 }, { "Back", 4 }, { "Biceps", 5 }, { "Calves", 9 }, { "Chest", 3 }, { "Forearm", 11 }, { "Legs", 8 }, { "Neck", 10 }, { "Shoulders", 2 }, { "Triceps", 6 }
        };

        // The equipment an exercise needs, by name, with its id; the first is none. Plates are 3.
        readonly Dictionary<string, int> EquipmentsToIds = new Dictionary<string, int>
        {
            { "None", 0 }, { "Chin-up bar", 1 }, { "Dumbbell", 2 }, { "Plates", 3 }, { "Pulley", 4 }
        };

        public ExerciseCustomSettingsPage()
        {
            InitializeComponent();
            RefreshLocalized();
            // The pickers hold only the names, not the ids.
            BodyPartPicker.ItemsSource = DurationToDays.Keys.ToList();
            EquipmentPicker.ItemsSource = EquipmentsToIds.Keys.ToList();
            // A new body part regroups the exercise lists when they show again.
            BodyPartPicker.SelectedIndexChanged += (sender, e) =>
            {
                // Only a pick by the user marks the body part as changed. When OnBeforeShow fills
                // the picker, the same event leaves the flag alone but still calls
                // SaveCustomSettings.
                if (!IsLoading)
                    CurrentLog.Instance.IsBodyPartUpdated = true;
                SaveCustomSettings();
            };
            EquipmentPicker.SelectedIndexChanged += (sender, e) => SaveCustomSettings();
            CustomRepsSwitch.Toggled += (sender, e) =>
            {
                // The range labels are filled only when the switch turns on. Turning it off just
                // hides the panel and saves.
                if (CustomRepsSwitch.IsToggled)
                    LoadCustomReps();
                RepsStack.IsVisible = CustomRepsSwitch.IsToggled;
                SaveCustomSettings();
            };
            // The reps buttons only change the labels; SaveCustomRepsButton is the control that
            // saves them.
            ExerciseSettingsControls.WireRepsRange(RepsMinimumLabel, RepsMaximumLabel, RepsMinimumLess, RepsMinimumMore, RepsMaximumLess, RepsMaximumMore);
            ExerciseSettingsControls.WireSwitch(CustomSetsSwitch, SetsStack, SaveCustomSettings);
            ExerciseSettingsControls.WireSwitch(WarmupSwitch, StackWarmup, SaveCustomSettings);
            ExerciseSettingsControls.WireSwitch(IncrementSwitch, StackIncrements, SaveCustomSettings);
            // These switches have no panel, so time-based and unilateral just save on each toggle.
            ExerciseSettingsControls.WireSwitch(TimebaseSwitch, null, SaveCustomSettings);
            ExerciseSettingsControls.WireSwitch(UnilateralSwitch, null, SaveCustomSettings);
            // All four save buttons call the same SaveCustomSettings.
            SaveCustomRepsButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveWarmupButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveIncrementsButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveSetCountButton.Clicked += (sender, e) => SaveCustomSettings();
            ResetButton.Clicked += ResetButton_Clicked;
            DeleteButton.Clicked += DeleteButton_Clicked;
            // Subscribes this page to "LocalizeUpdated", so its texts follow a language change.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => RefreshLocalized());
        }

        /// <summary>
        /// Runs at construction and on every language change. It sets only these labels and
        /// buttons; the style buttons' own texts are left alone.
        /// </summary>
        void RefreshLocalized()
        {
            LblNotes.Text = AppResources.Notes;
            LblSettings.Text = AppResources.SettingsUppercase;
            LblBodyParts.Text = "Body part";
            LblEquipment.Text = AppResources.Equipment;
            LblCustomReps.Text = AppResources.UseCustomReps;
            LblMin.Text = AppResources.Min;
            LblMax.Text = AppResources.Max;
            SaveCustomRepsButton.Text = AppResources.SaveCustomReps;
            LblCustomSet.Text = AppResources.UseCustomSetStyle;
            LblCustomWarmUp.Text = AppResources.UseCustomWarmUps;
            LblHowManyWarmups.Text = AppResources.WarmUpSets;
            SaveWarmupButton.Text = AppResources.SaveWarmUps;
            Min.Text = AppResources.MinWeight;
            Increments.Text = AppResources.Increments;
            Max.Text = AppResources.MaxWeight;
            SaveIncrementsButton.Text = AppResources.SaveIncrements;
            ResetButton.Text = AppResources.ResetHistory;
            DeleteButton.Text = AppResources.DeleteExercise;
        }

        /// <summary>
        /// Sets style to 0, shows the matching description and highlights the segment. Nothing is
        /// saved here; BtnRestPauseClicked saves after calling it.
        /// </summary>
        void RestPasue()
        {
            style = 0;
            LblRestPauseSets.Text = AppResources.RestPauseSetsAreHarderButMakeYourWorkouts59Faster;
            ExerciseSettingsControls.Highlight(BtnRestPause, (BtnRestPause, RestPauseGradient), (BtnNormal, NormalGradient), (BtnPyramid, PyramidGradient));
        }

        void BtnRestPauseClicked(object sender, System.EventArgs e)
        {
            // The style is set first and the save comes after, so the save follows the new choice.
            RestPasue();
            SaveCustomSettings();
        }

        void BtnNormalClicked(object sender, System.EventArgs e)
        {
            // The same order as for rest-pause: first the style, then the save.
            NormalStyle();
            SaveCustomSettings();
        }
    }
}
