/*
 * Builds in code the list cell that DemoPage3 uses for header rows. LoadDataTemplate returns a new
 * ViewCell whose grid stacks three layers in one row: a gradient panel, a body-part image and a
 * bordered frame. Its views bind to properties of the row's binding context, such as BodyPartId,
 * IsFinishWorkoutExe, IsNextExercise, CountNo and Label. Styles and converters come from
 * FindStaticResource, which checks the page's resources first. The cell's binding-context change,
 * header tap and each context button are routed to handlers on the page object held in root.
 */
using Xamarin.Forms;
using SolmeVel.Layout;
using SolmeVel.Helpers;
using static SolmeVel.Helpers.ResourceLoader;
using System.ComponentModel;
using SolmeVelWebApiSharedModel;
using SolmeVel.Screens.Workouts;

namespace SolmeVel.Screens.Demo
{
	public partial class DemoPage3 : SolmeVelPage, INotifyPropertyChanged
	{
		sealed partial class HeaderDataTemplateSelectorPlanPage
		{
			//Looks a resource up in the page first, then in the application
			object FindStaticResource(string key)
			{
				object value;
				// The null check is needed because a page may have no resource dictionary of its
				// own; in that case, and when the key is missing, the lookup falls through to the
				// application dictionary.
				if (root.Resources != null && root.Resources.TryGetValue(key, out value))
					return value;
				// The application dictionary's indexer is used directly, so a key missing from
				// both dictionaries is not turned into null here.
				return Application.Current.Resources[key];
			}

			/// <summary>
			/// Each call builds a fresh, independent set of views and returns it as a ViewCell.
			/// Every binding inside is relative to whatever row object becomes the cell's binding
			/// context, so one method serves every row.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var viewCell = new ViewCell
				{
					Height = 115,
				};
				// The handler is attached per cell, so it runs each time the list assigns or
				// reuses this cell for a different row object.
				viewCell.BindingContextChanged += root.OnBindingContextChanged;

				// All three layers are put in row 0 of this grid and share the margin 4,10,4,0, so
				// they overlap exactly. Children added later draw on top, so the final order is
				// gradient, then image, then the frame holding the content.
				var cellGrid = new Grid
				{
					IsClippedToBounds = true,
				};

				//Gradient
				var hearderGradientStop1 = new Xamarin.Forms.PancakeView.GradientStop
				{
					Color = (Color)Color.FromRgba(12, 36, 50, 255),
					Offset = 0,
				};
				var hearderGradientStop2 = new Xamarin.Forms.PancakeView.GradientStop
				{
					Color = (Color)Color.FromRgba(25, 82, 118, 255),
					Offset = 1,
				};
				// The two stops at offsets 0 and 1 span the whole panel, blending from the darker
				// blue to the lighter one.
				var headerGradientStopCollection = new Xamarin.Forms.PancakeView.GradientStopCollection();
				headerGradientStopCollection.Add(hearderGradientStop1);
				headerGradientStopCollection.Add(hearderGradientStop2);

				// CornerRadius "6,6,0,0" rounds only the top-left and top-right corners, leaving
				// the bottom edge square.
				var headerContentView = new Xamarin.Forms.PancakeView.PancakeView
				{
					Margin = new Thickness(4, 10, 4, 0),
					HasShadow = false,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundGradientAngle = 90,
					CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("6,6,0,0"),
					BorderThickness = 1,
					BorderColor = (Color)Color.FromRgba(151, 210, 243, 255),
					BackgroundGradientStops = headerGradientStopCollection,
				};
				Grid.SetRow(headerContentView, 0);
				cellGrid.Children.Add(headerContentView);

				//The image for Header cell
				var imageView = new FFImageLoading.Forms.CachedImage
				{
					Aspect = Aspect.Fill,
					Margin = new Thickness(4,10,4,0)
				};
				Grid.SetRow(imageView, 0);
				// The IdToTransBodyConverter maps BodyPartId to an image source that fills the
				// header behind the frame. Aspect.Fill stretches it to the cell's size without
				// keeping its ratio.
				imageView.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindStaticResource("IdToTransBodyConverter")));
				cellGrid.Children.Add(imageView);

