/*
 * Builds the row template for an exercise list in code: a ViewCell whose grid stacks a gradient
 * background, a body-part overlay image and a bordered frame holding a tappable header, context
 * buttons and a finish-workout section. How the row looks comes from bindings and data triggers on
 * the row's binding context (IsFinishWorkoutExe, IsNextExercise, IsFinished, IsSwapTarget,
 * BodyPartId), so a cell can be reused as its item changes. Styles and converters come through
 * LookupResource, which checks the page's resources before the application's. Context buttons are
 * made by CreateItemContextButton, start hidden, and pass their row item as CommandParameter to
 * the page's click handlers.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Services;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
using ResourceLoader = SolmeVel.Helpers.ResourceLoader;

namespace SolmeVel.Screens.Demo
{
    public partial class DemoPage2 : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a new cell on every call, so each row gets its own view tree, name scope and
        /// trigger instances.
        /// </summary>
        private ViewCell CreateExerciseCell()
        {
            var borderColor = Color.FromHex("#97D2F3");
            var darkColor = Color.FromHex("#0C2432");
            var highlightColor = Color.FromHex("#ECFF92");

            // The row height of 115 matches the frame's HeightRequest further down, so the frame
            // fills the row.
            var cell = new ViewCell { Height = 115 };
            var nameScope = new NameScope();
            // Each cell gets its own NameScope, so every row can register the same "StackSets"
            // name without colliding; registering a name twice in one scope throws.
            NameScope.SetNameScope(cell, nameScope);
            // Runs the page's OnBindingContextChanged whenever a new item is assigned to this
            // cell, including when a recycled cell is rebound.
            cell.BindingContextChanged += OnBindingContextChanged;

            // Background, overlay image and frame all go in row 0 of this grid, so they lie on top
            // of each other in the order they are added, the last one on top.
            var cellGrid = new Grid { IsClippedToBounds = true };

            // The same 4/10/4/0 margin is used on all three layers so their edges line up; only
            // the top corners are rounded.
            var background = new PancakeView
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundGradientAngle = 90,
                CornerRadius = new CornerRadius(6, 6, 0, 0),
                BorderThickness = 1,
                BorderColor = borderColor
            };
            // Two stops, darkColor at offset 0 and a lighter blue at offset 1, drawn at a 90
            // degree angle across the card.
            var gradientStops = new Xamarin.Forms.PancakeView.GradientStopCollection();
            gradientStops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = darkColor, Offset = 0 });
            gradientStops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = Color.FromHex("#195276"), Offset = 1 });
            background.BackgroundGradientStops = gradientStops;
            Grid.SetRow(background, 0);
            cellGrid.Children.Add(background);

            // Aspect.Fill stretches the body-part artwork over the whole card, behind the frame's
            // content.
            var bodyPartBackground = new FFImageLoading.Forms.CachedImage
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(bodyPartBackground, 0);
            // The image source is derived from BodyPartId by the IdToTransBodyConverter resource,
            // which is resolved once when the cell is built.
            bodyPartBackground.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)LookupResource("IdToTransBodyConverter")));
            cellGrid.Children.Add(bodyPartBackground);

            // A transparent background lets the gradient and overlay image show through; only the
            // border and content are drawn by the frame.
            var frame = new Frame
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                CornerRadius = 4,
                BackgroundColor = Color.Transparent,
                HeightRequest = 115,
                Padding = new Thickness(20, 16),
                BorderColor = borderColor
            };
            Grid.SetRow(frame, 0);
            // When IsFinishWorkoutExe matches "true", the frame moves inward to an 8 margin, turns
            // white and uses tighter padding. Setters are undone when the condition stops
            // matching.
            var finishedFrameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "true"
            };
            finishedFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(8, 10, 8, 0) });
            finishedFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            finishedFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 10) });
            frame.Triggers.Add(finishedFrameTrigger);
            // The "false" case puts the margin back to 4 and sets padding 8/10/20/10. The initial
            // padding of 20/16 therefore shows only while neither trigger matches.
            var openFrameTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "false"
            };
            openFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 10, 4, 0) });
            openFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 10, 20, 10) });
            frame.Triggers.Add(openFrameTrigger);

            var frameContent = new StackLayout();

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The header is shown for an open exercise and hidden by the matching "true" trigger,
            // so it and the sets section below never show together.
            var showHeaderTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "false"
            };
            showHeaderTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            header.Triggers.Add(showHeaderTrigger);
            var hideHeaderTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "true"
            };
            hideHeaderTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            header.Triggers.Add(hideHeaderTrigger);
            // Binding CommandParameter to "." passes the row's item to CellHeaderTapped through
            // the tap event's Parameter.
            var headerTap = new TapGestureRecognizer();
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            headerTap.Tapped += CellHeaderTapped;
            header.GestureRecognizers.Add(headerTap);

            var doneImage = new Image
            {
                Source = "done2.png",
                WidthRequest = 21,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The done check mark is shown only while IsFinished is true.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
            header.Children.Add(doneImage);

            var bodyPartImage = new FFImageLoading.Forms.CachedImage
            {
                HeightRequest = 90,
                WidthRequest = 65,
                Aspect = Aspect.AspectFit
            };
            // Uses the same BodyPartId as the overlay, but through IdToBodyConverter, as a fixed
            // 65 by 90 thumbnail.
            bodyPartImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)LookupResource("IdToBodyConverter")));
            header.Children.Add(bodyPartImage);

            var textStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };
            var countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("LabelStyle"),
                TextColor = Color.FromHex("#AAFFFFFF"),
                FontSize = 16
            };
            // Two stacked labels, a muted count line from CountNo above the exercise name; Spacing
            // 0 keeps them tight.
            countLabel.SetBinding(Label.TextProperty, "CountNo");
            textStack.Children.Add(countLabel);
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("LabelStyle"),
                TextColor = Color.White,
                FontSize = 19,
                MaxLines = 2
            };
            // MaxLines 2 keeps a long exercise name from growing the header past the fixed row
            // height.
            nameLabel.SetBinding(Label.TextProperty, "Label");
            textStack.Children.Add(nameLabel);
            header.Children.Add(textStack);

            var swapImage = new Image
            {
                Source = "swap.png",
                WidthRequest = 10,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6),
                VerticalOptions = LayoutOptions.Start
            };
            // The small swap icon shows only on items marked as swap targets.
            swapImage.SetBinding(VisualElement.IsVisibleProperty, "IsSwapTarget");
            header.Children.Add(swapImage);

            // This empty label takes the leftover width (StartAndExpand), pushing the buttons
            // stack to the right edge.
            header.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand });

            var buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // Each context button binds its text OneWay to an indexer on ResourceLoader.Instance,
            // so its label follows that object's change notifications. Nothing in this method
            // makes these buttons visible.
            var videoButton = CreateItemContextButton("ItemContextVideoButton", OnVideo, darkColor, highlightColor);
            videoButton.SetBinding(Button.TextProperty, new Binding("[Video].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            buttons.Children.Add(videoButton);

            var swapButton = CreateItemContextButton("ItemContextSwapButton", OnSwap, darkColor, highlightColor);
            swapButton.SetBinding(Button.TextProperty, new Binding("[Swap].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            buttons.Children.Add(swapButton);

            var restoreButton = CreateItemContextButton("ItemContextRestoreButton", OnRestore, darkColor, highlightColor);
            restoreButton.SetBinding(Button.TextProperty, new Binding("[Restore].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            buttons.Children.Add(restoreButton);

            var deloadButton = CreateItemContextButton("ItemContextDeloadButton", OnDeload, darkColor, highlightColor);
            // This label is set as a fixed literal rather than bound to ResourceLoader.
            deloadButton.Text = "Deload";
            buttons.Children.Add(deloadButton);

            var challengeButton = CreateItemContextButton("ItemContextChallengeButton", OnChallenge, darkColor, highlightColor);
            challengeButton.SetBinding(Button.TextProperty, new Binding("[Challenge].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            buttons.Children.Add(challengeButton);

            var resetButton = CreateItemContextButton("ItemContextResetButton", OnReset, darkColor, highlightColor);
            // The reset button's handler is OnReset, but its text comes from the "More" resource
            // entry.
            resetButton.SetBinding(Button.TextProperty, new Binding("[More].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            buttons.Children.Add(resetButton);

            // Unlike the context buttons, the edit button is built directly, is visible from the
            // start and always shows its icon.
            var editButton = new SolmeVelButton
            {
                Image = "ic_edit.png",
                HeightRequest = 40,
                TextColor = borderColor,
                Text = "Edit",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                Padding = new Thickness(0, 2),
                FontSize = 17,
                Margin = new Thickness(0, 0, -3, 0)
            };
            editButton.Clicked += OnContextMenuClicked;
            editButton.SetBinding(Button.CommandParameterProperty, ".");
            // For the next exercise the button shows "Edit" at width 80; for any other row its
            // text is emptied and its width shrinks to 25, leaving just the icon.
            var nextExerciseTrigger = new DataTrigger(typeof(SolmeVelButton))
            {
                Binding = new Binding("IsNextExercise"),
                Value = "True"
            };
            nextExerciseTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "Edit" });
            // The widths are written as double literals to match the type of WidthRequestProperty.
            nextExerciseTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
            editButton.Triggers.Add(nextExerciseTrigger);
            var otherExerciseTrigger = new DataTrigger(typeof(SolmeVelButton))
            {
                Binding = new Binding("IsNextExercise"),
                Value = "False"
            };
            otherExerciseTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
            otherExerciseTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d });
            editButton.Triggers.Add(otherExerciseTrigger);
            buttons.Children.Add(editButton);

            header.Children.Add(buttons);
            frameContent.Children.Add(header);

            var stackSets = new StackLayout { Spacing = 0 };
            ((INameScope)nameScope).RegisterName("StackSets", stackSets);
            // StyleId is given the registered name when unset, so the view carries the same
            // identifier it can be found by.
            if (stackSets.StyleId == null)
                stackSets.StyleId = "StackSets";
            // The sets section is bound the opposite way to the header: it shows only when
            // IsFinishWorkoutExe is true.
            stackSets.SetBinding(VisualElement.IsVisibleProperty, "IsFinishWorkoutExe");

            // Image and button share cell 0,0 of this grid, so the transparent button sits over
            // the orange image and the image acts as its background.
            var finishGrid = new Grid { Margin = new Thickness(0, 9, 0, 0) };
            var finishImage = new Image
            {
                Margin = new Thickness(-2, 0),
                Source = "finishSet_orange.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            Grid.SetRow(finishImage, 0);
            Grid.SetColumn(finishImage, 0);
            finishGrid.Children.Add(finishImage);
            var finishButton = new SolmeVelButton
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Finish and save workout",
                BackgroundColor = Color.Transparent,
                HeightRequest = 50
            };
            Grid.SetRow(finishButton, 0);
            Grid.SetColumn(finishButton, 0);
            // Finishing runs the page's SaveWorkoutButton_Clicked; this button has no
            // CommandParameter binding, unlike the others.
            finishButton.Clicked += SaveWorkoutButton_Clicked;
            finishGrid.Children.Add(finishButton);
            stackSets.Children.Add(finishGrid);
            frameContent.Children.Add(stackSets);

            // The frame's content is attached last and the frame goes on top of the other layers
            // in cellGrid.
            frame.Content = frameContent;
            cellGrid.Children.Add(frame);
            cell.View = cellGrid;
            return cell;
        }

        /// <summary>
        /// Builds a context button that starts hidden and sends its row item as CommandParameter.
        /// The callers pass darkColor as text and highlightColor as background. These are set as
        /// local values after Style, so they override any colors the style sets.
        /// </summary>
        private SolmeVelButton CreateItemContextButton(string styleKey, EventHandler clicked, Color textColor, Color backgroundColor)
        {
            var button = new SolmeVelButton
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)LookupResource(styleKey),
                TextColor = textColor,
                BackgroundColor = backgroundColor
            };
            button.Clicked += clicked;
            button.SetBinding(Button.CommandParameterProperty, ".");
            return button;
        }

        private object LookupResource(string key)
        {
            object value;
            // The page's own resources are checked first, so a page-level entry overrides an
            // application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // Falls back to the application dictionary through its indexer, which throws
            // KeyNotFoundException if the key is missing there too.
            return Application.Current.Resources[key];
        }
    }
}
