/*
 * Builds, in code, the view for one topic row in a list: a grid whose background follows the
 * item's selection state, a tap that sends the item to a command on an ancestor's view model, a
 * two-part title, a strip of status icons and a thin separator line. Every colour, converter,
 * glyph and font name is fetched through FindResource, which searches parentValues first and then
 * the application resources. If any key is missing, building the row throws, so parentValues
 * should be set before LoadDataTemplate is called.
 */
using System.Collections.Generic;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        private sealed partial class TopicItemTemplate
        {
            /// <summary>
            /// Searched in array order and the first match wins; when null, only the application
            /// resources are searched.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Returns a new visual tree on each call, and every binding in it resolves against the
            /// row item's BindingContext.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid
                {
                    HeightRequest = 50.0d,
                    Padding = new Thickness(0.0d),
                    RowSpacing = 0.0d
                };
                // The converter turns the item's IsSelected value into the background colour.
                root.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding("IsSelected", converter: (IValueConverter)FindResource("ConverterSelectedItemToGray")));
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Row 0 takes the remaining height for the content and row 1 is one unit tall for
                // the separator.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var tap = new TapGestureRecognizer();
                // The command comes from the nearest ancestor whose BindingContext is a
                // MeetingDetailsViewModel, because the row's own context is the item.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectedTopicCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MeetingDetailsViewModel))));
                // The "." path passes the row item itself as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tap);

                var content = new Grid { Margin = new Thickness(10d, 0d, 10d, 0d) };
                Grid.SetRow(content, 0);

                var row = new Grid();
                Grid.SetColumn(row, 0);
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The title column takes whatever width the auto-sized icon column leaves, so a
                // long title is tail-truncated rather than pushing the icons out.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var title = new Label
                {
                    Padding = new Thickness(5d, 0d, 0d, 0d),
                    TextColor = (Color)FindResource("BodyText"),
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15
                };
                Grid.SetColumn(title, 0);
                // The two spans are joined with no separator, TopicInListString first, then Title.
                var topicSpan = new Span();
                topicSpan.SetBinding(Span.TextProperty, new Binding("TopicInListString"));
                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("Title"));
                var formatted = new FormattedString();
                formatted.Spans.Add(topicSpan);
                formatted.Spans.Add(titleSpan);
                title.FormattedText = formatted;
                row.Children.Add(title);

                var icons = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0d, 0d, 0d, 2d),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(icons, 1);
                // Each icon shows only while its bound item property is true, so a row can show
                // anywhere from none to all five icons.
                icons.Children.Add(CreateIconLabel("HaveDescription", "StickyNote", "MaterialIconFont"));
                icons.Children.Add(CreateIconLabel("HaveDecision", "DecisionsIcon", "MINOVANICONS"));
                icons.Children.Add(CreateIconLabel("HaveTask", "TaskIcon", "MINOVANICONS"));
                icons.Children.Add(CreateIconLabel("HaveAttachment", "AttachmentIcon", "MINOVANICONS"));
                icons.Children.Add(CreateIconLabel("HaveComment", "CommentEditOutline", "IONICONS"));
                row.Children.Add(icons);

                content.Children.Add(row);
                root.Children.Add(content);

                var separator = new BoxView
                {
                    HeightRequest = 1.0d,
                    BackgroundColor = new Color(219d / 255d, 219d / 255d, 219d / 255d, 1.0d)
                };
                Grid.SetRow(separator, 1);
                root.Children.Add(separator);
                return root;
            }

            /// <summary>
            /// Builds one status icon: visibilityPath is bound, while iconKey and fontKey are
            /// resource keys looked up once.
            /// </summary>
            private Label CreateIconLabel(string visibilityPath, string iconKey, string fontKey)
            {
                var label = new Label
                {
                    TextColor = (Color)FindResource("BodyText"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15,
                    Margin = new Thickness(2d)
                };
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, BindingMode.OneWay));
                // The glyph and font are read once at creation rather than bound, so later changes
                // to those resources do not reach rows that already exist.
                label.Text = (string)FindResource(iconKey);
                label.FontFamily = (string)FindResource(fontKey);
                return label;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // A parent may be a dictionary itself or an element whose own Resources
                        // are searched; both checks run for each parent before moving to the next.
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var value))
                            return value;
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue))
                            return elementValue;
                    }
                }

                // Fallback when no parent holds the key, or parentValues is null.
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
