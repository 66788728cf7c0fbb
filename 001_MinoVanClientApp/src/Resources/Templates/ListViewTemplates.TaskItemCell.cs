/*
 * Builds, in code, the list row used to show a task: a Xamarin.Forms ViewCell holding a
 * three-column grid. The first column holds a fixed-size icon tile, the second a title and a
 * detail line, and the third a thin strip that marks selection. Colours, the icon glyph, its font
 * and a value converter are fetched with FindResource, and each result is cast to the type its
 * property needs. The labels and the strip get their values through bindings to the cell's binding
 * context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        /// <summary>
        /// Each call builds a separate tree of views, so cells created from this share no view
        /// objects.
        /// </summary>
        private ViewCell CreateTaskItemCell ()
        {
            var cell = new ViewCell ();

            var grid = new Grid { RowSpacing = 0 };
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
            // The fixed 5-unit third column holds only the selection strip. The Star column
            // between gives the details stack whatever width the Auto icon column leaves.
            grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5) });

            var iconFrame = new StackLayout
            {
                Margin = new Thickness (1),
                WidthRequest = 60,
                HeightRequest = 60,
                Padding = new Thickness (10)
            };
            Grid.SetColumn (iconFrame, 0);

            var iconBackground = new StackLayout
            {
                BackgroundColor = (Color)FindResource ("PrimaryColor1"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 60,
                WidthRequest = 60,
                Padding = new Thickness (5, 0, 5, 0)
            };

            var iconLabel = new Label
            {
                Text = (string)FindResource ("TaskIcon"),
                FontFamily = (string)FindResource ("MINOVANICONS"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 25,
                TextColor = Color.LightGray
            };

            // The views nest as label inside background, background inside frame, and frame inside
            // the grid.
            iconBackground.Children.Add (iconLabel);
            iconFrame.Children.Add (iconBackground);
            grid.Children.Add (iconFrame);

            var detailsStack = new StackLayout
            {
                Margin = new Thickness (4, 12, 0, 12),
                Padding = new Thickness (5, 0, 0, 0)
            };
            Grid.SetColumn (detailsStack, 1);

            var titleLabel = new Label
            {
                TextColor = (Color)FindResource ("basicsColor2"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15
            };
            // Binding paths are plain strings checked only at runtime, so renaming Title or
            // TaskDetailString on the bound item leaves the label blank and raises no compile
            // error.
            titleLabel.SetBinding (Label.TextProperty, "Title");
            detailsStack.Children.Add (titleLabel);

            var detailLabel = new Label
            {
                TextColor = (Color)FindResource ("BodyText"),
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            detailLabel.SetBinding (Label.TextProperty, "TaskDetailString");
            detailsStack.Children.Add (detailLabel);

            grid.Children.Add (detailsStack);

            var selectionLine = new BoxView ();
            Grid.SetColumn (selectionLine, 2);
            // The BoxView gets no colour of its own. Its background comes only from what the
            // converter returns for the IsSelected value.
            selectionLine.SetBinding (VisualElement.BackgroundColorProperty,
                new Binding ("IsSelected", converter: (IValueConverter)FindResource ("ConverterSelectedItemLine")));
            grid.Children.Add (selectionLine);

            cell.View = grid;
            return cell;
        }
    }
}
