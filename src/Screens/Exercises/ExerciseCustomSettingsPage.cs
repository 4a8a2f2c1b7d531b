/*
 * Builds the exercise settings layout in code, creating every named control before nesting them in
 * one scrolling stack.
 */
using System;
using SolmeVel.Constants;
using SolmeVel.Layout;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Exercises
{
    public partial class ExerciseCustomSettingsPage : SolmeVelPage
    {
        private void InitializeComponent()
        {
            Style FindStyle(string key)
            {
                object value;
                if (Resources != null && Resources.TryGetValue(key, out value))
                    return (Style)value;
                return (Style)Application.Current.Resources[key];
            }

            var segmentTextColor = new Color(0.047058824449777603, 0.14117647707462311, 0.19607843458652496, 1);

            StackLayout CreateSwitchRow(Label label, Switch toggle)
            {
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.TextColor = AppThemeConstants.OffBlackColor;
                toggle.HorizontalOptions = LayoutOptions.End;
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                row.Children.Add(label);
                row.Children.Add(toggle);
                return row;
            }

            StackLayout CreateEntryRow(Label label, DrEntry entry)
            {
                label.HorizontalOptions = LayoutOptions.StartAndExpand;
                label.Style = FindStyle("NormalLabelStyle");
                entry.HorizontalOptions = LayoutOptions.End;
                entry.VerticalOptions = LayoutOptions.Center;
                entry.HorizontalTextAlignment = TextAlignment.End;
                entry.Keyboard = Keyboard.Telephone;
                entry.Style = FindStyle("entryStyle");
                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0, 10, 0, 0)
                };
                row.Children.Add(label);
                row.Children.Add(entry);
                return row;
            }

            void SetUpSegment(PancakeView segment, Label label, string text, Color textColor, EventHandler tapped)
            {
                segment.Margin = new Thickness(0);
                segment.HasShadow = false;
                segment.HorizontalOptions = LayoutOptions.FillAndExpand;
                segment.VerticalOptions = LayoutOptions.End;
                segment.BackgroundGradientAngle = 270;
                segment.CornerRadius = new CornerRadius(0);
                var tap = new TapGestureRecognizer();
                tap.Tapped += tapped;
                segment.GestureRecognizers.Add(tap);
                label.Text = text;
                label.FontSize = 14;
                label.HorizontalOptions = LayoutOptions.FillAndExpand;
                label.VerticalOptions = LayoutOptions.FillAndExpand;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.TextColor = textColor;
                label.BackgroundColor = Color.Transparent;
                label.HeightRequest = 40;
                segment.Content = label;
            }

            BoxView CreateSeparator()
            {
                return new BoxView
                {
                    WidthRequest = 1,
                    BackgroundColor = AppThemeConstants.BlueColor
                };
            }

            Frame CreateSegmentFrame(Xamarin.Forms.View content)
            {
                return new Frame
                {
                    Margin = new Thickness(0),
                    HasShadow = false,
                    IsClippedToBounds = true,
                    Padding = new Thickness(0),
                    BackgroundColor = Color.Transparent,
                    BorderColor = AppThemeConstants.BlueColor,
                    CornerRadius = 6,
                    Content = content
                };
            }

            void SetUpRepsButton(SolmeVelButton button, string text, Thickness margin)
            {
                button.Text = text;
                button.WidthRequest = 40;
                button.HeightRequest = 40;
                button.Style = FindStyle("buttonStyle");
                button.Margin = margin;
            }

            LblNotes = new Label();
            NotesEnrty = new SolmeVelEditor();
            LblSettings = new Label();
            LblBodyParts = new Label();
            BodyPartPicker = new Picker();
            LblEquipment = new Label();
            EquipmentPicker = new Picker();
            LblCustomReps = new Label();
            CustomRepsSwitch = new Switch();
            RepsStack = new StackLayout();
            LblMin = new Label();
            RepsMinimumLess = new SolmeVelButton();
            RepsMinimumLabel = new Label();
            RepsMinimumMore = new SolmeVelButton();
            LblMax = new Label();
            RepsMaximumLess = new SolmeVelButton();
            RepsMaximumLabel = new Label();
            RepsMaximumMore = new SolmeVelButton();
            SaveCustomRepsButton = new SolmeVelButton();
            LblExercise = new Label();
            TimebaseSwitch = new Switch();
            LblCustomSet = new Label();
            CustomSetsSwitch = new Switch();
            SetsStack = new StackLayout();
            RestPauseGradient = new PancakeView();
            BtnRestPause = new Label();
            NormalGradient = new PancakeView();
            BtnNormal = new Label();
            BxSaperator2 = new BoxView();
            PyramidGradient = new PancakeView();
            BtnPyramid = new Label();
            LblRestPauseSets = new Label();
            LblCustomWarmUp = new Label();
            WarmupSwitch = new Switch();
            StackWarmup = new StackLayout();
            LblHowManyWarmups = new Label();
            WarmupEntry = new DrEntry();
            SaveWarmupButton = new SolmeVelButton();
            MainIncrementStack = new StackLayout();
            LblCustomIncrements = new Label();
            IncrementSwitch = new Switch();
            StackIncrements = new StackLayout();
            Min = new Label();
            MinEntry = new DrEntry();
            Increments = new Label();
            UnitEntry = new DrEntry();
            Max = new Label();
            MaxEntry = new DrEntry();
            SaveIncrementsButton = new SolmeVelButton();
            LblSetCount = new Label();
            SetEntry = new DrEntry();
            SaveSetCountButton = new SolmeVelButton();
            LblBackOffSets = new Label();
            DefaultGradient = new PancakeView();
            BtnDefault = new Label();
            NoGradient = new PancakeView();
            BtnNo = new Label();
            YesGradient = new PancakeView();
            BtnYes = new Label();
            LblBackOffSetDesc = new Label();
            LblUnilateral = new Label();
            UnilateralSwitch = new Switch();
            LblMore = new Label();
            ResetButton = new SolmeVelButton();
            DeleteButton = new SolmeVelButton();

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 0, 20, 0)
            };

            // Notes
            var notesStack = new StackLayout
            {
                Margin = new Thickness(20, 20, 20, 0),
                Spacing = 0
            };
            LblNotes.Style = FindStyle("BoldLabelStyle");
            notesStack.Children.Add(LblNotes);
            notesStack.Children.Add(new Button { IsVisible = false });
            NotesEnrty.BackgroundColor = Color.Transparent;
            NotesEnrty.Unfocused += NotesEntry_Unfocused;
            NotesEnrty.TextColor = AppThemeConstants.OffBlackColor;
            NotesEnrty.Placeholder = "Enter note";
            NotesEnrty.PlaceholderColor = Color.Silver;
            notesStack.Children.Add(NotesEnrty);
            notesStack.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = AppThemeConstants.BlueColor
            });
            mainStack.Children.Add(notesStack);

            // Settings title
            var settingsStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblSettings.Style = FindStyle("BoldLabelStyle");
            settingsStack.Children.Add(LblSettings);
            mainStack.Children.Add(settingsStack);

            // Body part, equipment and custom reps
            var repsSection = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };

            var bodyPartStack = new StackLayout { Margin = new Thickness(0, 0, 0, 15) };
            LblBodyParts.Style = FindStyle("NormalLabelStyle");
            bodyPartStack.Children.Add(LblBodyParts);
            BodyPartPicker.Margin = new Thickness(0, 10, 0, 0);
            BodyPartPicker.Style = FindStyle("PickerStyle");
            bodyPartStack.Children.Add(BodyPartPicker);
            repsSection.Children.Add(bodyPartStack);

            var equipmentStack = new StackLayout { Margin = new Thickness(0, 0, 0, 15) };
            LblEquipment.Style = FindStyle("NormalLabelStyle");
            equipmentStack.Children.Add(LblEquipment);
            EquipmentPicker.Margin = new Thickness(0, 10, 0, 0);
            EquipmentPicker.Style = FindStyle("PickerStyle");
            equipmentStack.Children.Add(EquipmentPicker);
            repsSection.Children.Add(equipmentStack);

            repsSection.Children.Add(CreateSwitchRow(LblCustomReps, CustomRepsSwitch));

            RepsStack.IsVisible = false;

            var minimumRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0)
            };
            LblMin.Margin = new Thickness(15, 0, 0, 0);
            LblMin.Style = FindStyle("NormalLabelStyle");
            minimumRow.Children.Add(LblMin);
            SetUpRepsButton(RepsMinimumLess, "-", new Thickness(5, 0, 0, 0));
            minimumRow.Children.Add(RepsMinimumLess);
            RepsMinimumLabel.FontSize = 14;
            RepsMinimumLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            RepsMinimumLabel.VerticalOptions = LayoutOptions.Center;
            RepsMinimumLabel.HorizontalTextAlignment = TextAlignment.Center;
            RepsMinimumLabel.Style = FindStyle("LabelStyle");
            minimumRow.Children.Add(RepsMinimumLabel);
            SetUpRepsButton(RepsMinimumMore, "+", new Thickness(0, 0, 0, 0));
            minimumRow.Children.Add(RepsMinimumMore);
            RepsStack.Children.Add(minimumRow);

            var maximumRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0)
            };
            LblMax.VerticalOptions = LayoutOptions.Center;
            LblMax.Margin = new Thickness(15, 0, 0, 0);
            LblMax.Style = FindStyle("LabelStyle");
            maximumRow.Children.Add(LblMax);
            SetUpRepsButton(RepsMaximumLess, "-", new Thickness(1, 0, 0, 0));
            maximumRow.Children.Add(RepsMaximumLess);
            RepsMaximumLabel.FontSize = 14;
            RepsMaximumLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            RepsMaximumLabel.HorizontalTextAlignment = TextAlignment.Center;
            RepsMaximumLabel.Style = FindStyle("NormalLabelStyle");
            maximumRow.Children.Add(RepsMaximumLabel);
            SetUpRepsButton(RepsMaximumMore, "+", new Thickness(0, 0, 0, 0));
            maximumRow.Children.Add(RepsMaximumMore);
            RepsStack.Children.Add(maximumRow);

            var saveRepsStack = new StackLayout { Margin = new Thickness(15, 10, 0, 0) };
            SaveCustomRepsButton.Style = FindStyle("buttonStyle");
            saveRepsStack.Children.Add(SaveCustomRepsButton);
            RepsStack.Children.Add(saveRepsStack);

            repsSection.Children.Add(RepsStack);
            mainStack.Children.Add(repsSection);

            // Time-based exercise
            var timebaseStack = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblExercise.Text = "Use seconds instead of reps";
            timebaseStack.Children.Add(CreateSwitchRow(LblExercise, TimebaseSwitch));
            mainStack.Children.Add(timebaseStack);

            // Set style
            var setsSection = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            setsSection.Children.Add(CreateSwitchRow(LblCustomSet, CustomSetsSwitch));

            SetsStack.Margin = new Thickness(10, 10, 0, 0);
            SetsStack.IsVisible = false;

            var setStyleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };
            SetUpSegment(RestPauseGradient, BtnRestPause, "Rest-pause", Color.White, BtnRestPauseClicked);
            setStyleRow.Children.Add(RestPauseGradient);
            setStyleRow.Children.Add(CreateSeparator());
            SetUpSegment(NormalGradient, BtnNormal, "Normal", segmentTextColor, BtnNormalClicked);
            setStyleRow.Children.Add(NormalGradient);
            BxSaperator2.WidthRequest = 1;
            BxSaperator2.BackgroundColor = AppThemeConstants.BlueColor;
            setStyleRow.Children.Add(BxSaperator2);
            SetUpSegment(PyramidGradient, BtnPyramid, "Pyramid", segmentTextColor, BtnPyramid_Clicked);
            setStyleRow.Children.Add(PyramidGradient);
            SetsStack.Children.Add(CreateSegmentFrame(setStyleRow));

            LblRestPauseSets.Style = FindStyle("NormalLabelStyle");
            SetsStack.Children.Add(LblRestPauseSets);
            setsSection.Children.Add(SetsStack);
            mainStack.Children.Add(setsSection);

            // Warm-ups
            var warmupSection = new StackLayout
            {
                Margin = new Thickness(20, 20, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            warmupSection.Children.Add(CreateSwitchRow(LblCustomWarmUp, WarmupSwitch));

            StackWarmup.IsVisible = false;
            StackWarmup.Margin = new Thickness(20, 0, 0, 0);
            WarmupEntry.TextChanged += SetEntry_TextChanged;
            StackWarmup.Children.Add(CreateEntryRow(LblHowManyWarmups, WarmupEntry));
            SaveWarmupButton.Margin = new Thickness(0, 10, 0, 0);
            SaveWarmupButton.Style = FindStyle("buttonStyle");
            StackWarmup.Children.Add(SaveWarmupButton);
            warmupSection.Children.Add(StackWarmup);
            mainStack.Children.Add(warmupSection);

            // Increments
            MainIncrementStack.Margin = new Thickness(20, 20, 20, 0);
            MainIncrementStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            LblCustomIncrements.Text = "Use custom increments";
            MainIncrementStack.Children.Add(CreateSwitchRow(LblCustomIncrements, IncrementSwitch));

            StackIncrements.IsVisible = false;
            StackIncrements.Margin = new Thickness(20, 0, 0, 0);

            MinEntry.Placeholder = "Tap to set";
            MinEntry.TextChanged += UnitEntry_TextChanged;
            StackIncrements.Children.Add(CreateEntryRow(Min, MinEntry));

            UnitEntry.Placeholder = "Tap to set";
            UnitEntry.TextChanged += UnitEntry_TextChanged;
            StackIncrements.Children.Add(CreateEntryRow(Increments, UnitEntry));

            MaxEntry.Placeholder = "Tap to set";
            MaxEntry.TextChanged += UnitEntry_TextChanged;
            StackIncrements.Children.Add(CreateEntryRow(Max, MaxEntry));

            SaveIncrementsButton.Margin = new Thickness(0, 10, 0, 0);
            SaveIncrementsButton.Style = FindStyle("buttonStyle");
            StackIncrements.Children.Add(SaveIncrementsButton);
            MainIncrementStack.Children.Add(StackIncrements);
            mainStack.Children.Add(MainIncrementStack);

            // Work sets
            var setCountSection = new StackLayout
            {
                Margin = new Thickness(20, 20, 20, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            LblSetCount.Text = "Work sets";
            SetEntry.MaxLength = 2;
            SetEntry.Placeholder = "Tap to set";
            SetEntry.TextChanged += SetEntry_TextChanged;
            setCountSection.Children.Add(CreateEntryRow(LblSetCount, SetEntry));
            SaveSetCountButton.Margin = new Thickness(0, 10, 0, 0);
            SaveSetCountButton.Text = "Save work sets";
            SaveSetCountButton.Style = FindStyle("buttonStyle");
            setCountSection.Children.Add(SaveSetCountButton);
            mainStack.Children.Add(setCountSection);

            // Back-off set
            var backOffSection = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblBackOffSets.Text = "Use a back-off set:";
            LblBackOffSets.Style = FindStyle("NormalLabelStyle");
            backOffSection.Children.Add(LblBackOffSets);

            var backOffRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                BackgroundColor = Color.Transparent
            };
            SetUpSegment(DefaultGradient, BtnDefault, "Default", Color.White, BtnDefault_Clicked);
            backOffRow.Children.Add(DefaultGradient);
            backOffRow.Children.Add(CreateSeparator());
            SetUpSegment(NoGradient, BtnNo, "No", segmentTextColor, BtnNo_Clicked);
            backOffRow.Children.Add(NoGradient);
            backOffRow.Children.Add(CreateSeparator());
            SetUpSegment(YesGradient, BtnYes, "Yes", segmentTextColor, BtnYes_Clicked);
            backOffRow.Children.Add(YesGradient);
            backOffSection.Children.Add(CreateSegmentFrame(backOffRow));

            LblBackOffSetDesc.Text = "Do more reps with less weight on your last set to build muscle faster";
            LblBackOffSetDesc.Style = FindStyle("NormalLabelStyle");
            backOffSection.Children.Add(LblBackOffSetDesc);
            mainStack.Children.Add(backOffSection);

            // Unilateral
            var unilateralSection = new StackLayout { Margin = new Thickness(20, 20, 20, 0) };
            LblUnilateral.Text = "Train your left and right sides separately?";
            unilateralSection.Children.Add(CreateSwitchRow(LblUnilateral, UnilateralSwitch));
            mainStack.Children.Add(unilateralSection);

            // More
            var moreSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 10,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(20, 20, 20, 20)
            };
            LblMore.Text = "MORE";
            LblMore.Style = FindStyle("BoldLabelStyle");
            moreSection.Children.Add(LblMore);

            ResetButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            ResetButton.Style = FindStyle("buttonStyle");
            ResetButton.BackgroundColor = Color.Red;
            ResetButton.BorderColor = Color.Red;
            ResetButton.TextColor = Color.White;
            moreSection.Children.Add(ResetButton);

            DeleteButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            DeleteButton.Style = FindStyle("buttonStyle");
            DeleteButton.BackgroundColor = Color.Red;
            DeleteButton.BorderColor = Color.Red;
            DeleteButton.TextColor = Color.White;
            moreSection.Children.Add(DeleteButton);
            mainStack.Children.Add(moreSection);

            Content = new ScrollView { Content = mainStack };
        }
    }
}
