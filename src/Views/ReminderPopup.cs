/*
 * Shows a popup with one text entry, prefilled from the stored reminder time, and two buttons.
 * RemindMe checks the entry and saves it in a fixed two-digit form before closing. Cancel closes
 * without saving. An invalid time keeps the popup open behind an alert.
 */
using System;
using System.Globalization;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SolmeVel.Layout;
using SolmeVel.Resx;
using Xamarin.Forms;

namespace SolmeVel.Views
{
    // The workout reminder, opened from the settings: the time of day to be reminded to work out,
    // kept on the phone as "WorkoutReminderTime" (HH:mm). An empty time turns the reminder off.
    public class ReminderPopup : PopupPage
    {
        readonly Entry TimeEntry;

        public ReminderPopup()
        {
            Title = "Workout reminder";
            TimeEntry = new Entry { Placeholder = "Time (HH:mm)", Keyboard = Keyboard.Numeric };
            TimeEntry.Text = LocalDBManager.Instance.GetDBSetting("WorkoutReminderTime")?.Value;

            var remindButton = new SolmeVelButton { Text = AppResources.RemindMe };
            remindButton.Clicked += RemindButton_Clicked;
            var cancelButton = new SolmeVelButton { Text = AppResources.Cancel };
            cancelButton.Clicked += async (sender, e) => await PopupNavigation.Instance.PopAsync();

            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = "Remind me to work out every day at" },
                    TimeEntry,
                    remindButton,
                    cancelButton
                }
            };
        }

        async void RemindButton_Clicked(object sender, EventArgs e)
        {
            var text = TimeEntry.Text?.Trim();
            // Whitespace alone also counts as empty here, because of the trim above.
            if (string.IsNullOrEmpty(text))
            {
                LocalDBManager.Instance.SetDBSetting("WorkoutReminderTime", null);
                await PopupNavigation.Instance.PopAsync();
                return;
            }
            TimeSpan time;
            // One- or two-digit hours with a colon are accepted, so 7:05 and 07:05 both parse. The
            // TotalHours test keeps any accepted value below a full day.
            if (!TimeSpan.TryParseExact(text, new[] { "h\\:mm", "hh\\:mm" }, CultureInfo.InvariantCulture, out time) || time.TotalHours >= 24)
            {
                await UserDialogs.Instance.AlertAsync("Enter a time such as 18:30.", "Workout reminder");
                return;
            }
            // The time is always stored with two-digit hours, so an entry of 7:05 is saved as
            // 07:05.
            LocalDBManager.Instance.SetDBSetting("WorkoutReminderTime", time.ToString("hh\\:mm", CultureInfo.InvariantCulture));
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
