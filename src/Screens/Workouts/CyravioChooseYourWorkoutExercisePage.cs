/*
 * Builds, in code, the list cell used for each workout exercise: a grid that stacks two background
 * images under a frame holding a header row and a "StackSets" area with a finish-and-save button.
 * Data triggers bound to the item's IsFinishWorkoutExe, IsFinished and IsNextExercise properties
 * switch visibility, margins, padding, colors and widths, so one template serves both ordinary
 * exercise rows and the finish row. CreateContextButton and CreateDataTrigger hold the repeated
 * setup, and FindStaticResource resolves styles and converters from the page first and then from
 * the application. Taps, clicks and binding-context changes are routed to the page's handlers,
 * which receive the bound item as CommandParameter.
 */
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Each call returns a new cell with its own controls, so the list can create one per item.
        /// </summary>
        private ViewCell CreateExerciseCell()
        {
            var cell = new ViewCell { Height = 115d };
            // Each cell gets its own name scope so the "StackSets" name registered below resolves
            // per cell and repeated cells do not collide on one name.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            // Raised whenever an item is assigned to the cell, including when a cell is reused for
            // another item.
            cell.BindingContextChanged += OnBindingContextChanged;

            // The two images and the frame are all placed in row 0 of this grid, so they overlap;
            // the images use the frame's margins to sit directly behind it.
            var cellGrid = new Grid { IsClippedToBounds = true };

            var gradientImage = new CachedImage
            {
                Source = "gradient_background.png",
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(gradientImage, 0);
            // The gradient shows on ordinary rows and hides on the finish row; while neither
            // trigger matches, the image keeps the default IsVisible of true.
            gradientImage.Triggers.Add(CreateDataTrigger(typeof(CachedImage), "IsFinishWorkoutExe", "false",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            gradientImage.Triggers.Add(CreateDataTrigger(typeof(CachedImage), "IsFinishWorkoutExe", "true",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            cellGrid.Children.Add(gradientImage);

            var bodyPartBackground = new CachedImage
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(bodyPartBackground, 0);
            // The background follows BodyPartId through the IdToTransBodyConverter resource, which
            // must exist in page or application resources or the lookup throws.
            bodyPartBackground.SetBinding(CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)FindStaticResource("IdToTransBodyConverter")));
            cellGrid.Children.Add(bodyPartBackground);

            var frame = new Frame
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                CornerRadius = 4f,
                BackgroundColor = Color.Transparent,
                HeightRequest = 115d,
                Padding = new Thickness(20, 16)
            };
            Grid.SetRow(frame, 0);
            // On the finish row the frame becomes a white card inset by 8 instead of 4 with
            // tighter padding; the initial Padding of 20,16 lasts only until one of these triggers
            // matches.
            frame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsFinishWorkoutExe", "true",
                new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(8, 10, 8, 0) },
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 10) }));
            frame.Triggers.Add(CreateDataTrigger(typeof(Frame), "IsFinishWorkoutExe", "false",
                new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 10, 4, 0) },
                new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 10, 20, 10) }));

            var contentStack = new StackLayout();

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // The whole header, including every context and edit button, is hidden on the finish
            // row.
            headerStack.Triggers.Add(CreateDataTrigger(typeof(StackLayout), "IsFinishWorkoutExe", "false",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = true }));
            headerStack.Triggers.Add(CreateDataTrigger(typeof(StackLayout), "IsFinishWorkoutExe", "true",
                new Setter { Property = VisualElement.IsVisibleProperty, Value = false }));
            var headerTap = new TapGestureRecognizer();
            // Binding to "." passes the whole bound item, not one of its properties, as the
            // parameter seen by CellHeaderTapped.
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            headerTap.Tapped += CellHeaderTapped;
            headerStack.GestureRecognizers.Add(headerTap);

            var doneImage = new Image
            {
                Source = "done2.png",
                WidthRequest = 21d,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // The check mark appears only for items whose IsFinished is true.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
            headerStack.Children.Add(doneImage);

            var bodyPartImage = new CachedImage
            {
                HeightRequest = 90d,
                WidthRequest = 65d,
                Aspect = Aspect.AspectFit
            };
            bodyPartImage.SetBinding(CachedImage.SourceProperty,
                new Binding("BodyPartId", converter: (IValueConverter)FindStaticResource("IdToBodyConverter")));
            headerStack.Children.Add(bodyPartImage);

            var labelStack = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LabelStyle"),
                TextColor = Color.FromHex("#AAFFFFFF"),
                FontSize = 16d
            };
            countLabel.SetBinding(Label.TextProperty, "CountNo");
            labelStack.Children.Add(countLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindStaticResource("LabelStyle"),
                TextColor = Color.White,
                FontSize = 19d,
                MaxLines = 2
            };
            nameLabel.SetBinding(Label.TextProperty, "Label");
            labelStack.Children.Add(nameLabel);
            headerStack.Children.Add(labelStack);

            var swapImage = new Image
            {
                Source = "swap.png",
                WidthRequest = 10d,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6),
                VerticalOptions = LayoutOptions.Start
            };
            swapImage.SetBinding(VisualElement.IsVisibleProperty, "IsSwapTarget");
            headerStack.Children.Add(swapImage);

            // This empty label expands to take the spare width, which pushes the button stack to
            // the right edge of the header.
            headerStack.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand });

            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            // Every button from CreateContextButton starts hidden, so these context actions stay
            // out of sight until their IsVisible is set to true.
            buttonStack.Children.Add(CreateContextButton("Video", "ItemContextVideoButton", OnVideo));
            buttonStack.Children.Add(CreateContextButton("Swap", "ItemContextSwapButton", OnSwap));
            buttonStack.Children.Add(CreateContextButton("Restore", "ItemContextRestoreButton", OnRestore));
            // A null key skips the localized text binding, so the fixed text set next is the one
            // shown.
            var deloadButton = CreateContextButton(null, "ItemContextDeloadButton", OnDeload);
            deloadButton.Text = "Deload";
            buttonStack.Children.Add(deloadButton);
            buttonStack.Children.Add(CreateContextButton("Challenge", "ItemContextChallengeButton", OnChallenge));
            buttonStack.Children.Add(CreateContextButton("More", "ItemContextResetButton", OnReset));

            // The edit button, unlike the context buttons, is visible by default and carries the
            // item as its parameter for OnContextMenuClicked.
            var editButton = new SolmeVelButton();
            editButton.Clicked += OnContextMenuClicked;
            editButton.SetBinding(Button.CommandParameterProperty, ".");
            editButton.SetValue(Button.ImageProperty, new FileImageSource { File = "ic_edit.png" });
            editButton.HeightRequest = 40d;
            editButton.TextColor = Color.FromHex("#97D2F3");
            editButton.Text = "Edit";
            editButton.BackgroundColor = Color.Transparent;
            editButton.HorizontalOptions = LayoutOptions.End;
            editButton.VerticalOptions = LayoutOptions.Center;
            editButton.WidthRequest = 80d;
            editButton.Padding = new Thickness(0, 2);
            editButton.FontSize = 17d;
            // The small negative right margin lets the button extend slightly past the stack's
            // edge.
            editButton.Margin = new Thickness(0, 0, -3, 0);
            // For the next exercise the button shows the word "Edit" at width 80; otherwise it
            // shrinks to width 25 with no text, leaving only the icon.
            editButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsNextExercise", "True",
                new Setter { Property = Button.TextProperty, Value = "Edit" },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d }));
            editButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsNextExercise", "False",
                new Setter { Property = Button.TextProperty, Value = "" },
                new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d }));
            buttonStack.Children.Add(editButton);

            headerStack.Children.Add(buttonStack);
            contentStack.Children.Add(headerStack);

            // Registering the name in the cell's scope lets code that has the cell look up this
            // stack by "StackSets".
            var stackSets = new StackLayout { Spacing = 0d, StyleId = "StackSets" };
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("StackSets", stackSets);
            // Bound directly to IsFinishWorkoutExe, so the finish controls appear only on the
            // finish row, the inverse of the header above.
            stackSets.SetBinding(VisualElement.IsVisibleProperty, "IsFinishWorkoutExe");

            // The image and the button share row 0, column 0, so the button is drawn over the
            // orange image.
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
            // The orange image shows once the item is finished; the triggers below turn the button
            // text white on it and dark blue without it so the text stays readable.
            finishImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
            finishGrid.Children.Add(finishImage);

            var saveWorkoutButton = new SolmeVelButton
            {
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Finish and save workout",
                BackgroundColor = Color.Transparent,
                HeightRequest = 50d
            };
            Grid.SetRow(saveWorkoutButton, 0);
            Grid.SetColumn(saveWorkoutButton, 0);
            // The sender and event arguments are ignored; every click goes straight to
            // ConfirmFinishAndSave.
            saveWorkoutButton.Clicked += (sender, e) => ConfirmFinishAndSave();
            saveWorkoutButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFinished", "false",
                new Setter { Property = Button.TextColorProperty, Value = Color.FromHex("#195377") }));
            saveWorkoutButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFinished", "true",
                new Setter { Property = Button.TextColorProperty, Value = Color.White }));
            finishGrid.Children.Add(saveWorkoutButton);

            stackSets.Children.Add(finishGrid);
            contentStack.Children.Add(stackSets);

            frame.Content = contentStack;
            cellGrid.Children.Add(frame);
            cell.View = cellGrid;
            return cell;
        }

        /// <summary>
        /// When textKey is given, the text binds to the indexer of ResourceLoader.Instance; for
        /// "Video" the path becomes "[Video].Value".
        /// </summary>
        private SolmeVelButton CreateContextButton(string textKey, string styleKey, EventHandler clicked)
        {
            var button = new SolmeVelButton();
            button.Clicked += clicked;
            if (textKey != null)
                button.SetBinding(Button.TextProperty,
                    new Binding("[" + textKey + "].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            // Binding to "." hands the bound item to the click handler as CommandParameter.
            button.SetBinding(Button.CommandParameterProperty, ".");
            button.IsVisible = false;
            button.HorizontalOptions = LayoutOptions.End;
            button.VerticalOptions = LayoutOptions.Center;
            // The style is applied after the binding, but the text and background colors set next
            // are local values and override any colors the style sets.
            button.Style = (Style)FindStaticResource(styleKey);
            button.TextColor = Color.FromHex("#0C2432");
            button.BackgroundColor = Color.FromHex("#ECFF92");
            return button;
        }

        /// <summary>
        /// The binding path is resolved against the target element's BindingContext, which is the
        /// item bound to the cell; params lets one trigger apply several setters at once.
        /// </summary>
        private static DataTrigger CreateDataTrigger(Type targetType, string path, object value, params Setter[] setters)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(path),
                Value = value
            };
            // Setters are applied in the given order when the trigger's condition becomes true and
            // undone when it becomes false.
            foreach (var setter in setters)
                trigger.Setters.Add(setter);
            return trigger;
        }

        /// <summary>
        /// Looks in the page's own resources first so a page-level entry overrides an
        /// application-level one with the same key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            // The ResourceDictionary indexer throws KeyNotFoundException when the key is missing
            // here as well, so every key used above must be defined in one of the two
            // dictionaries.
            return Application.Current.Resources[key];
        }
    }
}
