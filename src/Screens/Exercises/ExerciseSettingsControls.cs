/*
 * Holds the wiring that both settings pages share, so the reps limits, the switch behaviour and
 * the segment colours are the same on both. Each method attaches handlers to controls the page
 * passes in. Both pages call these methods from their constructors, after InitializeComponent.
 */
using System;
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Resx;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace SolmeVel.Screens.Exercises
{
    // What the two exercise settings pages (ExerciseSettingsPage, ExerciseCustomSettingsPage) do
    // alike with their controls.
    static class ExerciseSettingsControls
    {
        // The - and + buttons of the custom reps range step its labels, as the workout settings
        // do: from 5 to 30 reps, the minimum never over the maximum. Nothing is saved here.
        public static void WireRepsRange(Label minLabel, Label maxLabel, Button minLess, Button minMore, Button maxLess, Button maxMore)
        {
            // At 5, an alert shows and the label is rewritten with the same 5. For example, 6
            // becomes 5, and after that it stays at 5. The alert is not awaited, so the handler
            // finishes at once.
            minLess.Clicked += (sender, e) =>
            {
                // The labels must hold whole numbers; any other text makes Convert.ToInt32 throw.
                int min = Convert.ToInt32(minLabel.Text);
                if (min > 5)
                    min--;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);
                minLabel.Text = min.ToString();
            };
            minMore.Clicked += (sender, e) =>
            {
                int min = Convert.ToInt32(minLabel.Text);
                // The minimum may not pass the maximum. With min 10 and max 10, pressing + on min
                // shows an alert and leaves both as they are.
                if (min >= Convert.ToInt32(maxLabel.Text))
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseIncreaseMaxRepsToIncreaseMinimumRepsFurther);
                    return;
                }
                // For example, 29 becomes 30; at 30 an alert shows instead.
                if (min < 30)
                    min++;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherpainfulTakeALongTime, AppResources.MoreThan30Reps);
                minLabel.Text = min.ToString();
            };
            maxLess.Clicked += (sender, e) =>
            {
                int max = Convert.ToInt32(maxLabel.Text);
                // The mirror of the minimum check: max may not drop below min. With both at 12,
                // pressing - on max shows an alert and stops.
                if (max <= Convert.ToInt32(minLabel.Text))
                {
                    UserDialogs.Instance.AlertAsync(AppResources.PleaseDecreaseMinimumRepsToDecreaseMaxRepsFurther);
                    return;
                }
                if (max > 5)
                    max--;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfLessThan5RepsAreVeryHeavyAndDoNotBuildMuscleFasterForYourSafetyMinimumRepsIs5, AppResources.LessThan5Reps);
                maxLabel.Text = max.ToString();
            };
            maxMore.Clicked += (sender, e) =>
            {
                int max = Convert.ToInt32(maxLabel.Text);
                // Going up, max needs no check against min; only the cap of 30 applies.
                if (max < 30)
                    max++;
                else
                    UserDialogs.Instance.AlertAsync(AppResources.SetsOfMoreThan30RepsAreRatherPainfulTakeALongTimeToDoAndDoNotBuildMuscleFasterForBestResultsMaxRepsIs30, AppResources.MoreThan30Reps);
                maxLabel.Text = max.ToString();
            };
        }

        // A switch shows the panel of its setting while on; each change saves.
        public static void WireSwitch(Switch toggle, VisualElement panel, Action save)
        {
            // Toggled also fires when code sets IsToggled, so save runs too while a page fills its
            // switches.
            toggle.Toggled += (sender, e) =>
            {
                // With a null panel the switch only saves.
                if (panel != null)
                    panel.IsVisible = toggle.IsToggled;
                save();
            };
        }

        // The chosen set style's segment in blue with white text, the others plain.
        public static void Highlight(Label chosen, params (Label label, PancakeView segment)[] segments)
        {
            foreach (var (label, segment) in segments)
            {
                // Labels are matched by reference. If chosen is not in the list, every segment is
                // left plain.
                var isChosen = label == chosen;
                label.BackgroundColor = Color.Transparent;
                label.TextColor = isChosen ? Color.White : Color.FromHex("#0C2432");
                // Both gradient ends get the same colour, so the chosen segment gets a solid fill.
                segment.BackgroundGradientStartColor = isChosen ? AppThemeConstants.BlueColor : Color.Transparent;
                segment.BackgroundGradientEndColor = isChosen ? AppThemeConstants.BlueColor : Color.Transparent;
            }
        }
    }
}
