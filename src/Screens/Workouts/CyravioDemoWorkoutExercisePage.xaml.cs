/*
 * Builds the workout exercise page entirely in code. InitializeComponent creates the named fields
 * first and registers them in a name scope. It then fills the page's resource dictionary with
 * templates, selectors and converters, lays out a grid with a status-bar row, a title row, a tool
 * row and a grouped exercise list, and wires taps and clicks to the page's handlers. Both template
 * selectors share the same RegularTemplate and HeaderTemplate instances that are also stored as
 * resources. The grid ends up nested in stacks inside an AbsoluteLayout that becomes the page
 * content.
 */
using SolmeVel.Cells;
using SolmeVel.Converters;
using SolmeVel.Layout;
using System.ComponentModel;
using Xamarin.Forms;

namespace SolmeVel.Screens.Workouts {
	public partial class CyravioDemoWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged {
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Forms.Build.Tasks.XamlG", "0.0.0.0")]
		private void InitializeComponent () {
			var nameScope = (global::Xamarin.Forms.Internals.INameScope)new global::Xamarin.Forms.Internals.NameScope ();
			// Attaching the scope to the page lets FindByName on the page resolve the names
			// registered below.
			global::Xamarin.Forms.Internals.NameScope.SetNameScope (this, nameScope);

			// Each template stores the loader delegate rather than a built view, so the loader
			// runs whenever a cell needs a fresh view.
			RegularTemplate = new DataTemplate (LoadRegularTemplate);
			HeaderTemplate = new DataTemplate (LoadHeaderTemplate);
			NavGrid = new Grid ();
			// The status-bar row is kept as a named field with a fixed height of 20, so its height
			// can be read or changed after load without searching NavGrid.RowDefinitions.
			StatusBarHeight = new RowDefinition { Height = new GridLength (20) };
			LblWorkoutName = new Label ();
			BtnTimer = new SolmeVelButton ();
			ExerciseListView = new SolmeVelListViewCache ();

			nameScope.RegisterName ("RegularTemplate", RegularTemplate);
			nameScope.RegisterName ("HeaderTemplate", HeaderTemplate);
			nameScope.RegisterName ("NavGrid", NavGrid);
			// StyleId is only filled in when it is still null, so a value assigned earlier is
			// kept.
			if (NavGrid.StyleId == null)
				NavGrid.StyleId = "NavGrid";
			nameScope.RegisterName ("StatusBarHeight", StatusBarHeight);
			nameScope.RegisterName ("LblWorkoutName", LblWorkoutName);
			if (LblWorkoutName.StyleId == null)
				LblWorkoutName.StyleId = "LblWorkoutName";
			nameScope.RegisterName ("BtnTimer", BtnTimer);
			if (BtnTimer.StyleId == null)
				BtnTimer.StyleId = "BtnTimer";
			nameScope.RegisterName ("ExerciseListView", ExerciseListView);
			if (ExerciseListView.StyleId == null)
				ExerciseListView.StyleId = "ExerciseListView";

			// The selector receives the same template objects that go into Resources:
			// RegularDateTemplate gets RegularTemplate and FooterExerciseTemplate gets
			// HeaderTemplate.
			var cyravioHeaderDataTemplateSelector = new CyravioHeaderDataTemplateSelector {
				RegularDateTemplate = RegularTemplate,
				FooterExerciseTemplate = HeaderTemplate
			};
			var setDataTemplateSelector = new SetDataTemplateSelector ();
			// Assigning a new dictionary replaces whatever the page held, and Add throws if any
			// key below were repeated.
			Resources = new ResourceDictionary ();
			Resources.Add ("CyravioRegularTemplate", RegularTemplate);
			Resources.Add ("CyravioHeaderTemplate", HeaderTemplate);
			Resources.Add ("cyravioHeaderDataTemplateSelector", cyravioHeaderDataTemplateSelector);
			Resources.Add ("SetDataTemplateSelector", setDataTemplateSelector);
			Resources.Add ("IdToBodyConverter", new IdToBodyPartConverter ());
			Resources.Add ("IdToTransBodyConverter", new IdToTransparentBodyPartConverter ());

			// This one color is applied to both the list background and rootStack, so the area
			// around the list matches the list itself.
			var pageBackground = new Color (0.8470588326454163, 0.8470588326454163, 0.8470588326454163, 1);

			// The rows are, in order: 20-unit status bar, auto-sized title, auto-sized tools, and
			// a star row that gives the list all remaining height. Every child below spans both
			// equal columns.
			NavGrid.RowDefinitions.Add (StatusBarHeight);
			NavGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			NavGrid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Auto });
			NavGrid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1, GridUnitType.Star) });
			NavGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			NavGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });

			// Added first, the image is drawn beneath the title and tool rows it spans (rows 0 to
			// 2). AspectFill crops it to cover that area.
			Image navImage = new Image () {Source = "nav.png", VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFill};
			Grid.SetRow (navImage, 0);
			Grid.SetColumn (navImage, 0);
			Grid.SetColumnSpan (navImage, 2);
			Grid.SetRowSpan (navImage, 3);
			NavGrid.Children.Add (navImage);

			StackLayout titleStack = new StackLayout () {Spacing = 8, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Padding = new OnPlatform<Thickness> {Android = new Thickness (15, 0, 20, 0), iOS = new Thickness (8, 0, 8, 0)}};
			Grid.SetRow (titleStack, 1);
			Grid.SetColumn (titleStack, 0);
			Grid.SetColumnSpan (titleStack, 2);

			ImageButton btnBack = new ImageButton () {Source = "android_back.png", Aspect = Aspect.AspectFit, BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, HeightRequest = new OnPlatform<double> {Android = 30, iOS = 40}};
			btnBack.Clicked += Back_Clicked;
			titleStack.Children.Add (btnBack);

			LblWorkoutName.HorizontalOptions = LayoutOptions.StartAndExpand;
			LblWorkoutName.TextColor = Color.White;
			LblWorkoutName.VerticalOptions = LayoutOptions.Center;
			LblWorkoutName.VerticalTextAlignment = TextAlignment.Center;
			LblWorkoutName.LineBreakMode = LineBreakMode.TailTruncation;
			// Indexing Application.Current.Resources throws if BoldLabelStyle is absent. FontSize
			// 24 is a local value, so it wins over any size the style sets.
			LblWorkoutName.Style = (Style)Application.Current.Resources ["BoldLabelStyle"];
			LblWorkoutName.FontSize = 24;
			titleStack.Children.Add (LblWorkoutName);
			NavGrid.Children.Add (titleStack);

			// On iOS the negative top padding pulls the tool row up by 3 units toward the title
			// row.
			StackLayout toolStack = new StackLayout () {VerticalOptions = LayoutOptions.Start, Orientation = StackOrientation.Horizontal, Padding = new OnPlatform<Thickness> {Android = new Thickness (15, 5, 20, 8), iOS = new Thickness (8, -3, 8, 8)}};
			Grid.SetRow (toolStack, 2);
			Grid.SetColumn (toolStack, 0);
			Grid.SetColumnSpan (toolStack, 2);

			StackLayout statusStack = new StackLayout () {Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.StartAndExpand, Spacing = 0};
			Label lblInProgress = new Label () {Text = "In progress", HorizontalOptions = LayoutOptions.Start, VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, FontSize = 16, TextColor = new Color (1, 1, 1, 0.6666666865348816), Margin = new OnPlatform<Thickness> {Android = new Thickness (0), iOS = new Thickness (10, 0, 0, 0)}};
			statusStack.Children.Add (lblInProgress);

			SolmeVelButton btnEditWorkout = new SolmeVelButton () {Image = "ic_edit_white.png", HeightRequest = 30, Text = "Edit workout", TextColor = new Color (0.5921568870544434, 0.8235294222831726, 0.9529411792755127, 1), BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness (0, 2), FontSize = 16, WidthRequest = new OnPlatform<double> {iOS = 150, Android = 130}, Margin = new OnPlatform<Thickness> {iOS = new Thickness (-5, 0, 0, 0), Android = new Thickness (0)}};
			// The "Edit workout" button runs NewTapped.
			btnEditWorkout.Clicked += NewTapped;
			statusStack.Children.Add (btnEditWorkout);
			toolStack.Children.Add (statusStack);

			Image plateImage = new Image () {Source = "plate.png", BackgroundColor = Color.Transparent, HeightRequest = 40, WidthRequest = 44, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start};
			// Image has no Clicked event, so a TapGestureRecognizer routes taps on the plate to
			// PlateTapped.
			TapGestureRecognizer plateTapRecognizer = new TapGestureRecognizer ();
			plateTapRecognizer.Tapped += PlateTapped;
			plateImage.GestureRecognizers.Add (plateTapRecognizer);
			toolStack.Children.Add (plateImage);

			BtnTimer.Image = "stopwatch.png";
			BtnTimer.HeightRequest = 40;
			BtnTimer.TextColor = Color.White;
			BtnTimer.BackgroundColor = Color.Transparent;
			BtnTimer.HorizontalOptions = LayoutOptions.End;
			BtnTimer.VerticalOptions = LayoutOptions.Start;
			BtnTimer.Clicked += TimerTapped;
			BtnTimer.Padding = new Thickness (0);
			BtnTimer.Margin = new Thickness (0);
			BtnTimer.FontSize = 24;
			// Only width differs per platform: 40 on Android, 48 on iOS, against a shared height
			// of 40.
			BtnTimer.WidthRequest = new OnPlatform<double> {Android = 40, iOS = 48};
			toolStack.Children.Add (BtnTimer);
			NavGrid.Children.Add (toolStack);

			ExerciseListView.Margin = new Thickness (0, 7, 0, 0);
			Grid.SetRow (ExerciseListView, 3);
			Grid.SetColumn (ExerciseListView, 0);
			Grid.SetColumnSpan (ExerciseListView, 2);
			ExerciseListView.HasUnevenRows = true;
			ExerciseListView.BackgroundColor = pageBackground;
			ExerciseListView.SeparatorColor = Color.Transparent;
			ExerciseListView.VerticalOptions = LayoutOptions.FillAndExpand;
			ExerciseListView.HorizontalOptions = LayoutOptions.FillAndExpand;
			ExerciseListView.SeparatorVisibility = SeparatorVisibility.None;
			// With grouping on, ItemsSource is expected to be a collection of groups.
			// GroupHeaderTemplate picks each group's header view and ItemTemplate picks each
			// item's cell.
			ExerciseListView.IsGroupingEnabled = true;
			// Binding to "." makes the list header the list's own BindingContext object.
			ExerciseListView.SetBinding (ListView.HeaderProperty, new Binding ("."));
			ExerciseListView.ItemTemplate = setDataTemplateSelector;
			ExerciseListView.Footer = "";
			ExerciseListView.GroupHeaderTemplate = cyravioHeaderDataTemplateSelector;
			// A RowHeight of -1 combined with HasUnevenRows lets every cell size itself instead of
			// sharing a fixed height.
			ExerciseListView.RowHeight = -1;
			// This sets the iOS-only grouped header style; other platforms ignore the property.
			ExerciseListView.SetValue (global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty, global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
			TapGestureRecognizer listTapRecognizer = new TapGestureRecognizer ();
			// ListTapped fires for taps on the list control as a whole, separate from item
			// selection.
			listTapRecognizer.Tapped += ListTapped;
			ExerciseListView.GestureRecognizers.Add (listTapRecognizer);
			NavGrid.Children.Add (ExerciseListView);

			// The grid is wrapped twice, navStack inside mainStack, before going into rootStack.
			StackLayout navStack = new StackLayout () {BackgroundColor = Color.Transparent, Padding = new Thickness (0), VerticalOptions = LayoutOptions.FillAndExpand, Children = {NavGrid}};
			StackLayout mainStack = new StackLayout () {VerticalOptions = LayoutOptions.FillAndExpand, Children = {navStack}};
			StackLayout rootStack = new StackLayout () {HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = pageBackground, Padding = new Thickness (0, 0, 0, 0)};
			// With all flags proportional, the rectangle (0, 0, 1, 1) makes rootStack fill the
			// whole AbsoluteLayout at any page size.
			AbsoluteLayout.SetLayoutFlags (rootStack, AbsoluteLayoutFlags.All);
			AbsoluteLayout.SetLayoutBounds (rootStack, new Rectangle (0, 0, 1, 1));
			rootStack.Children.Add (mainStack);
			// This transparent BoxView sits below mainStack with a height of 0, so as set up here
			// it takes no visible space.
			var tbHeigt = new BoxView () {BackgroundColor = Color.Transparent, HeightRequest = 0};
			rootStack.Children.Add (tbHeigt);

			// The page content is an AbsoluteLayout whose only child is rootStack, sized to cover
			// it fully.
			var content = new AbsoluteLayout ();
			content.Children.Add (rootStack);
			this.Content = content;
		}
	}
}