				// The frame has a transparent background by default, so the gradient and image
				// layers show through. The two triggers below switch its look depending on whether
				// the row is the finish-workout entry.
				var finishSetFrame = new Frame
				{
					Margin = new Thickness(4, 10, 4, 0),
					HasShadow = false,
					CornerRadius = 4,
					BackgroundColor = Color.Transparent,
					HeightRequest = 115.0,
					Padding = new Thickness(20, 16),
					BorderColor = (Color)Color.FromRgba(151, 210, 243, 255),
					Triggers =
					{
						new DataTrigger(typeof(Frame))
						{
							// For the finish row, the margin grows from 4 to 8 on the left and
							// right. The frame therefore sits 4 units inside the background layers
							// on each side, and its white background hides them.
							Binding = new Binding("IsFinishWorkoutExe"),
							Value = "true",
							Setters =
							{
								new Setter
								{
									Property = Frame.MarginProperty,
									Value = new Thickness(8, 10, 8, 0)
								},
								new Setter
								{
									Property = Frame.BackgroundColorProperty,
									Value = Color.White
								},
								new Setter
								{
									Property = Frame.PaddingProperty,
									Value = new Thickness(15, 5, 15, 10)
								},
							}
						},
						new DataTrigger(typeof(Frame))
						{
							Binding = new Binding("IsFinishWorkoutExe"),
							Value = "false",
							Setters =
							{
								new Setter
								{
									// These setters restore the default margin and give the
									// ordinary row a padding of 8,10,20,10.
									Property = Frame.MarginProperty,
									Value = new Thickness(4, 10, 4, 0)
								},
								new Setter
								{
									Property = Frame.PaddingProperty,
									Value = new Thickness(8, 10, 20, 10)
								},
							}
						},
					},
				};
				Grid.SetRow(finishSetFrame, 0);

