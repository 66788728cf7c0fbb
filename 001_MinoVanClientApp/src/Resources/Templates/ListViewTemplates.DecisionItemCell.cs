/*
 * Builds the list cell for one decision item entirely in code: a three-column grid with a fixed
 * icon tile, a title above a line of reference number and decided date, and a thin strip whose
 * colour follows selection. LoadDataTemplate makes a new ViewCell on every call and binds its
 * labels to Title, ReferenceNumber, Decided and IsSelected on the row's item. Every colour, glyph,
 * font and converter comes from FindResource, which searches parentValues in array order before
 * falling back to application resources.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {

        private sealed partial class DecisionListItemTemplate {
            /// <summary>
            /// Resource scopes searched in array order; when null, only
            /// Application.Current.Resources is consulted.
            /// </summary>
            internal object[] parentValues;
            internal object LoadDataTemplate() {
                var grid = new Grid { RowSpacing = 0d };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Column 0 sizes to the icon, column 1 takes the remaining width, and column 2 is
                // a fixed 5-unit strip for the selection line.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5d) });

                var iconContainer = new StackLayout {
                    Margin = new Thickness(1d),
                    WidthRequest = 60d,
                    HeightRequest = 60d,
                    Padding = new Thickness(10d)
                };
                Grid.SetColumn(iconContainer, 0);

                var iconTile = new StackLayout {
                    BackgroundColor = (Color)FindResource("PrimaryColor1"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60d,
                    WidthRequest = 60d,
                    Padding = new Thickness(5d, 0d, 5d, 0d)
                };

                // Shows the DecisionsIcon resource string in the MINOVANICONS font family, so the
                // icon depends on both resources together.
                var iconLabel = new Label {
                    Text = (string)FindResource("DecisionsIcon"),
                    FontFamily = (string)FindResource("MINOVANICONS"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 25d,
                    TextColor = Color.LightGray
                };
                iconTile.Children.Add(iconLabel);
                iconContainer.Children.Add(iconTile);
                grid.Children.Add(iconContainer);

                var details = new StackLayout {
                    Margin = new Thickness(4d, 12d, 0d, 12d),
                    Padding = new Thickness(5d, 0d, 0d, 0d)
                };
                Grid.SetColumn(details, 1);

                var titleLabel = new Label {
                    TextColor = (Color)FindResource("basicsColor2"),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15d
                };
                // Binding paths resolve against the cell's BindingContext, which is the list item
                // for this row.
                titleLabel.SetBinding(Label.TextProperty, "Title");
                details.Children.Add(titleLabel);

                var subline = new StackLayout { Orientation = StackOrientation.Horizontal };

                var referenceLabel = new Label {
                    TextColor = (Color)FindResource("BodyText"),
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 15d
                };
                referenceLabel.SetBinding(Label.TextProperty, "ReferenceNumber");
                subline.Children.Add(referenceLabel);

                var separatorLabel = new Label {
                    TextColor = (Color)FindResource("BodyText"),
                    Text = " - ",
                    FontSize = 15d
                };
                subline.Children.Add(separatorLabel);

                var decidedLabel = new Label {
                    TextColor = (Color)FindResource("BodyText"),
                    FontSize = 15d,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Formats Decided as two-digit day, abbreviated month name and four-digit year,
                // with the month name taken from the current culture.
                decidedLabel.SetBinding(Label.TextProperty, "Decided", stringFormat: "{0:dd MMM yyyy}");
                subline.Children.Add(decidedLabel);

                details.Children.Add(subline);
                grid.Children.Add(details);

                var selectionLine = new BoxView();
                Grid.SetColumn(selectionLine, 2);
                // The converter turns IsSelected into a colour, so the selection highlight appears
                // only in the 5-unit column.
                selectionLine.SetBinding(VisualElement.BackgroundColorProperty, "IsSelected",
                    converter: (IValueConverter)FindResource("ConverterSelectedItemLine"));
                grid.Children.Add(selectionLine);

                // A new ViewCell is built per call, so no controls are shared between rows.
                return new ViewCell { View = grid };
            }

            private object FindResource(string key) {
                if (parentValues != null) {
                    foreach (object parent in parentValues) {
                        // At the same position, a ResourceDictionary hit returns before any
                        // element lookup; earlier entries in parentValues win over later ones.
                        if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object value))
                            return value;
                        // Only this element's own Resources are checked; its parent elements are
                        // not walked here.
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out value))
                            return value;
                    }
                }
                // The indexer throws KeyNotFoundException when the key is absent, and each
                // caller's cast throws if the stored value has a different type.
                return Application.Current.Resources[key];
            }
        }
    }
}
