/*
 * Builds the visual tree for one sub-topic row in code. The row is a 50-high grid with two rows:
 * the top row holds a truncating title label and up to four icon labels, and the bottom row holds
 * a thin separator. Colors, glyphs and font families come from FindResource, which searches
 * parentValues and then the application resources. parentValues must be set before
 * LoadDataTemplate runs, because FindResource enumerates it.
 */
using System.Collections.Generic;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
	public partial class ListViewTemplates : ResourceDictionary {

		private sealed partial class SubTopicItemTemplate {
			internal object[] parentValues;
			internal object LoadDataTemplate() {
				var rootGrid = new Grid {
					HeightRequest = 50,
					RowSpacing = 0,
				};
				// The background follows the item's IsSelected value through the converter
				// resource; the value is looked up once, while the tree is built.
				rootGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: (IValueConverter)FindResource("ConverterSelectedItemToGray")));
				rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// This fixed 1-unit row holds the separator, and the star row above it takes the
				// rest of the 50 units.
				rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

				var tapGesture = new TapGestureRecognizer();
				// The command is read from the nearest ancestor whose binding context is a
				// MeetingDetailsViewModel, so the row item does not need to expose it; the "."
				// binding passes the row item itself as the parameter.
				tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectedTopicCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MeetingDetailsViewModel))));
				tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
				rootGrid.GestureRecognizers.Add(tapGesture);

				var contentGrid = new Grid {
					Margin = new Thickness(40, 0, 10, 0),
				};
				Grid.SetRow(contentGrid, 0);

				var topicGrid = new Grid();
				Grid.SetColumn(topicGrid, 0);
				topicGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The star column takes whatever width the Auto icon column leaves, so a long
				// title is cut at its tail instead of pushing the icons out.
				topicGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

				var titleLabel = new Label {
					Padding = new Thickness(5, 0, 0, 0),
					TextColor = (Color)FindResource("BodyText"),
					HorizontalOptions = LayoutOptions.Start,
					LineBreakMode = LineBreakMode.TailTruncation,
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 15,
				};
				Grid.SetColumn(titleLabel, 0);
				// The topic text and the title are joined as two spans in one label, in that
				// order.
				var topicSpan = new Span();
				topicSpan.SetBinding(Span.TextProperty, "TopicInListString");
				var titleSpan = new Span();
				titleSpan.SetBinding(Span.TextProperty, "Title");
				var formattedText = new FormattedString();
				formattedText.Spans.Add(topicSpan);
				formattedText.Spans.Add(titleSpan);
				titleLabel.FormattedText = formattedText;
				topicGrid.Children.Add(titleLabel);

				var iconsLayout = new StackLayout {
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(0, 0, 0, 2),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.EndAndExpand,
				};
				Grid.SetColumn(iconsLayout, 1);
				iconsLayout.Children.Add(CreateIconLabel("HaveDecision", "DecisionsIcon", "MINOVANICONS"));
				iconsLayout.Children.Add(CreateIconLabel("HaveTask", "TaskIcon", "MINOVANICONS"));
				iconsLayout.Children.Add(CreateIconLabel("HaveAttachment", "AttachmentIcon", "MINOVANICONS"));
				iconsLayout.Children.Add(CreateIconLabel("HaveComment", "CommentEditOutline", "IONICONS"));
				topicGrid.Children.Add(iconsLayout);

				contentGrid.Children.Add(topicGrid);
				rootGrid.Children.Add(contentGrid);

				var separator = new BoxView {
					HeightRequest = 1,
					BackgroundColor = Color.FromRgb(219, 219, 219),
				};
				Grid.SetRow(separator, 1);
				rootGrid.Children.Add(separator);

				return rootGrid;
			}

			Label CreateIconLabel(string visibilityPath, string iconKey, string fontFamilyKey) {
				var label = new Label {
					TextColor = (Color)FindResource("BodyText"),
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = 15,
					Margin = new Thickness(2),
				};
				// Each icon's visibility follows its flag property, while its glyph and font are
				// fixed when the row is built.
				label.SetBinding(VisualElement.IsVisibleProperty, visibilityPath, BindingMode.OneWay);
				label.Text = (string)FindResource(iconKey);
				label.FontFamily = (string)FindResource(fontFamilyKey);
				return label;
			}

			/// <summary>
			/// The first match wins. For each parent, a dictionary is tried before an element's
			/// Resources, and unmatched keys throw KeyNotFoundException.
			/// </summary>
			object FindResource(string key) {
				foreach (var parent in parentValues) {
					if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
						return value;
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
					return applicationValue;
				throw new KeyNotFoundException($"StaticResource not found for key {key}");
			}
		}
	}
}
