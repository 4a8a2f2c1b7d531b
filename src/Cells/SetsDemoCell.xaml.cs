/*
 * Builds in code a list cell for one ExerciseSet: a header, an editor for the next set with reps
 * and weight steppers and save, delete and finish actions, and a summary row for a done set. The
 * bound IsNext flag picks which of the editor or the summary is shown, and the BoolInverter flips
 * it for the summary. Data and multi triggers on IsLastSet, IsFinished, IsExerciseFinished and
 * IsFirstSide set most button visibility and text. Every handler casts View.BindingContext to
 * ExerciseSet, changes it or passes it to a service, then shows a toast and usually refreshes
 * DoneSetsView.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;

using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Converters;
using SolmeVel.Layout;
using SolmeVel.Services;
using SolmeVel.UIServices.Navigation;

namespace SolmeVel.Cells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetsDemoCell : ViewCell
	{
		#region class fields
		/// <summary>
		/// String forms of the set's reps and weight, taken again each time the cell appears.
		/// </summary>
		private object _originalSetReps;
		private object _originalSetWeight;

		/// <summary>
		/// Created in InitializeComponent and kept as fields so the properties and the click
		/// handlers can reach them after layout.
		/// </summary>
		private StackLayout HeaderDescStack;
		private CachedImage IconOrange;
		private Label lblResult3;
		private SolmeVelButton RepsLess;
		private SolmeVelEntry RepsEntry;
		private Label RepText;
		private SolmeVelButton RepsMore;
		private SolmeVelButton WeightLess;
		private SolmeVelEntry WeightEntry;
		private Label WeightText;
		private SolmeVelButton WeightMore;
		private PancakeView BtnSaveSet;
		private Label BtnFinishSet;
		private Label LblReps;
		private Label LblRepsText;
		private Label LblWeight;
		private Label LblMassUnit;
		private PancakeView FinishExercise;
		#endregion

		#region properties
		/// <summary>
		/// Assigning this also raises TextChanged on the entry, which reruns the reps validity
		/// check.
		/// </summary>
		public string RepsEntryText
		{
			get { return RepsEntry.Text; }

			set { RepsEntry.Text = value; }
		}

		public string WeightEntryText
		{
			get { return WeightEntry.Text; }

			set { WeightEntry.Text = value; }
		}

		/// <summary>
		/// The setter only swaps the field; the stack already placed in row 0 of the main grid
		/// stays on screen.
		/// </summary>
		public StackLayout HeaderDesc
		{
			get { return HeaderDescStack; }

			set { HeaderDescStack = value; }
		}
		#endregion

		#region constructors
		public SetsDemoCell()
		{
			InitializeComponent();
		}
		#endregion

		#region layout
		/// <summary>
		/// Application.Current.Resources must hold "buttonStyle" and "LabelStyle" when the cell is
		/// constructed. The main grid's three rows are header (auto), next-set editor (auto) and
		/// done-set summary (star).
		/// </summary>
		private void InitializeComponent()
		{
			var darkColor = Color.FromHex("#0C2432");
			var accentColor = Color.FromHex("#ECFF92");
			var buttonStyle = (Style)Application.Current.Resources["buttonStyle"];
			var boolInverter = new BoolInverter();

			// Header
			HeaderDescStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Margin = new Thickness(0),
				HorizontalOptions = LayoutOptions.Center
			};
			HeaderDescStack.SetBinding(VisualElement.IsVisibleProperty, "IsHeaderCell");

			IconOrange = new CachedImage
			{
				Aspect = Aspect.AspectFit,
				WidthRequest = 26,
				VerticalOptions = LayoutOptions.Start
			};
			IconOrange.SetBinding(CachedImage.SourceProperty, "HeaderImage");
			HeaderDescStack.Children.Add(IconOrange);

			lblResult3 = new Label
			{
				Margin = new Thickness(10, 0, -10, 0),
				Style = (Style)Application.Current.Resources["LabelStyle"],
				FontAttributes = FontAttributes.Italic,
				HorizontalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = accentColor
			};
			lblResult3.SetBinding(Label.TextProperty, "HeaderTitle");
			HeaderDescStack.Children.Add(lblResult3);

			var mainGrid = new Grid { RowSpacing = 0 };
			AddRows(mainGrid, GridLength.Auto, GridLength.Auto, GridLength.Star);
			AddColumns(mainGrid, GridLength.Star);
			mainGrid.Children.Add(HeaderDescStack, 0, 0);

			// Next set editor
			var nextSetGrid = new Grid
			{
				Margin = new Thickness(0, 0, 0, 15),
				RowSpacing = 0
			};
			nextSetGrid.SetBinding(VisualElement.IsVisibleProperty, "IsNext");
			AddRows(nextSetGrid, GridLength.Auto, GridLength.Star, new GridLength(10), GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto);
			AddColumns(nextSetGrid, new GridLength(50), GridLength.Star, new GridLength(50));

			var setTitleStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				Margin = new Thickness(0, 0, 0, 3)
			};

			var setNoLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.White
			};
			setNoLabel.SetBinding(Label.TextProperty, "SetNo");
			setTitleStack.Children.Add(setNoLabel);

			var setTitleLabel = new Label
			{
				FontAttributes = FontAttributes.Italic,
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = accentColor
			};
			setTitleLabel.SetBinding(Label.TextProperty, "SetTitle");
			setTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsNext");
			setTitleStack.Children.Add(setTitleLabel);

			nextSetGrid.Children.Add(setTitleStack, 0, 3, 0, 1);

			// Reps row
			var repsStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};

			RepsLess = new SolmeVelButton
			{
				Margin = new Thickness(0, 0, 0, 3),
				Image = "ic_minus.png",
				Style = buttonStyle,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(0),
				WidthRequest = 50,
				VerticalOptions = LayoutOptions.Center
			};
			RepsLess.Clicked += RepsLess_Clicked;
			repsStack.Children.Add(RepsLess);

			var repsFrame = new Frame
			{
				BorderColor = accentColor,
				HasShadow = false,
				Padding = new Thickness(0),
				WidthRequest = AppThemeConstants.SetCellEntryHeight,
				HeightRequest = AppThemeConstants.SetCellEntryHeight,
				CornerRadius = AppThemeConstants.SetCellEntryCornerRadius,
				BackgroundColor = darkColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var repsInnerStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				IsClippedToBounds = true,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
			};

			RepsEntry = new SolmeVelEntry
			{
				HorizontalOptions = LayoutOptions.Center,
				Keyboard = Keyboard.Numeric,
				HorizontalTextAlignment = TextAlignment.Center,
				BackgroundColor = Color.Transparent,
				MaxLength = 4,
				WidthRequest = AppThemeConstants.SetCellEntryHeight,
				FontSize = AppThemeConstants.SetCellEntryBigFontSize,
				TextColor = Color.White
			};
			RepsEntry.SetBinding(Entry.TextProperty, "Reps");
			RepsEntry.TextChanged += RepsEntry_TextChanged;
			RepsEntry.Unfocused += RepsEntry_Unfocused;
			repsInnerStack.Children.Add(RepsEntry);

			RepText = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = "Reps",
				WidthRequest = 110,
				FontSize = 14,
				TextColor = Color.White
			};
			RepText.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTimeBased", "True", CreateSetter(Label.TextProperty, "Secs")));
			RepText.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTimeBased", "False", CreateSetter(Label.TextProperty, "Reps")));
			repsInnerStack.Children.Add(RepText);

			repsFrame.Content = repsInnerStack;
			repsStack.Children.Add(repsFrame);

			RepsMore = new SolmeVelButton
			{
				Image = "ic_plus.png",
				Style = buttonStyle,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				Padding = new Thickness(0),
				WidthRequest = 50,
				VerticalOptions = LayoutOptions.Center
			};
			RepsMore.Clicked += RepsMore_Clicked;
			repsStack.Children.Add(RepsMore);

			nextSetGrid.Children.Add(repsStack, 0, 3, 1, 2);

			// Weight row
			var weightStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal
			};

			WeightLess = new SolmeVelButton
			{
				Image = "ic_minus.png",
				Style = buttonStyle,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				WidthRequest = 50,
				VerticalOptions = LayoutOptions.Center
			};
			WeightLess.Clicked += WeightLess_Clicked;
			weightStack.Children.Add(WeightLess);

			var weightFrame = new Frame
			{
				BorderColor = accentColor,
				HasShadow = false,
				IsClippedToBounds = true,
				Padding = new Thickness(0),
				WidthRequest = AppThemeConstants.SetCellEntryHeight,
				HeightRequest = AppThemeConstants.SetCellEntryHeight,
				CornerRadius = AppThemeConstants.SetCellEntryCornerRadius,
				BackgroundColor = darkColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var weightInnerStack = new StackLayout
			{
				IsClippedToBounds = true,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Spacing = 0
			};

			WeightEntry = new SolmeVelEntry
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Keyboard = Keyboard.Numeric,
				MaxLength = 7,
				HorizontalTextAlignment = TextAlignment.Center,
				WidthRequest = 120,
				FontSize = AppThemeConstants.SetCellEntryBigFontSize,
				TextColor = Color.White,
				BackgroundColor = Color.Transparent
			};
			WeightEntry.SetBinding(Entry.TextProperty, "WeightDouble");
			WeightEntry.TextChanged += WeightEntry_TextChanged;
			WeightEntry.Triggers.Add(CreateDataTrigger(typeof(SolmeVelEntry), "IsBodyweight", "true", CreateSetter(VisualElement.IsVisibleProperty, false)));
			weightInnerStack.Children.Add(WeightEntry);

			WeightText = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = UnitsService.GetWeightUnit() == "kg" ? "Kgs" : "Lbs",
				WidthRequest = 130,
				FontSize = 14,
				TextColor = Color.White
			};
			WeightText.Triggers.Add(CreateDataTrigger(typeof(Label), "IsBodyweight", "true",
				CreateSetter(Label.TextProperty, "Bodyweight"),
				CreateSetter(Label.FontSizeProperty, 16d),
				CreateSetter(Xamarin.Forms.View.MarginProperty, new Thickness(0, 7, 0, 7)),
				CreateSetter(Label.VerticalTextAlignmentProperty, TextAlignment.Center),
				CreateSetter(Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.Center)));
			weightInnerStack.Children.Add(WeightText);

			weightFrame.Content = weightInnerStack;
			weightStack.Children.Add(weightFrame);

			WeightMore = new SolmeVelButton
			{
				Image = "ic_plus.png",
				Style = buttonStyle,
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				WidthRequest = 50,
				VerticalOptions = LayoutOptions.Center
			};
			WeightMore.Clicked += WeightMore_Clicked;
			weightStack.Children.Add(WeightMore);

			nextSetGrid.Children.Add(weightStack, 0, 3, 3, 4);

			// Delete set
			var deleteSetButton = new SolmeVelButton
			{
				Margin = new Thickness(0, 3, 0, 0),
				IsVisible = false,
				Text = "Delete set",
				TextColor = AppThemeConstants.ReysBlueColor,
				BackgroundColor = Color.Transparent,
				HeightRequest = 55
			};
			deleteSetButton.Clicked += DeleteSet_Clicked;
			deleteSetButton.SetBinding(Button.CommandParameterProperty, ".");
			deleteSetButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsEditing", "True"),
					CreateCondition("IsFinished", "True"),
					CreateCondition("IsExerciseFinished", "False")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true)));
			nextSetGrid.Children.Add(deleteSetButton, 0, 3, 4, 5);

			// Save set
			BtnSaveSet = new PancakeView
			{
				Margin = new Thickness(2, 13, 2, 6),
				IsClippedToBounds = true,
				HasShadow = false,
				BackgroundGradientAngle = 90,
				CornerRadius = 4,
				BorderThickness = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 55,
				BackgroundGradientStops = CreateGradientStops(Color.FromHex("#DFFF69"), Color.FromHex("#E9FF97"))
			};

			var saveSetTap = new TapGestureRecognizer();
			saveSetTap.Tapped += SaveSet_Clicked;
			saveSetTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			BtnSaveSet.GestureRecognizers.Add(saveSetTap);

			BtnFinishSet = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Text = "Save set",
				TextColor = darkColor,
				BackgroundColor = Color.Transparent,
				IsEnabled = false,
				FontSize = 18
			};
			BtnSaveSet.Content = BtnFinishSet;
			nextSetGrid.Children.Add(BtnSaveSet, 0, 3, 5, 6);

			// Finish exercise from the next set
			var nextFinishButton = new SolmeVelButton
			{
				IsVisible = false,
				Text = "Finish exercise",
				TextColor = AppThemeConstants.ReysBlueColor,
				BackgroundColor = Color.Transparent,
				HeightRequest = 55
			};
			nextFinishButton.Clicked += UnFinishedExercise_Clicked;
			nextFinishButton.SetBinding(Button.CommandParameterProperty, ".");
			nextFinishButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "false")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true)));
			nextFinishButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "false"),
					CreateCondition("IsExerciseFinished", "True")
				},
				CreateSetter(Button.TextProperty, "Save")));
			nextSetGrid.Children.Add(nextFinishButton, 0, 3, 6, 7);

			mainGrid.Children.Add(nextSetGrid, 0, 1);

			// Done set summary
			var doneSetGrid = new Grid
			{
				IsClippedToBounds = true,
				ColumnSpacing = 0,
				RowSpacing = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			doneSetGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNext", converter: boolInverter));
			AddColumns(doneSetGrid, GridLength.Auto, new GridLength(0.78, GridUnitType.Star), new GridLength(0.77, GridUnitType.Star), new GridLength(30), new GridLength(1.35, GridUnitType.Star));
			AddRows(doneSetGrid, GridLength.Star, GridLength.Auto, GridLength.Auto, GridLength.Auto);

			var doneImage = new Image
			{
				Source = "done2.png",
				Margin = new Thickness(10, 5, 10, 5),
				HeightRequest = 25,
				WidthRequest = 25,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			doneImage.SetBinding(VisualElement.IsVisibleProperty, "IsFinished");
			doneSetGrid.Children.Add(doneImage, 0, 0);

			var doneSetNoLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 17,
				TextColor = Color.White
			};
			doneSetNoLabel.SetBinding(Label.TextProperty, "SetNo");
			doneSetGrid.Children.Add(doneSetNoLabel, 1, 0);

			var doneRepsStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 0,
				Margin = new Thickness(0, 0, 0, 2)
			};

			LblReps = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				FontSize = 22,
				TextColor = Color.White
			};
			LblReps.SetBinding(Label.TextProperty, "Reps");
			doneRepsStack.Children.Add(LblReps);

			LblRepsText = new Label
			{
				Text = "Reps",
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 11,
				Margin = new Thickness(0, -4, 0, 0),
				TextColor = Color.White
			};
			LblRepsText.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTimeBased", "True", CreateSetter(Label.TextProperty, "Secs")));
			LblRepsText.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTimeBased", "False", CreateSetter(Label.TextProperty, "Reps")));
			doneRepsStack.Children.Add(LblRepsText);

			doneSetGrid.Children.Add(doneRepsStack, 2, 0);

			var timesLabel = new Label
			{
				Text = "*",
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				FontSize = 20,
				TextColor = Color.FromHex("#97D2F3")
			};
			doneSetGrid.Children.Add(timesLabel, 3, 0);

			var doneWeightStack = new StackLayout
			{
				Margin = new Thickness(0, 5, 15, 6),
				HorizontalOptions = LayoutOptions.End,
				Spacing = 0,
				VerticalOptions = LayoutOptions.Center
			};

			LblWeight = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				HorizontalTextAlignment = TextAlignment.End,
				FontSize = 22,
				LineBreakMode = LineBreakMode.TailTruncation,
				TextColor = Color.White
			};
			LblWeight.SetBinding(Label.TextProperty, "WeightSingal");
			doneWeightStack.Children.Add(LblWeight);

			LblMassUnit = new Label
			{
				Text = UnitsService.GetWeightUnit() == "kg" ? "Kgs" : "Lbs",
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 11,
				Margin = new Thickness(0, -4, 0, 0),
				TextColor = Color.White
			};
			doneWeightStack.Children.Add(LblMassUnit);

			doneSetGrid.Children.Add(doneWeightStack, 4, 0);

			var allSetsDoneLabel = new Label
			{
				Margin = new Thickness(0, 20, 0, 5),
				IsVisible = false,
				Text = "All sets done—congrats!",
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Italic,
				TextColor = accentColor
			};
			allSetsDoneLabel.Triggers.Add(CreateMultiTrigger(typeof(Label),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "True")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true)));
			allSetsDoneLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsExerciseFinished", "true", CreateSetter(Xamarin.Forms.View.MarginProperty, new Thickness(0, 20, 0, 20))));
			doneSetGrid.Children.Add(allSetsDoneLabel, 0, 5, 1, 2);

			var addSetButton = new SolmeVelButton
			{
				IsVisible = false,
				Text = "Add set",
				TextColor = AppThemeConstants.ReysBlueColor,
				BackgroundColor = Color.Transparent,
				HeightRequest = 55,
				Margin = new Thickness(0, 0, 0, 5)
			};
			addSetButton.Clicked += AddSet_Clicked;
			addSetButton.SetBinding(Button.CommandParameterProperty, ".");
			addSetButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "True"),
					CreateCondition("IsExerciseFinished", "False")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true)));
			doneSetGrid.Children.Add(addSetButton, 0, 5, 2, 3);

			var doneFinishButton = new SolmeVelButton
			{
				IsVisible = false,
				Text = "Finish exercise",
				TextColor = AppThemeConstants.ReysBlueColor,
				BackgroundColor = Color.Transparent,
				HeightRequest = 50
			};
			doneFinishButton.Clicked += UnFinishedExercise_Clicked;
			doneFinishButton.SetBinding(Button.CommandParameterProperty, ".");
			doneFinishButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "false")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true),
				CreateSetter(Button.TextProperty, "Finish exercise"),
				CreateSetter(Xamarin.Forms.View.MarginProperty, new Thickness(0, 5, 0, 10))));
			doneFinishButton.Triggers.Add(CreateMultiTrigger(typeof(SolmeVelButton),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "false"),
					CreateCondition("IsExerciseFinished", "True")
				},
				CreateSetter(Button.TextProperty, "Save")));
			doneSetGrid.Children.Add(doneFinishButton, 0, 5, 2, 3);

			FinishExercise = new PancakeView
			{
				Margin = new Thickness(2, 0, 2, 18),
				IsVisible = false,
				IsClippedToBounds = true,
				HasShadow = false,
				BackgroundGradientAngle = 90,
				CornerRadius = 4,
				BorderThickness = 0,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 55,
				BackgroundGradientStops = CreateGradientStops(Color.FromHex("#DFFF69"), Color.FromHex("#E9FF97"))
			};
			FinishExercise.Triggers.Add(CreateMultiTrigger(typeof(PancakeView),
				new[]
				{
					CreateCondition("IsLastSet", "True"),
					CreateCondition("IsFinished", "True")
				},
				CreateSetter(VisualElement.IsVisibleProperty, true)));

			var finishExerciseButton = new SolmeVelButton
			{
				Text = "Finish exercise",
				TextColor = darkColor,
				BackgroundColor = Color.Transparent,
				FontSize = 17
			};
			finishExerciseButton.Clicked += FinishedExercise_Clicked;
			finishExerciseButton.SetBinding(Button.CommandParameterProperty, ".");
			finishExerciseButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFirstSide", "true", CreateSetter(Button.TextProperty, "Finish side 1")));
			finishExerciseButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsFirstSide", "false", CreateSetter(Button.TextProperty, "Finish exercise")));
			finishExerciseButton.Triggers.Add(CreateDataTrigger(typeof(SolmeVelButton), "IsExerciseFinished", "true", CreateSetter(Button.TextProperty, "Save")));
			FinishExercise.Content = finishExerciseButton;
			doneSetGrid.Children.Add(FinishExercise, 0, 5, 3, 4);

			mainGrid.Children.Add(doneSetGrid, 0, 2);

			// Root
			var contentStack = new StackLayout();
			contentStack.Resources.Add("BoolInverterConverter", boolInverter);
			contentStack.Children.Add(mainGrid);

			View = new PancakeView
			{
				Padding = new Thickness(15, 10, 15, 0),
				Margin = new Thickness(4, 0, 4, 0),
				IsClippedToBounds = true,
				HasShadow = false,
				HorizontalOptions = LayoutOptions.End,
				BackgroundGradientAngle = 90,
				CornerRadius = 0,
				BorderThickness = 0,
				BackgroundGradientStops = CreateGradientStops(darkColor, Color.FromHex("#195276")),
				Content = contentStack
			};
		}

		/// <summary>
		/// Rows are appended in argument order, so the first height becomes row 0; AddColumns does
		/// the same for columns.
		/// </summary>
		private static void AddRows(Grid grid, params GridLength[] heights)
		{
			foreach (var height in heights)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = height });
			}
		}

		private static void AddColumns(Grid grid, params GridLength[] widths)
		{
			foreach (var width in widths)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
			}
		}

		/// <summary>
		/// Offsets 0 and 1 make a two-colour gradient running from start to end, drawn at the angle
		/// each caller sets on its PancakeView.
		/// </summary>
		private static Xamarin.Forms.PancakeView.GradientStopCollection CreateGradientStops(Color start, Color end)
		{
			var stops = new Xamarin.Forms.PancakeView.GradientStopCollection();
			stops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = start, Offset = 0f });
			stops.Add(new Xamarin.Forms.PancakeView.GradientStop { Color = end, Offset = 1f });
			return stops;
		}

		private static Setter CreateSetter(BindableProperty property, object value)
		{
			return new Setter { Property = property, Value = value };
		}

		/// <summary>
		/// Each condition binds to a path on the cell's binding context; a MultiTrigger applies its
		/// setters only while every condition matches.
		/// </summary>
		private static BindingCondition CreateCondition(string path, string value)
		{
			return new BindingCondition { Binding = new Binding(path), Value = value };
		}

		/// <summary>
		/// The setters apply while the bound value equals Value and are undone when it stops
		/// matching.
		/// </summary>
		private static DataTrigger CreateDataTrigger(Type targetType, string path, string value, params Setter[] setters)
		{
			var trigger = new DataTrigger(targetType) { Binding = new Binding(path), Value = value };

			foreach (var setter in setters)
			{
				trigger.Setters.Add(setter);
			}

			return trigger;
		}

		private static MultiTrigger CreateMultiTrigger(Type targetType, BindingCondition[] conditions, params Setter[] setters)
		{
			var trigger = new MultiTrigger(targetType);

			foreach (var condition in conditions)
			{
				trigger.Conditions.Add(condition);
			}

			foreach (var setter in setters)
			{
				trigger.Setters.Add(setter);
			}

			return trigger;
		}
		#endregion

		#region overrides
		/// <summary>
		/// The binding context must already be an ExerciseSet here; a null context fails at
		/// set.Reps.
		/// </summary>
		protected override void OnAppearing()
		{
			var set = (ExerciseSet)View.BindingContext;
			_originalSetReps = WidgetsService.ConvertToString(set.Reps);
			_originalSetWeight = WidgetsService.ConvertToString(set.WeightDouble);

			base.OnAppearing();
		}
		#endregion

		#region Entry events
		private void RepsEntry_Unfocused(object sender, FocusEventArgs e)
		{
		}

		/// <summary>
		/// Runs on every keystroke and also on the text assignments made by the stepper and save
		/// handlers.
		/// </summary>
		private void RepsEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			ExerciseService.CheckRepsValidity(RepsEntry.Text, (ExerciseSet)View.BindingContext);
		}

		private void WeightEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			ExerciseService.CheckWeightValidity(WeightEntry.Text, (ExerciseSet)View.BindingContext);
		}
		#endregion

		#region click events

		/// <summary>
		/// Clamps at zero: Reps 3 becomes 2, while 0 or a negative value becomes 0. A null Reps
		/// fails the comparison and stays null after the decrement. The entry is then rewritten
		/// from the set.
		/// </summary>
		void RepsLess_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;

			if (set.Reps <= 0)
			{
				set.Reps = 0;
			}
			else
			{
				set.Reps--;
			}

			RepsEntry.Text = WidgetsService.ConvertToString(set.Reps);
		}

		/// <summary>
		/// A null or non-positive weight becomes 0 and stops there. Otherwise one unit step from
		/// UnitsService is subtracted and the result is rounded to two decimals, which trims
		/// floating-point remainders.
		/// </summary>
		void WeightLess_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;

			if ((set.WeightDouble ?? 0) <= 0)
			{
				set.WeightDouble = 0;
				return;
			}

			var weightDouble = set.WeightDouble;
			var weightUnit = UnitsService.GetWeightUnit();
			var amountToDecrease = UnitsService.GetWeightUnitValues(1, weightUnit);
			var finalWeight = weightDouble - amountToDecrease;

			set.WeightDouble = Math.Round((double)finalWeight, 2);
		}

		/// <summary>
		/// A null Reps stays null after the increment, so the entry then shows the converted null
		/// value.
		/// </summary>
		void RepsMore_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;
			set.Reps++;
			RepsEntry.Text = WidgetsService.ConvertToString(set.Reps);
		}

		/// <summary>
		/// A null weight counts as 0, so the first tap gives exactly one unit step.
		/// </summary>
		void WeightMore_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;

			var weightDouble = set.WeightDouble ?? 0;
			var weightUnit = UnitsService.GetWeightUnit();
			var amountToIncrease = UnitsService.GetWeightUnitValues(1, weightUnit);
			var finalWeight = weightDouble + amountToIncrease;

			set.WeightDouble = Math.Round((double)finalWeight, 2);
		}

		/// <summary>
		/// On success the toast names the exercise from the response; on failure it falls back to
		/// MessageKey when Message is null.
		/// </summary>
		void DeleteSet_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;
			var response = ExerciseService.RemoveSetAndUpdateView(set);

			if (response.Success)
			{
				Notifier.Toast("Deleted a set for " + response.ExerciseName);
				DoneSetsView.Refresh();
			}
			else
			{
                // The toast offset is 86 while the paginated sets view is open, and 0 otherwise.
                Notifier.Toast(response.Message ?? response.MessageKey, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 86 : 0);
			}
		}

		/// <summary>
		/// The entries are rewritten from the set whatever the outcome, so they show the values the
		/// service left. DoneSetsView is refreshed on both paths.
		/// </summary>
		void SaveSet_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;
			var response = ExerciseService.SaveSetAndUpdateView(set);

			RepsEntry.Text = WidgetsService.ConvertToString(set.Reps);
			WeightEntry.Text = WidgetsService.ConvertToString(set.WeightDouble);

			if (response.Success)
			{
                Notifier.Toast(response.Message, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 86 : 0);
				DoneSetsView.Refresh();
			}
			else
			{
                Notifier.Toast(response.Message ?? response.MessageKey, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 86 : 0);
				DoneSetsView.Refresh();
			}
		}

		/// <summary>
		/// Runs only when reps or weight is missing, and then both are refilled. If a previous
		/// session has a last set, its values win, then the last set of all sessions, then the
		/// default reps or a calculated weight. Without one, the last set of all sessions comes
		/// first, then the set's own value, then the defaults.
		/// </summary>
		void AddSet_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;

			if (set.Reps == null || set.WeightDouble == null)
			{
				var lastSetOfAllSessions = WorkoutData.GetLastGymSet(set.ExerciseId, false, set.Type);
				var lastSet = WorkoutData.GetLastSetOfPreviousSession(set.ExerciseId, set.Type);

				if (lastSet != null)
				{
					set.Reps = lastSet.Reps ?? lastSetOfAllSessions?.Reps ?? RestAndTimerSettingsService.GetDefaultReps();
					set.WeightDouble = lastSet.WeightDouble ?? lastSetOfAllSessions?.WeightDouble ?? WeightCalculator.Calculate1RMFromMaxWeightForSet(set);
				}
				else
				{
					set.Reps = lastSetOfAllSessions?.Reps ?? set.Reps ?? RestAndTimerSettingsService.GetDefaultReps();
					set.WeightDouble = lastSetOfAllSessions?.WeightDouble ?? set.WeightDouble ?? WeightCalculator.Calculate1RMFromMaxWeightForSet(set);
				}
			}

			var response = ExerciseService.AddSetAndUpdateView(set);

			if (response.Success)
			{
                Notifier.Toast(response.Message, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 86 : 0);
				DoneSetsView.Refresh();
			}
			else
			{
                Notifier.Toast(response.Message ?? response.MessageKey, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 86 : 0);
			}
		}

		/// <summary>
		/// The help-toast preference is recorded only when front and back are not separate, or when
		/// they are and this is the first side.
		/// </summary>
		async void FinishedExercise_Clicked(object sender, EventArgs e)
		{
            if ((AppData.CurrentWorkoutSession.IsFrontAndBackSeparate == null || AppData.CurrentWorkoutSession.IsFrontAndBackSeparate == false) ||
                ((AppData.CurrentWorkoutSession.IsFrontAndBackSeparate == true) && (AppData.CurrentWorkoutSession.IsFirstSide == true)))
            {
                var isHelpToastShown = Preferences.Get(PreferencesKeys.WorkoutHelpToastShown, false);

                if (isHelpToastShown == false)
                {
                    Preferences.Set(PreferencesKeys.WorkoutHelpToastShown, true);
                }
            }


            var set = (ExerciseSet)View.BindingContext;
			// Success shows a toast, refreshes and awaits the feedback alert. The exact message
			// "is ready to finish exercise" opens a confirm popup, whose callback refreshes and
			// moves to the next exercise. Any other failure reorders the exercises, then toasts if
			// an unfinished exercise remains or goes back to the shell.
			var response = ExerciseCombinationService.SetFinishedExerciseAndUpdateView(set.Exercise);

			if (response.Success)
			{
                Notifier.Toast(response.Message ?? response.MessageKey, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 66 : 0);
				DoneSetsView.Refresh();

                await App.Api.SendFeedbackAlert();
			}
			else if(response.Message == "is ready to finish exercise")
			{
				await PopupNavigation.Instance.PushAsync(new ConfirmPopup(
					set.Exercise,
					(int)set.Exercise.NextExerciseCombinationId,
					ExerciseCombinationService.SetFinishedExerciseAndUpdateViewAndMoveToNextExercise,
					(exerciseCombinationView) =>
					{
						DoneSetsView.Refresh();
						exerciseCombinationView.GoToNextExercise();
						exerciseCombinationView.Refresh();
					}, "Are you done training this exercise?"));
			}
			else
			{
				WorkoutData.PolishSameOrderForFinishedExercise(set.Exercise.Order);

				var unfinishedExercise = WorkoutData.GetNextExerciseCombination();

				if (unfinishedExercise != null)
				{
                    Notifier.Toast(response.Message, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 66 : 0);
				}
				else
				{
					ShellService.NavigateToShell();
				}
			}
		}

		/// <summary>
		/// On success the toast offset is 30 while the paginated sets view is open; on failure it
		/// is 66.
		/// </summary>
		void UnFinishedExercise_Clicked(object sender, EventArgs e)
		{
			var set = (ExerciseSet)View.BindingContext;
			var response = ExerciseCombinationService.UnFinishExerciseAndUpdateView(set.Exercise);

			if (response.Success)
			{
                Notifier.Toast(response.Message, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 30 : 0);
				DoneSetsView.Refresh();
			}
			else
			{
                Notifier.Toast(response.Message ?? response.MessageKey, ToastTypes.Info, LayoutService.IsPaginatedSetsOpen ? 66 : 0);
			}
		}

		#endregion
	}
}
