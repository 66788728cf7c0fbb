/*
 * Builds the visual cell for one published meeting in a list: a three-column grid with a date
 * badge, the time range and title, and a thin strip whose color shows selection. All text and the
 * strip color come from bindings to StartTime, EndTime, Title and IsSelected on the cell's binding
 * context. Colors and the converter are looked up by key through FindStaticResource, which
 * searches parentValues before application resources. parentValues must therefore be set before
 * LoadDataTemplate runs; if it is null, the foreach in FindStaticResource throws.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {
        private sealed partial class PublishedMeetingItemTemplate {
            /// <summary>
            /// Resource scopes searched in array order by FindStaticResource; an earlier entry wins
            /// over a later one holding the same key.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate() {
                // Column 0 is Auto, so it sizes to the 60-unit date box plus its 1-unit margins
                // (62). Column 2 is a fixed 5-unit strip, and the Star column takes whatever width
                // is left.
                var grid = new Grid { RowSpacing = 0d };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d) });

                var dateContainer = new StackLayout {
                    Margin = new Thickness(1d),
                    WidthRequest = 60d,
                    HeightRequest = 60d,
                    Padding = new Thickness(10d)
                };
                Grid.SetColumn(dateContainer, 0);

                // Each cast unboxes the looked-up value, so a key that maps to something other
                // than a Color throws InvalidCastException.
                var dateBackground = new StackLayout {
                    BackgroundColor = (Color)FindStaticResource("PrimaryColor1"),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5d, 0d, 5d, 0d)
                };

                var dateLabel = new Label {
                    Margin = new Thickness(0d, 2.5, 0d, 0d),
                    TextColor = (Color)FindStaticResource("TextInContainer"),
                    HorizontalTextAlignment = TextAlignment.Center
                };

                // The badge shows a 25-point two-digit day, then a line break, then the month
                // abbreviation, " '" and the two-digit year at 10 points. All three parts format
                // the same StartTime value.
                var dateText = new FormattedString();
                var daySpan = new Span { FontSize = 25d };
                daySpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:dd}"));
                dateText.Spans.Add(daySpan);
                dateText.Spans.Add(new Span { Text = "\n" });
                var monthSpan = new Span { FontSize = 10d };
                monthSpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:MMM}"));
                dateText.Spans.Add(monthSpan);
                dateText.Spans.Add(new Span { Text = " '", FontSize = 10d });
                var yearSpan = new Span { FontSize = 10d };
                yearSpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:yy}"));
                dateText.Spans.Add(yearSpan);
                dateLabel.FormattedText = dateText;

                dateBackground.Children.Add(dateLabel);
                dateContainer.Children.Add(dateBackground);
                grid.Children.Add(dateContainer);

                var detailsContainer = new StackLayout {
                    Margin = new Thickness(4d, 12d, 0d, 12d),
                    Padding = new Thickness(5d, 0d, 0d, 0d)
                };
                Grid.SetColumn(detailsContainer, 1);

                // Shows "HH:mm - HH:mm" in 24-hour time, for example 09:30 - 11:00, built from
                // StartTime and EndTime.
                var timeLabel = new Label {
                    TextColor = (Color)FindStaticResource("BodyText"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15d
                };
                var timeText = new FormattedString();
                var startSpan = new Span();
                startSpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:HH:mm}"));
                timeText.Spans.Add(startSpan);
                timeText.Spans.Add(new Span { Text = " - " });
                var endSpan = new Span();
                endSpan.SetBinding(Span.TextProperty, new Binding("EndTime", stringFormat: "{0:HH:mm}"));
                timeText.Spans.Add(endSpan);
                timeLabel.FormattedText = timeText;
                detailsContainer.Children.Add(timeLabel);

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = (Color)FindStaticResource("basicsColor2");
                // Long titles are cut at the end so the row keeps a single line per label.
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                titleLabel.FontSize = 15d;
                detailsContainer.Children.Add(titleLabel);

                grid.Children.Add(detailsContainer);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                // The converter turns the IsSelected boolean into the strip's background color, so
                // only selected items show a visible line.
                var selectionConverter = (IValueConverter)FindStaticResource("ConverterSelectedItemLine");
                selectionLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: selectionConverter));
                grid.Children.Add(selectionLine);

                // The grid is wrapped in a ViewCell because list templates produce cells rather
                // than bare views.
                return new ViewCell { View = grid };
            }

            private object FindStaticResource(string key) {
                foreach (var parent in parentValues) {
                    // Within one entry, a ResourceDictionary is checked directly and a
                    // VisualElement through its own Resources. An entry that is neither is
                    // skipped.
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                        return value;
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        return value;
                }
                // Application-wide resources are used only when no entry in parentValues holds the
                // key.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;
                // A key missing from every scope fails the whole template load instead of yielding
                // null.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
