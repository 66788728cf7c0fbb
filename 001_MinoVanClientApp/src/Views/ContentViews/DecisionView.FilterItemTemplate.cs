/*
 * Builds one row of a selectable filter list as a ViewCell: a 50-unit grid whose upper row holds a
 * bound title and a check mark, and whose lower row is a thin separator. The row reads Title and
 * IsSelected from its binding context, and takes its colors, the check glyph and that glyph's font
 * from resources by key.
 */
using MinoVan.Client.App.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class DecisionView : ContentView
    {
        private sealed class FilterItemTemplate
        {
            /// <summary>
            /// Each call builds new controls and a new cell, so no two rows share views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HeightRequest = 50d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The star row gets whatever the fixed 1-unit row leaves: 50 minus 1 gives 49
                // units for the content.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10d, 10d, 0d, 10d)
                };
                Grid.SetRow(content, 0);

                var titleLabel = new CustomTranslatLabel
                {
                    FontSize = 15d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, new Binding("Title"));
                titleLabel.SetDynamicResource(Label.TextColorProperty, "BlackMinoVan");
                content.Children.Add(titleLabel);

                var checkMarkLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 20d,
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // The mark shows only while IsSelected is true, and EndAndExpand pushes it to the
                // right edge of the horizontal stack.
                checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                checkMarkLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor1");
                // Dynamic resources are looked up by key and follow later changes to those
                // resources.
                checkMarkLabel.SetDynamicResource(Label.TextProperty, "CheckMarkIcon");
                checkMarkLabel.SetDynamicResource(Label.FontFamilyProperty, "IONICONS");
                content.Children.Add(checkMarkLabel);

                grid.Children.Add(content);

                var separator = new BoxView();
                // Row 1 is only 1 unit tall, so this box draws a line under the content.
                Grid.SetRow(separator, 1);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GrayBackgroundColor");
                grid.Children.Add(separator);

                return new ViewCell
                {
                    View = grid
                };
            }
        }
    }
}
