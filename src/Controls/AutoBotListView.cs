using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // The coach's conversation on the home and onboarding pages.
    public class AutoBotListView : ListView
    {
        public static readonly BindableProperty IsOnBoardingProperty =
            BindableProperty.Create(nameof(IsOnBoarding), typeof(bool), typeof(AutoBotListView), false);

        // True on the onboarding page, whose conversation the phones lay out from the top.
        public bool IsOnBoarding
        {
            get => (bool)GetValue(IsOnBoardingProperty);
            set => SetValue(IsOnBoardingProperty, value);
        }
    }
}
