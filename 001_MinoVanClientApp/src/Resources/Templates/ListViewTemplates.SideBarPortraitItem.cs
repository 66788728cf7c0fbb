/*
 * Builds in code the view for one side-bar list item and wraps it in a ViewCell. An outer
 * transparent button sends the bound item to the nearest ContainerViewModel's command. Inside it,
 * a grid puts a 4-unit selection line above a button holding an icon and a title. FindResource
 * resolves the converter for that line. parentValues must be set before LoadDataTemplate runs,
 * because FindResource walks it.
 */
using MinoVan.Client.App.Control;
using MinoVan.Client.App.ViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates
{
	public partial class ListViewTemplates : ResourceDictionary
	{
		private sealed partial class SideBarItemTemplate
		{
			/// <summary>
			/// Resource dictionaries searched in array order; the first one that holds a key wins.
			/// </summary>
			internal object[] parentValues;
			internal object LoadDataTemplate()
			{
				var itemButton = new SfButton();
				// Binding "." passes the whole item object, not one of its properties, as the
				// command parameter.
				itemButton.SetBinding(SfButton.CommandParameterProperty, new Binding("."));
				// The command is found by walking up to the first ancestor whose BindingContext is
				// a ContainerViewModel, since the cell's own context is the item.
				itemButton.SetBinding(SfButton.CommandProperty, new Binding("SelectionChangedSideBarItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ContainerViewModel))));
				itemButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);

				var grid = new Grid { ColumnSpacing = 0 };
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

				var selectionLine = new BoxView();
				Grid.SetRow(selectionLine, 0);
				// IsSelected goes through the converter to give the line's colour, so the 4-unit
				// row acts as the selection marker.
				selectionLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("ConverterSelectedItemLine")));
				grid.Children.Add(selectionLine);

				var contentButton = new SfButton();
				Grid.SetRow(contentButton, 1);
				contentButton.SetValue(SfButton.BorderColorProperty, Color.Transparent);
				contentButton.SetValue(SfButton.BackgroundColorProperty, Color.Transparent);
				contentButton.HorizontalOptions = LayoutOptions.Center;
				contentButton.VerticalOptions = LayoutOptions.Center;

				var stack = new StackLayout { Orientation = StackOrientation.Vertical };

				var iconLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				iconLabel.SetBinding(Label.FontFamilyProperty, "FontFamily");
				iconLabel.SetBinding(Label.TextProperty, "IconText");
				iconLabel.FontSize = 25;
				iconLabel.TextColor = Color.LightGray;
				stack.Children.Add(iconLabel);

				var titleLabel = new CustomTranslatLabel
				{
					HorizontalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center
				};
				titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, "Title");
				titleLabel.FontSize = 8;
				titleLabel.TextColor = Color.LightGray;
				stack.Children.Add(titleLabel);

				contentButton.SetValue(SfButton.ContentProperty, stack);
				grid.Children.Add(contentButton);
				// The grid becomes the outer button's content, so the whole cell can be tapped.
				itemButton.SetValue(SfButton.ContentProperty, grid);

				return new ViewCell { View = itemButton };
			}

			private object FindResource(string key)
			{
				// Earlier entries shadow later ones and application resources.
				foreach (object parent in parentValues)
				{
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object value))
					{
						return value;
					}
				}
				// Used only when no parent dictionary holds the key.
				return Application.Current.Resources[key];
			}
		}

		private sealed partial class TemplateLoadContext
		{
			internal object[] parentValues;
			internal ListViewTemplates root;
		}
	}
}
