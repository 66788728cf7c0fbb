/*
 * Builds two kinds of list row in code for the list-templates dictionary. Each builder returns a
 * fresh ViewCell whose label binds to the row item's Title: one has a highlight background and a
 * check-mark glyph, the other is plain. All colours, the glyph and its font come through
 * LookupStaticResource, so a builder's root field must hold the owning dictionary before
 * LoadDataTemplate runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary
    {
        /// <summary>
        /// Local keys win over application-wide ones. A key found nowhere gives null, which a cast
        /// to Color rejects with a NullReferenceException while a cast to string lets it through.
        /// </summary>
        private object LookupStaticResource(string key)
        {
            if (TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private sealed class CheckMarkItemTemplate
        {
            internal ListViewTemplates root;

            /// <summary>
            /// Each call returns a separate cell, so rows never share views.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = (Color)root.LookupStaticResource("SelectedFilterItemBackgroundColor"),
                    Padding = new Thickness(10, 0, 0, 0)
                };

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = (Color)root.LookupStaticResource("BlackMinoVan")
                };
                // Resolved against the cell's BindingContext, so any row item with a Title
                // property fills the label; an item without one leaves it empty.
                titleLabel.SetBinding(Label.TextProperty, "Title");
                layout.Children.Add(titleLabel);

                // Gray glyph from the icon font in a fixed 20 by 20 box; EndAndExpand pushes it to
                // the far end of the horizontal row, after the title.
                var checkMarkLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Gray,
                    Text = (string)root.LookupStaticResource("CheckMarkIcon"),
                    FontFamily = (string)root.LookupStaticResource("IONICONS"),
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                layout.Children.Add(checkMarkLabel);

                cell.View = layout;
                return cell;
            }
        }

        private sealed class TitleItemTemplate
        {
            internal ListViewTemplates root;

            /// <summary>
            /// Same row as CheckMarkItemTemplate without the highlight and the glyph, keeping the
            /// same 10-unit left padding.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10, 0, 0, 0)
                };

                var titleLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = (Color)root.LookupStaticResource("BlackMinoVan")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                layout.Children.Add(titleLabel);

                cell.View = layout;
                return cell;
            }
        }

        private sealed partial class FurtherItemTemplate
        {
            internal ListViewTemplates root;
        }
    }
}