				// This horizontal row holds the exercise content and is shown only for ordinary
				// rows. The two triggers below make it the opposite of finishAndSaveStackLayout,
				// which binds IsVisible straight to IsFinishWorkoutExe.
				var startWorkOutStackLayout = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};

				//Trigger to set the visibility
				var visibilityTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("IsFinishWorkoutExe"),
					Value = "false",
				};

				// The string is run through VisibilityConverter, so the setter holds a converted
				// value rather than the text "true".
				visibilityTrigger.Setters.Add(new Setter
				{
					Property = StackLayout.IsVisibleProperty,
					Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("true"),
				});
				startWorkOutStackLayout.Triggers.Add(visibilityTrigger);

				//Trigger to set the visibility
				var finishVisibilityTrigger = new DataTrigger(typeof(StackLayout))
				{
					Binding = new Binding("IsFinishWorkoutExe"),
					Value = "true",
				};
				finishVisibilityTrigger.Setters.Add(new Setter
				{
					Property = StackLayout.IsVisibleProperty,
					Value = new VisualElement.VisibilityConverter().ConvertFromInvariantString("false"),
				});
				// With both triggers in place, a row where IsFinishWorkoutExe is true hides this
				// layout and shows the finish layout instead.
				startWorkOutStackLayout.Triggers.Add(finishVisibilityTrigger);

				//Tap Gesture
				var cellHeaderTapped = new TapGestureRecognizer();
				// The binding path "." passes the whole row object as the parameter. The tap's
				// event args carry it, so CellHeaderTapped can tell which row was tapped.
				cellHeaderTapped.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				cellHeaderTapped.Tapped += root.CellHeaderTapped;
				startWorkOutStackLayout.GestureRecognizers.Add(cellHeaderTapped);

				//finished mark
				var doneImage = new Image
				{
					Source = (FileImageSource)new ImageSourceConverter().ConvertFromInvariantString("done2.png"),
					WidthRequest = 21,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Margin = new Thickness(10, 0, 0, 0),
				};
				// The tick image shows only when the row's IsFinished is true, and it takes the
				// first slot on the left of the row.
				doneImage.SetBinding(Image.IsVisibleProperty, "IsFinished");
				startWorkOutStackLayout.Children.Add(doneImage);

				//Left image of a certain body part
				var imageBodyPart = new FFImageLoading.Forms.CachedImage
				{
					HeightRequest = 90,
					WidthRequest = 65,
					Aspect = Aspect.AspectFit,
				};
				// This uses IdToBodyConverter, which is a different converter from the
				// background's IdToTransBodyConverter, for the same BodyPartId.
				imageBodyPart.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("BodyPartId", converter: (IValueConverter)FindStaticResource("IdToBodyConverter")));

				startWorkOutStackLayout.Children.Add(imageBodyPart);

				var spacingStackLayout = new StackLayout()
				{
					Spacing = 0,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(0, 0, 0, 8),
				};
				// The alpha of 170 out of 255 draws the count at about two-thirds opacity, dimmer
				// than the fully opaque name below it.
				var partCount = new Label
				{
					HorizontalOptions = LayoutOptions.Start,
					VerticalTextAlignment = TextAlignment.Center,
					Style = (Style)FindStaticResource("LabelStyle"),
					TextColor = (Color)Color.FromRgba(255, 255, 255, 170),
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("16"),
				};
				partCount.SetBinding(Label.TextProperty, new Binding("CountNo"));
				spacingStackLayout.Children.Add(partCount);

				var partName = new Label
				{
					HorizontalOptions = LayoutOptions.Start,
					VerticalTextAlignment = TextAlignment.Center,
					Style = (Style)FindStaticResource("LabelStyle"),
					TextColor = (Color)Color.FromRgba(255, 255, 255, 255),
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("19"),
					MaxLines = 2,
				};
				// MaxLines of 2 lets a long exercise name wrap onto a second line.
				partName.SetBinding(Label.TextProperty, new Binding("Label"));
				spacingStackLayout.Children.Add(partName);

				startWorkOutStackLayout.Children.Add(spacingStackLayout);

				//swap image
				var swapButton = new Image
				{
					Source = (FileImageSource)new ImageSourceConverter().ConvertFromInvariantString("swap.png"),
					WidthRequest = 10,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.Start,
				};
				// The swap marker appears only when the row's IsSwapTarget is true.
				swapButton.SetBinding(Image.IsVisibleProperty, "IsSwapTarget");
				swapButton.Margin = new Thickness(3, 6);
				swapButton.VerticalOptions = LayoutOptions.Start;
				// The empty label that follows uses StartAndExpand to take up the spare width,
				// which pushes the button area to the right edge.
				startWorkOutStackLayout.Children.Add(swapButton);
				//end swap image

				startWorkOutStackLayout.Children.Add(new Label()
				{
					HorizontalOptions = LayoutOptions.StartAndExpand,
				});

				//right button area
				var contextSelectionStackLayout = new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End,
				};

				// All six context buttons below start hidden, and this method sets no trigger or
				// binding on their visibility. Each one passes its row object through
				// CommandParameter to its own handler on root.
				var videoButton = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextVideoButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// The text is bound one-way to the Value of the "Video" entry in the
				// ResourceLoader.Instance indexer. It tracks that shared object rather than the
				// row, because the binding has an explicit source.
				videoButton.SetBinding(Button.TextProperty, new Binding("[Video].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
				videoButton.Clicked += root.OnVideo;
				videoButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

				contextSelectionStackLayout.Children.Add(videoButton);

				var swapCell = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextSwapButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// Like the video button, the text follows the "Swap" entry of the ResourceLoader
				// indexer.
				swapCell.SetBinding(Button.TextProperty, new Binding("[Swap].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
				swapCell.Clicked += root.OnSwap;
				swapCell.SetBinding(Button.CommandParameterProperty, new Binding("."));

				contextSelectionStackLayout.Children.Add(swapCell);

				var restoreCell = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextRestoreButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// Like the video button, the text follows the "Restore" entry of the
				// ResourceLoader indexer.
				restoreCell.SetBinding(Button.TextProperty, new Binding("[Restore].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
				restoreCell.Clicked += root.OnRestore;
				restoreCell.SetBinding(Button.CommandParameterProperty, new Binding("."));

				contextSelectionStackLayout.Children.Add(restoreCell);

				var deloadCell = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextDeloadButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// Unlike its neighbours, this button's text is the fixed string "Deload" and is
				// not bound to ResourceLoader.
				deloadCell.Clicked += root.OnDeload;
				deloadCell.Text = "Deload";
				deloadCell.SetBinding(Button.CommandParameterProperty, new Binding("."));
				contextSelectionStackLayout.Children.Add(deloadCell);

				var challengeCell = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextChallengeButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// Like the video button, the text follows the "Challenge" entry of the
				// ResourceLoader indexer.
				challengeCell.SetBinding(Button.TextProperty, new Binding("[Challenge].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
				challengeCell.Clicked += root.OnChallenge;
				challengeCell.SetBinding(Button.CommandParameterProperty, new Binding("."));
				contextSelectionStackLayout.Children.Add(challengeCell);

				var resetCell = new SolmeVelButton
				{
					IsVisible = false,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					Style = (Style)FindStaticResource("ItemContextResetButton"),
					TextColor = (Color)Color.FromRgba(12, 36, 50, 255),
					BackgroundColor = (Color)Color.FromRgba(236, 255, 146, 255),
				};
				// This button calls OnReset, but its text is bound to the "More" entry of the
				// ResourceLoader indexer.
				resetCell.SetBinding(Button.TextProperty, new Binding("[More].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
				resetCell.Clicked += root.OnReset;
				resetCell.SetBinding(Button.CommandParameterProperty, new Binding("."));
				contextSelectionStackLayout.Children.Add(resetCell);

				var contextMenu = new SolmeVelButton
				{
					FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("17"),
					HeightRequest = 40,
					TextColor = (Color)Color.FromRgba(151, 210, 243, 255),
					Text = "Edit",
					IsVisible = true,
					BackgroundColor = Color.Transparent,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 80.0,
					Padding = new Thickness(0, 2),
					Margin = new Thickness(0, 0, -3, 0),
					Triggers =
					{
						new DataTrigger(typeof(SolmeVelButton))
						{
							// When IsNextExercise is True, the button shows "Edit" beside its icon
							// at a width of 80. When it is False, the text is cleared and the
							// width shrinks to 25, leaving only the icon.
							Binding = new Binding("IsNextExercise"),
							Value = "True",
							Setters =
							{
								new Setter
								{
									Property = SolmeVelButton.TextProperty,
									Value = "Edit"
								},
								new Setter
								{
									Property = SolmeVelButton.WidthRequestProperty,
									Value = 80d
								},
							}
						},
						new DataTrigger(typeof(SolmeVelButton))
						{
							Binding = new Binding("IsNextExercise"),
							Value = "False",
							Setters =
							{
								new Setter
								{
									Property = SolmeVelButton.TextProperty,
									Value = ""
								},
								new Setter
								{
									Property = SolmeVelButton.WidthRequestProperty,
									Value = 25d
								},
							}
						},
					},
				};
				// The string overload of SetBinding with "." binds the parameter to the whole row
				// object, the same as the Binding(".") used elsewhere.
				contextMenu.Clicked += root.OnContextMenuClicked;
				contextMenu.SetBinding(SolmeVelButton.CommandParameterProperty, ".");
				contextMenu.SetValue(Button.ImageProperty, new FileImageSourceConverter().ConvertFromInvariantString("ic_edit.png"));
				contextSelectionStackLayout.Children.Add(contextMenu);

				startWorkOutStackLayout.Children.Add(contextSelectionStackLayout);

				var finishAndSaveStackLayout = new StackLayout
				{
					StyleId = "StackSets",
				};
				// This layout is shown directly when IsFinishWorkoutExe is true, the opposite of
				// startWorkOutStackLayout's triggers.
				finishAndSaveStackLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsFinishWorkoutExe"));
				finishAndSaveStackLayout.Spacing = 0;

				var imageRowGridLayout = new Grid()
				{
					Margin = new Thickness(0, 9, 0, 0),
				};

				// The orange image and the button share cell 0,0 of this grid. The button is added
				// afterwards with a transparent background, so it draws over the image and the
				// image serves as its background.
				var finishImage = new Image{
					Margin = new Thickness(-2,0),
					Source = (FileImageSource)new ImageSourceConverter().ConvertFromInvariantString("finishSet_orange.png"),
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Aspect = Aspect.AspectFill,
				};
				Grid.SetRow(finishImage, 0);
				Grid.SetColumn(finishImage, 0);
				imageRowGridLayout.Children.Add(finishImage);

				// The button's text is the fixed string "Finish and save workout". No Clicked
				// handler is attached to it in this method.
				var finishVideo = new SolmeVelButton
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = Color.Transparent,
					HeightRequest = 50.0,
					TextColor = Color.White,
					Text = "Finish and save workout",
				};
				Grid.SetRow(finishVideo, 0);
				Grid.SetColumn(finishVideo, 0);
				imageRowGridLayout.Children.Add(finishVideo);
				finishAndSaveStackLayout.Children.Add(imageRowGridLayout);

				var frameContentStackLayout = new StackLayout
				{
					Children =
					{
						startWorkOutStackLayout,
						finishAndSaveStackLayout,
					}
				};
				// The frame holds both alternative layouts stacked vertically, and the visibility
				// rules above leave only one of them showing for a given row.
				finishSetFrame.Content = frameContentStackLayout;
				cellGrid.Children.Add(finishSetFrame);

				// A fresh name scope is created for each cell, so the name "StackSets" resolves to
				// this cell's own finish layout and does not clash between rows.
				Xamarin.Forms.Internals.INameScope nameScope = new Xamarin.Forms.Internals.NameScope();
				Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);
				nameScope.RegisterName("StackSets", finishAndSaveStackLayout);

				// The grid becomes the cell's view only after it is fully built, and the cell
				// itself is returned as the template content.
				viewCell.View = cellGrid;
				return viewCell;
			}
		}
	}
}
