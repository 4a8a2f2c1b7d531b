/*
 * Builds the page's layout in code: a grey background, a header grid with title, menu and hidden
 * timer, and a grouped exercise list.
 */
using System.Linq;
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Converters;
using SolmeVel.Layout;
using SolmeVel.Screens.Workouts;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SolmeVel.Screens.Demo
{
    public partial class DemoPage : SolmeVelPage
    {
        /// <summary>
        /// Both data templates load lazily through their loader objects, and the list's group
        /// headers come from a selector holding both.
        /// </summary>
        private void InitializeComponent()
        {
            RegularTemplate = new DataTemplate();
            HeaderTemplate = new DataTemplate();
            NavGrid = new Grid();
            StatusBarHeight = new RowDefinition();
            LblWorkoutName = new Label();
            BtnTimer = new SolmeVelButton();
            ExerciseListView = new SolmeVelListViewCache();
            AbsoluteLayout rootAbsoluteLayout = new AbsoluteLayout();

            INameScope nameScope = new NameScope();
            NameScope.SetNameScope((global::Xamarin.Forms.BindableObject)this, (global::Xamarin.Forms.Internals.INameScope)nameScope);
            nameScope.RegisterName("RegularTemplate", (object)RegularTemplate);
            nameScope.RegisterName("HeaderTemplate", (object)HeaderTemplate);
            nameScope.RegisterName("NavGrid", (object)NavGrid);
            if (NavGrid.StyleId == null)
            {
                NavGrid.StyleId = "NavGrid";
            }
            nameScope.RegisterName("StatusBarHeight", (object)StatusBarHeight);
            nameScope.RegisterName("LblWorkoutName", (object)LblWorkoutName);
            if (LblWorkoutName.StyleId == null)
            {
                LblWorkoutName.StyleId = "LblWorkoutName";
            }
            nameScope.RegisterName("BtnTimer", (object)BtnTimer);
            if (BtnTimer.StyleId == null)
            {
                BtnTimer.StyleId = "BtnTimer";
            }
            nameScope.RegisterName("ExerciseListView", (object)ExerciseListView);
            if (ExerciseListView.StyleId == null)
            {
                ExerciseListView.StyleId = "ExerciseListView";
            }

            ResourceDictionary rootResources = new ResourceDictionary();
            Resources = rootResources;
            rf regularTemplateLoader = new rf();
            regularTemplateLoader.parentValues = new object[] { RegularTemplate, rootResources, this };
            regularTemplateLoader.root = this;
            ((IDataTemplate)RegularTemplate).LoadTemplate = regularTemplateLoader.LoadDataTemplate;
            rootResources.Add("CyravioRegularTemplate", RegularTemplate);
            rg headerTemplateLoader = new rg();
            headerTemplateLoader.parentValues = new object[] { HeaderTemplate, rootResources, this };
            headerTemplateLoader.root = this;
            ((IDataTemplate)HeaderTemplate).LoadTemplate = headerTemplateLoader.LoadDataTemplate;
            rootResources.Add("CyravioHeaderTemplate", HeaderTemplate);
            global::SolmeVel.Screens.Workouts.CyravioHeaderDataTemplateSelector cyravioSelector = new global::SolmeVel.Screens.Workouts.CyravioHeaderDataTemplateSelector();
            cyravioSelector.RegularDateTemplate = RegularTemplate;
            cyravioSelector.FooterExerciseTemplate = HeaderTemplate;
            rootResources.Add("cyravioHeaderDataTemplateSelector", cyravioSelector);
            rootResources.Add("SetDataTemplateSelector", new global::SolmeVel.Cells.SetDataTemplateSelector());
            rootResources.Add("IdToBodyConverter", new global::SolmeVel.Converters.IdToBodyPartConverter());
            rootResources.Add("IdToTransBodyConverter", new global::SolmeVel.Converters.IdToTransparentBodyPartConverter());
            Resources = rootResources;

            global::Xamarin.Forms.StackLayout backgroundStackLayout = new global::Xamarin.Forms.StackLayout
            {
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
                BackgroundColor = (global::Xamarin.Forms.Color)new global::Xamarin.Forms.ColorTypeConverter().ConvertFromInvariantString("#D8D8D8"),
                Padding = new global::Xamarin.Forms.Thickness(0.0, 0.0, 0.0, 0.0),
            };
            AbsoluteLayout.SetLayoutFlags(backgroundStackLayout, AbsoluteLayoutFlags.All);
            global::Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(backgroundStackLayout, new global::Xamarin.Forms.Rectangle(0.0, 0.0, 1.0, 1.0));

            global::Xamarin.Forms.StackLayout rootStackLayout = new global::Xamarin.Forms.StackLayout
            {
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
            };

            global::Xamarin.Forms.StackLayout containerStackLayout = new global::Xamarin.Forms.StackLayout
            {
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                Padding = new global::Xamarin.Forms.Thickness(0.0),
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand,
            };

            StatusBarHeight.Height = new global::Xamarin.Forms.GridLength(20, global::Xamarin.Forms.GridUnitType.Absolute);
            NavGrid.RowDefinitions.Add(StatusBarHeight);
            global::Xamarin.Forms.RowDefinition rowDefinition2 = new global::Xamarin.Forms.RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Auto),
            };
            NavGrid.RowDefinitions.Add(rowDefinition2);
            global::Xamarin.Forms.RowDefinition rowDefinition3 = new global::Xamarin.Forms.RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Auto),
            };
            NavGrid.RowDefinitions.Add(rowDefinition3);
            global::Xamarin.Forms.RowDefinition rowDefinition4 = new global::Xamarin.Forms.RowDefinition
            {
                Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star),
            };
            NavGrid.RowDefinitions.Add(rowDefinition4);
            global::Xamarin.Forms.ColumnDefinition columnDefinition = new global::Xamarin.Forms.ColumnDefinition
            {
                Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star),
            };
            NavGrid.ColumnDefinitions.Add(columnDefinition);
            global::Xamarin.Forms.ColumnDefinition columnDefinition1 = new global::Xamarin.Forms.ColumnDefinition
            {
                Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star),
            };
            NavGrid.ColumnDefinitions.Add(columnDefinition1);

            global::Xamarin.Forms.Image logoImage = new global::Xamarin.Forms.Image
            {
                Source = "nav.png",
            };
            global::Xamarin.Forms.Grid.SetRow(logoImage, 0);
            global::Xamarin.Forms.Grid.SetColumn(logoImage, 0);
            global::Xamarin.Forms.Grid.SetColumnSpan(logoImage, 2);
            logoImage.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            logoImage.Aspect = Aspect.AspectFill;
            global::Xamarin.Forms.Grid.SetRowSpan(logoImage, 3);
            NavGrid.Children.Add(logoImage);

            global::Xamarin.Forms.StackLayout navigationMenu = new global::Xamarin.Forms.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            global::Xamarin.Forms.Grid.SetRow(navigationMenu, 1);
            global::Xamarin.Forms.Grid.SetColumn(navigationMenu, 0);
            global::Xamarin.Forms.Grid.SetColumnSpan(navigationMenu, 2);
            navigationMenu.Spacing = 8.0;
            navigationMenu.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            navigationMenu.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            navigationMenu.Padding = (Thickness)new OnPlatform<Thickness>
            {
                Android = new Thickness(15.0, 0.0, 4.0, 0.0),
                iOS = new Thickness(15.0, 0.0, 8.0, 0.0),
            };

            LblWorkoutName.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
            LblWorkoutName.TextColor = global::Xamarin.Forms.Color.White;
            LblWorkoutName.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            LblWorkoutName.VerticalTextAlignment = TextAlignment.Center;
            LblWorkoutName.LineBreakMode = LineBreakMode.TailTruncation;
            LblWorkoutName.Style = (Style)Application.Current.Resources["BoldLabelStyle"];
            LblWorkoutName.FontSize = 24.0;
            navigationMenu.Children.Add(LblWorkoutName);

            global::SolmeVel.Layout.SolmeVelButton BtnMenu = new global::SolmeVel.Layout.SolmeVelButton
            {
                Image = "menu.png",
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End,
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                Padding = new global::Xamarin.Forms.Thickness(0.0),
                Margin = new global::Xamarin.Forms.Thickness(0.0),
            };
            BtnMenu.Clicked += Menu_Clicked;
            BtnMenu.WidthRequest = 50.0;
            navigationMenu.Children.Add(BtnMenu);
            NavGrid.Children.Add(navigationMenu);

            StackLayout timerStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            global::Xamarin.Forms.Grid.SetRow(timerStackLayout, 2);
            global::Xamarin.Forms.Grid.SetColumn(timerStackLayout, 0);
            global::Xamarin.Forms.Grid.SetColumnSpan(timerStackLayout, 2);
            timerStackLayout.VerticalOptions = LayoutOptions.Start;
            timerStackLayout.Padding = (Thickness)new OnPlatform<Thickness>
            {
                Android = new Thickness(15.0, 5.0, 20.0, 8.0),
                iOS = new Thickness(8.0, -3.0, 8.0, 8.0),
            };

            global::Xamarin.Forms.StackLayout TimerContainer = new global::Xamarin.Forms.StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };
            TimerContainer.HorizontalOptions = LayoutOptions.StartAndExpand;
            TimerContainer.Spacing = 0.0;
            timerStackLayout.Children.Add(TimerContainer);

            global::Xamarin.Forms.Image TimerBackground = new global::Xamarin.Forms.Image
            {
                Source = "plate.png",
                IsVisible = false,
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                HeightRequest = 40.0,
                WidthRequest = 44.0,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End,
                VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start,
            };
            timerStackLayout.Children.Add(TimerBackground);

            BtnTimer.IsVisible = false;
            BtnTimer.Image = "stopwatch.png";
            BtnTimer.HeightRequest = 40.0;
            BtnTimer.TextColor = global::Xamarin.Forms.Color.White;
            BtnTimer.BackgroundColor = global::Xamarin.Forms.Color.Transparent;
            BtnTimer.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.End;
            BtnTimer.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            BtnTimer.Padding = new global::Xamarin.Forms.Thickness(0.0);
            BtnTimer.Margin = new global::Xamarin.Forms.Thickness(0.0);
            BtnTimer.FontSize = 24.0;
            BtnTimer.WidthRequest = (double)new global::Xamarin.Forms.OnPlatform<double>
            {
                Android = 40.0,
                iOS = 48.0,
            };
            timerStackLayout.Children.Add(BtnTimer);
            NavGrid.Children.Add(timerStackLayout);

            global::Xamarin.Forms.Grid.SetRow(ExerciseListView, 3);
            global::Xamarin.Forms.Grid.SetColumn(ExerciseListView, 0);
            global::Xamarin.Forms.Grid.SetColumnSpan(ExerciseListView, 2);
            ExerciseListView.HasUnevenRows = true;
            ExerciseListView.BackgroundColor = (global::Xamarin.Forms.Color)new global::Xamarin.Forms.ColorTypeConverter().ConvertFromInvariantString("#D8D8D8");
            ExerciseListView.SeparatorColor = global::Xamarin.Forms.Color.Transparent;
            ExerciseListView.VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            ExerciseListView.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            ExerciseListView.SeparatorVisibility = SeparatorVisibility.None;
            ExerciseListView.IsGroupingEnabled = true;
            ExerciseListView.SetBinding(global::SolmeVel.Layout.SolmeVelListViewCache.HeaderProperty, new global::Xamarin.Forms.Binding("."));
            ExerciseListView.ItemTemplate = (DataTemplate)rootResources["SetDataTemplateSelector"];
            ExerciseListView.Footer = "";
            ExerciseListView.GroupHeaderTemplate = cyravioSelector;
            ExerciseListView.RowHeight = -1;
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SetGroupHeaderStyle(ExerciseListView, global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            global::Xamarin.Forms.TapGestureRecognizer interactionRecogniser = new global::Xamarin.Forms.TapGestureRecognizer();
            interactionRecogniser.Tapped += ListTapped;
            ExerciseListView.GestureRecognizers.Add(interactionRecogniser);
            NavGrid.Children.Add(ExerciseListView);

            containerStackLayout.Children.Add(NavGrid);
            rootStackLayout.Children.Add(containerStackLayout);
            backgroundStackLayout.Children.Add(rootStackLayout);
            BoxView bottomBuffer = new BoxView
            {
                BackgroundColor = global::Xamarin.Forms.Color.Transparent,
                HeightRequest = 0.0,
            };
            backgroundStackLayout.Children.Add(bottomBuffer);
            rootAbsoluteLayout.Children.Add(backgroundStackLayout);
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, rootAbsoluteLayout);
        }
    }
}
