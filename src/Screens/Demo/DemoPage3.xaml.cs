/*
 * Builds the page layout in code: a four-row grid holds a header image, a title bar, a toolbar of
 * hidden buttons and a grouped exercise list, which fills the root absolute layout.
 */
using Acr.UserDialogs;
using SolmeVel.Cells;
using SolmeVel.Converters;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using SolmeVel.Screens.Workouts;
using SolmeVelWebApiSharedModel;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SlideOverKit;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Connectivity = Xamarin.Essentials.Connectivity;

namespace SolmeVel.Screens.Demo
{
    public partial class DemoPage3 : SolmeVelPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The title label takes the app-wide bold style only when that resource exists, and its
        /// local font size of 24 outranks any size the style sets.
        /// </summary>
        private void InitializeComponent()
        {
            RegularTemplate = new DataTemplate();
            HeaderTemplate = new DataTemplate();

            var headerSelector = new CyravioHeaderDataTemplateSelector
            {
                RegularDateTemplate = RegularTemplate,
                FooterExerciseTemplate = HeaderTemplate
            };
            var setSelector = new SetDataTemplateSelector();

            Resources = new ResourceDictionary
            {
                { "CyravioRegularTemplate", RegularTemplate },
                { "CyravioHeaderTemplate", HeaderTemplate },
                { "cyravioHeaderDataTemplateSelector", headerSelector },
                { "SetDataTemplateSelector", setSelector },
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
                Padding = new OnPlatform<Thickness>
                {
                    Android = new Thickness(15, 0, 20, 0),
                    iOS = new Thickness(15, 0, 8, 0)
                }
            };
            Grid.SetRow(titleBar, 1);
            Grid.SetColumn(titleBar, 0);
            Grid.SetColumnSpan(titleBar, 2);

            LblWorkoutName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            object boldLabelStyle;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue("BoldLabelStyle", out boldLabelStyle))
                LblWorkoutName.Style = (Style)boldLabelStyle;
            LblWorkoutName.FontSize = 24;
            titleBar.Children.Add(LblWorkoutName);

            var menuButton = new SolmeVelButton
            {
                Image = "menu.png",
                IsVisible = false,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            menuButton.Clicked += Menu_Clicked;
            titleBar.Children.Add(menuButton);
            NavGrid.Children.Add(titleBar);

            var toolBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal,
                Padding = new OnPlatform<Thickness>
                {
                    Android = new Thickness(15, 5, 20, 8),
                    iOS = new Thickness(8, -3, 8, 8)
                }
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
                WidthRequest = new OnPlatform<double>
                {
                    Android = 40,
                    iOS = 48
                }
            };
            toolBar.Children.Add(BtnTimer);
            NavGrid.Children.Add(toolBar);

            ExerciseListView = new SolmeVelListViewCache
            {
                HasUnevenRows = true,
                BackgroundColor = Color.FromHex("#D8D8D8"),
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
            ExerciseListView.ItemTemplate = setSelector;
            ExerciseListView.Footer = "";
            ExerciseListView.GroupHeaderTemplate = headerSelector;
            ExerciseListView.RowHeight = -1;
            ExerciseListView.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            var listTap = new TapGestureRecognizer();
            listTap.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(listTap);
            NavGrid.Children.Add(ExerciseListView);

            var navHolder = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            navHolder.Children.Add(NavGrid);

            var contentStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contentStack.Children.Add(navHolder);

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#D8D8D8"),
                Padding = new Thickness(0, 0, 0, 0)
            };
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            mainStack.Children.Add(contentStack);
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
