/*
 * Builds an onboarding chat screen in code: a grid with a bot chat list, a thin separator and a
 * bottom options area, plus hidden terms and sign-in overlays. InitializeComponent must run before
 * ConfigureDesign, because ConfigureDesign replaces the resource dictionary that the list's item
 * template was read from.
 */
using System.Linq;
using Acr.UserDialogs;
using SolmeVel.Cells;
using SolmeVel.Constants;
using SolmeVel.Controls;
using SolmeVel.Layout;
using SegmentedControl.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User.OnBoarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BoardingBotPage : SolmeVelPage
    {
        private Grid MainGrid;
        private RowDefinition BottomViewHeight;
        private AutoBotListView lstChats;
        private StackLayout stackOptions;
        private StackLayout TermsConditionStack;
        private Label ByContinueAgree;
        private StackLayout TermsPrivacyPolicy;
        private Label TermsOfUse;
        private Label LblAnd;
        private Label PrivacyPolicy;
        private StackLayout StackSignupMenu;
        private Grid LoginButton;
        private SolmeVelButton LoginWithEmailButton;
        private SolmeVelButton LoginWithFBButton;
        private SolmeVelButton LoginWithGoogleButton;

        public BoardingBotPage()
        {
            InitializeComponent();
            ConfigureDesign();
        }

        BotDataTemplateSelector botDataTemplateSelector;

        /// <summary>
        /// The terms and sign-up stacks start hidden and, having no row set, sit over the chat list
        /// in row 0; each sign-in row lays a disabled icon button over its text button.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("BotTemplateSelector", new BotDataTemplateSelector());

            var chatBackground = Color.FromHex("#F4F4F4");
            var facebookBlue = Color.FromHex("#3C5A99");
            var facebookBlueFaded = Color.FromHex("#7F3C5A99");
            var googleRed = Color.FromHex("#E74B37");

            MainGrid = new Grid
            {
                BackgroundColor = chatBackground,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 1,
                Padding = new Thickness(2, 10, 2, 0)
            };
            AbsoluteLayout.SetLayoutFlags(MainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(MainGrid, new Rectangle(0, 0, 1, 1));

            BottomViewHeight = new RowDefinition { Height = new GridLength(65) };
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            MainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            MainGrid.RowDefinitions.Add(BottomViewHeight);

            // Chat list
            lstChats = new AutoBotListView();
            Grid.SetRow(lstChats, 0);
            lstChats.SetValue(AutoBotListView.IsOnBoardingProperty, true);
            lstChats.BackgroundColor = chatBackground;
            lstChats.ItemTemplate = (DataTemplate)Resources["BotTemplateSelector"];
            lstChats.ItemAppearing += Handle_ItemAppearing;
            lstChats.HasUnevenRows = true;
            lstChats.VerticalOptions = LayoutOptions.EndAndExpand;
            lstChats.FlowDirection = FlowDirection.LeftToRight;
            lstChats.SeparatorColor = Color.Transparent;
            MainGrid.Children.Add(lstChats);

            var separator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 0,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(separator, 1);
            MainGrid.Children.Add(separator);

            stackOptions = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetRow(stackOptions, 2);
            MainGrid.Children.Add(stackOptions);

            // Terms and privacy notice
            TermsConditionStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Vertical
            };

            ByContinueAgree = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "By continuing, you agree to our ",
                FontSize = 12,
                Style = GetStyle("LabelStyle")
            };
            TermsConditionStack.Children.Add(ByContinueAgree);

            TermsPrivacyPolicy = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal
            };

            TermsOfUse = new Label
            {
                Text = "terms of use",
                Style = GetStyle("LearnMoreText")
            };
            TermsPrivacyPolicy.Children.Add(TermsOfUse);

            LblAnd = new Label
            {
                Text = " and ",
                FontSize = 12,
                Style = GetStyle("LabelStyle")
            };
            TermsPrivacyPolicy.Children.Add(LblAnd);

            PrivacyPolicy = new Label
            {
                Text = "privacy policy.",
                Style = GetStyle("LearnMoreText"),
                Margin = new Thickness(0, 0, 0, 20)
            };
            TermsPrivacyPolicy.Children.Add(PrivacyPolicy);

            TermsConditionStack.Children.Add(TermsPrivacyPolicy);
            MainGrid.Children.Add(TermsConditionStack);

            // Sign-up menu
            StackSignupMenu = new StackLayout
            {
                Padding = new Thickness(20),
                IsVisible = false
            };

            LoginButton = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 170
            };

            var gradientBackground = new Xamarin.Forms.PancakeView.PancakeView
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false,
                BackgroundGradientAngle = 90,
                CornerRadius = new CornerRadius(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 50,
                BorderThickness = 0f,
                BackgroundGradientStops = new Xamarin.Forms.PancakeView.GradientStopCollection
                {
                    new Xamarin.Forms.PancakeView.GradientStop { Color = Color.FromHex("#0C2432"), Offset = 0f },
                    new Xamarin.Forms.PancakeView.GradientStop { Color = Color.FromHex("#195276"), Offset = 1f }
                }
            };
            LoginButton.Children.Add(gradientBackground, 0, 0);

            LoginWithEmailButton = new SolmeVelButton
            {
                HeightRequest = 50,
                Text = "Sign in with email",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                BorderWidth = 0,
                BorderColor = Color.LightGray,
                CornerRadius = 0,
                Style = GetStyle("highEmphasisButtonStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = OnPlatformValue(17d, 15d)
            };
            LoginButton.Children.Add(LoginWithEmailButton, 0, 0);

            var emailIcon = new SolmeVelButton
            {
                Padding = new Thickness(10, 0),
                Image = "mail.png",
                Text = " ",
                TextColor = facebookBlueFaded,
                HeightRequest = 50,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                IsEnabled = false,
                CornerRadius = 0,
                Style = GetStyle("highEmphasisButtonStyle"),
                HorizontalOptions = OnPlatformValue(LayoutOptions.Start, LayoutOptions.FillAndExpand)
            };
            LoginButton.Children.Add(emailIcon, 0, 0);

            LoginWithFBButton = new SolmeVelButton
            {
                HeightRequest = 50,
                Text = "Connect with Facebook",
                CornerRadius = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                BackgroundColor = facebookBlue,
                BorderWidth = 0,
                BorderColor = facebookBlueFaded,
                Style = GetStyle("highEmphasisButtonStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = OnPlatformValue(17d, 15d)
            };
            LoginButton.Children.Add(LoginWithFBButton, 0, 1);

            var facebookIcon = new SolmeVelButton
            {
                Padding = new Thickness(11, 0),
                Image = "facebook_white.png",
                Text = " ",
                TextColor = facebookBlueFaded,
                HeightRequest = 50,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                IsEnabled = false,
                Style = GetStyle("highEmphasisButtonStyle"),
                HorizontalOptions = OnPlatformValue(LayoutOptions.Start, LayoutOptions.FillAndExpand)
            };
            LoginButton.Children.Add(facebookIcon, 0, 1);

            LoginWithGoogleButton = new SolmeVelButton
            {
                HeightRequest = 50,
                Text = "Connect with Google",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.White,
                BackgroundColor = googleRed,
                BorderWidth = 0,
                BorderColor = googleRed,
                CornerRadius = 0,
                Style = GetStyle("highEmphasisButtonStyle"),
                VerticalOptions = LayoutOptions.EndAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = OnPlatformValue(17d, 15d)
            };
            LoginButton.Children.Add(LoginWithGoogleButton, 0, 2);

            var googleIcon = new SolmeVelButton
            {
                Padding = new Thickness(10, 0),
                Image = "google_icon.png",
                Text = " ",
                TextColor = facebookBlueFaded,
                HeightRequest = 50,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                IsEnabled = false,
                Style = GetStyle("highEmphasisButtonStyle"),
                HorizontalOptions = OnPlatformValue(LayoutOptions.Start, LayoutOptions.FillAndExpand)
            };
            LoginButton.Children.Add(googleIcon, 0, 2);

            StackSignupMenu.Children.Add(LoginButton);
            MainGrid.Children.Add(StackSignupMenu);

            Content = MainGrid;
        }

        private static Style GetStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }

        private static T OnPlatformValue<T>(T iOSValue, T androidValue)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return iOSValue;
            if (Device.RuntimePlatform == Device.Android)
                return androidValue;
            // Any other platform gets default(T), so font sizes passed through here become 0
            // there.
            return default(T);
        }

        private void ConfigureDesign()
        {
         

            botDataTemplateSelector = new BotDataTemplateSelector();

            // The chat list keeps the selector read earlier, so botDataTemplateSelector is a
            // separate instance held only by this new dictionary.
            Resources = new ResourceDictionary();

            Resources.Add("BotTemplateSelector", botDataTemplateSelector);

        }

        private void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
        }
    }
}
