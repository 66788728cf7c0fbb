/*
 * Builds, in code, the list row for a task search result: a grid holding an icon tile, the task
 * name, a meeting/date line, a selection bar and a bottom separator. Text and the selection bar
 * bind to the item the list assigns as the cell's BindingContext. Colours, the icon glyph, the
 * font and a converter are read from Application.Current.Resources while the row is built, so
 * those keys must already be loaded.
 */
#pragma warning disable CS1591

using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {

    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary {

        private sealed partial class SearchResultTaskItemTemplate
        {
            internal object LoadDataTemplate()
            {
                // Column 0 sizes to the 60-wide icon tile, column 1 takes the remaining width, and
                // column 2 is a fixed 5-unit strip for the selection bar. Row 1 is 1 unit high for
                // the separator, and zero row spacing keeps that line directly under the content.
                var grid = new Grid { RowSpacing = 0 };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                // The 10-unit padding leaves a 40 by 40 area inside the 60 by 60 tile for the
                // coloured background and glyph.
                var iconTile = new StackLayout
                {
                    Margin = new Thickness(1),
                    WidthRequest = 60,
                    HeightRequest = 60,
                    Padding = new Thickness(10)
                };
                // No row is set, so the tile stays in the default row 0.
                Grid.SetColumn(iconTile, 0);

                var iconBackground = new StackLayout
                {
                    BackgroundColor = (Color)Application.Current.Resources["PrimaryColor1"],
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                // The glyph comes from the icon-font resource, so Text and FontFamily must refer
                // to matching resources.
                var iconLabel = new Label
                {
                    Text = (string)Application.Current.Resources["TaskIcon"],
                    FontFamily = (string)Application.Current.Resources["MINOVANICONS"],
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 25,
                    TextColor = Color.LightGray
                };
                iconBackground.Children.Add(iconLabel);
                iconTile.Children.Add(iconBackground);
                grid.Children.Add(iconTile);

                var details = new StackLayout
                {
                    Margin = new Thickness(4, 12, 0, 12),
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(details, 1);
                Grid.SetRow(details, 0);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    TextColor = Color.Gray
                };
                // The binding path is resolved against the cell's BindingContext, which is the
                // item from the list.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                details.Children.Add(nameLabel);

                var meetingLabel = new Label
                {
                    TextColor = (Color)Application.Current.Resources["BlackMinoVan"],
                    FontSize = 10
                };

                // The spans join into one line in the form "title at dd MMM yyyy - HH:mm". Only
                // the title and the two date parts are bound, and the separators are fixed text.
                var formattedText = new FormattedString();

                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("MeetingTitle"));
                formattedText.Spans.Add(titleSpan);

                formattedText.Spans.Add(new Span { Text = " at " });

                var dateSpan = new Span();
                dateSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:dd MMM yyyy}"));
                formattedText.Spans.Add(dateSpan);

                formattedText.Spans.Add(new Span { Text = " - " });

                var timeSpan = new Span();
                // This span binds the same DateStamp as the date span. Only the format differs,
                // giving a 24-hour time.
                timeSpan.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:HH:mm}"));
                formattedText.Spans.Add(timeSpan);

                meetingLabel.FormattedText = formattedText;
                details.Children.Add(meetingLabel);
                grid.Children.Add(details);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                Grid.SetRow(selectionLine, 0);
                // The converter turns IsSelected into a colour, so the strip shows or hides
                // selection entirely through the converter's output.
                selectionLine.SetBinding(
                    VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)Application.Current.Resources["ConverterSelectedItemLine"]));
                grid.Children.Add(selectionLine);

                var separator = new Frame
                {
                    HasShadow = false,
                    HeightRequest = 1
                };
                Grid.SetRow(separator, 1);
                Grid.SetColumn(separator, 0);
                // The separator spans all three columns of the 1-unit row, drawing a full-width
                // line.
                Grid.SetColumnSpan(separator, 3);
                separator.SetValue(Frame.OutlineColorProperty, new Color(0.8941176533699036, 0.8941176533699036, 0.8941176533699036, 1));
                grid.Children.Add(separator);

                // The grid is wrapped in a ViewCell because list views take cells rather than
                // plain views. The caller receives it as object.
                return new ViewCell { View = grid };
            }
        }
    }
}
