/*
 * Builds in code, not XAML, the list row that shows one selectable filter item in DecisionView,
 * and exposes a TappedEvent for subscribers. Each row binds its text to the item's Title and shows
 * a check-mark glyph only while IsSelected is true, with a thin separator line below.
 */
using System;
using MinoVan.Client.App.Control;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecisionView : ContentView
    {
        public event EventHandler TappedEvent;

        private sealed class FilterItemTemplate
        {
            /// <summary>
            /// Returns object to match the Func&lt;object&gt; shape a Xamarin.Forms DataTemplate
            /// accepts; each call builds a new ViewCell, so rows never share controls.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    HeightRequest = 50d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // The separator gets a fixed 1-unit row, and the star row takes the rest of the
                // 50-unit height, leaving 49 for the content.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var rowLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10d, 10d, 0d, 10d)
                };
                Grid.SetRow(rowLayout, 0);

                var titleLabel = new CustomTranslatLabel();
                // Binds against the cell's BindingContext, so each item needs a Title property.
                titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, "Title");
                titleLabel.FontSize = 15d;
                titleLabel.VerticalOptions = LayoutOptions.Center;
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                // Resource keys are read by indexer and cast, so each key must exist in the
                // application resources with the cast type.
                titleLabel.TextColor = (Color)Application.Current.Resources["BlackMinoVan"];
                rowLayout.Children.Add(titleLabel);

                var checkMarkLabel = new Label();
                // For the mark to toggle live, the item must raise change notifications for
                // IsSelected.
                checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                checkMarkLabel.TextColor = (Color)Application.Current.Resources["PrimaryColor1"];
                checkMarkLabel.LineBreakMode = LineBreakMode.TailTruncation;
                checkMarkLabel.VerticalTextAlignment = TextAlignment.Center;
                // The text is a glyph from the IONICONS font set two lines below, so both
                // resources must match.
                checkMarkLabel.Text = (string)Application.Current.Resources["CheckMarkIcon"];
                checkMarkLabel.FontFamily = (string)Application.Current.Resources["IONICONS"];
                checkMarkLabel.WidthRequest = 20d;
                checkMarkLabel.HeightRequest = 20d;
                // EndAndExpand pushes the mark to the right edge, after the title.
                checkMarkLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                rowLayout.Children.Add(checkMarkLabel);

                grid.Children.Add(rowLayout);

                var separator = new BoxView();
                Grid.SetRow(separator, 1);
                separator.BackgroundColor = (Color)Application.Current.Resources["GrayBackgroundColor"];
                grid.Children.Add(separator);

                var cell = new ViewCell
                {
                    View = grid
                };
                return cell;
            }
        }
    }
}
