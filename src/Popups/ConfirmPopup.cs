using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SolmeVel.Resx;
using SolmeVel.Services;
using Xamarin.Forms;

namespace SolmeVel.Controls
{
    // Asks the user to confirm that the exercise is done (text). Yes finishes it with confirm and,
    // when that went well, hands the exercises on screen to done, to go on to nextExerciseId; No
    // only closes the popup.
    public class ConfirmPopup : PopupPage
    {
        public ConfirmPopup(DemoExercise exercise, int nextExerciseId, Func<DemoExercise, int, ServiceResult> confirm, Action<ExerciseCombinationView> done, string text)
        {
            var yes = new Button { Text = AppResources.Yes };
            yes.Clicked += async (sender, e) =>
            {
                await PopupNavigation.Instance.PopAsync();
                var result = confirm(exercise, nextExerciseId);
                if (result.Success)
                    done(new ExerciseCombinationView(exercise, nextExerciseId));
                else
                    Notifier.Toast(result.Message ?? result.MessageKey);
            };
            var no = new Button { Text = AppResources.No };
            no.Clicked += async (sender, e) => await PopupNavigation.Instance.PopAsync();
            Content = new StackLayout { Padding = new Thickness(20), VerticalOptions = LayoutOptions.Center, Children = { new Label { Text = text }, yes, no } };
        }
    }
}
