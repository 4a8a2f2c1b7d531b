/*
 * Builds in code the list cell that shows one workout exercise, and looks up the styles and
 * converters that cell needs. CreateExerciseCell stacks a gradient header, a header image and a
 * bordered frame in the same grid row, then fills the frame with two alternative bodies. The
 * exercise row and the "Finish and save workout" block are switched by the row item's
 * IsFinishWorkoutExe value, so only one of them is visible at a time. Each context button comes
 * from CreateContextButton, and every style or converter is fetched through FindTemplateResource,
 * which checks page resources before application resources.
 */
namespace SolmeVel.Screens.Demo

{
	using System;

	using System.ComponentModel;


	using Xamarin.Forms;

	using Xamarin.Forms.Internals;

	using Xamarin.Forms.Xaml;

	using SolmeVel.Layout;

	using SolmeVel.Helpers;

	using Xamarin.Forms.PancakeView;

	using FFImageLoading.Forms;



	using SolmeVel.Constants;

	using Acr.UserDialogs;



	using SolmeVel.Cells;

	using SolmeVel.Converters;

	using OxyPlot.Xamarin.Forms;

	using SlideOverKit;

	using SolmeVel.Resx;


	using Xamarin.Essentials;

	using ResourceLoader = SolmeVel.Helpers.ResourceLoader;

	using GradientStop = Xamarin.Forms.PancakeView.GradientStop;

	using GradientStopCollection = Xamarin.Forms.PancakeView.GradientStopCollection;

	public partial class DemoPage : SolmeVel.Layout.SolmeVelPage, INotifyPropertyChanged {

		private ViewCell CreateExerciseCell()
		{
			// The 115 height matches the frame's HeightRequest below, so the row height and the
			// visible card agree.
			var cell = new ViewCell { Height = 115d };
			var nameScope = new NameScope();
			// The cell gets its own name scope so that "StackSets", registered further down, can
			// be found by name per cell and not on the page.
			NameScope.SetNameScope(cell, nameScope);
			cell.BindingContextChanged += OnBindingContextChanged;

			var grid = new Grid { IsClippedToBounds = true };

			var gradientStops = new GradientStopCollection();
			gradientStops.Add(new GradientStop { Color = Color.FromHex("#0C2432"), Offset = 0f });
			gradientStops.Add(new GradientStop { Color = Color.FromHex("#195276"), Offset = 1f });

			var header = new Xamarin.Forms.PancakeView.PancakeView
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
			Grid.SetRow(header, 0);
			grid.Children.Add(header);

			var headerImage = new CachedImage
			{
				Aspect = Aspect.Fill,
				Margin = new Thickness(4, 10, 4, 0)
			};
			Grid.SetRow(headerImage, 0);
			// If "IdToTransBodyConverter" is not found, FindTemplateResource returns null and the
			// binding passes BodyPartId through with no conversion.
			headerImage.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: FindTemplateResource<IValueConverter>("IdToTransBodyConverter")));
			grid.Children.Add(headerImage);

			var frame = new Frame
			{
				Margin = new Thickness(4, 10, 4, 0),
				HasShadow = false,
				CornerRadius = 4f,
				BackgroundColor = Color.Transparent,
				HeightRequest = 115d,
				Padding = new Thickness(20, 16),
				BorderColor = Color.FromHex("#97D2F3")
			};
			Grid.SetRow(frame, 0);

