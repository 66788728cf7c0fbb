/*
 * Builds in code a list-row template that shows an account icon, a space and the bound Name in one
 * tail-truncated label, following the markup echoed in the inline comments. Each colour, font and
 * icon value is looked up by key through GetStaticResource, which searches this dictionary first
 * and then the application's resources.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {
        /// <summary>
        /// The lambda runs once per realised cell, so each row gets its own layout, label and
        /// spans.
        /// </summary>
        private DataTemplate CreateNameCellTemplate() {
            // <DataTemplate>
            return new DataTemplate(() => {
                // <StackLayout HeightRequest="15" Margin="5">
                var rowLayout = new StackLayout();
                rowLayout.HeightRequest = 15.0;
                rowLayout.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
                {
                    // The converter turns the invariant string "15" into the numeric font size
                    // that Label.FontSizeProperty expects.
                    var fontSize = new FontSizeConverter().ConvertFromInvariantString("15");
                    var nameLabel = new Label {
                        LineBreakMode = LineBreakMode.TailTruncation,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    nameLabel.SetValue(Label.FontSizeProperty, fontSize);
                    {
                        // <Label.FormattedText>
                        var nameText = new FormattedString();
                        {
                            // <Span Text="{StaticResource AccountCircle}" FontFamily="{StaticResource MaterialIconFont}" TextColor="{StaticResource basicsColor2Accent}" />
                            var iconSpan = new Span();
                            iconSpan.Text = (string)GetStaticResource("AccountCircle");
                            iconSpan.FontFamily = (string)GetStaticResource("MaterialIconFont");
                            // GetStaticResource returns null for a missing key; the string casts
                            // above then yield null, but unboxing null to Color here throws.
                            iconSpan.TextColor = (Color)GetStaticResource("basicsColor2Accent");
                            nameText.Spans.Add(iconSpan);
                        }
                        {
                            // <Span Text=" " />
                            var spaceSpan = new Span();
                            spaceSpan.SetValue(Span.TextProperty, " ");
                            nameText.Spans.Add(spaceSpan);
                        }
                        {
                            // <Span TextColor="{StaticResource basicsColor2Accent}">
                            var nameSpan = new Span();
                            // The path "Name" resolves against each row's BindingContext, which is
                            // the list item.
                            nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));
                            nameSpan.TextColor = (Color)GetStaticResource("basicsColor2Accent");
                            nameText.Spans.Add(nameSpan);
                        }
                        nameLabel.SetValue(Label.FormattedTextProperty, nameText);
                        // </Label.FormattedText>
                    }
                    rowLayout.Children.Add(nameLabel);
                }
                return rowLayout;
            });
        }

        private object GetStaticResource(string key) {
            // Entries in this dictionary take precedence over application-level entries with the
            // same key.
            if (TryGetValue(key, out var value))
                return value;
            // Application.Current can be null, so it is checked before its resources are read.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
