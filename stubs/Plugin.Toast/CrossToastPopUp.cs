// Stand-in for the Plugin.Toast package (a short message that shows over the page and fades),
// which is not served here: the message goes to the phone as the message "Toast" of
// Xamarin.Forms' MessagingCenter, sent from Application.Current on the main thread, and the
// phone stand-in shows it.
using Plugin.Toast.Abstractions;
using Xamarin.Forms;

namespace Plugin.Toast.Abstractions
{
    public enum ToastLength { Short }
}

namespace Plugin.Toast
{
    public static class CrossToastPopUp
    {
        public static ToastPopUp Current { get; } = new ToastPopUp();
    }

    public class ToastPopUp
    {
        public void ShowToastMessage(string message, ToastLength length = ToastLength.Short) =>
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Application.Current != null)
                    MessagingCenter.Send(Application.Current, "Toast", message);
            });
    }
}
