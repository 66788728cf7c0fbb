/*
 * Builds in code the list cell for an attachment item. It lays out a grid with an icon tile, the
 * attachment's name and meeting line, a selection stripe and a bottom divider. Text and the stripe
 * colour come from bindings on the cell's BindingContext, and the other styling comes from the
 * application's resources. Each call builds and returns a new ViewCell.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {

        private sealed partial class AttachmentItemTemplate {

            internal object LoadDataTemplate() {
                // Every key read from these resources below must exist and hold the type it is
                // cast to, or building the cell fails.
                var resources = Application.Current.Resources;

                var grid = new Grid { RowSpacing = 0 };
                // Columns are the auto-sized icon, the star-sized details that take the remaining
                // width, and a fixed 5-unit selection stripe; row 0 holds content and the 1-unit
                // row 1 holds the divider.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var iconHolder = new StackLayout {
                    Margin = new Thickness(1),
                    WidthRequest = 60,
                    HeightRequest = 60,
                    Padding = new Thickness(10)
                };
                // No row is set, so the holder sits in row 0 by default.
                Grid.SetColumn(iconHolder, 0);

                // The holder is 60 by 60 with 10 units of padding on each side, which leaves a 40
                // by 40 area for this tile to fill.
                var iconTile = new StackLayout {
                    BackgroundColor = (Color)resources["PrimaryColor1"],
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                var iconLabel = new Label {
                    Text = (string)resources["AttachmentIcon"],
                    FontFamily = (string)resources["MINOVANICONS"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 25,
                    TextColor = Color.LightGray
                };

                iconTile.Children.Add(iconLabel);
                iconHolder.Children.Add(iconTile);
                grid.Children.Add(iconHolder);

                var details = new StackLayout {
                    Margin = new Thickness(4, 12, 0, 12),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(details, 1);
                Grid.SetRow(details, 0);

                var nameLabel = new Label {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                // Long names are cut off with an ellipsis at the end, so the row keeps a single
                // line.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                details.Children.Add(nameLabel);

                var meetingLabel = new Label {
                    TextColor = (Color)resources["BlackMinoVan"],
                    FontSize = 10
                };

                // The spans join into one line of the form "title at day month year -
                // hours:minutes".
                var meetingText = new FormattedString();

                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("MeetingTitle"));
                meetingText.Spans.Add(titleSpan);

                meetingText.Spans.Add(new Span { Text = " at " });

                var dateSpan = new Span();
                // DateStamp is bound twice, here as the date and below as a 24-hour time, so both
                // parts show the same value.
                dateSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:dd MMM yyyy}"));
                meetingText.Spans.Add(dateSpan);

                meetingText.Spans.Add(new Span { Text = " - " });

                var timeSpan = new Span();
                timeSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:HH:mm}"));
                meetingText.Spans.Add(timeSpan);

                meetingLabel.FormattedText = meetingText;
                details.Children.Add(meetingLabel);
                grid.Children.Add(details);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                Grid.SetRow(selectionLine, 0);
                // The converter turns the bool IsSelected into the stripe's background colour, so
                // only the stripe changes on selection.
                selectionLine.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)resources["ConverterSelectedItemLine"]));
                grid.Children.Add(selectionLine);

                var divider = new Frame {
                    OutlineColor = new Color(0.8941176533699036d, 0.8941176533699036d, 0.8941176533699036d, 1d),
                    HasShadow = false,
                    HeightRequest = 1
                };
                Grid.SetRow(divider, 1);
                Grid.SetColumn(divider, 0);
                // Spanning all three columns stretches the one-unit line across the whole width of
                // the row.
                Grid.SetColumnSpan(divider, 3);
                grid.Children.Add(divider);

                return new ViewCell { View = grid };
            }
        }
    }
}
