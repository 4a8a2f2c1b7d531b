/*
 * Builds the exercise settings screen entirely in code as one scrolling column of sections: notes,
 * custom reps, set type, warm-ups, work sets, increments, back-off set and a closing "MORE" block.
 * Each control the page needs later is stored in a field of the partial class, and its events are
 * wired to the page's handlers. Small factory methods build the repeated pieces, such as stepper
 * buttons, numeric entries and segmented option rows. Styles are looked up by key through
 * FindStyle.
 */
using SolmeVel.Constants;
using SolmeVel.Layout;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Exercises
{
    /// <summary>Subclass of <see cref ="SolmeVelPage"/>. Used for showing the exercises settings</summary>
    public partial class ExerciseSettingsPage : SolmeVelPage
    {
        /// <summary>
        /// The detail panels RepsStack, SetsStack, StackWarmup and StackIncrements start hidden.
        /// WarmupEntry and SetEntry share SetEntry_TextChanged, while MinEntry, UnitEntry and
        /// MaxEntry share UnitEntry_TextChanged. The fields are assigned only once this method has
        /// run.
        /// </summary>
        private void InitializeComponent()
        {
            var darkTextColor = Color.FromRgb(12, 36, 50);

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 0, 20, 0)
            };

            // Notes
            var notesStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0), Spacing = 0 };
            LblNotes = new Label { Style = FindStyle("BoldLabelStyle") };
            notesStack.Children.Add(LblNotes);
            notesStack.Children.Add(new Button { IsVisible = false });
            NotesEnrty = new SolmeVelEditor
            {
                BackgroundColor = Color.Transparent,
                TextColor = AppThemeConstants.OffBlackColor,
                Placeholder = "Enter note",
                PlaceholderColor = Color.Silver
            };
            NotesEnrty.Unfocused += NotesEntry_Unfocused;
            notesStack.Children.Add(NotesEnrty);
            notesStack.Children.Add(new BoxView { HeightRequest = 1, BackgroundColor = AppThemeConstants.OffBlackColor });
            mainStack.Children.Add(notesStack);

            // Settings title
            var settingsStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblSettings = new Label { Style = FindStyle("BoldLabelStyle") };
            settingsStack.Children.Add(LblSettings);
            mainStack.Children.Add(settingsStack);

            // Custom reps
            var customRepsStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            var customRepsHeader = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            LblCustomReps = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = AppThemeConstants.OffBlackColor };
            customRepsHeader.Children.Add(LblCustomReps);
            CustomRepsSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            customRepsHeader.Children.Add(CustomRepsSwitch);
            customRepsStack.Children.Add(customRepsHeader);

            RepsStack = new StackLayout { IsVisible = false };

            var minimumRow = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            LblMin = new Label { Margin = new Thickness(15, 0, 0, 0), Style = FindStyle("NormalLabelStyle") };
            minimumRow.Children.Add(LblMin);
            RepsMinimumLess = CreateStepButton("-", new Thickness(5, 0, 0, 0));
            minimumRow.Children.Add(RepsMinimumLess);
            RepsMinimumLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("LabelStyle")
            };
            minimumRow.Children.Add(RepsMinimumLabel);
            RepsMinimumMore = CreateStepButton("+", new Thickness(0));
            minimumRow.Children.Add(RepsMinimumMore);
            RepsStack.Children.Add(minimumRow);

            var maximumRow = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            LblMax = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0, 0, 0),
                Style = FindStyle("LabelStyle")
            };
            maximumRow.Children.Add(LblMax);
            RepsMaximumLess = CreateStepButton("-", new Thickness(1, 0, 0, 0));
            maximumRow.Children.Add(RepsMaximumLess);
            RepsMaximumLabel = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = FindStyle("NormalLabelStyle")
            };
            maximumRow.Children.Add(RepsMaximumLabel);
            RepsMaximumMore = CreateStepButton("+", new Thickness(0));
            maximumRow.Children.Add(RepsMaximumMore);
            RepsStack.Children.Add(maximumRow);

            var saveRepsStack = new StackLayout { Margin = new Thickness(15, 10, 0, 0) };
            SaveCustomRepsButton = new SolmeVelButton { Style = FindStyle("buttonStyle") };
            saveRepsStack.Children.Add(SaveCustomRepsButton);
            RepsStack.Children.Add(saveRepsStack);

            customRepsStack.Children.Add(RepsStack);
            mainStack.Children.Add(customRepsStack);

            // Custom sets
            var customSetsStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            var customSetsHeader = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            LblCustomSet = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = AppThemeConstants.OffBlackColor };
            customSetsHeader.Children.Add(LblCustomSet);
            CustomSetsSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            customSetsHeader.Children.Add(CustomSetsSwitch);
            customSetsStack.Children.Add(customSetsHeader);

            SetsStack = new StackLayout { Margin = new Thickness(10, 10, 0, 0), IsVisible = false };
            var setTypeOptions = CreateOptionsStack();
            BtnRestPause = CreateOptionLabel("Rest-pause", Color.White);
            RestPauseGradient = CreateOptionGradient(BtnRestPause, BtnRestPauseClicked);
            setTypeOptions.Children.Add(RestPauseGradient);
            setTypeOptions.Children.Add(CreateOptionSeparator());
            BtnNormal = CreateOptionLabel("Normal", darkTextColor);
            NormalGradient = CreateOptionGradient(BtnNormal, BtnNormalClicked);
            setTypeOptions.Children.Add(NormalGradient);
            BxSaperator2 = CreateOptionSeparator();
            setTypeOptions.Children.Add(BxSaperator2);
            BtnPyramid = CreateOptionLabel("Pyramid", darkTextColor);
            PyramidGradient = CreateOptionGradient(BtnPyramid, BtnPyramid_Clicked);
            setTypeOptions.Children.Add(PyramidGradient);
            SetsStack.Children.Add(CreateOptionFrame(setTypeOptions));
            LblRestPauseSets = new Label { Style = FindStyle("NormalLabelStyle") };
            SetsStack.Children.Add(LblRestPauseSets);
            customSetsStack.Children.Add(SetsStack);
            mainStack.Children.Add(customSetsStack);

            // Warm-ups
            var warmupStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
            var warmupHeader = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            LblCustomWarmUp = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, TextColor = AppThemeConstants.OffBlackColor };
            warmupHeader.Children.Add(LblCustomWarmUp);
            WarmupSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            warmupHeader.Children.Add(WarmupSwitch);
            warmupStack.Children.Add(warmupHeader);

            StackWarmup = new StackLayout { IsVisible = false, Margin = new Thickness(20, 0, 0, 0) };
            var warmupRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Margin = new Thickness(0, 8, 0, 0) };
            LblHowManyWarmups = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Style = FindStyle("NormalLabelStyle") };
            warmupRow.Children.Add(LblHowManyWarmups);
            WarmupEntry = CreateNumberEntry(null);
            WarmupEntry.TextChanged += SetEntry_TextChanged;
            warmupRow.Children.Add(WarmupEntry);
            StackWarmup.Children.Add(warmupRow);
            SaveWarmupButton = new SolmeVelButton { Margin = new Thickness(0, 10, 0, 0), Style = FindStyle("buttonStyle") };
            StackWarmup.Children.Add(SaveWarmupButton);
            warmupStack.Children.Add(StackWarmup);
            mainStack.Children.Add(warmupStack);

            // Work sets
            var workSetsStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
            var workSetsRow = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Margin = new Thickness(0, 10, 0, 0) };
            LblSetCount = new Label
            {
                Text = "Work sets",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = FindStyle("NormalLabelStyle")
            };
            workSetsRow.Children.Add(LblSetCount);
            SetEntry = CreateNumberEntry("Tap to set");
            SetEntry.MaxLength = 2;
            SetEntry.TextChanged += SetEntry_TextChanged;
            workSetsRow.Children.Add(SetEntry);
            workSetsStack.Children.Add(workSetsRow);
            SaveSetCountButton = new SolmeVelButton
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = "Save work sets",
                Style = FindStyle("buttonStyle")
            };
            workSetsStack.Children.Add(SaveSetCountButton);
            mainStack.Children.Add(workSetsStack);

            // Increments
            MainIncrementStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0), HorizontalOptions = LayoutOptions.FillAndExpand };
            var incrementsHeader = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            LblCustomIncrements = new Label
            {
                Text = "Use custom increments",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = AppThemeConstants.OffBlackColor
            };
            incrementsHeader.Children.Add(LblCustomIncrements);
            IncrementSwitch = new Switch { HorizontalOptions = LayoutOptions.End };
            incrementsHeader.Children.Add(IncrementSwitch);
            MainIncrementStack.Children.Add(incrementsHeader);

            StackIncrements = new StackLayout { IsVisible = false, Margin = new Thickness(20, 0, 0, 0) };

            var minRow = CreateIncrementRow();
            Min = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Style = FindStyle("NormalLabelStyle") };
            minRow.Children.Add(Min);
            MinEntry = CreateNumberEntry("Tap to set");
            MinEntry.TextChanged += UnitEntry_TextChanged;
            minRow.Children.Add(MinEntry);
            StackIncrements.Children.Add(minRow);

            var unitRow = CreateIncrementRow();
            Increments = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Style = FindStyle("NormalLabelStyle") };
            unitRow.Children.Add(Increments);
            UnitEntry = CreateNumberEntry("Tap to set");
            UnitEntry.TextChanged += UnitEntry_TextChanged;
            unitRow.Children.Add(UnitEntry);
            StackIncrements.Children.Add(unitRow);

            var maxRow = CreateIncrementRow();
            Max = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Style = FindStyle("NormalLabelStyle") };
            maxRow.Children.Add(Max);
            MaxEntry = CreateNumberEntry("Tap to set");
            MaxEntry.TextChanged += UnitEntry_TextChanged;
            maxRow.Children.Add(MaxEntry);
            StackIncrements.Children.Add(maxRow);

            SaveIncrementsButton = new SolmeVelButton { Margin = new Thickness(0, 10, 0, 0), Style = FindStyle("buttonStyle") };
            StackIncrements.Children.Add(SaveIncrementsButton);
            MainIncrementStack.Children.Add(StackIncrements);
            mainStack.Children.Add(MainIncrementStack);

            // Back-off set
            var backOffStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblBackOffSets = new Label { Text = "Use a back-off set:", Style = FindStyle("NormalLabelStyle") };
            backOffStack.Children.Add(LblBackOffSets);
            var backOffOptions = CreateOptionsStack();
            BtnDefault = CreateOptionLabel("Default", Color.White);
            DefaultGradient = CreateOptionGradient(BtnDefault, BtnDefault_Clicked);
            backOffOptions.Children.Add(DefaultGradient);
            backOffOptions.Children.Add(CreateOptionSeparator());
            BtnNo = CreateOptionLabel("No", darkTextColor);
            NoGradient = CreateOptionGradient(BtnNo, BtnNo_Clicked);
            backOffOptions.Children.Add(NoGradient);
            backOffOptions.Children.Add(CreateOptionSeparator());
            BtnYes = CreateOptionLabel("Yes", darkTextColor);
            YesGradient = CreateOptionGradient(BtnYes, BtnYes_Clicked);
            backOffOptions.Children.Add(YesGradient);
            backOffStack.Children.Add(CreateOptionFrame(backOffOptions));
            LblBackOffSetDesc = new Label
            {
                Text = "Do more reps with less weight on your last set to build muscle faster",
                Style = FindStyle("NormalLabelStyle")
            };
            backOffStack.Children.Add(LblBackOffSetDesc);
            mainStack.Children.Add(backOffStack);

            // More
            var moreStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(20, 20, 20, 20)
            };
            LblMore = new Label { Text = "MORE", Style = FindStyle("BoldLabelStyle") };
            moreStack.Children.Add(LblMore);
            VideoInstructionButton = new SolmeVelButton
            {
                Text = "Video and instructions",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = FindStyle("buttonStyle")
            };
            moreStack.Children.Add(VideoInstructionButton);
            ResetButton = new SolmeVelButton
            {
                Text = "Reset history",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = FindStyle("buttonStyle"),
                BackgroundColor = Color.Red,
                BorderColor = Color.Red,
                TextColor = Color.White
            };
            moreStack.Children.Add(ResetButton);
            mainStack.Children.Add(moreStack);

            Content = new ScrollView { Content = mainStack };
        }

        /// <summary>
        /// Page resources win over application resources. If the key is in neither, the result is
        /// null, and the control keeps its default appearance.
        /// </summary>
        private Style FindStyle(string key)
        {
            object value;
            // If the page holds the key but its value is not a Style, this returns null without
            // ever consulting the application resources.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// Builds the fixed 40 by 40 square used for the plus and minus steppers beside the reps
        /// labels.
        /// </summary>
        private SolmeVelButton CreateStepButton(string text, Thickness margin)
        {
            return new SolmeVelButton
            {
                Text = text,
                WidthRequest = 40,
                HeightRequest = 40,
                Style = FindStyle("buttonStyle"),
                Margin = margin
            };
        }

        /// <summary>
        /// The telephone keyboard brings up a numeric pad. Passing null, as WarmupEntry does,
        /// leaves the entry's own placeholder untouched.
        /// </summary>
        private DrEntry CreateNumberEntry(string placeholder)
        {
            var entry = new DrEntry
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Keyboard = Keyboard.Telephone,
                Style = FindStyle("entryStyle")
            };
            if (placeholder != null)
                entry.Placeholder = placeholder;
            return entry;
        }

        private static StackLayout CreateIncrementRow()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0, 10, 0, 0)
            };
        }

        private static StackLayout CreateOptionsStack()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };
        }

        /// <summary>
        /// Clipping keeps the square option cells inside the 6-unit rounded blue border.
        /// </summary>
        private static Frame CreateOptionFrame(Xamarin.Forms.View content)
        {
            return new Frame
            {
                Margin = new Thickness(0),
                HasShadow = false,
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                BorderColor = AppThemeConstants.BlueColor,
                CornerRadius = 6f,
                Content = content
            };
        }

        /// <summary>
        /// This 1-unit-wide blue bar serves as the vertical divider between option cells.
        /// </summary>
        private static BoxView CreateOptionSeparator()
        {
            return new BoxView { WidthRequest = 1, BackgroundColor = AppThemeConstants.BlueColor };
        }

        /// <summary>
        /// The 40-unit height request sets the height of the option row. Each group's first option
        /// is passed white text and the rest dark text.
        /// </summary>
        private static Label CreateOptionLabel(string text, Color textColor)
        {
            return new Label
            {
                FontSize = 14,
                Text = text,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = textColor,
                BackgroundColor = Color.Transparent,
                HeightRequest = 40
            };
        }

        /// <summary>
        /// Labels raise no click event, so a tap recognizer on the whole cell forwards taps to the
        /// given handler.
        /// </summary>
        private static PancakeView CreateOptionGradient(Label content, EventHandler tapped)
        {
            var gradient = new PancakeView
            {
                Margin = new Thickness(0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundGradientAngle = 270,
                CornerRadius = new CornerRadius(0),
                Content = content
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            gradient.GestureRecognizers.Add(tap);
            return gradient;
        }
    }
}
