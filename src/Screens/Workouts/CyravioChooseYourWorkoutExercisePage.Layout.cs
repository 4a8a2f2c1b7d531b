/*
 * Builds the page's whole view tree in code, with no XAML. Templates and selectors go into
 * Resources first, and the grouped list view gets the same selector objects directly. A four-row
 * grid holds the nav image behind the title and action rows, and the list fills the last row. The
 * back, edit, plate and timer controls and the list are wired to handlers declared in other parts
 * of this partial class.
 */
using System.Linq;
using SolmeVel.Cells;
using SolmeVel.Converters;
using SolmeVel.Layout;
using FFImageLoading.Transformations;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using static SolmeVel.Constants.SolmeVelResources;
using static SolmeVel.Constants.SolmeVelApi;
using Rg.Plugins.Popup.Extensions;
using System.ComponentModel;

namespace SolmeVel.Screens.Workouts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CyravioChooseYourWorkoutExercisePage : SolmeVelPage, INotifyPropertyChanged
    {
        private DataTemplate RegularTemplate;
        private DataTemplate HeaderTemplate;
        private Grid NavGrid;
        /// <summary>
        /// First grid row, fixed at 20 units, at the top of the nav image.
        /// </summary>
        private RowDefinition StatusBarHeight;
        private Label LblWorkoutName;
        private SolmeVelButton BtnTimer;
        /// <summary>
        /// Items are drawn by SetDataTemplateSelector and group headers by the header selector;
        /// both a tap gesture and ItemTapped are attached.
        /// </summary>
        private SolmeVelListViewCache ExerciseListView;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public CyravioChooseYourWorkoutExercisePage()
        {
            // Calls the private method below, not a generated one, so all fields are set once
            // construction finishes.
            InitializeComponent();
        }

        /// <summary>
        /// Unknown platforms get default(T), so a Thickness becomes zero and a double becomes 0.
        /// </summary>
        private static T PlatformValue<T>(T android, T iOS)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    return android;
                case Device.iOS:
                    return iOS;
                default:
                    // For example, on a platform other than Android or iOS the title bar padding
                    // becomes zero and the back button's HeightRequest becomes 0.
                    return default(T);
            }
        }

        /// <summary>
        /// Builds the page in code; the selectors are created before the list view that uses them.
        /// </summary>
        private void InitializeComponent()
        {
            var lightGray = Color.FromHex("#D8D8D8");

            RegularTemplate = new DataTemplate(LoadRegularTemplate);
            HeaderTemplate = new DataTemplate(LoadHeaderTemplate);

            var headerSelector = new CyravioHeaderDataTemplateSelector
            {
                RegularDateTemplate = RegularTemplate,
                FooterExerciseTemplate = HeaderTemplate
            };
            var setDataTemplateSelector = new SetDataTemplateSelector();

            Resources = new ResourceDictionary
            {
                { "CyravioRegularTemplate", RegularTemplate },
                { "CyravioHeaderTemplate", HeaderTemplate },
                { "cyravioHeaderDataTemplateSelector", headerSelector },
                { "SetDataTemplateSelector", setDataTemplateSelector },
                { "IdToBodyConverter", new IdToBodyPartConverter() },
                { "IdToTransBodyConverter", new IdToTransparentBodyPartConverter() }
            };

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

            var titleBar = new StackLayout
            {
                Spacing = 8,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = PlatformValue(new Thickness(15, 0, 20, 0), new Thickness(8, 0, 8, 0))
            };
            Grid.SetRow(titleBar, 1);
            Grid.SetColumn(titleBar, 0);
            Grid.SetColumnSpan(titleBar, 2);

            var backButton = new ImageButton
            {
                Source = "android_back.png",
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = PlatformValue(30d, 40d)
            };
            backButton.Clicked += Back_Clicked;
            titleBar.Children.Add(backButton);

            LblWorkoutName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldLabelStyle"],
                FontSize = 24
            };
            titleBar.Children.Add(LblWorkoutName);
            NavGrid.Children.Add(titleBar);

            var actionBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = PlatformValue(new Thickness(15, 5, 20, 8), new Thickness(8, -3, 8, 8))
            };
            Grid.SetRow(actionBar, 2);
            Grid.SetColumn(actionBar, 0);
            Grid.SetColumnSpan(actionBar, 2);

            var statusStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };

            var inProgressLabel = new Label
            {
                Text = "In progress",
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 16,
                TextColor = Color.FromRgba(255, 255, 255, 170),
                Margin = PlatformValue(new Thickness(0), new Thickness(10, 0, 0, 0))
            };
            statusStack.Children.Add(inProgressLabel);

            var editButton = new SolmeVelButton
            {
                Image = "ic_edit_white.png",
                HeightRequest = 30,
                Text = "Edit workout",
                TextColor = Color.FromHex("#97D2F3"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 2),
                FontSize = 16,
                WidthRequest = PlatformValue(130d, 150d),
                Margin = PlatformValue(new Thickness(0), new Thickness(-5, 0, 0, 0))
            };
            editButton.Clicked += NewTapped;
            statusStack.Children.Add(editButton);
            actionBar.Children.Add(statusStack);

            var plateImage = new Image
            {
                Source = "plate.png",
                BackgroundColor = Color.Transparent,
                HeightRequest = 40,
                WidthRequest = 44,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start
            };
            var plateTap = new TapGestureRecognizer();
            plateTap.Tapped += PlateTapped;
            plateImage.GestureRecognizers.Add(plateTap);
            actionBar.Children.Add(plateImage);

            BtnTimer = new SolmeVelButton
            {
                Image = "stopwatch.png",
                HeightRequest = 40,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                FontSize = 24,
                WidthRequest = PlatformValue(40d, 48d)
            };
            BtnTimer.Clicked += TimerTapped;
            actionBar.Children.Add(BtnTimer);
            NavGrid.Children.Add(actionBar);

            ExerciseListView = new SolmeVelListViewCache
            {
                Margin = new Thickness(0, 7, 0, 0),
                HasUnevenRows = true,
                BackgroundColor = lightGray,
                SeparatorColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                IsGroupingEnabled = true,
                ItemTemplate = setDataTemplateSelector,
                Footer = "",
                GroupHeaderTemplate = headerSelector,
                RowHeight = -1
            };
            ExerciseListView.SetBinding(Xamarin.Forms.ListView.HeaderProperty, new Binding("."));
            ExerciseListView.On<iOS>().SetGroupHeaderStyle(GroupHeaderStyle.Grouped);
            Grid.SetRow(ExerciseListView, 3);
            Grid.SetColumn(ExerciseListView, 0);
            Grid.SetColumnSpan(ExerciseListView, 2);
            var listTap = new TapGestureRecognizer();
            listTap.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(listTap);
            ExerciseListView.ItemTapped += ExerciseListView_ItemTapped;
            NavGrid.Children.Add(ExerciseListView);

            var navContainer = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            navContainer.Children.Add(NavGrid);

            var outerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            outerStack.Children.Add(navContainer);

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = lightGray,
                Padding = new Thickness(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            mainStack.Children.Add(outerStack);
            mainStack.Children.Add(new BoxView
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 0
            });

            var pageLayout = new AbsoluteLayout();
            pageLayout.Children.Add(mainStack);
            Content = pageLayout;
        }
    }
}
