using Xamarin.Forms;

namespace SolmeVel.Constants
{
    // Settings for how the iPhone shows a page, kept on the page for the iOS renderer to read.
    public static class IOSConstant
    {
        // Whether the page may be left by swiping from the left edge (iOS); true unless disabled.
        public static readonly BindableProperty IsSlideBackEnabledProperty =
            BindableProperty.CreateAttached("IsSlideBackEnabled", typeof(bool), typeof(IOSConstant), true);

        // Keeps the user from leaving page with the iOS swipe-back gesture.
        public static void DisabelSlideBack(Page page)
        {
            page.SetValue(IsSlideBackEnabledProperty, false);
        }
    }
}
