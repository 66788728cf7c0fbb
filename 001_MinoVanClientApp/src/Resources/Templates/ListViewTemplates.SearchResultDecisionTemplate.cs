/*
 * Builds, in code, the visual tree of one list item for a decision search result: a square icon on
 * the left, a name and a meeting line in the middle, and a thin selection strip on the right, with
 * a grey rule underneath. Styling values come from application-level resources through
 * FindStaticResource. Text and colour bindings resolve against the cell's BindingContext, so the
 * item object needs Name, MeetingTitle, DateStamp and IsSelected properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {

        /// <summary>
        /// Returns null when there is no current application, it has no resource dictionary, or the
        /// key is missing.
        /// </summary>
        private static object FindStaticResource(string key) {
            object value = null;
            Application.Current?.Resources?.TryGetValue(key, out value);
            return value;
        }

        private sealed class SearchResultDecisionItemTemplate {
            /// <summary>
            /// Each call creates a fresh ViewCell. The untyped return value suits a DataTemplate
            /// factory.
            /// </summary>
            internal object LoadDataTemplate() {
                // The three columns are the icon (Auto), the text (Star), and a fixed 5-unit strip
                // for the selection marker. The second row is 1 unit high and holds only the
                // separator.
                var grid = new Grid { RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // The 60x60 size with 10 padding leaves about a 40-unit coloured square, inside
                // which the glyph label is centred.
                var iconContainer = new StackLayout {
                    Margin = new Thickness(1),
                    WidthRequest = 60,
                    HeightRequest = 60,
                    Padding = new Thickness(10)
                };
                Grid.SetColumn(iconContainer, 0);

                // These resource keys must exist, because casting a null lookup result to Color
                // throws.
                var iconBackground = new StackLayout {
                    BackgroundColor = (Color)FindStaticResource("PrimaryColor1"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                var iconLabel = new Label {
                    Text = (string)FindStaticResource("DecisionsIcon"),
                    FontFamily = (string)FindStaticResource("MINOVANICONS"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 25,
                    TextColor = Color.LightGray
                };

                iconBackground.Children.Add(iconLabel);
                iconContainer.Children.Add(iconBackground);
                grid.Children.Add(iconContainer);

                // This container takes the Star column, so long names are cut at the tail by
                // nameLabel rather than pushing the marker strip out.
                var textContainer = new StackLayout {
                    Margin = new Thickness(4, 12, 0, 12),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(textContainer, 1);
                Grid.SetRow(textContainer, 0);

                var nameLabel = new Label {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                textContainer.Children.Add(nameLabel);

                var detailLabel = new Label {
                    TextColor = (Color)FindStaticResource("BlackMinoVan"),
                    FontSize = 10
                };

                var formattedText = new FormattedString();

                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("MeetingTitle"));
                formattedText.Spans.Add(titleSpan);

                formattedText.Spans.Add(new Span { Text = " at " });

                var dateSpan = new Span();
                // The same DateStamp value is bound twice with different formats. The result reads
                // as "title at day, short month, four-digit year - 24-hour time".
                dateSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:dd MMM yyyy}"));
                formattedText.Spans.Add(dateSpan);

                formattedText.Spans.Add(new Span { Text = " - " });

                var timeSpan = new Span();
                timeSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:HH:mm}"));
                formattedText.Spans.Add(timeSpan);

                detailLabel.FormattedText = formattedText;
                textContainer.Children.Add(detailLabel);
                grid.Children.Add(textContainer);

                var selectionMarker = new BoxView();
                Grid.SetColumn(selectionMarker, 2);
                Grid.SetRow(selectionMarker, 0);
                // The converter maps the IsSelected value to the strip's colour, so selection is
                // drawn by the bound item, not by the cell.
                selectionMarker.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)FindStaticResource("ConverterSelectedItemLine")));
                grid.Children.Add(selectionMarker);

                var separator = new Frame {
                    BorderColor = Color.FromHex("#E4E4E4"),
                    HasShadow = false,
                    HeightRequest = 1
                };
                // The separator sits in the 1-unit row and spans all three columns, giving a
                // full-width line under each item.
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 3);
                grid.Children.Add(separator);

                return new ViewCell { View = grid };
            }
        }
    }
}
