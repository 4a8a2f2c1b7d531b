/*
 * Builds, in code, the list cell that the demo workout popup uses to show one exercise. Three
 * layers share one grid row: a gradient background, a body-part image and a bordered frame. Inside
 * the frame, a header with status icons, titles and action buttons sits above a finish-and-save
 * block. Data triggers on IsFinishWorkoutExe switch the frame between its exercise layout and its
 * finish layout. Button handlers come from the page, and styles and converters are fetched through
 * FindCellResource, which checks page resources before application resources.
 */
using System;
using Acr.UserDialogs;
using SolmeVel.Resx;
using SolmeVel.Service;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using SolmeVel.Services;
using Xamarin.Essentials;
using Microsoft.AppCenter.Crashes;
using SolmeVel.Helpers;
using SolmeVel.Constants;
using Xamarin.Forms.Xaml;
using XFShapeView;
using SolmeVel.Layout;
using FFImageLoading.Forms;

namespace SolmeVel.Views
{
    using System.Net.Http;
    using Rg.Plugins.Popup.Pages;

    public partial class DemoWorkoutPage : PopupPage
    {
        /// <summary>
        /// Returns a new cell on each call, with every child bound to the item in the cell's
        /// binding context rather than to the page.
        /// </summary>
        private ViewCell CreateExerciseCell()
        {
            // The row height of 115 matches the frame's HeightRequest below. Binding context
            // changes are passed to OnBindingContextChanged on the page.
            var cell = new ViewCell { Height = 115 };
            cell.BindingContextChanged += OnBindingContextChanged;

            // Clipping keeps the stacked layers, and anything the triggers enlarge, inside the
            // cell's bounds.
            var cellGrid = new Grid { IsClippedToBounds = true };

            var gradientStops = new Xamarin.Forms.PancakeView.GradientStopCollection();
            gradientStops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = Color.FromHex("#0C2432"), Offset = 0f });
            gradientStops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = Color.FromHex("#195276"), Offset = 1f });

            var background = new Xamarin.Forms.PancakeView.PancakeView
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundGradientAngle = 90,
                CornerRadius = new CornerRadius(6, 6, 0, 0),
                BorderThickness = 1f,
                BorderColor = Color.FromHex("#97D2F3"),
                BackgroundGradientStops = gradientStops
            };
            // All three layers go into row 0 so they overlap. Children added later draw on top, so
            // the order is: background, then body-part image, then the frame at the end.
            Grid.SetRow(background, 0);
            cellGrid.Children.Add(background);

            var bodyPartBackground = new CachedImage
            {
                Aspect = Aspect.Fill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            Grid.SetRow(bodyPartBackground, 0);
            // If the converter key is in neither resource dictionary, FindCellResource returns
            // null, the cast yields a null converter, and BodyPartId is bound without conversion.
            bodyPartBackground.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindCellResource("IdToTransBodyConverter")));
            cellGrid.Children.Add(bodyPartBackground);

            var frame = new Frame
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                CornerRadius = 4f,
                BackgroundColor = Color.Transparent,
                HeightRequest = 115,
                Padding = new Thickness(20, 16),
                BorderColor = Color.FromHex("#97D2F3")
            };
            Grid.SetRow(frame, 0);

            // When IsFinishWorkoutExe matches, the frame is inset by 8 instead of 4, turns white
            // and gets smaller padding. When the trigger stops matching, these setters are undone.
            var frameFinishedTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "true"
            };
            frameFinishedTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(8, 10, 8, 0) });
            frameFinishedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
            frameFinishedTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 10) });
            frame.Triggers.Add(frameFinishedTrigger);

            // The open-state trigger sets padding 8,10,20,10, which differs from the initial 20,16
            // padding. The frame only uses the initial values while neither trigger matches.
            var frameOpenTrigger = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "false"
            };
            frameOpenTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 10, 4, 0) });
            frameOpenTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 10, 20, 10) });
            frame.Triggers.Add(frameOpenTrigger);

            var frameContent = new StackLayout();

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The header shows for an exercise still in progress and hides on the finish row.
            // stackSets below is bound directly to the same flag, so the two blocks alternate.
            var headerVisibleTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "false"
            };
            headerVisibleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            header.Triggers.Add(headerVisibleTrigger);

            var headerHiddenTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("IsFinishWorkoutExe"),
                Value = "true"
            };
            headerHiddenTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            header.Triggers.Add(headerHiddenTrigger);

            var headerTap = new TapGestureRecognizer();
            // The "." binding passes the whole item as CommandParameter, so CellHeaderTapped can
            // read it without using the binding context.
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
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
            // The check-mark icon follows IsFinished, which is a separate flag from
            // IsFinishWorkoutExe.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinished"));
            header.Children.Add(doneImage);

            var bodyPartImage = new CachedImage
            {
                HeightRequest = 90,
                WidthRequest = 65,
                Aspect = Aspect.AspectFit
            };
            // Uses the same BodyPartId as the background layer but a different converter key, so
            // the two images can differ.
            bodyPartImage.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindCellResource("IdToBodyConverter")));
            header.Children.Add(bodyPartImage);

            var titleStack = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindCellResource("LabelStyle"),
                TextColor = Color.FromHex("#AAFFFFFF"),
                FontSize = 16
            };
            countLabel.SetBinding(Label.TextProperty, new Binding("CountNo"));
            titleStack.Children.Add(countLabel);

            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindCellResource("LabelStyle"),
                TextColor = Color.White,
                FontSize = 19,
                MaxLines = 2
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));
            titleStack.Children.Add(nameLabel);
            header.Children.Add(titleStack);

            var swapImage = new Image
            {
                Source = "swap.png",
                WidthRequest = 10,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(3, 6),
                VerticalOptions = LayoutOptions.Start
            };
            // The swap marker shows only while the item's IsSwapTarget is true.
            swapImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSwapTarget"));
            header.Children.Add(swapImage);

            // This empty label expands to take up free width and pushes the action buttons to the
            // right edge of the header.
            header.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand });

            var actions = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // Each context button's text is bound through the ResourceLoader.Instance indexer
            // path, for example "[Video].Value", so the label follows the loaded resource string
            // instead of being fixed.
            actions.Children.Add(CreateContextButton("[Video].Value", "ItemContextVideoButton", OnVideo));
            actions.Children.Add(CreateContextButton("[Swap].Value", "ItemContextSwapButton", OnSwap));
            actions.Children.Add(CreateContextButton("[Restore].Value", "ItemContextRestoreButton", OnRestore));

            // Deload has fixed text and no resource binding, so it skips CreateContextButton and
            // only gets the shared layout, which also hides it.
            var deloadButton = new SolmeVelButton { Text = "Deload" };
            deloadButton.Clicked += OnDeload;
            ApplyContextButtonLayout(deloadButton, "ItemContextDeloadButton");
            actions.Children.Add(deloadButton);

            actions.Children.Add(CreateContextButton("[Challenge].Value", "ItemContextChallengeButton", OnChallenge));
            // The button labelled by the "More" resource string uses the reset style key and the
            // OnReset handler.
            actions.Children.Add(CreateContextButton("[More].Value", "ItemContextResetButton", OnReset));

            // Unlike the context buttons, the edit button is never set hidden here.
            // OnContextMenuClicked receives the item through CommandParameter.
            var editButton = new SolmeVelButton();
            editButton.Clicked += OnContextMenuClicked;
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            editButton.Image = "ic_edit.png";
            editButton.HeightRequest = 40;
            editButton.TextColor = Color.FromHex("#97D2F3");
            editButton.Text = "Edit";
            editButton.BackgroundColor = Color.Transparent;
            editButton.HorizontalOptions = LayoutOptions.End;
            editButton.VerticalOptions = LayoutOptions.Center;
            editButton.WidthRequest = 80;
            editButton.Padding = new Thickness(0, 2);
            editButton.FontSize = 17;
            // The margin of -3 pulls the button 3 units past the right edge of its slot.
            editButton.Margin = new Thickness(0, 0, -3, 0);

            // For the next exercise, the button shows "Edit" at width 80. For other items, the
            // text is cleared and the width drops to 25, leaving only the icon. Widths are written
            // as doubles to match WidthRequest's type.
            var editNextTrigger = new DataTrigger(typeof(SolmeVelButton))
            {
                Binding = new Binding("IsNextExercise"),
                Value = "True"
            };
            editNextTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "Edit" });
            editNextTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
            editButton.Triggers.Add(editNextTrigger);

            var editOtherTrigger = new DataTrigger(typeof(SolmeVelButton))
            {
                Binding = new Binding("IsNextExercise"),
                Value = "False"
            };
            editOtherTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
            editOtherTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d });
            editButton.Triggers.Add(editOtherTrigger);

            actions.Children.Add(editButton);
            header.Children.Add(actions);
            frameContent.Children.Add(header);

            // "StackSets" is used both as the StyleId and as the name registered in the cell's
            // name scope below.
            var stackSets = new StackLayout
            {
                StyleId = "StackSets",
                Spacing = 0
            };
            // Visible only while IsFinishWorkoutExe is true, which is the opposite of the header's
            // triggers.
            stackSets.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinishWorkoutExe"));

            var finishGrid = new Grid { Margin = new Thickness(0, 9, 0, 0) };

            var finishImage = new Image
            {
                Margin = new Thickness(-2, 0),
                Source = "finishSet_orange.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            // The image and the button share cell 0,0, so the transparent button lies over the
            // orange image and the image acts as its background.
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
            // Clicking calls the page's SaveWorkoutButton_Clicked, so saving runs from whichever
            // row is in the finish state.
            finishButton.Clicked += SaveWorkoutButton_Clicked;
            finishGrid.Children.Add(finishButton);

            stackSets.Children.Add(finishGrid);
            frameContent.Children.Add(stackSets);

            frame.Content = frameContent;
            cellGrid.Children.Add(frame);

            // Giving the cell its own name scope and registering stackSets lets name lookups made
            // against this cell find that layout. Each cell gets its own scope, so the same name
            // in many rows does not collide.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(cell, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("StackSets", stackSets);

            // The grid becomes the cell's view only after all children and triggers are attached.
            cell.View = cellGrid;
            return cell;
        }

        /// <summary>
        /// Builds one action button: it attaches the click handler, binds its text one-way to the
        /// resource path on ResourceLoader.Instance, then applies the shared layout, so every
        /// button it returns starts hidden.
        /// </summary>
        private SolmeVelButton CreateContextButton(string textPath, string styleKey, EventHandler clicked)
        {
            var button = new SolmeVelButton();
            button.Clicked += clicked;
            button.SetBinding(Button.TextProperty, new Binding(textPath, BindingMode.OneWay, source: ResourceLoader.Instance));
            ApplyContextButtonLayout(button, styleKey);
            return button;
        }

        /// <summary>
        /// Shared setup for the context buttons. Each button gets the item as CommandParameter,
        /// starts hidden, is aligned to the right, takes the named style and gets fixed colours.
        /// </summary>
        private void ApplyContextButtonLayout(SolmeVelButton button, string styleKey)
        {
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            // Nothing in this file makes these buttons visible again.
            button.IsVisible = false;
            button.HorizontalOptions = LayoutOptions.End;
            button.VerticalOptions = LayoutOptions.Center;
            button.Style = (Style)FindCellResource(styleKey);
            // These colours are set locally, so they take precedence over any TextColor or
            // BackgroundColor in the applied style.
            button.TextColor = Color.FromHex("#0C2432");
            button.BackgroundColor = Color.FromHex("#ECFF92");
        }

        /// <summary>
        /// Looks up a key in the page's own resources first, then in the application's. It returns
        /// null when neither dictionary has the key or neither exists. Callers cast the result, so
        /// a missing style key gives a null Style and a missing converter key gives no converter,
        /// rather than an exception.
        /// </summary>
        private object FindCellResource(string key)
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
