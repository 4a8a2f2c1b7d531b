/*
 * Builds in code one row of the page's set list: a set label bound to SetLabel on the left, and
 * four context buttons on the right. Cancel, edit and delete start hidden and take localized text
 * from ResourceLoader, while the more button is visible from the start. Each button sends the
 * row's item to its Clicked handler as CommandParameter. Styles resolve through FindTemplateStyle,
 * which looks in page resources first and then in application resources.
 */
using SolmeVel.Constants;
using SolmeVel.Helpers;
using SolmeVel.Layout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace SolmeVel.Screens.Exercises
{
	public partial class SaveSetPage : SolmeVelPage
	{
		private object LoadSetItemTemplate()
		{
			var cell = new ViewCell { Height = 45d };

			var rowLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.Transparent
			};

			// StartAndExpand lets the label area take the spare width, which pushes the button
			// group to the right edge.
			var labelLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			var setLabel = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				Style = FindTemplateStyle("LabelStyle"),
				TextColor = AppThemeConstants.OffBlackColor,
				WidthRequest = 170d
			};
			setLabel.SetBinding(Label.TextProperty, "SetLabel");
			labelLayout.Children.Add(setLabel);
			rowLayout.Children.Add(labelLayout);

			var buttonsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.End
			};

			var cancelButton = new SolmeVelButton();
			cancelButton.Clicked += OnCancelClicked;
			// The binding indexes ResourceLoader.Instance with the key "Cancel" and reads Value,
			// so the text follows the loader's strings one way.
			cancelButton.SetBinding(Button.TextProperty, new Binding("[Cancel].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
			// "." binds the parameter to the row's own item, so the handler can tell which set was
			// tapped.
			cancelButton.SetBinding(Button.CommandParameterProperty, ".");
			cancelButton.IsVisible = false;
			cancelButton.HorizontalOptions = LayoutOptions.End;
			cancelButton.Style = FindTemplateStyle("ItemContextCancelButton");
			buttonsLayout.Children.Add(cancelButton);

			var editButton = new SolmeVelButton();
			editButton.Clicked += OnEdit;
			editButton.SetBinding(Button.TextProperty, new Binding("[Edit].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
			editButton.SetBinding(Button.CommandParameterProperty, ".");
			editButton.IsVisible = false;
			editButton.HorizontalOptions = LayoutOptions.End;
			editButton.Style = FindTemplateStyle("ItemContextEditButton");
			buttonsLayout.Children.Add(editButton);

			var deleteButton = new SolmeVelButton();
			deleteButton.Clicked += OnDelete;
			deleteButton.SetBinding(Button.TextProperty, new Binding("[Delete].Value", BindingMode.OneWay, source: ResourceLoader.Instance));
			deleteButton.SetBinding(Button.CommandParameterProperty, ".");
			deleteButton.IsVisible = false;
			deleteButton.HorizontalOptions = LayoutOptions.End;
			deleteButton.Style = FindTemplateStyle("ItemContextDeleteButton");
			buttonsLayout.Children.Add(deleteButton);

			// The more button has no text binding, so its look comes only from its style.
			var moreButton = new SolmeVelButton();
			moreButton.Clicked += OnContextMenuClicked;
			moreButton.SetBinding(Button.CommandParameterProperty, ".");
			moreButton.HorizontalOptions = LayoutOptions.End;
			moreButton.Style = FindTemplateStyle("ItemContextMoreButton");
			buttonsLayout.Children.Add(moreButton);

			rowLayout.Children.Add(buttonsLayout);
			cell.View = rowLayout;
			return cell;
		}

		private Style FindTemplateStyle(string key)
		{
			object value;
			// TryGetValue avoids an exception when the page lacks the key. The application lookup
			// that follows uses the indexer, which throws if the key is missing there too.
			if (Resources != null && Resources.TryGetValue(key, out value))
				return (Style)value;
			return (Style)Application.Current.Resources[key];
		}
	}
}
