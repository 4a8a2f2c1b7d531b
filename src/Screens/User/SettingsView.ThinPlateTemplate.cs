/*
 * Builds in code the cell used for each settings row: a 45-unit ViewCell holding a bound label and
 * an indicator whose visibility follows the item's Id through a converter. Its style and converter
 * are fetched by key through a lookup that searches the given elements, then parentValues, then
 * the running application. The view's constructor only loads its XAML-defined content.
 */
using Plugin.LatestVersion;
using Plugin.Toast;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentView
    {
        public SettingsView()
        {
            InitializeComponent();
        }

        private sealed partial class SettingsItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Each built cell gets its own name scope, so named elements in one cell stay
                // separate from those in other cells.
                NameScope.SetNameScope(cell, new NameScope());
                cell.Height = 45d;

                var root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var labelContainer = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var label = new Label();
                label.SetBinding(Label.TextProperty, new Binding("Label"));
                label.VerticalTextAlignment = TextAlignment.Center;
                // Elements are passed innermost first, so a LabelStyle on the label itself wins
                // over one on its containers or the cell.
                label.Style = (Style)FindResource("LabelStyle", label, labelContainer, row, root, cell);
                labelContainer.Children.Add(label);
                row.Children.Add(labelContainer);

                var indicator = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                // The converter is read from the indicator's ancestry; its result drives
                // IsVisible, so the indicator shows only when the converted Id is true.
                var converter = (IValueConverter)FindResource("IntBoolConverter", indicator, row, root, cell);
                indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Id", converter: converter));
                // With labelContainer set to StartAndExpand, End keeps the indicator at the row's
                // right edge.
                indicator.HorizontalOptions = LayoutOptions.End;
                row.Children.Add(indicator);

                root.Children.Add(row);
                cell.View = root;
                return cell;
            }

            /// <summary>
            /// Returns the first match; for example, a key found on both row and cell comes from
            /// row, because row is listed earlier.
            /// </summary>
            private object FindResource(string key, params object[] elements)
            {
                var candidates = new List<object>(elements);
                if (parentValues != null)
                    candidates.AddRange(parentValues);

                foreach (var candidate in candidates)
                {
                    object value;
                    var element = candidate as VisualElement;
                    if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;

                    // Only entries from parentValues can be Application instances, since every
                    // passed element is a view or cell.
                    var application = candidate as Application;
                    if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out value))
                        return value;
                }

                object appValue;
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out appValue))
                    return appValue;

                // An unknown key throws instead of returning null, so a missing style fails when
                // the cell is built.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
