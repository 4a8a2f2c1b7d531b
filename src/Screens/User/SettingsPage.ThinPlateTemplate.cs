/*
 * Builds, in code, the template cell for one settings row: a horizontal layout with a label bound
 * to the item's "Label" and a trailing stack shown or hidden by the item's "Id". Styles and
 * converters come from FindResource, which searches the elements in parentValues and then the
 * current application's resources.
 */
using Acr.UserDialogs;
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolmeVel.Screens.User
{
    public partial class SettingsPage : SolmeVelPage, IActiveAware
    {
        private sealed partial class SettingsItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Every settings row gets the same fixed height of 45 units.
                var cell = new ViewCell { Height = 45d };

                var container = new StackLayout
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

                var labelStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var label = new Label { VerticalTextAlignment = TextAlignment.Center };
                // The "Label" path resolves against each row's BindingContext when the cell is
                // reused for an item.
                label.SetBinding(Label.TextProperty, "Label");
                // If no "LabelStyle" resource is found, FindResource returns null, so Style is
                // null and the label keeps its default look.
                label.Style = FindResource("LabelStyle") as Style;
                labelStack.Children.Add(label);
                row.Children.Add(labelStack);

                var trailingStack = new StackLayout { Orientation = StackOrientation.Horizontal };
                // Visibility follows "Id" through the "IntBoolConverter" resource. If that
                // resource is missing, the converter passed here is null.
                trailingStack.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Id", converter: FindResource("IntBoolConverter") as IValueConverter));
                trailingStack.HorizontalOptions = LayoutOptions.End;
                row.Children.Add(trailingStack);

                container.Children.Add(row);
                cell.View = container;
                return cell;
            }

            /// <summary>
            /// Searches the entries of parentValues in order, checking each entry's resources
            /// whether it is a VisualElement or an Application, so the nearest match wins. It falls
            /// back to Application.Current and returns null when no source has the key.
            /// </summary>
            private object FindResource(string key)
            {
                object resource;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out resource))
                            return resource;

                        var application = parent as Application;
                        if (application != null && application.Resources != null && application.Resources.TryGetValue(key, out resource))
                            return resource;
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out resource))
                    return resource;

                return null;
            }
        }
    }
}
