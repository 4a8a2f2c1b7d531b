/*
 * Builds the page's view tree in code: a grid with a nav image, a title bar with a menu button, a
 * hidden timer toolbar and a grouped exercise list, filling an absolute layout.
 */
using System.ComponentModel;
using SolmeVel.Cells;
using SolmeVel.Converters;
using SolmeVel.Layout;
using SolmeVel.Screens.Workouts;
using Xamarin.Forms;

namespace SolmeVel.Screens.Demo
{
    public partial class DemoPage2 : SolmeVelPage, INotifyPropertyChanged
    {
        private Grid NavGrid;
        private RowDefinition StatusBarHeight;
        private DataTemplate RegularTemplate;
        private DataTemplate HeaderTemplate;
        private Label LblWorkoutName;
        private SolmeVelButton BtnTimer;
        private SolmeVelListViewCache ExerciseListView;

        private static T ForPlatform<T>(T android, T ios)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return ios;
            if (Device.RuntimePlatform == Device.Android)
                return android;
            // Any platform other than iOS or Android gets the type's default, such as a zero
            // Thickness or a width request of 0.
            return default(T);
        }

        private void InitializeComponent()
        {
            var listBackground = Color.FromRgb(216, 216, 216);

            RegularTemplate = new DataTemplate(LoadRegularTemplate);
            HeaderTemplate = new DataTemplate(LoadHeaderTemplate);

            var headerSelector = new CyravioHeaderDataTemplateSelector
            {
                RegularDateTemplate = RegularTemplate,
                FooterExerciseTemplate = HeaderTemplate
            };

            Resources = new ResourceDictionary();
            Resources.Add("CyravioRegularTemplate", RegularTemplate);
            Resources.Add("CyravioHeaderTemplate", HeaderTemplate);
            Resources.Add("cyravioHeaderDataTemplateSelector", headerSelector);
            Resources.Add("SetDataTemplateSelector", new SetDataTemplateSelector());
            Resources.Add("IdToBodyConverter", new IdToBodyPartConverter());
            Resources.Add("IdToTransBodyConverter", new IdToTransparentBodyPartConverter());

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

            var titleBar = new StackLayout
            {
                Spacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = ForPlatform(new Thickness(15, 0, 4, 0), new Thickness(15, 0, 8, 0))
            };
            Grid.SetRow(titleBar, 1);
            Grid.SetColumn(titleBar, 0);
            Grid.SetColumnSpan(titleBar, 2);

            LblWorkoutName = new Label
            {
                StyleId = "LblWorkoutName",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            LblWorkoutName.Style = (Style)Application.Current.Resources["BoldLabelStyle"];
            LblWorkoutName.FontSize = 24;
            titleBar.Children.Add(LblWorkoutName);

            var menuButton = new SolmeVelButton
            {
                Image = "menu.png",
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                WidthRequest = 50
            };
            menuButton.Clicked += Menu_Clicked;
            titleBar.Children.Add(menuButton);
            NavGrid.Children.Add(titleBar);

            var toolBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = ForPlatform(new Thickness(15, 5, 20, 8), new Thickness(8, -3, 8, 8))
            };
            Grid.SetRow(toolBar, 2);
            Grid.SetColumn(toolBar, 0);
            Grid.SetColumnSpan(toolBar, 2);

            toolBar.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            });

            toolBar.Children.Add(new Image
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
                WidthRequest = ForPlatform(40d, 48d)
            };
            toolBar.Children.Add(BtnTimer);
            NavGrid.Children.Add(toolBar);

            ExerciseListView = new SolmeVelListViewCache
            {
                StyleId = "ExerciseListView",
                HasUnevenRows = true,
                BackgroundColor = listBackground,
                SeparatorColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                IsGroupingEnabled = true
            };
            Grid.SetRow(ExerciseListView, 3);
            Grid.SetColumn(ExerciseListView, 0);
            Grid.SetColumnSpan(ExerciseListView, 2);
            ExerciseListView.SetBinding(ListView.HeaderProperty, new Binding("."));
            ExerciseListView.ItemTemplate = (DataTemplate)Resources["SetDataTemplateSelector"];
            ExerciseListView.Footer = "";
            ExerciseListView.GroupHeaderTemplate = (DataTemplate)Resources["cyravioHeaderDataTemplateSelector"];
            ExerciseListView.RowHeight = -1;
            ExerciseListView.SetValue(
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty,
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            var listTap = new TapGestureRecognizer();
            listTap.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(listTap);
            NavGrid.Children.Add(ExerciseListView);

            var contentStack = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentStack.Children.Add(NavGrid);

            var outerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            outerStack.Children.Add(contentStack);

            var pageStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = listBackground,
                Padding = new Thickness(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(pageStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(pageStack, new Rectangle(0, 0, 1, 1));
            pageStack.Children.Add(outerStack);
            pageStack.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 0
            });

            var root = new AbsoluteLayout();
            root.Children.Add(pageStack);
            Content = root;
        }
    }
}
