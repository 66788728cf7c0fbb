/*
 * Builds, in code, the list cell for one meeting item, bound to the item's DateStamp, Name,
 * MeetingTitle and IsSelected properties. CreateMeetingCell lays out a two-row grid: the first row
 * holds a date badge, the name with the title and time, and a thin selection strip, and the second
 * holds a divider. Colors and the selection converter come from FindResource, which checks this
 * dictionary before the application's resources, so those keys must be defined in one of them.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
	public partial class ListViewTemplates : ResourceDictionary {
		/// <summary>
		/// Returns null when neither dictionary has the key, which includes the case where no
		/// Application exists yet.
		/// </summary>
		private object FindResource(string key) {
			if (TryGetValue(key, out var value))
				return value;
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}

		private ViewCell CreateMeetingCell() {
			var cell = new ViewCell();

			// The columns fit the date badge, then take the remaining width, then a fixed 5-unit
			// strip; the second row is 1 unit tall and holds only the divider.
			var grid = new Grid { RowSpacing = 0, HeightRequest = 80 };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

			{
				var dateContainer = new StackLayout { Margin = new Thickness(1), WidthRequest = 60, HeightRequest = 60, Padding = new Thickness(10) };
				Grid.SetColumn(dateContainer, 0);

				// Casting a missing color resource to Color unboxes null and throws, so
				// PrimaryColor1 and TextInContainer must resolve.
				var dateBadge = new StackLayout {
					BackgroundColor = (Color)FindResource("PrimaryColor1"),
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Padding = new Thickness(5, 0, 5, 0)
				};

				var dateLabel = new Label {
					Margin = new Thickness(0, 2.5, 0, 0),
					TextColor = (Color)FindResource("TextInContainer"),
					HorizontalTextAlignment = TextAlignment.Center
				};

				// The newline span puts the day number in large type above a small line of the
				// month abbreviation, an apostrophe and a two-digit year.
				var dateText = new FormattedString();
				{
					var span = new Span { FontSize = 25 };
					span.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:dd}"));
					dateText.Spans.Add(span);
				}
				{
					var span = new Span { Text = "\n" };
					dateText.Spans.Add(span);
				}
				{
					var span = new Span { FontSize = 10 };
					span.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:MMM}"));
					dateText.Spans.Add(span);
				}
				{
					var span = new Span { Text = " '", FontSize = 10 };
					dateText.Spans.Add(span);
				}
				{
					var span = new Span { FontSize = 10 };
					span.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:yy}"));
					dateText.Spans.Add(span);
				}
				dateLabel.FormattedText = dateText;

				dateBadge.Children.Add(dateLabel);
				dateContainer.Children.Add(dateBadge);
				grid.Children.Add(dateContainer);
			}
			{
				var details = new StackLayout { Margin = new Thickness(4, 12, 0, 12), Padding = new Thickness(5, 0, 0, 0) };
				Grid.SetColumn(details, 1);
				Grid.SetRow(details, 0);

				{
					// Long names are cut at the end with an ellipsis instead of wrapping.
					var nameLabel = new Label { LineBreakMode = LineBreakMode.TailTruncation, FontSize = 15, TextColor = Color.Gray };
					nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
					details.Children.Add(nameLabel);
				}
				{
					var meetingLabel = new Label {
						TextColor = (Color)FindResource("BlackMinoVan"),
						FontSize = 10
					};
					// This reads as the title, then " at ", then the 24-hour time, so a 14:05
					// start shows as "Title at 14:05".
					var meetingText = new FormattedString();
					{
						var span = new Span();
						span.SetBinding(Span.TextProperty, new Binding("MeetingTitle"));
						meetingText.Spans.Add(span);
					}
					{
						var span = new Span { Text = " at " };
						meetingText.Spans.Add(span);
					}
					{
						var span = new Span();
						span.SetBinding(Span.TextProperty, new Binding("DateStamp", stringFormat: "{0:HH:mm}"));
						meetingText.Spans.Add(span);
					}
					meetingLabel.FormattedText = meetingText;
					details.Children.Add(meetingLabel);
				}
				grid.Children.Add(details);
			}
			{
				var selectionLine = new BoxView();
				Grid.SetColumn(selectionLine, 2);
				Grid.SetRow(selectionLine, 0);
				// The converter turns IsSelected into the strip's color; if
				// ConverterSelectedItemLine is absent, the cast yields null and the bool is bound
				// with no converter.
				selectionLine.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("ConverterSelectedItemLine")));
				grid.Children.Add(selectionLine);
			}
			{
				// Starting at column 0 and spanning 3 columns stretches the divider across the
				// full cell width.
				var divider = new Frame { OutlineColor = Color.FromHex("#E4E4E4"), HasShadow = false, HeightRequest = 1 };
				Grid.SetRow(divider, 1);
				Grid.SetColumn(divider, 0);
				Grid.SetColumnSpan(divider, 3);
				grid.Children.Add(divider);
			}

			cell.View = grid;
			return cell;
		}
	}
}
