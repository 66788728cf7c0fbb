/*
 * Builds one row of a selectable list: a title bound to the item's Title and a check-mark glyph
 * shown only while IsSelected is true, with a thin gray separator beneath. Colors, icon text and
 * font come from application resources by key.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class TaskView : ContentView
    {
        private object LoadDataTemplate()
        {
            // Each call creates new controls, so every row gets its own instances.
            var titleLabel = new Control.CustomTranslatLabel() { FontSize = 15, TextColor = (Color)Application.Current.Resources["BlackMinoVan"], VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start };
            titleLabel.SetBinding(Control.CustomTranslatLabel.TextValueProperty, "Title");
            var checkMarkLabel = new Label() { TextColor = (Color)Application.Current.Resources["PrimaryColor1"], Text = (string)Application.Current.Resources["CheckMarkIcon"], LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.Center, FontFamily = (string)Application.Current.Resources["IONICONS"], WidthRequest = 20, HeightRequest = 20, HorizontalOptions = LayoutOptions.EndAndExpand };
            // Bindings resolve against the cell's binding context, so the check mark hides
            // whenever IsSelected is false.
            checkMarkLabel.SetBinding(Label.IsVisibleProperty, "IsSelected");
            var separator = new BoxView() { BackgroundColor = ((Color)Xamarin.Forms.Application.Current.Resources["GrayBackgroundColor"]) };
            // Row 1 is the 1-unit row; the stack layout stays in default row 0, which takes the
            // remaining height, 50 minus 1.
            Grid.SetRow(separator, 1);
            return new ViewCell { View = new Grid() { HeightRequest = 50, RowDefinitions = { new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") }, new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") } }, Children = { new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 10, 0, 10), BackgroundColor = Color.White, Children = { titleLabel, checkMarkLabel } }, separator } } };
        }
    }
}
