// Stand-in for the SlideOverKit package (a menu that slides over a page), which is not served here:
// MenuContainerPage is a ContentPage holding its SlideMenu; ShowMenu lays the menu over the page's
// content (both in one Grid, so the phone shows and taps the menu's items) and HideMenu puts the
// content back alone.
using Xamarin.Forms;

namespace SlideOverKit
{
    public class SlideMenuView : ContentView
    {
        public bool IsShown { get; internal set; }
    }

    public class MenuContainerPage : ContentPage
    {
        View pageContent;

        public SlideMenuView SlideMenu { get; set; }

        public void ShowMenu()
        {
            if (SlideMenu == null || SlideMenu.IsShown)
                return;
            pageContent = Content;
            var overlay = new Grid();
            if (pageContent != null)
                overlay.Children.Add(pageContent);
            overlay.Children.Add(SlideMenu);
            Content = overlay;
            SlideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (SlideMenu == null || !SlideMenu.IsShown)
                return;
            (Content as Grid)?.Children.Clear();
            Content = pageContent;
            pageContent = null;
            SlideMenu.IsShown = false;
        }
    }
}
