/*
 * Builds the list row for an exercise entirely in code: a fixed-height ViewCell whose grid stacks
 * a gradient card, a body-part background picture and a transparent frame that holds either the
 * exercise header row or a finish-and-save block. The bound item's properties decide what shows.
 * IsFinishWorkoutExe switches between the header row and the finish block, IsFinished and
 * IsSwapTarget toggle small icons, and IsNextExercise reshapes the edit button. Taps and clicks
 * reach the page's handlers with the bound item as CommandParameter. Styles and converters come
 * from FindCellResource, which checks page resources before application resources.
 */
using System;
using System.ComponentModel;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using FFImageLoading.Forms;
using Xamarin.Forms;
using PancakeView = Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        #region Content

        /// <summary>
        /// Returns a new cell on every call. Every child reads from the cell's BindingContext, so
        /// one template can serve any item; the row height is fixed at 115.
        /// </summary>
        ViewCell LoadExerciseCellTemplate()
        {
            var viewCell = new ViewCell()
            {
                Height = 115
            };
            // Subscribing here lets the page react each time this cell is given a new item,
            // including when a recycled cell is rebound.
            viewCell.BindingContextChanged += OnBindingContextChanged;

            // Clipping keeps the AspectFill body picture from drawing outside the row.
            var grid = new Grid()
            {
                IsClippedToBounds = true
            };

            // All three layers go into grid cell (0,0), so they overlap, and later children draw
            // on top: gradient card, then body picture, then the frame. They share the margin
            // 4,10,4,0 so their edges line up.
            grid.Children.Add(new PancakeView.PancakeView
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundGradientAngle = 90,
                CornerRadius = new CornerRadius(6, 6, 0, 0),
                BorderThickness = 1.0f,
                BorderColor = Color.FromHex("#FF97D2F3"),
                BackgroundGradientStops = new PancakeView.GradientStopCollection
                {
                    new PancakeView.GradientStop { Color = Color.FromHex("#FF0C2432"), Offset = 0.0f },
                    new PancakeView.GradientStop { Color = Color.FromHex("#FF195276"), Offset = 1.0f }
                }
            }, 0, 0);

            var bodyImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                Margin = new Thickness(4, 10, 4, 0)
            };
            // The cast fails if the resource found is not an IValueConverter. The same BodyPartId
            // also feeds the thumbnail through a different converter.
            bodyImage.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindCellResource("IdToTransBodyConverter")));
            grid.Children.Add(bodyImage, 0, 0);

            // The frame is transparent so the layers beneath show through. Its starting Padding of
            // 20,16 is replaced by whichever trigger below matches the item's flag.
            var _frm = new Frame()
            {
                Margin = new Thickness(4, 10, 4, 0),
                HasShadow = false,
                CornerRadius = 4,
                BackgroundColor = Color.Transparent,
                HeightRequest = 115,
                Padding = new Thickness(20.0, 16.0),
                Triggers =
                {
                    new DataTrigger(typeof(Frame))
                    {
                        // When the flag matches "true", the frame becomes a white card with an
                        // 8-point side margin and padding 15,5,15,10. The "false" trigger puts the
                        // margin back to 4 and sets padding 8,10,20,10.
                        Binding = new Binding("IsFinishWorkoutExe"),
                        Value = "true",
                        Setters =
                        {
                            new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(8, 10, 8, 0) },
                            new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
                            new Setter { Property = Frame.PaddingProperty, Value = new Thickness(15, 5, 15, 10) },
                        }
                    },
                    new DataTrigger(typeof(Frame))
                    {
                        Binding = new Binding("IsFinishWorkoutExe"),
                        Value = "false",
                        Setters =
                        {
                            new Setter { Property = Xamarin.Forms.View.MarginProperty, Value = new Thickness(4, 10, 4, 0) },
                            new Setter { Property = Frame.PaddingProperty, Value = new Thickness(8, 10, 20, 10) },
                        }
                    }
                }
            };

            var frameContent = new StackLayout();

            // The header row is shown only when IsFinishWorkoutExe matches "false". The finish
            // block further down binds IsVisible straight to the same flag, so for a true or false
            // value only one of the two is visible.
            var _frm3 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Triggers =
                {
                    new DataTrigger(typeof(StackLayout))
                    {
                        Binding = new Binding("IsFinishWorkoutExe"),
                        Value = "false",
                        Setters =
                        {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = true },
                        }
                    },
                    new DataTrigger(typeof(StackLayout))
                    {
                        Binding = new Binding("IsFinishWorkoutExe"),
                        Value = "true",
                        Setters =
                        {
                            new Setter { Property = VisualElement.IsVisibleProperty, Value = false },
                        }
                    }
                }
            };

            var headerTap = new TapGestureRecognizer();
            // Binding to "." sends the whole item, not one of its properties, as the tap's
            // parameter.
            headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            headerTap.Tapped += CellHeaderTapped;
            _frm3.GestureRecognizers.Add(headerTap);

            var doneImage = new Image() { Source = "done2.png", WidthRequest = 21, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.FillAndExpand };
            // The check mark appears only for items whose IsFinished is true.
            doneImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinished"));
            _frm3.Children.Add(doneImage);

            var bodyPartImage = new CachedImage() { HeightRequest = 90, WidthRequest = 65, Aspect = Aspect.AspectFit };
            bodyPartImage.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindCellResource("IdToBodyConverter")));
            _frm3.Children.Add(bodyPartImage);

            var layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };

            var lblCountNo = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindCellResource("LabelStyle"),
                TextColor = Color.FromHex("#AAFFFFFF"),
                FontSize = 16.0,
            };
            // The CountNo text sits above the exercise name in a dimmer, smaller font.
            lblCountNo.SetBinding(Label.TextProperty, new Binding("CountNo"));

            layout.Children.Add(lblCountNo);

            var _exe = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = (Style)FindCellResource("LabelStyle"),
                TextColor = Color.White,
                FontSize = 19.0
            };
            _exe.SetBinding(Label.TextProperty, new Binding("Label"));

            // Two lines at most, so a long name cannot push the content past the 115-point row.
            _exe.MaxLines = 2;

            layout.Children.Add(_exe);

            _frm3.Children.Add(layout);

            var image = new Image() { Source = "swap.png", WidthRequest = 10, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };

            // The small swap icon follows IsSwapTarget.
            image.SetBinding(
                VisualElement.IsVisibleProperty,
                new Binding(path: "IsSwapTarget")
            );

            image.Margin = new Thickness(3, 6, 3, 6);

            _frm3.Children.Add(image);

            // This empty label expands to take the spare width, which pushes the context buttons
            // to the right edge.
            _frm3.Children.Add(new Label() { HorizontalOptions = LayoutOptions.StartAndExpand });

            var contextButtons = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            // Each context button starts hidden and stays hidden until something sets its
            // IsVisible.
            var videoButton = CreateItemContextButton("ItemContextVideoButton", OnVideo);
            // The caption comes from the ResourceLoader indexer, so it follows the localized
            // string for that key. The deload caption below is fixed text instead.
            videoButton.SetBinding(Button.TextProperty, new Binding("[Video].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            contextButtons.Children.Add(videoButton);

            var swapButton = CreateItemContextButton("ItemContextSwapButton", OnSwap);
            swapButton.SetBinding(Button.TextProperty, new Binding("[Swap].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            contextButtons.Children.Add(swapButton);

            var restoreButton = CreateItemContextButton("ItemContextRestoreButton", OnRestore);
            restoreButton.SetBinding(Button.TextProperty, new Binding("[Restore].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            contextButtons.Children.Add(restoreButton);

            var deloadButton = CreateItemContextButton("ItemContextDeloadButton", OnDeload);
            deloadButton.Text = "Deload";
            contextButtons.Children.Add(deloadButton);

            var challengeButton = CreateItemContextButton("ItemContextChallengeButton", OnChallenge);
            challengeButton.SetBinding(Button.TextProperty, new Binding("[Challenge].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            contextButtons.Children.Add(challengeButton);

            var resetButton = CreateItemContextButton("ItemContextResetButton", OnReset);
            // The reset button's caption is read from the "More" key.
            resetButton.SetBinding(Button.TextProperty, new Binding("[More].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            contextButtons.Children.Add(resetButton);

            // The edit button is always visible. With IsNextExercise "True" it shows "Edit" at
            // width 80. With "False" its text is cleared and its width drops to 25, leaving only
            // the icon.
            var editButton = new SolmeVelButton()
            {
                Image = "ic_edit.png",
                HeightRequest = 40,
                TextColor = Color.FromHex("#FF97D2F3"),
                Text = "Edit",
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 80,
                Padding = new Thickness(0, 2),
                FontSize = 17,
                Margin = new Thickness(0, 0, -3, 0),
                Triggers =
                {
                    new DataTrigger(typeof(SolmeVelButton))
                    {
                        Binding = new Binding("IsNextExercise"),
                        Value = "True",
                        Setters =
                        {
                            new Setter { Property = Button.TextProperty, Value = "Edit" },
                            new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d },
                        }
                    },
                    new DataTrigger(typeof(SolmeVelButton))
                    {
                        Binding = new Binding("IsNextExercise"),
                        Value = "False",
                        Setters =
                        {
                            new Setter { Property = Button.TextProperty, Value = "" },
                            new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d },
                        }
                    }
                }
            };
            // OnContextMenuClicked gets the row's item through the CommandParameter bound just
            // below.
            editButton.Clicked += OnContextMenuClicked;
            editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            contextButtons.Children.Add(editButton);

            _frm3.Children.Add(contextButtons);
            frameContent.Children.Add(_frm3);

            var stackSets = new StackLayout()
            {
                StyleId = "StackSets",
                Spacing = 0
            };
            // The finish block shows only when IsFinishWorkoutExe is true, the reverse of the
            // header row.
            stackSets.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinishWorkoutExe"));

            var finishGrid = new Grid();
            // The orange picture and the transparent button share one grid cell, so the button
            // lies on top of the picture as its tap area.
            finishGrid.Children.Add(new Image() { Source = "finishSet_orange.png", Margin = new Thickness(-2, 0), HorizontalOptions = LayoutOptions.FillAndExpand, Aspect = Aspect.AspectFill }, 0, 0);

            var finishButton = new SolmeVelButton() { TextColor = Color.White, HorizontalOptions = LayoutOptions.FillAndExpand, Text = "Finish and save workout", BackgroundColor = Color.Transparent, HeightRequest = 50 };
            // The button carries no CommandParameter, so SaveWorkoutButton_Clicked gets no item
            // from this row.
            finishButton.Clicked += SaveWorkoutButton_Clicked;
            finishGrid.Children.Add(finishButton, 0, 0);

            stackSets.Children.Add(finishGrid);
            frameContent.Children.Add(stackSets);

            _frm.Content = frameContent;
            // The frame is added last, so it lies above the gradient and the body picture.
            grid.Children.Add(_frm, 0, 0);

            viewCell.View = grid;
            return viewCell;
        }

        /// <summary>
        /// Builds one hidden context button. The style is looked up by styleKey, the handler is
        /// attached, and the row's item is bound as CommandParameter. TextColor and BackgroundColor
        /// are set directly, so they override any values the style sets for those properties.
        /// </summary>
        SolmeVelButton CreateItemContextButton(string styleKey, EventHandler clicked)
        {
            var button = new SolmeVelButton()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindCellResource(styleKey),
                TextColor = Color.FromHex("#FF0C2432"),
                BackgroundColor = Color.FromHex("#FFECFF92")
            };
            button.Clicked += clicked;
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return button;
        }

        /// <summary>
        /// Resolves a key from the page's own resources first and falls back to the application's.
        /// A key missing from both makes the application dictionary's indexer throw rather than
        /// return null.
        /// </summary>
        object FindCellResource(string key)
        {
            object value;
            // Resources can be null when the page never created a dictionary, so it is checked
            // before the lookup.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }

        #endregion
    }
}
