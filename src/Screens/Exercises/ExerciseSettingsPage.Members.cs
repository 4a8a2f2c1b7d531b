/*
 * Builds the settings page for a system exercise. InitializeComponent creates the controls,
 * RefreshLocalized sets their texts, and then the handlers are attached. It wires the same shared
 * reps, switch and save behaviour as the custom page, but without body part, equipment,
 * time-based, unilateral or delete, and adds a video instruction button. The style methods set
 * style, its description and the highlight; the click handlers call them and then
 * SaveCustomSettings.
 */
using SolmeVel.Layout;
using SolmeVel.Message;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Exercises
{
    // What the pieces of the settings page of a system exercise use and none of them defines:
    // the constructor that wires the controls InitializeComponent builds, the controls, and the
    // set style buttons.
    public partial class ExerciseSettingsPage
    {
        /// <summary>
        /// Null until InitializeComponent assigns them, so the constructor calls it before touching
        /// any of them.
        /// </summary>
        Label LblNotes, LblSettings, LblCustomReps, LblMin, RepsMinimumLabel, LblMax, RepsMaximumLabel, LblCustomSet, BtnRestPause, BtnNormal, BtnPyramid,
            LblRestPauseSets, LblCustomWarmUp, LblHowManyWarmups, LblSetCount, LblCustomIncrements, Min, Increments, Max, LblBackOffSets, BtnDefault, BtnNo, BtnYes,
            LblBackOffSetDesc, LblMore;
        SolmeVelEditor NotesEnrty;
        Switch CustomRepsSwitch, CustomSetsSwitch, WarmupSwitch, IncrementSwitch;
        StackLayout RepsStack, SetsStack, StackWarmup, MainIncrementStack, StackIncrements;
        SolmeVelButton RepsMinimumLess, RepsMinimumMore, RepsMaximumLess, RepsMaximumMore, SaveCustomRepsButton, SaveWarmupButton, SaveSetCountButton,
            SaveIncrementsButton, VideoInstructionButton, ResetButton;
        PancakeView RestPauseGradient, NormalGradient, PyramidGradient, DefaultGradient, NoGradient, YesGradient;
        BoxView BxSaperator2;
        DrEntry WarmupEntry, SetEntry, MinEntry, UnitEntry, MaxEntry;

        // True while OnBeforeShow fills the controls: nothing is saved then.
        bool IsLoading;

        // The set style: 0 rest-pause, 1 normal, 2 pyramid.
        int style;

        // The back-off set: 0 default, 1 yes, 2 no.
        int BackOff;

        public ExerciseSettingsPage()
        {
            InitializeComponent();
            RefreshLocalized();
            // Turning custom reps on first fills the range labels through LoadCustomReps. Turning
            // it off only hides the panel and saves.
            CustomRepsSwitch.Toggled += (sender, e) =>
            {
                if (CustomRepsSwitch.IsToggled)
                    LoadCustomReps();
                RepsStack.IsVisible = CustomRepsSwitch.IsToggled;
                SaveCustomSettings();
            };
            // The reps buttons only change the labels; SaveCustomRepsButton saves them.
            ExerciseSettingsControls.WireRepsRange(RepsMinimumLabel, RepsMaximumLabel, RepsMinimumLess, RepsMinimumMore, RepsMaximumLess, RepsMaximumMore);
            ExerciseSettingsControls.WireSwitch(CustomSetsSwitch, SetsStack, SaveCustomSettings);
            ExerciseSettingsControls.WireSwitch(WarmupSwitch, StackWarmup, SaveCustomSettings);
            ExerciseSettingsControls.WireSwitch(IncrementSwitch, StackIncrements, SaveCustomSettings);
            // All four save buttons call the same SaveCustomSettings.
            SaveCustomRepsButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveWarmupButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveSetCountButton.Clicked += (sender, e) => SaveCustomSettings();
            SaveIncrementsButton.Clicked += (sender, e) => SaveCustomSettings();
            VideoInstructionButton.Clicked += VideoInstructionButton_Clicked;
            ResetButton.Clicked += ResetButton_Clicked;
            // Each language change message runs RefreshLocalized again on this page.
            MessagingCenter.Subscribe<LanguageChangeMessage>(this, "LocalizeUpdated", obj => RefreshLocalized());
        }

        /// <summary>
        /// Sets only resource texts; the style description is set by the style methods.
        /// </summary>
        void RefreshLocalized()
        {
            LblNotes.Text = AppResources.Notes;
            LblSettings.Text = AppResources.SettingsUppercase;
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
        }

        void RestPasue()
        {
            style = 0;
            LblRestPauseSets.Text = AppResources.RestPauseSetsAreHarderButMakeYourWorkouts59Faster;
            ExerciseSettingsControls.Highlight(BtnRestPause, (BtnRestPause, RestPauseGradient), (BtnNormal, NormalGradient), (BtnPyramid, PyramidGradient));
        }

        /// <summary>
        /// Sets style 1, normal sets; the description and the highlight follow the choice. Nothing
        /// is saved here.
        /// </summary>
        void NormalStyle()
        {
            style = 1;
            LblRestPauseSets.Text = "Normal sets take more time, but build more strength";
            ExerciseSettingsControls.Highlight(BtnNormal, (BtnRestPause, RestPauseGradient), (BtnNormal, NormalGradient), (BtnPyramid, PyramidGradient));
        }

        /// <summary>
        /// Sets style 2, pyramid sets, with its own description and highlight. Nothing is saved
        /// here.
        /// </summary>
        void Pyramid()
        {
            style = 2;
            LblRestPauseSets.Text = "Pyramid sets increase reps from set to set";
            ExerciseSettingsControls.Highlight(BtnPyramid, (BtnRestPause, RestPauseGradient), (BtnNormal, NormalGradient), (BtnPyramid, PyramidGradient));
        }

        /// <summary>
        /// First the style and highlight, then the save, so the save follows the click.
        /// </summary>
        void BtnRestPauseClicked(object sender, System.EventArgs e)
        {
            RestPasue();
            SaveCustomSettings();
        }

        /// <summary>
        /// The same order: first the style, then the save.
        /// </summary>
        void BtnNormalClicked(object sender, System.EventArgs e)
        {
            NormalStyle();
            SaveCustomSettings();
        }

        /// <summary>
        /// The same order: first the style, then the save.
        /// </summary>
        void BtnPyramid_Clicked(object sender, System.EventArgs e)
        {
            Pyramid();
            SaveCustomSettings();
        }
    }
}
