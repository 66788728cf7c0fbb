/*
 * Builds, in code, the cell for one row of a filter list: a grid with a content row and a thin
 * separator row below it. The content row holds a label bound to Title and a check mark bound to
 * IsSelected. Colors, the icon text and the font come from FindResource, which searches the
 * parentValues elements in order and then the application resources, and throws if none has the
 * key.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using MinoVan.Client.App.Control;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingListView : ContentView
    {
        private sealed partial class FilterItemTemplate
        {
            /// <summary>
            /// Searched in array order by FindResource; entries that are not VisualElements are
            /// skipped, and when this is null only application resources are used.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Creates a new cell on each call; its Title and IsSelected bindings resolve against
            /// whatever BindingContext the list gives the cell.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new ViewCell();

                var grid = new Grid
                {
                    HeightRequest = 50,
                };
                // The star row takes the space the 1-unit row leaves: with the grid's 50 height
                // request, row 0 gets 49 and the separator row gets 1.
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") });

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 10, 0, 10),
                };
                stackLayout.SetValue(Grid.RowProperty, 0);

                var titleLabel = new CustomTranslatLabel();
                titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, new Binding("Title"));
                titleLabel.FontSize = 15;
                titleLabel.VerticalOptions = LayoutOptions.Center;
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                titleLabel.TextColor = (Color)FindResource("BlackMinoVan");
                stackLayout.Children.Add(titleLabel);

                var checkLabel = new Label();
                // The check mark is shown only while the bound item's IsSelected is true.
                checkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                checkLabel.LineBreakMode = LineBreakMode.TailTruncation;
                checkLabel.VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                checkLabel.TextColor = (Color)FindResource("PrimaryColor1");
                checkLabel.Text = (string)FindResource("CheckMarkIcon");
                checkLabel.FontFamily = (string)FindResource("IONICONS");
                checkLabel.WidthRequest = 20;
                checkLabel.HeightRequest = 20;
                // EndAndExpand takes the stack's spare width, pushing the check mark to the right
                // edge after the title.
                checkLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                stackLayout.Children.Add(checkLabel);

                grid.Children.Add(stackLayout);

                var separator = new BoxView();
                separator.SetValue(Grid.RowProperty, 1);
                separator.BackgroundColor = (Color)FindResource("GrayBackgroundColor");
                grid.Children.Add(separator);

                viewCell.View = grid;
                return viewCell;
            }

            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var value in parentValues)
                    {
                        // The first element whose own Resources hold the key wins, so earlier
                        // entries shadow later ones and the application.
                        if (value is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource))
                        {
                            return resource;
                        }
                    }
                }

                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                {
                    return applicationResource;
                }

                // Any key missing everywhere throws here, which aborts LoadDataTemplate before the
                // cell is returned.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
