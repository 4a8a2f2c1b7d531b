/*
 * Builds in code the list row that shows one exercise on the workout page. The row is a ViewCell
 * whose single-cell grid stacks two background images under a frame. The frame holds a tappable
 * header with hidden context buttons, plus a sets area with a finish-and-save button. Almost every
 * visual change comes from bindings and DataTriggers on the row's item, such as
 * IsFinishWorkoutExe, IsFinished, IsNextExercise and BodyPartId. CreateDataTrigger builds those
 * triggers. LookupResource fetches styles and converters, checking the page's resources before the
 * application's.
 */
using System;
using System.ComponentModel;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ResourceLoader = SolmeVel.Helpers.ResourceLoader;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CyravioDemoWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        private ViewCell CreateExerciseCell()
        {
            // The fixed row height of 115 matches the frame's HeightRequest, so the card fills the
            // row.
            var cell = new ViewCell { Height = 115 };
            // Each call makes a fresh name scope for its cell, so every row can register the same
            // "StackSets" name without a duplicate-name error.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(cell, nameScope);
            // The page's handler runs whenever the list assigns an item to this cell, including
            // when a recycled cell gets a new item.
            cell.BindingContextChanged += OnBindingContextChanged;

            // Every child below is placed in row 0, so they overlap as layers, and clipping keeps
            // the images inside the row.
            var grid = new Grid { IsClippedToBounds = true };

            var gradientBackground = new CachedImage
            {
                Source = ImageSource.FromFile("gradient_background.png"),
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(gradientBackground, 0);
            // The gradient shows only for ordinary exercise rows and disappears when the item is
            // the finish-workout row.
            gradientBackground.Triggers.Add(CreateDataTrigger(typeof(CachedImage), "IsFinishWorkoutExe", "false",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            gradientBackground.Triggers.Add(CreateDataTrigger(typeof(CachedImage), "IsFinishWorkoutExe", "true",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            grid.Children.Add(gradientBackground);

            var bodyBackground = new CachedImage
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(bodyBackground, 0);
            // The body-part id is turned into an image by a looked-up converter. If the key is
            // found in neither resource set, the null cast leaves the binding with no converter.
            bodyBackground.SetBinding(CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)LookupResource("IdToTransBodyConverter")));
            grid.Children.Add(bodyBackground);

            // These are the starting values; the two triggers below replace margin, padding and
            // background depending on IsFinishWorkoutExe.
            var frame = new Frame
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                CornerRadius = 4,
                BackgroundColor = Color.Transparent,
                HeightRequest = 115,
                Padding = new Thickness(20, 16)
            };
            Grid.SetRow(frame, 0);
            // On the finish row the card turns white with wider side margins of 8. When the item
            // changes back, the background returns to Transparent because the trigger's setters
            // are undone.
            frame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsFinishWorkoutExe", "true",
                new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(8, 10, 8, 0) },
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 10) }));
            // On an ordinary row, padding becomes (8, 10, 20, 10), replacing the initial (20, 16)
            // set on the frame.
            frame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsFinishWorkoutExe", "false",
                new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 10, 4, 0) },
                new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 10, 20, 10) }));

            var frameContent = new StackLayout();

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The header and the sets area are complementary: the header shows on exercise rows,
            // and StackSets shows on the finish row.
            header.Triggers.Add(CreateDataTrigger(typeof(StackLayout), "IsFinishWorkoutExe", "false",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            header.Triggers.Add(CreateDataTrigger(typeof(StackLayout), "IsFinishWorkoutExe", "true",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            var headerTap = new TapGestureRecognizer();
            // Binding to "." passes the whole row item, so the tap handler knows which exercise
            // was tapped.
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            headerTap.Tapped += CellHeaderTapped;
            header.GestureRecognizers.Add(headerTap);

            var doneImage = new Image
            {
                Source = ImageSource.FromFile("done2.png"),
                WidthRequest = 21,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The check mark appears only once the exercise is finished.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
            header.Children.Add(doneImage);

            var bodyImage = new CachedImage
            {
                HeightRequest = 90,
                WidthRequest = 65,
                Aspect = Aspect.AspectFit
            };
            // The same BodyPartId feeds a different converter than the background, giving a
            // separate foreground image.
            bodyImage.SetBinding(CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)LookupResource("IdToBodyConverter")));
            header.Children.Add(bodyImage);

            var labels = new StackLayout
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
            // CountNo is drawn in a semi-transparent white, smaller than the name below it.
            countLabel.SetBinding(Label.TextProperty, "CountNo");
            labels.Children.Add(countLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)LookupResource("LabelStyle"),
                TextColor = Color.White,
                FontSize = 19,
                MaxLines = 2
            };
            nameLabel.SetBinding(Label.TextProperty, "Label");
            labels.Children.Add(nameLabel);

            header.Children.Add(labels);

            var swapImage = new Image
            {
                Source = ImageSource.FromFile("swap.png"),
                WidthRequest = 10,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6),
                VerticalOptions = LayoutOptions.Start
            };
            // The small swap marker shows only on items flagged as a swap target.
            swapImage.SetBinding(VisualElement.IsVisibleProperty, "IsSwapTarget");
            header.Children.Add(swapImage);

            // This empty label expands to take the leftover width, which pushes the action buttons
            // to the right edge.
            header.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand });

            var actions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // Each context button starts hidden (see CreateContextButton), so other code must make
            // it visible.
            var videoButton = CreateContextButton(OnVideo, "ItemContextVideoButton");
            // The caption comes from the ResourceLoader indexer entry "Video". It is read one way
            // from that shared instance rather than from the row item.
            videoButton.SetBinding(Button.TextProperty, new Binding("[Video].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            actions.Children.Add(videoButton);

            var swapButton = CreateContextButton(OnSwap, "ItemContextSwapButton");
            swapButton.SetBinding(Button.TextProperty, new Binding("[Swap].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            actions.Children.Add(swapButton);

            var restoreButton = CreateContextButton(OnRestore, "ItemContextRestoreButton");
            restoreButton.SetBinding(Button.TextProperty, new Binding("[Restore].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            actions.Children.Add(restoreButton);

            var deloadButton = CreateContextButton(OnDeload, "ItemContextDeloadButton");
            // Unlike the other context buttons, this caption is a fixed string, not a
            // ResourceLoader entry.
            deloadButton.Text = "Deload";
            actions.Children.Add(deloadButton);

            var challengeButton = CreateContextButton(OnChallenge, "ItemContextChallengeButton");
            challengeButton.SetBinding(Button.TextProperty, new Binding("[Challenge].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            actions.Children.Add(challengeButton);

            var resetButton = CreateContextButton(OnReset, "ItemContextResetButton");
            // The reset action is labelled with the "More" text entry.
            resetButton.SetBinding(Button.TextProperty, new Binding("[More].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            actions.Children.Add(resetButton);

            var editButton = new SolmeVelButton
            {
                Image = "ic_edit.png",
                HeightRequest = 40,
                TextColor = Color.FromHex("#97D2F3"),
                Text = "Edit",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                Padding = new Thickness(0, 2),
                FontSize = 17,
                Margin = new Thickness(0, 0, -3, 0)
            };
            // The clicked handler gets the row item through CommandParameter, which is bound to
            // "." below.
            editButton.Clicked += OnContextMenuClicked;
            editButton.SetBinding(Button.CommandParameterProperty, ".");
            // For the next exercise the button shows "Edit" at 80 wide. For any other item it
            // shrinks to an icon-only 25 wide. The widths are doubles because WidthRequest is a
            // double property.
            editButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsNextExercise", "True",
                new Setter { Property = Button.TextProperty, Value = "Edit" },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d }));
            editButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsNextExercise", "False",
                new Setter { Property = Button.TextProperty, Value = "" },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d }));
            actions.Children.Add(editButton);

            header.Children.Add(actions);
            frameContent.Children.Add(header);

            var stackSets = new StackLayout { Spacing = 0, StyleId = "StackSets" };
            // Registering the name in the cell's own scope lets the sets area be found by name
            // within this row.
            nameScope.RegisterName("StackSets", stackSets);
            stackSets.SetBinding(VisualElement.IsVisibleProperty, "IsFinishWorkoutExe");

            // The image and the save button share cell (0, 0), so the orange image sits behind the
            // transparent button.
            var finishGrid = new Grid { Margin = new Thickness(0, 9, 0, 0) };

            var finishImage = new Image
            {
                Margin = new Thickness(-2, 0),
                Source = ImageSource.FromFile("finishSet_orange.png"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            Grid.SetRow(finishImage, 0);
            Grid.SetColumn(finishImage, 0);
            // The orange strip is drawn only when IsFinished is true, which matches the white text
            // trigger below.
            finishImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
            finishGrid.Children.Add(finishImage);

            var saveWorkoutButton = new SolmeVelButton
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Finish and save workout",
                BackgroundColor = Color.Transparent,
                HeightRequest = 50
            };
            Grid.SetRow(saveWorkoutButton, 0);
            Grid.SetColumn(saveWorkoutButton, 0);
            saveWorkoutButton.Clicked += SaveWorkoutButton_Clicked;
            // Without the orange backdrop the text turns dark (#195377) so it stays readable on
            // the white finish card.
            saveWorkoutButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFinished", "false",
                new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#195377") }));
            saveWorkoutButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFinished", "true",
                new Setter { Property = Button.TextColorProperty, Value = Color.White }));
            finishGrid.Children.Add(saveWorkoutButton);

            stackSets.Children.Add(finishGrid);
            frameContent.Children.Add(stackSets);

            frame.Content = frameContent;
            grid.Children.Add(frame);

            // The grid is built fully before it becomes the cell's view, and the cell is returned
            // for the list to use as a row.
            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Builds one hidden context-menu button with shared colours and the style named by
        /// styleKey. It wires the handler and binds CommandParameter to the row item so the handler
        /// receives the exercise.
        /// </summary>
        private SolmeVelButton CreateContextButton(EventHandler clicked, string styleKey)
        {
            var button = new SolmeVelButton
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)LookupResource(styleKey),
                TextColor = Color.FromHex("#0C2432"),
                BackgroundColor = Color.FromHex("#ECFF92")
            };
            button.Clicked += clicked;
            button.SetBinding(Button.CommandParameterProperty, ".");
            return button;
        }

        /// <summary>
        /// Builds a DataTrigger whose binding path resolves against the element's binding context,
        /// which is the row item. When the bound value equals the given string, the trigger applies
        /// the given setters in order, and it undoes them when the value no longer matches.
        /// </summary>
        private static DataTrigger CreateDataTrigger(Type targetType, string path, string value, params Setter[] setters)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(path),
                Value = value
            };
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }

        /// <summary>
        /// Looks the key up in the page's resources and then in the application's, so a page entry
        /// hides an application entry with the same key. It returns null when neither has it, or
        /// when neither resource set exists.
        /// </summary>
        private object LookupResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
