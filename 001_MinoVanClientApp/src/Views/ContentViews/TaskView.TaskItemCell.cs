/*
 * Builds the list cell for one task as a fixed-height grid. The top row holds a title label and a
 * check-mark glyph, and the bottom row holds a one-unit separator line. Both rows read their data
 * through bindings on the cell's binding context. The colour, font and icon resources must be
 * present in the application's resources.
 */
namespace MinoVan.Client.App.Views.ContentViews
{
    using MinoVan.Client.App.Control;
    using Xamarin.Forms;

    /// <summary>
    /// View for Task item.
    /// </summary>
    public partial class TaskView : ContentView
    {
        /// <summary>
        /// Creates the cell that shows a single task in the list.
        /// </summary>
        /// <returns>The task cell.</returns>
        private static ViewCell CreateTaskItemCell()
        {
            var titleLabel = new CustomTranslatLabel
            {
                FontSize = 15,
                TextColor = (Color)Application.Current.Resources["BlackMinoVan"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // Binds the label's TextValueProperty rather than Text, so the displayed text comes
            // from the context's Title property.
            titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, "Title");

            var checkMarkLabel = new Label
            {
                TextColor = (Color)Application.Current.Resources["PrimaryColor1"],
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = (string)Application.Current.Resources["CheckMarkIcon"],
                FontFamily = (string)Application.Current.Resources["IONICONS"],
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 20,
                HeightRequest = 20,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The glyph shows only while the context's IsSelected is true, and EndAndExpand pushes
            // it to the right edge.
            checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");

            var content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 0, 10),
                Children =
                {
                    titleLabel,
                    checkMarkLabel
                }
            };
            // Row 0 is star-sized, so it gets the grid's 50 units minus the separator's 1, which
            // is 49.
            Grid.SetRow(content, 0);

            var separator = new BoxView
            {
                BackgroundColor = (Color)Application.Current.Resources["GrayBackgroundColor"]
            };
            // Row 1 is fixed at 1 unit, so this BoxView draws a thin divider under each task.
            Grid.SetRow(separator, 1);

            return new ViewCell
            {
                View = new Grid
                {
                    HeightRequest = 50,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(1) }
                    },
                    Children =
                    {
                        content,
                        separator
                    }
                }
            };
        }
    }
}
