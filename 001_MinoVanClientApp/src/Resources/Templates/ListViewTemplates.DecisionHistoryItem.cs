/*
 * Builds, in code, the row shown for each decision history entry. LoadDataTemplate returns a
 * ViewCell holding a three-column grid: an icon on the left, bound title and detail text in the
 * middle, and a thin selection line on the right. Every colour, font and icon text comes from the
 * running application's resources through FindResource, so those keys must be registered before a
 * row is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        private sealed partial class DecisionHistoryItemTemplate
        {
            /// <summary>
            /// Each call returns a new cell with its own controls, and the bindings resolve against
            /// whatever item becomes that cell's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The icon column sizes itself to its 60-unit content, the middle column takes all
                // remaining width, and the last column is fixed at 5 units for the selection line.
                var grid = new Grid { RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });

                var iconFrame = new StackLayout
                {
                    Margin = new Thickness(1),
                    WidthRequest = 60,
                    HeightRequest = 60,
                    Padding = new Thickness(10)
                };
                Grid.SetColumn(iconFrame, 0);

                var iconBackground = new StackLayout
                {
                    BackgroundColor = (Color)FindResource("PrimaryColor1"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60,
                    WidthRequest = 60,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                var iconLabel = new Label
                {
                    Text = (string)FindResource("DecisionsIcon"),
                    FontFamily = (string)FindResource("MINOVANICONS"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 25,
                    TextColor = Color.LightGray
                };

                iconBackground.Children.Add(iconLabel);
                iconFrame.Children.Add(iconBackground);
                grid.Children.Add(iconFrame);

                // Top and bottom margins of 12 give the text lines vertical room within the row.
                var textPanel = new StackLayout
                {
                    Margin = new Thickness(4, 12, 0, 12),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(textPanel, 1);

                // Title and detail both use tail truncation, so long text is cut with an ellipsis
                // at the end rather than wrapping onto more lines.
                var titleLabel = new Label
                {
                    TextColor = (Color)FindResource("basicsColor2"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                textPanel.Children.Add(titleLabel);

                var detailLabel = new Label
                {
                    TextColor = (Color)FindResource("BodyText"),
                    FontSize = 15,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                detailLabel.SetBinding(Label.TextProperty, new Binding("HistoryDeatilString"));
                textPanel.Children.Add(detailLabel);

                grid.Children.Add(textPanel);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                // The line's colour follows the item's IsSelected value, passed through the
                // ConverterSelectedItemLine converter taken from resources.
                selectionLine.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)FindResource("ConverterSelectedItemLine")));
                grid.Children.Add(selectionLine);

                var cell = new ViewCell();
                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Returns null when there is no current application or the key is absent, because
            /// TryGetValue leaves value at its default on a miss.
            /// </summary>
            private static object FindResource(string key)
            {
                object value = null;
                if (Application.Current != null)
                {
                    Application.Current.Resources.TryGetValue(key, out value);
                }
                return value;
            }
        }
    }
}
