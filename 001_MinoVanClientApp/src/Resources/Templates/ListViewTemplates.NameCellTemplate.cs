using Xamarin.Forms;

namespace MinoVan.Client.App.Resources.Templates {
    public partial class ListViewTemplates : ResourceDictionary {
        private DataTemplate CreateNameCellTemplate() {
            // <DataTemplate>
            return new DataTemplate(() => {
                // <StackLayout HeightRequest="15" Margin="5">
                var stackLayout2 = new StackLayout();
                stackLayout2.HeightRequest = 15.0;
                // The 15 height excludes the margin, so the row takes about 25 units in all.
                stackLayout2.Margin = new Thickness(5.0, 5.0, 5.0, 5.0);
                {
                    var v = new FontSizeConverter().ConvertFromInvariantString("15");
                    var label4 = new Label {
                        LineBreakMode = LineBreakMode.TailTruncation,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    label4.SetValue(Label.FontSizeProperty, v);
                    {
                        // <Label.FormattedText>
                        var formattedString5 = new FormattedString();
                        {
                            // <Span Text="{StaticResource AccountCircle}" FontFamily="{StaticResource MaterialIconFont}" TextColor="{StaticResource basicsColor2Accent}" />
                            var span6 = new Span();
                            span6.Text = (string)GetStaticResource("AccountCircle");
                            span6.FontFamily = (string)GetStaticResource("MaterialIconFont");
                            // A missing colour key makes this unboxing cast throw; a missing
                            // string key only leaves the text or font null.
                            span6.TextColor = (Color)GetStaticResource("basicsColor2Accent");
                            // Spans render in the order added: icon, space, then name.
                            formattedString5.Spans.Add(span6);
                        }
                        {
                            // <Span Text=" " />
                            var span7 = new Span();
                            span7.SetValue(Span.TextProperty, (object)" ");
                            formattedString5.Spans.Add(span7);
                        }
                        {
                            // <Span TextColor="{StaticResource basicsColor2Accent}">
                            var span8 = new Span();
                            // Resolves "Name" against the row's BindingContext, which is the list
                            // item.
                            span8.SetBinding(Span.TextProperty, new Binding("Name"));
                            span8.TextColor = (Color)GetStaticResource("basicsColor2Accent");
                            formattedString5.Spans.Add(span8);
                        }
                        label4.SetValue(Label.FormattedTextProperty, formattedString5);
                        // </Label.FormattedText>
                    }
                    stackLayout2.Children.Add(label4);
                }
                return stackLayout2;
            });
        }

        /// <summary>
        /// Looks in this dictionary first, so a key defined here overrides the application's
        /// resources with the same key. Returns null when neither has it or when there is no
        /// current Application.
        /// </summary>
        private object GetStaticResource(string key) {
            if (TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
