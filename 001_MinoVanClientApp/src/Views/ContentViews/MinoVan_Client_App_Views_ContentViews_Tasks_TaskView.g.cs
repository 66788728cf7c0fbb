using System.Collections.Generic;
using MinoVan.Client.App.Control;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews {
    
    
    public partial class TaskView {
        
        private sealed partial class TaskCellTemplate {
            
            internal object[] parentValues;
            
            internal object LoadDataTemplate() {
                var cell = new ViewCell();

                var grid = new Grid {
                    HeightRequest = 50d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var row = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 10, 0, 10)
                };
                Grid.SetRow(row, 0);

                var titleLabel = new CustomTranslatLabel {
                    FontSize = 15d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                titleLabel.SetBinding(CustomTranslatLabel.TextValueProperty, "Title");
                titleLabel.TextColor = (Color)FindResource("BlackMinoVan");
                row.Children.Add(titleLabel);

                var checkMarkLabel = new Label {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 20d,
                    HeightRequest = 20d,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                checkMarkLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                checkMarkLabel.TextColor = (Color)FindResource("PrimaryColor1");
                checkMarkLabel.Text = (string)FindResource("CheckMarkIcon");
                checkMarkLabel.FontFamily = (string)FindResource("IONICONS");
                row.Children.Add(checkMarkLabel);

                grid.Children.Add(row);

                var divider = new BoxView();
                Grid.SetRow(divider, 1);
                divider.BackgroundColor = (Color)FindResource("GrayBackgroundColor");
                grid.Children.Add(divider);

                cell.View = grid;
                return cell;
            }

            private object FindResource(string key) {
                object value;
                if (parentValues != null) {
                    foreach (var parent in parentValues) {
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                            return value;
                        var dictionary = parent as ResourceDictionary;
                        if (dictionary != null && dictionary.TryGetValue(key, out value))
                            return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
