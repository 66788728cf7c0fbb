/*
 * Builds, in code, the row shown for one task in the topic detail view: a 40-unit row holding an
 * icon and the bound title, above a 1-unit separator line. Each row binds to its own task item,
 * while a tap is sent to the nearest ancestor whose binding context is a TopicDetailViewModel,
 * with the item as parameter. Colors, icon text and font come from FindResource, which checks this
 * view's resources before the application's.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class TopicDetailView : ContentView
    {
        private View CreateTaskItemView()
        {
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            // The background follows the item's IsSelected through a converter resource, so the
            // row's shade changes with selection.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsSelected", converter: FindResource<IValueConverter>("ConverterSelectedItemToGray")));
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var tapGesture = new TapGestureRecognizer();
            // Binding "." passes the task item itself as the command parameter.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The command lives on the page's view model, not on the item, so the relative source
            // climbs the tree to reach it.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("SelectTaskCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TopicDetailViewModel))));
            grid.GestureRecognizers.Add(tapGesture);

            var content = new StackLayout
            {
                Padding = new Thickness(15, 0, 4, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(content, 0);

            var icon = new Label
            {
                TextColor = FindResource<Color>("BlackMinoVan"),
                Text = FindResource<string>("TaskIcon"),
                FontFamily = FindResource<string>("MINOVANICONS"),
                VerticalOptions = LayoutOptions.Center
            };
            content.Children.Add(icon);

            var title = new Label();
            title.SetBinding(Label.TextProperty, "Title");
            title.FontSize = 15;
            title.TextColor = FindResource<Color>("BlackMinoVan");
            title.LineBreakMode = LineBreakMode.TailTruncation;
            title.VerticalOptions = LayoutOptions.Center;
            content.Children.Add(title);

            grid.Children.Add(content);

            var separator = new BoxView
            {
                BackgroundColor = FindResource<Color>("CotainerLineColor")
            };
            // Row 1 is the 1-unit row, so the BoxView draws a thin line under each item.
            Grid.SetRow(separator, 1);
            grid.Children.Add(separator);

            return grid;
        }

        private T FindResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // When neither dictionary holds the key, this lookup throws rather than returning a
            // default.
            return (T)Application.Current.Resources[key];
        }
    }
}
