/*
 * Builds in code the cell for each filter row of the open-tasks list: a white horizontal row with
 * a bound title and a checkmark, above a thin divider line. Colors, icon text and font family are
 * fetched by key through FindResource, which searches the elements in parentValues before the
 * application's resources.
 */
using MinoVan.Client.App.Control;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews
{
	public partial class AllOpenTasksView : ContentView
	{
		private sealed partial class FilterItemTemplate
		{
			/// <summary>
			/// Elements searched in array order for resources; when null, only application
			/// resources are used.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate()
			{
				ViewCell viewCell = new ViewCell();

				Grid grid = new Grid();
				grid.HeightRequest = 50d;

				RowDefinition rd = new RowDefinition();
				rd.Height = GridLength.Star;
				grid.RowDefinitions.Add(rd);

				RowDefinition rd2 = new RowDefinition();
				// Second row, one unit tall, holds the divider BoxView.
				rd2.Height = new GridLength(1);
				grid.RowDefinitions.Add(rd2);

				StackLayout _contentView = new StackLayout();
				Grid.SetRow(_contentView, 0);
				_contentView.Orientation = StackOrientation.Horizontal;
				_contentView.BackgroundColor = Color.White;
				_contentView.Padding = new Thickness(10, 10, 0, 10);

				CustomTranslatLabel txtLabelValues = new CustomTranslatLabel();
				txtLabelValues.SetBinding(CustomTranslatLabel.TextValueProperty, new Binding("Title"));
				txtLabelValues.VerticalOptions = LayoutOptions.Center;
				txtLabelValues.HorizontalOptions = LayoutOptions.Start;
				txtLabelValues.TextColor = (Color)FindResource("BlackMinoVan");
				_contentView.Children.Add(txtLabelValues);

				Label txtLabel = new Label();
				// The checkmark shows only while the bound item's IsSelected is true.
				txtLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
				txtLabel.LineBreakMode = LineBreakMode.TailTruncation;
				txtLabel.VerticalTextAlignment = TextAlignment.Center;
				txtLabel.TextColor = (Color)FindResource("PrimaryColor1");
				txtLabel.Text = (string)FindResource("CheckMarkIcon");
				txtLabel.FontFamily = (string)FindResource("IONICONS");
				txtLabel.WidthRequest = 20d;
				txtLabel.HeightRequest = 20d;
				// EndAndExpand pushes the checkmark to the row's right edge.
				txtLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
				_contentView.Children.Add(txtLabel);

				grid.Children.Add(_contentView);

				BoxView lineRow = new BoxView();
				Grid.SetRow(lineRow, 1);
				lineRow.BackgroundColor = (Color)FindResource("GrayBackgroundColor");
				grid.Children.Add(lineRow);

				viewCell.View = grid;
				return viewCell;
			}

			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						// The first element whose own Resources holds the key wins; entries that
						// are not VisualElements, or have no dictionary, are skipped.
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
						{
							return value;
						}
					}
				}
				// Fallback when no parent supplies the key.
				return Application.Current.Resources[key];
			}
		}
	}
}