			var finishedFrameTrigger = new DataTrigger(typeof(Frame))
			{
				Binding = new Binding("IsFinishWorkoutExe"),
				Value = true
			};
			finishedFrameTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(8, 10, 8, 0) });
			finishedFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
			finishedFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(15, 5, 15, 10) });
			frame.Triggers.Add(finishedFrameTrigger);

			var exerciseFrameTrigger = new DataTrigger(typeof(Frame))
			{
				Binding = new Binding("IsFinishWorkoutExe"),
				Value = false
			};
			exerciseFrameTrigger.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(4, 10, 4, 0) });
			exerciseFrameTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(8, 10, 20, 10) });
			frame.Triggers.Add(exerciseFrameTrigger);

			var content = new StackLayout();

			var exerciseRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};

			var showRowTrigger = new DataTrigger(typeof(StackLayout))
			{
				Binding = new Binding("IsFinishWorkoutExe"),
				Value = false
			};
			showRowTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
			exerciseRow.Triggers.Add(showRowTrigger);

			var hideRowTrigger = new DataTrigger(typeof(StackLayout))
			{
				Binding = new Binding("IsFinishWorkoutExe"),
				Value = true
			};
			hideRowTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			exerciseRow.Triggers.Add(hideRowTrigger);

			var headerTap = new TapGestureRecognizer();
			// Binding the parameter to "." passes the whole row item, not one of its properties,
			// to whoever reads it from the recognizer.
			headerTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			headerTap.Tapped += CellHeaderTapped;
			exerciseRow.GestureRecognizers.Add(headerTap);

			var doneImage = new Image
			{
				Source = "done2.png",
				WidthRequest = 21d,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(10, 0, 0, 0)
			};
			doneImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinished"));
			exerciseRow.Children.Add(doneImage);

			var bodyPartImage = new CachedImage
			{
				HeightRequest = 90d,
				WidthRequest = 65d,
				Aspect = Aspect.AspectFit
			};
			bodyPartImage.SetBinding(CachedImage.SourceProperty, new Binding("BodyPartId", converter: FindTemplateResource<IValueConverter>("IdToBodyConverter")));
			exerciseRow.Children.Add(bodyPartImage);

			var labels = new StackLayout
			{
				Spacing = 0d,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 0, 8)
			};

			var countLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindTemplateResource<Style>("LabelStyle"),
				TextColor = Color.FromHex("#AAFFFFFF"),
				FontSize = 16d
			};
			countLabel.SetBinding(Label.TextProperty, new Binding("CountNo"));
			labels.Children.Add(countLabel);

			var nameLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindTemplateResource<Style>("LabelStyle"),
				TextColor = Color.White,
				FontSize = 19d,
				MaxLines = 2
			};
			nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));
			labels.Children.Add(nameLabel);
			exerciseRow.Children.Add(labels);

			var swapImage = new Image
			{
				Source = "swap.png",
				WidthRequest = 10d,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(3, 6),
				VerticalOptions = LayoutOptions.Start
			};
			swapImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSwapTarget"));
			exerciseRow.Children.Add(swapImage);

			// This empty label expands to take up the free width, which pushes the button strip to
			// the right edge.
			exerciseRow.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand });

			var buttons = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End
			};

			buttons.Children.Add(CreateContextButton("[Video].Value", null, "ItemContextVideoButton", OnVideo));
			buttons.Children.Add(CreateContextButton("[Swap].Value", null, "ItemContextSwapButton", OnSwap));
			buttons.Children.Add(CreateContextButton("[Restore].Value", null, "ItemContextRestoreButton", OnRestore));
			buttons.Children.Add(CreateContextButton(null, "Deload", "ItemContextDeloadButton", OnDeload));
			buttons.Children.Add(CreateContextButton("[Challenge].Value", null, "ItemContextChallengeButton", OnChallenge));
			buttons.Children.Add(CreateContextButton("[More].Value", null, "ItemContextResetButton", OnReset));

			var editButton = new SolmeVelButton
			{
				Image = "ic_edit.png",
				HeightRequest = 40d,
				TextColor = Color.FromHex("#97D2F3"),
				Text = "Edit",
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 80d,
				Padding = new Thickness(0, 2),
				FontSize = 17d,
				Margin = new Thickness(0, 0, -3, 0)
			};
			editButton.Clicked += OnContextMenuClicked;
			editButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

			var nextExerciseTrigger = new DataTrigger(typeof(SolmeVelButton))
			{
				Binding = new Binding("IsNextExercise"),
				Value = true
			};
			nextExerciseTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "Edit" });
			nextExerciseTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d });
			editButton.Triggers.Add(nextExerciseTrigger);

			var otherExerciseTrigger = new DataTrigger(typeof(SolmeVelButton))
			{
				Binding = new Binding("IsNextExercise"),
				Value = false
			};
			otherExerciseTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = "" });
			otherExerciseTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 25d });
			editButton.Triggers.Add(otherExerciseTrigger);

			buttons.Children.Add(editButton);
			exerciseRow.Children.Add(buttons);
			content.Children.Add(exerciseRow);

			var stackSets = new StackLayout { Spacing = 0d };
			((INameScope)nameScope).RegisterName("StackSets", stackSets);
			if (stackSets.StyleId == null)
				stackSets.StyleId = "StackSets";
			// Visible only while IsFinishWorkoutExe is true, the reverse of exerciseRow.
			stackSets.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFinishWorkoutExe"));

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

			var saveButton = new SolmeVelButton
			{
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "Finish and save workout",
				BackgroundColor = Color.Transparent,
				HeightRequest = 50d
			};
			Grid.SetRow(saveButton, 0);
			Grid.SetColumn(saveButton, 0);
			saveButton.Clicked += SaveWorkoutButton_Clicked;
			finishGrid.Children.Add(saveButton);

			stackSets.Children.Add(finishGrid);
			content.Children.Add(stackSets);

			frame.Content = content;
			grid.Children.Add(frame);
			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Text comes from the textPath binding when textPath is non-null, and otherwise from the
		/// literal text. For example, "[Video].Value" reads the Value of the "Video" indexer entry
		/// on ResourceLoader.Instance, one-way.
		/// </summary>
		private SolmeVelButton CreateContextButton(string textPath, string text, string styleKey, EventHandler clicked)
		{
			var button = new SolmeVelButton();
			button.Clicked += clicked;
			if (textPath != null)
				button.SetBinding(Button.TextProperty, new Binding(textPath, BindingMode.OneWay, source: ResourceLoader.Instance));
			else
				button.Text = text;
			// The parameter binds to the row item, so a clicked handler can read that item back
			// from the sender's CommandParameter.
			button.SetBinding(Button.CommandParameterProperty, new Binding("."));
			// Hidden at creation, so the button appears only if something later sets IsVisible.
			button.IsVisible = false;
			button.HorizontalOptions = LayoutOptions.End;
			button.VerticalOptions = LayoutOptions.Center;
			// The style is applied before the colours, and locally set colours take precedence
			// over style setters. So these two colours win even if the keyed style also sets them.
			button.Style = FindTemplateResource<Style>(styleKey);
			button.TextColor = Color.FromHex("#0C2432");
			button.BackgroundColor = Color.FromHex("#ECFF92");
			return button;
		}

		/// <summary>
		/// The page's own Resources are checked first, so a page key overrides an application key
		/// with the same name. If neither has the key, the result is default(T), which is null for
		/// Style and IValueConverter.
		/// </summary>
		private T FindTemplateResource<T>(string key)
		{
			object value;
			if (Resources != null && Resources.TryGetValue(key, out value))
				return (T)value;
			if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return (T)value;
			return default(T);
		}
	}
}
