using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SolmeVel.Views
{
    // The plate calculator: the plates to load on each side of the bar for the weight of the set
    // to do (CurrentLog.CurrentWeight, in the user's unit), from the plates the user has (the
    // settings "PlatesKg" / "PlatesLb": weight_count_isSystem entries joined by "|", the count
    // being all the plates of that weight, for both sides).
    public class PlateCalculatorPopup : PopupPage
    {
        const string DefaultPlatesKg = "25_20_True|20_20_True|15_20_True|10_20_True|5_20_True|2.5_20_True|1.25_20_True";
        const string DefaultPlatesLb = "45_20_True|35_20_True|25_20_True|10_20_True|5_20_True|2.5_20_True";

        public PlateCalculatorPopup()
        {
            var isKg = LocalDBManager.Instance.GetDBSetting("massunit")?.Value == "kg";
            var weight = CurrentLog.Instance.CurrentWeight;
            var closeButton = new Button { Text = "Close" };
            closeButton.Clicked += async (sender, e) => await PopupNavigation.Instance.PopAsync();
            Title = "Plate calculator";
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                Children =
                {
                    new Label { Text = $"{weight.ToString("0.##", CultureInfo.InvariantCulture)} {(isKg ? "kg" : "lbs")}", FontSize = 24 },
                    new Label { Text = PlatesFor(weight, isKg) },
                    closeButton
                }
            };
        }

        // The bar and the plates per side for weight: "Bar 20 kg, each side: 2 x 20, 1 x 2.5".
        // A weight the plates can't make shows what is left over.
        public static string PlatesFor(decimal weight, bool isKg)
        {
            var bar = isKg ? 20m : 45m;
            var unit = isKg ? "kg" : "lbs";
            if (weight <= bar)
                return $"Bar {bar} {unit}";
            var plates = (LocalDBManager.Instance.GetDBSetting(isKg ? "PlatesKg" : "PlatesLb")?.Value ?? (isKg ? DefaultPlatesKg : DefaultPlatesLb))
                .Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split('_'))
                .Where(parts => parts.Length >= 2)
                .Select(parts => (Weight: decimal.Parse(parts[0], CultureInfo.InvariantCulture), Pairs: int.Parse(parts[1], CultureInfo.InvariantCulture) / 2))
                .Where(plate => plate.Weight > 0 && plate.Pairs > 0)
                .OrderByDescending(plate => plate.Weight);
            var side = (weight - bar) / 2;
            var loaded = new List<string>();
            foreach (var plate in plates)
            {
                var count = Math.Min(plate.Pairs, (int)(side / plate.Weight));
                if (count == 0)
                    continue;
                loaded.Add($"{count} x {plate.Weight.ToString("0.##", CultureInfo.InvariantCulture)}");
                side -= count * plate.Weight;
            }
            var text = $"Bar {bar} {unit}, each side: {(loaded.Count == 0 ? "nothing" : string.Join(", ", loaded))}";
            if (side > 0)
                text += $" ({(side * 2).ToString("0.##", CultureInfo.InvariantCulture)} {unit} can't be made with your plates)";
            return text;
        }
    }
}
