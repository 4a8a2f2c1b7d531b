/*
 * Builds a popup page in code with a title header, a hidden timer button and a grouped exercise
 * list, all bound to a DemoWorkoutViewModel. Tapping the list fills the view model's training data
 * with demo exercises and sets, adds them to DemoUser.User and gives them all the training data's
 * Temp. It then opens a DemoPage2 modal and later calls Populate on the DemoPage at the bottom of
 * the modal stack. InitializeComponent creates the controls, so it must run before the constructor
 * uses them.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolmeVel.Cells;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SolmeVel.Screens;
using SolmeVelWebApiSharedModel;
using SolmeVel.Layout;
using SolmeVel.Resx;
using SolmeVel.Helpers;
using SolmeVel.Converters;
using Xamarin.Forms.Xaml;
using SolmeVel.Screens.Workouts;
using SolmeVel.Screens.Demo;

namespace SolmeVel.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DemoWorkoutPage : PopupPage
    {
        /// <summary>
        /// Each of these fields is assigned only inside InitializeComponent and stays null until it
        /// runs.
        /// </summary>
        private DataTemplate RegularTemplate;
        private DataTemplate HeaderTemplate;
        private Grid NavGrid;
        private RowDefinition StatusBarHeight;
        private Label LblWorkoutName;
        private SolmeVelButton BtnTimer;
        private SolmeVelListViewCache ExerciseListView;

        public DemoWorkoutPage()
        {
            // Runs first because the next lines use LblWorkoutName and ExerciseListView, which it
            // creates.
            this.InitializeComponent();
            BindingContext = new DemoWorkoutViewModel();
            LblWorkoutName.Text = AppResources.TryAWorkout;
            // The header is bound to the whole binding context, and the items to the exercise
            // collection. Grouping is enabled, so each exercise is shown as a group.
            ExerciseListView.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, "CurrentTrainingData.Exercises");
            System.Diagnostics.Debug.WriteLine("Wut");

            (BindingContext as DemoWorkoutViewModel).Subscribe(TrainingViewModel.SetCompletedMessage, _ =>
            {
            });
        }
        /// <summary>
        /// Runs from the tap gesture that InitializeComponent attaches to the exercise list.
        /// </summary>
        public async void ListTapped(object sender, EventArgs e)
        {
            var dict = new Dictionary<object, Action>();
            var exercise1 = new DemoExercise(253, "Dumbbell Fly");
            if (BindingContext is DemoWorkoutViewModel viewModel)
            {
                viewModel.CurrentTrainingData.Exercises.Add(exercise1);

                var exercise0 = new DemoExercise(44, SolmeVel.Resx.AppResources.DefaultIntervalSet, true);
                exercise0.DisplayMode = 2;
                // Index 1 puts this interval exercise straight after exercise1 only when Exercises
                // was empty before the Add above.
                viewModel.CurrentTrainingData.Exercises.Insert(1, exercise0);
                // Set 1 (Unlocked) and set 3 (Locked) go to exercise1, and set 2 (WeightSet) goes
                // to exercise0.
                var set = DemoSetState.CreateGeneric(1);
                set.SetState = SetState.Unlocked;
                exercise1.Sets.Add(set);

                set = DemoSetState.CreateGeneric(2);
                set.SetState = SetState.WeightSet;
                exercise0.Sets.Add(set);

                set = DemoSetState.CreateGeneric(3);
                set.SetState = SetState.Locked;
                exercise1.Sets.Add(set);
                var exercise2 = new DemoExercise(39, "Test");
                var exercise3 = new DemoExercise(179, "Test");
                var exercise4 = new DemoExercise(50, "Test");
                viewModel.CurrentTrainingData.Exercises.Add(exercise2);
                viewModel.CurrentTrainingData.Exercises.Add(exercise3);
                viewModel.CurrentTrainingData.Exercises.Add(exercise4);


                DemoUser.User.Exercises.Add(exercise1);
                DemoUser.User.Exercises.Add(exercise0);
                DemoUser.User.Exercises.Add(exercise2);
                DemoUser.User.Exercises.Add(exercise3);
                DemoUser.User.Exercises.Add(exercise4);

                // Every exercise ends up with the same Temp as the training data. The
                // notifications that follow make bindings on Temp refresh for each of them.
                viewModel.CurrentTrainingData.Temp = exercise1.Temp = viewModel.CurrentTrainingData.Temp;
                exercise0.Temp = exercise2.Temp = exercise3.Temp = exercise4.Temp = viewModel.CurrentTrainingData.Temp;
                viewModel.CurrentTrainingData.InvokePropertyChanged(nameof(MeTemp.Temp));
                exercise0.InvokePropertyChanged(nameof(MeTemp.Temp));
                exercise1.InvokePropertyChanged(nameof(MeTemp.Temp));
                exercise2.InvokePropertyChanged(nameof(MeTemp.Temp));
                exercise3.InvokePropertyChanged(nameof(MeTemp.Temp));
                exercise4.InvokePropertyChanged(nameof(MeTemp.Temp));
                await Navigation.PushModalAsync(new DemoPage2(new ExerciseDataModel(exercise1)));
                // Keeps reading index 0 of the modal stack until it holds a DemoPage, which is
                // then cast and populated below.
                var input = Navigation.ModalStack[0];
                while (input is DemoPage == false) input = Navigation.ModalStack[0];

                // Awaiting StartNew with an async lambda waits only until the lambda's first
                // await, so the popup closes below without waiting for the 1.5 s delay.
                await Task.Factory.StartNew(async () =>
                {
                    await Task.Delay(1500);
                    // Populate and modal popping touch the UI, so they are marshalled back to the
                    // main thread.
                    Device.BeginInvokeOnMainThread(async() =>
                    {
                        await (Navigation.ModalStack[0] as DemoPage).Populate();
                        // Pops every modal above index 0 without animation, leaving only the
                        // training page; the 300 ms pause gives Populate's layout time to finish.
                        await Task.Delay(300);
                        while (Navigation.ModalStack.Count > 1) await Navigation.ModalStack[1].Navigation.PopModalAsync(false);
                    });
                });

            }
            // Closes this popup whether or not the binding context was a DemoWorkoutViewModel.
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Registers the templates, selectors and converters as page resources. It then stacks a
        /// four-row grid with the background image, title, tool row and list, wrapped in stack
        /// layouts inside a full-size AbsoluteLayout.
        /// </summary>
        private void InitializeComponent()
        {
            RegularTemplate = new DataTemplate(LoadRegularTemplate);
            HeaderTemplate = new DataTemplate(LoadHeaderTemplate);

            var headerSelector = new CyravioHeaderDataTemplateSelector
            {
                RegularDateTemplate = RegularTemplate,
                FooterExerciseTemplate = HeaderTemplate
            };
            var setSelector = new SetDataTemplateSelector();

            var resources = new ResourceDictionary();
            resources.Add("CyravioRegularTemplate", RegularTemplate);
            resources.Add("CyravioHeaderTemplate", HeaderTemplate);
            resources.Add("cyravioHeaderDataTemplateSelector", headerSelector);
            resources.Add("SetDataTemplateSelector", setSelector);
            resources.Add("IdToBodyConverter", new IdToBodyPartConverter());
            resources.Add("IdToTransBodyConverter", new IdToTransparentBodyPartConverter());
            Resources = resources;

            CloseWhenBackgroundIsClicked = false;

            StatusBarHeight = new RowDefinition { Height = new GridLength(20) };
            NavGrid = new Grid { StyleId = "NavGrid" };
            NavGrid.RowDefinitions.Add(StatusBarHeight);
            NavGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            NavGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            NavGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            NavGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            NavGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var navImage = new Image
            {
                Source = "nav.png",
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill
            };
            Grid.SetRow(navImage, 0);
            Grid.SetColumn(navImage, 0);
            Grid.SetColumnSpan(navImage, 2);
            Grid.SetRowSpan(navImage, 3);
            NavGrid.Children.Add(navImage);

            var titleStack = new StackLayout
            {
                Spacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new OnPlatform<Thickness> { Android = new Thickness(15, 0, 20, 0), iOS = new Thickness(8, 0, 8, 0) }
            };
            Grid.SetRow(titleStack, 1);
            Grid.SetColumn(titleStack, 0);
            Grid.SetColumnSpan(titleStack, 2);

            LblWorkoutName = new Label
            {
                StyleId = "LblWorkoutName",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = Xamarin.Forms.Application.Current.Resources["BoldLabelStyle"] as Style,
                FontSize = 24
            };
            titleStack.Children.Add(LblWorkoutName);
            NavGrid.Children.Add(titleStack);

            var toolStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new OnPlatform<Thickness> { Android = new Thickness(15, 5, 20, 8), iOS = new Thickness(8, -3, 8, 8) }
            };
            Grid.SetRow(toolStack, 2);
            Grid.SetColumn(toolStack, 0);
            Grid.SetColumnSpan(toolStack, 2);

            toolStack.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            });

            toolStack.Children.Add(new Image
            {
                Source = "plate.png",
                IsVisible = false,
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 44,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            });

            BtnTimer = new SolmeVelButton
            {
                StyleId = "BtnTimer",
                IsVisible = false,
                Image = "stopwatch.png",
                HeightRequest = 40,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                FontSize = 24,
                WidthRequest = new OnPlatform<double> { Android = 40, iOS = 48 }
            };
            toolStack.Children.Add(BtnTimer);
            NavGrid.Children.Add(toolStack);

            ExerciseListView = new SolmeVelListViewCache
            {
                StyleId = "ExerciseListView",
                HasUnevenRows = true,
                BackgroundColor = Color.FromHex("#d8d8d8"),
                SeparatorColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                IsGroupingEnabled = true
            };
            Grid.SetRow(ExerciseListView, 3);
            Grid.SetColumn(ExerciseListView, 0);
            Grid.SetColumnSpan(ExerciseListView, 2);
            ExerciseListView.SetBinding(Xamarin.Forms.ListView.HeaderProperty, new Binding("."));
            ExerciseListView.ItemTemplate = setSelector;
            ExerciseListView.Footer = "";
            ExerciseListView.GroupHeaderTemplate = headerSelector;
            ExerciseListView.RowHeight = -1;
            ExerciseListView.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty, GroupHeaderStyle.Grouped);

            var listTap = new TapGestureRecognizer();
            listTap.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(listTap);
            NavGrid.Children.Add(ExerciseListView);

            var innerStack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            innerStack.Children.Add(NavGrid);

            var middleStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            middleStack.Children.Add(innerStack);

            var outerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#d8d8d8"),
                Padding = new Thickness(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(outerStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(outerStack, new Rectangle(0, 0, 1, 1));
            outerStack.Children.Add(middleStack);
            outerStack.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 0
            });

            var pageLayout = new AbsoluteLayout();
            pageLayout.Children.Add(outerStack);

            Content = pageLayout;
        }
    }
}
