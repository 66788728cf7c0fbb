/*
 * Builds, in code, the cell that a list shows for one meeting item: a grid with a coloured date
 * badge, a name and meeting line, a thin selection strip on the right and a one-unit separator row
 * underneath. Every text and the strip colour are bindings on properties of the cell's binding
 * context (StartTime, Name, MeetingTitle, DateStamp, IsSelected), so they fill in only after the
 * list assigns an item to the cell. Colours and the converter come from the application's
 * resources, which must therefore be loaded before a cell is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// Looks keys up in the application's resources, not this dictionary, so "PrimaryColor1",
        /// "BlackMinoVan" and "ConverterSelectedItemLine" must already be registered there before
        /// the template is built; the casts throw if a key maps to another type.
        /// </summary>
        private static object FindApplicationResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private sealed partial class MeetingItemTemplate
        {
            /// <summary>
            /// Each call creates a fresh ViewCell with its own views and bindings, so rows never
            /// share view instances; the result is returned as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid { RowSpacing = 0 };
                // The two star columns split whatever width remains after the fixed 5-unit strip:
                // at a width of 300, 295 is left, giving the badge 295 × 1.5 / 7.5 = 59 and the
                // details 236.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // This 1-unit row holds only the separator; the star row above takes all other
                // height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var dateStack = new StackLayout
                {
                    Margin = new Thickness(10),
                    BackgroundColor = (Color)FindApplicationResource("PrimaryColor1")
                };
                Grid.SetColumn(dateStack, 0);
                Grid.SetRow(dateStack, 0);

                var dayLabel = new Label
                {
                    FontSize = 25,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center
                };
                // The "dd" format always yields two digits, so day 5 shows as "05".
                dayLabel.SetBinding(Label.TextProperty, new Binding("StartTime", stringFormat: "{0:dd}"));
                dateStack.Children.Add(dayLabel);

                var monthSpan = new Span();
                monthSpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:MMM}"));
                var yearSpan = new Span();
                yearSpan.SetBinding(Span.TextProperty, new Binding("StartTime", stringFormat: "{0:yy}"));
                var monthYear = new FormattedString();
                monthYear.Spans.Add(monthSpan);
                // This literal span sits between the culture-dependent month abbreviation and the
                // two-digit year, producing the month, a space, an apostrophe and the year on one
                // line.
                monthYear.Spans.Add(new Span { Text = " '" });
                monthYear.Spans.Add(yearSpan);

                var monthLabel = new Label
                {
                    FontSize = 10,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    FormattedText = monthYear
                };
                dateStack.Children.Add(monthLabel);
                grid.Children.Add(dateStack);

                var detailStack = new StackLayout
                {
                    Margin = new Thickness(4, 12, 0, 12),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(detailStack, 1);
                Grid.SetRow(detailStack, 0);

                // Tail truncation keeps long names on one line so rows stay the same height.
                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                detailStack.Children.Add(nameLabel);

                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("MeetingTitle"));
                var dateSpan = new Span();
                // Date and time here both read DateStamp, while the badge reads StartTime, so the
                // badge and this line can show different moments.
                dateSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:dd MMM yyyy}"));
                var timeSpan = new Span();
                // "HH" is the 24-hour clock, so 2:05 in the afternoon shows as "14:05".
                timeSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:HH:mm}"));
                var meetingText = new FormattedString();
                meetingText.Spans.Add(titleSpan);
                meetingText.Spans.Add(new Span { Text = " at " });
                meetingText.Spans.Add(dateSpan);
                meetingText.Spans.Add(new Span { Text = " - " });
                meetingText.Spans.Add(timeSpan);

                var meetingLabel = new Label
                {
                    TextColor = (Color)FindApplicationResource("BlackMinoVan"),
                    FontSize = 10,
                    FormattedText = meetingText
                };
                detailStack.Children.Add(meetingLabel);
                grid.Children.Add(detailStack);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                Grid.SetRow(selectionLine, 0);
                // The strip's colour for each IsSelected value is decided entirely by the
                // registered converter; the BoxView has no other colour set.
                selectionLine.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)FindApplicationResource("ConverterSelectedItemLine")));
                grid.Children.Add(selectionLine);

                // A borderless, shadowless Frame with a height of 1 works as a horizontal line in
                // the bottom row.
                var separator = new Frame
                {
                    OutlineColor = Color.FromHex("#E4E4E4"),
                    HasShadow = false,
                    HeightRequest = 1
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // Spanning all three columns makes the separator run under the badge, the details
                // and the strip.
                Grid.SetColumnSpan(separator, 3);
                grid.Children.Add(separator);

                var cell = new ViewCell { View = grid };
                return cell;
            }
        }
    }
}
