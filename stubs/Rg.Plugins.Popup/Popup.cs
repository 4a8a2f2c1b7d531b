// Stand-in for the Rg.Plugins.Popup package (pages shown as popups over the page on screen), which
// is not served here: a popup is a ContentPage, and showing or closing one hands on to the app's
// modal navigation (Application.Current.MainPage.Navigation), so the phone shows it as the page on
// screen. The popup stack is the popups among the app's modal pages.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        // A phone's popup closes when the dim background around it is tapped; there is no such
        // background here, so this is only kept.
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopups();

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);

        sealed class ModalPopups : IPopupNavigation
        {
            static INavigation Navigation => Application.Current.MainPage.Navigation;

            public IReadOnlyList<PopupPage> PopupStack => Navigation.ModalStack.OfType<PopupPage>().ToList();

            public Task PushAsync(PopupPage page, bool animate = true) => Navigation.PushModalAsync(page, animate);

            // Closes the popup on top; when a page that is not a popup is on top (the popup was
            // already closed with the modal navigation), there is nothing to close.
            public Task PopAsync(bool animate = true) =>
                Navigation.ModalStack.LastOrDefault() is PopupPage ? Navigation.PopModalAsync(animate) : Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);
    }
}
