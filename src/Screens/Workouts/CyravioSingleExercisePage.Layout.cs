/*
 * Lays out the single-exercise page in code, with the same grid and nav image as
 * CyravioChooseYourWorkoutExercisePage. Here the plate and timer sit in the header row, and the
 * status line shows only a label. The list reads its templates back from Resources by key.
 */
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Converters;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using OxyPlot;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SolmeVel.Constants.ConstWorkout;

namespace SolmeVel.Screens.Workouts
{
    public partial class CyravioSingleExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        private DataTemplate RegularTemplate;
        private DataTemplate HeaderTemplate;
        private Grid NavGrid;
        private RowDefinition StatusBarHeight;
        private Label LblWorkoutName;
        private SolmeVelButton BtnTimer;
        /// <summary>
        /// Its ItemTemplate and GroupHeaderTemplate are looked up by key, so those keys must match
        /// the Resources entries.
        /// </summary>
        private SolmeVelListViewCache ExerciseListView;

        public CyravioSingleExercisePage()
        {
            // Creates ExerciseListView with its templates from Resources.
            InitializeComponent();

            IOSConstant.DisabelSlideBack(this);
        }

        /// <summary>
        /// Builds the page in code. Resources are added before the list view reads its templates by
        /// key. The nav image spans rows 0–2 behind the header and status line, and the list takes
        /// the star row.
        /// </summary>
        private void InitializeComponent()
        {
            var pageBackground = new Color(0.8470588326454163, 0.8470588326454163, 0.8470588326454163, 1d);

            RegularTemplate = new DataTemplate(LoadExerciseCellTemplate);
            HeaderTemplate = new DataTemplate(LoadDataTemplate);

            Resources = new ResourceDictionary();
            Resources.Add("CyravioRegularTemplate", RegularTemplate);
            Resources.Add("CyravioHeaderTemplate", HeaderTemplate);
            Resources.Add("cyravioHeaderDataTemplateSelector", new CyravioHeaderDataTemplateSelector
            {
                RegularDateTemplate = RegularTemplate,
                FooterExerciseTemplate = HeaderTemplate
            });
            Resources.Add("SetDataTemplateSelector", new SetDataTemplateSelector());
            Resources.Add("IdToBodyConverter", new IdToBodyPartConverter());
            Resources.Add("IdToTransBodyConverter", new IdToTransparentBodyPartConverter());

            // Navigation grid
            StatusBarHeight = new RowDefinition { Height = new GridLength(20) };
            NavGrid = new Grid();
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

            // Header bar
            var headerBar = new StackLayout
            {
                Spacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = (Thickness)new OnPlatform<Thickness>
                {
                    Android = new Thickness(15, 0, 20, 0),
                    iOS = new Thickness(8, 0, 8, 0)
                }
            };
            Grid.SetRow(headerBar, 1);
            Grid.SetColumn(headerBar, 0);
            Grid.SetColumnSpan(headerBar, 2);

            var backButton = new ImageButton
            {
                Source = "android_back.png",
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = (double)new OnPlatform<double> { Android = 30, iOS = 40 }
            };
            backButton.Clicked += Back_Clicked;
            headerBar.Children.Add(backButton);

            LblWorkoutName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)Application.Current.Resources["BoldLabelStyle"],
                FontSize = 24
            };
            headerBar.Children.Add(LblWorkoutName);

            var plateImage = new Image
            {
                Source = "plate.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 43,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            var plateTap = new TapGestureRecognizer();
            plateTap.Tapped += PlateTapped;
            plateImage.GestureRecognizers.Add(plateTap);
            headerBar.Children.Add(plateImage);

            BtnTimer = new SolmeVelButton
            {
                HeightRequest = 40,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                FontSize = 24,
                WidthRequest = (double)new OnPlatform<double> { Android = 43, iOS = 48 }
            };
            BtnTimer.SetValue(Button.ImageProperty, (FileImageSource)"stopwatch.png");
            BtnTimer.Clicked += TimerTapped;
            headerBar.Children.Add(BtnTimer);

            NavGrid.Children.Add(headerBar);

            // Status line
            var statusBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = (Thickness)new OnPlatform<Thickness>
                {
                    Android = new Thickness(15, 5, 20, 8),
                    iOS = new Thickness(8, -3, 8, 8)
                }
            };
            Grid.SetRow(statusBar, 2);
            Grid.SetColumn(statusBar, 0);
            Grid.SetColumnSpan(statusBar, 2);

            var statusLabel = new Label
            {
                Text = "In progress",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                TextColor = new Color(1d, 1d, 1d, 0.6666666865348816)
            };
            statusBar.Children.Add(statusLabel);
            NavGrid.Children.Add(statusBar);

            // Set list
            ExerciseListView = new SolmeVelListViewCache
            {
                Margin = new Thickness(0, 7, 0, 0),
                HasUnevenRows = true,
                BackgroundColor = pageBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                IsGroupingEnabled = true
            };
            Grid.SetRow(ExerciseListView, 3);
            Grid.SetColumn(ExerciseListView, 0);
            Grid.SetColumnSpan(ExerciseListView, 2);
            ExerciseListView.SetBinding(ListView.HeaderProperty, new Binding("."));
            ExerciseListView.ItemTemplate = (DataTemplate)Resources["SetDataTemplateSelector"];
            ExerciseListView.Footer = "";
            ExerciseListView.GroupHeaderTemplate = (DataTemplate)Resources["cyravioHeaderDataTemplateSelector"];
            ExerciseListView.SetValue(
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty,
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            var listTap = new TapGestureRecognizer();
            listTap.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(listTap);
            NavGrid.Children.Add(ExerciseListView);

            // Page content
            var gridHolder = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            gridHolder.Children.Add(NavGrid);

            var contentHolder = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentHolder.Children.Add(gridHolder);

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = pageBackground,
                Padding = new Thickness(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            mainStack.Children.Add(contentHolder);
            mainStack.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 0
            });

            var root = new AbsoluteLayout();
            root.Children.Add(mainStack);
            Content = root;
        }
    }
}
