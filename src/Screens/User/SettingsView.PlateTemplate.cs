/*
 * Builds the row template for a settings list and finds the resources that template needs.
 * LoadDataTemplate returns a DataTemplate whose factory creates a new ViewCell for each item. Each
 * cell has a label bound to the item's Label and a button group whose visibility comes from the
 * item's Id through a converter. Each button passes the bound item itself to one of the view's
 * click handlers. FindTemplateResource supplies the styles and the converter by searching resource
 * dictionaries from this element up to the application.
 */
namespace SolmeVel.Screens.User
{
    public partial class SettingsView
    {
		#region Private methods
		
		Xamarin.Forms.DataTemplate LoadDataTemplate()
		{
			// The factory lambda runs once for each cell the list creates, so every row gets its
			// own controls and its own Clicked subscriptions.
			return new Xamarin.Forms.DataTemplate(() =>
			{
				var cell = new Xamarin.Forms.ViewCell();
				cell.Height = 45.0;

				var rowLayout = new Xamarin.Forms.StackLayout();
				rowLayout.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, Xamarin.Forms.StackOrientation.Horizontal);
				rowLayout.SetValue(Xamarin.Forms.VisualElement.BackgroundColorProperty, Xamarin.Forms.Color.Transparent);
				rowLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.FillAndExpand);

				var contentLayout = new Xamarin.Forms.StackLayout();
				contentLayout.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, Xamarin.Forms.StackOrientation.Horizontal);
				contentLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.FillAndExpand);

				var labelLayout = new Xamarin.Forms.StackLayout();
				labelLayout.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, Xamarin.Forms.StackOrientation.Horizontal);
				// StartAndExpand lets the label group take the spare width, which pushes the
				// button group to the row's end.
				labelLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.StartAndExpand);

				var label = new Xamarin.Forms.Label();
				label.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("Label"));
				label.SetValue(Xamarin.Forms.Label.VerticalTextAlignmentProperty, Xamarin.Forms.TextAlignment.Center);
				// A missing key casts null to null without an exception, but a resource of another
				// type would throw InvalidCastException here.
				label.Style = (Xamarin.Forms.Style)FindTemplateResource("LabelStyle");
				labelLayout.Children.Add(label);
				contentLayout.Children.Add(labelLayout);

				var buttonsLayout = new Xamarin.Forms.StackLayout();
				buttonsLayout.SetValue(Xamarin.Forms.StackLayout.OrientationProperty, Xamarin.Forms.StackOrientation.Horizontal);
				// One binding on Id shows or hides the whole button group, whatever the individual
				// buttons' own visibility is.
				buttonsLayout.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Xamarin.Forms.Binding("Id", converter: (Xamarin.Forms.IValueConverter)FindTemplateResource("IntBoolConverter")));
				buttonsLayout.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);

				var cancelButton = new SolmeVel.Layout.SolmeVelButton();
				cancelButton.Clicked += OnCancelClicked;
				// The text comes from the ResourceLoader indexer entry named Cancel, bound OneWay
				// so a change raised by the loader updates the caption.
				cancelButton.SetBinding(Xamarin.Forms.Button.TextProperty, new Xamarin.Forms.Binding("[Cancel].Value", Xamarin.Forms.BindingMode.OneWay, source: SolmeVel.Helpers.ResourceLoader.Instance));
				// Binding "." sets the item itself as CommandParameter, so the handler can read
				// the item from the clicked button.
				cancelButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding("."));
				// Cancel, edit and delete start hidden; only the more button, which gets no
				// IsVisible value, shows once the group is visible.
				cancelButton.SetValue(Xamarin.Forms.VisualElement.IsVisibleProperty, false);
				cancelButton.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				cancelButton.Style = (Xamarin.Forms.Style)FindTemplateResource("ItemContextCancelButton");
				buttonsLayout.Children.Add(cancelButton);

				var editButton = new SolmeVel.Layout.SolmeVelButton();
				editButton.Clicked += OnEdit;
				editButton.SetBinding(Xamarin.Forms.Button.TextProperty, new Xamarin.Forms.Binding("[Edit].Value", Xamarin.Forms.BindingMode.OneWay, source: SolmeVel.Helpers.ResourceLoader.Instance));
				editButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding("."));
				editButton.SetValue(Xamarin.Forms.VisualElement.IsVisibleProperty, false);
				editButton.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				editButton.Style = (Xamarin.Forms.Style)FindTemplateResource("ItemContextEditButton");
				buttonsLayout.Children.Add(editButton);

				var deleteButton = new SolmeVel.Layout.SolmeVelButton();
				deleteButton.Clicked += OnDelete;
				deleteButton.SetBinding(Xamarin.Forms.Button.TextProperty, new Xamarin.Forms.Binding("[Delete].Value", Xamarin.Forms.BindingMode.OneWay, source: SolmeVel.Helpers.ResourceLoader.Instance));
				deleteButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding("."));
				deleteButton.SetValue(Xamarin.Forms.VisualElement.IsVisibleProperty, false);
				deleteButton.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				deleteButton.Style = (Xamarin.Forms.Style)FindTemplateResource("ItemContextDeleteButton");
				buttonsLayout.Children.Add(deleteButton);

				var moreButton = new SolmeVel.Layout.SolmeVelButton();
				moreButton.Clicked += OnContextMenuClicked;
				moreButton.SetBinding(Xamarin.Forms.Button.CommandParameterProperty, new Xamarin.Forms.Binding("."));
				moreButton.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				moreButton.Style = (Xamarin.Forms.Style)FindTemplateResource("ItemContextMoreButton");
				buttonsLayout.Children.Add(moreButton);

				contentLayout.Children.Add(buttonsLayout);
				rowLayout.Children.Add(contentLayout);
				cell.View = rowLayout;
				return cell;
			});
		}

		object FindTemplateResource(string key)
		{
			object value;
			// The loop walks the Parent chain starting at this view, and the first dictionary
			// holding the key wins. A closer element therefore overrides its ancestors, and
			// elements that are not VisualElement are skipped.
			for (Xamarin.Forms.Element element = this; element != null; element = element.Parent)
			{
				var visualElement = element as Xamarin.Forms.VisualElement;
				if (visualElement != null && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out value))
					return value;
			}
			// Application resources are checked only after the whole chain misses.
			if (Xamarin.Forms.Application.Current != null && Xamarin.Forms.Application.Current.Resources != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
				return value;
			// Callers cast this null, so a missing style leaves the default and a missing
			// converter leaves the binding unconverted.
			return null;
		}
		
		#endregion
    }
}
