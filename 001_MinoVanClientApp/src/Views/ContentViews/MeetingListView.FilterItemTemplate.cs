/*
 * Builds in code the list cell for one meeting filter: a 50-unit grid whose top row shows a
 * translated title and a check mark, and whose bottom row is a separator line. The bindings read
 * Title and IsSelected from each row's item, and the colors, icon text and font come from named
 * resources.
 */
using MinoVan.Client.App.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingListView : ContentView
    {
        private ViewCell LoadFilterItemTemplate()
        {
            var grid = new Grid { HeightRequest = 50d };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The separator row is fixed at 1 unit, so the star row gets the rest: 50 - 1 = 49
            // units for the title and check mark.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                Padding = new Thickness(10d, 10d, 0d, 10d)
            };
            Grid.SetRow(itemLayout, 0);

            var titleLabel = new CustomTranslatLabel();
            titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, new Binding("Title"));
            titleLabel.FontSize = 15d;
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.HorizontalOptions = LayoutOptions.Start;
            titleLabel.TextColor = (Color)FindResource("BlackMinoVan");
            itemLayout.Children.Add(titleLabel);

            var checkMarkLabel = new Label();
            // The check mark is shown only while the item's IsSelected is true.
            checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
            checkMarkLabel.TextColor = (Color)FindResource("PrimaryColor1");
            checkMarkLabel.LineBreakMode = LineBreakMode.TailTruncation;
            checkMarkLabel.VerticalTextAlignment = TextAlignment.Center;
            checkMarkLabel.Text = (string)FindResource("CheckMarkIcon");
            checkMarkLabel.FontFamily = (string)FindResource("IONICONS");
            checkMarkLabel.WidthRequest = 20d;
            checkMarkLabel.HeightRequest = 20d;
            // EndAndExpand takes the free width of the horizontal stack, which pushes the icon to
            // the right, away from the title.
            checkMarkLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            itemLayout.Children.Add(checkMarkLabel);

            grid.Children.Add(itemLayout);

            var separator = new BoxView();
            Grid.SetRow(separator, 1);
            separator.BackgroundColor = (Color)FindResource("GrayBackgroundColor");
            grid.Children.Add(separator);

            return new ViewCell { View = grid };
        }
    }
}
