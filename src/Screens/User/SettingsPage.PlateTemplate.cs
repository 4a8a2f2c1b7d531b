/*
 * Builds the row template for a settings list, where each row shows a bound label and, at its
 * right end, an action group holding hidden Cancel, Edit and Delete buttons plus a visible "more"
 * button. Every button passes the row's bound item as its command parameter, so the page's shared
 * click handlers can tell which item was tapped. Styles and the converter are looked up in the
 * page's own resources first and then in the application's.
 */
using System;
using SolmeVel.Constants;
using SolmeVel.Layout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolmeVel.Helpers;
using SolmeVelWebApiSharedModel;

namespace SolmeVel.Screens.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : SolmeVelPage, IActiveAware
    {
        private DataTemplate CreateSettingsItemTemplate()
        {
            // The factory runs once per realized row, so each cell gets its own controls and its
            // own handler subscriptions.
            return new DataTemplate(() =>
            {
                var cell = new ViewCell { Height = 45d };

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.Transparent,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var contentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var labelLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var label = new Label { VerticalTextAlignment = TextAlignment.Center };
                label.SetBinding(Label.TextProperty, "Label");
                label.Style = (Style)GetStaticResource("LabelStyle");
                labelLayout.Children.Add(label);
                contentLayout.Children.Add(labelLayout);

                var actionsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The whole action group, including the more button, is shown or hidden by passing
                // the item's Id through IntBoolConverter.
                actionsLayout.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("Id", converter: (IValueConverter)GetStaticResource("IntBoolConverter")));
                actionsLayout.HorizontalOptions = LayoutOptions.End;

                actionsLayout.Children.Add(CreateContextButton("Cancel", "ItemContextCancelButton", OnCancelClicked));
                actionsLayout.Children.Add(CreateContextButton("Edit", "ItemContextEditButton", OnEdit));
                actionsLayout.Children.Add(CreateContextButton("Delete", "ItemContextDeleteButton", OnDelete));

                var moreButton = new SolmeVelButton();
                moreButton.Clicked += OnContextMenuClicked;
                // The "." path binds the entire row item, not one of its properties.
                moreButton.SetBinding(Button.CommandParameterProperty, ".");
                moreButton.HorizontalOptions = LayoutOptions.End;
                moreButton.Style = (Style)GetStaticResource("ItemContextMoreButton");
                actionsLayout.Children.Add(moreButton);

                contentLayout.Children.Add(actionsLayout);
                rowLayout.Children.Add(contentLayout);
                cell.View = rowLayout;
                return cell;
            });
        }

        private SolmeVelButton CreateContextButton(string textKey, string styleKey, EventHandler clicked)
        {
            var button = new SolmeVelButton();
            button.Clicked += clicked;
            // The binding reads localized text from the ResourceLoader.Instance indexer; for
            // example, textKey "Edit" gives the path "[Edit].Value".
            button.SetBinding(Button.TextProperty,
                new Binding("[" + textKey + "].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
            button.SetBinding(Button.CommandParameterProperty, ".");
            // These buttons start hidden, so a new row shows only the more button in its action
            // group.
            button.IsVisible = false;
            button.HorizontalOptions = LayoutOptions.End;
            button.Style = (Style)GetStaticResource(styleKey);
            return button;
        }

        private object GetStaticResource(string key)
        {
            object value;
            // A key in the page's resources overrides the application-level entry; a key in
            // neither makes the application dictionary's indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            return Application.Current.Resources[key];
        }
    }

}
