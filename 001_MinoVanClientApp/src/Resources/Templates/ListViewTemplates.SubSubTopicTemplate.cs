/*
 * Builds, in code, the visual tree for one list item: a fixed-height grid whose background follows
 * the item's IsSelected value through a resource converter, a tap that hands the item to a command
 * on an ancestor view model, a row holding the formatted title text and four icon labels shown by
 * boolean flags, and a thin separator row. LoadDataTemplate creates every element, CreateIconLabel
 * builds the repeated icon labels, and both resolve static resources through GetStaticResource.
 * That helper joins the element's own ancestor chain with parentValues, so parentValues must be
 * set before LoadDataTemplate runs.
 */
using System;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace MinoVan.Client.App.Resources.Templates {
    
    
    /// <summary>
    /// ListViewTemplates
    /// </summary>
    public partial class ListViewTemplates : Xamarin.Forms.ResourceDictionary {
        private sealed partial class SubSubTopicItemTemplate {
            /// <summary>
            /// Chain of objects above this template, appended after each element's own chain
            /// whenever a static resource is looked up.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Returns a new root grid on each call, so each list cell gets its own elements and
            /// bindings.
            /// </summary>
            internal object LoadDataTemplate() {
                var root = new Grid {
                    HeightRequest = 50,
                    RowSpacing = 0
                };
                // The root carries its own name scope, which is passed to every resource lookup
                // below.
                var nameScope = new NameScope();
                NameScope.SetNameScope(root, nameScope);
                var selectedConverter = (IValueConverter)GetStaticResource("ConverterSelectedItemToGray", nameScope, null, root);
                // Bound to the item's BindingContext, so the background changes whenever
                // IsSelected raises a change.
                root.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsSelected", converter: selectedConverter));
                root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                // Row 0 takes the remaining height and row 1 is exactly one unit high for the
                // separator.
                root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

                var tapGesture = new TapGestureRecognizer();
                // FindAncestorBindingContext walks up the visual tree to the first binding context
                // of type MeetingDetailsViewModel, so the command comes from the page and not from
                // the item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                    "SelectedTopicCommand",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MeetingDetailsViewModel))));
                // The "." path makes the command parameter the item itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGesture);

                // The large left margin indents the content within the cell.
                var contentGrid = new Grid {
                    Margin = new Thickness(70, 0, 10, 0)
                };
                Grid.SetRow(contentGrid, 0);

                var columnsGrid = new Grid();
                Grid.SetColumn(columnsGrid, 0);
                columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var titleLabel = new Label {
                    Padding = new Thickness(5, 0, 0, 0)
                };
                Grid.SetColumn(titleLabel, 0);
                // The chain is passed innermost first, from the label out to root, as resource
                // lookup expects.
                titleLabel.TextColor = (Color)GetStaticResource("BodyText", nameScope, Label.TextColorProperty, titleLabel, columnsGrid, contentGrid, root);
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                titleLabel.VerticalTextAlignment = TextAlignment.Center;
                titleLabel.FontSize = 15;
                // The two spans are concatenated in order, topic text first, then title.
                var topicSpan = new Span();
                topicSpan.SetBinding(Span.TextProperty, new Binding("TopicInListString"));
                var titleSpan = new Span();
                titleSpan.SetBinding(Span.TextProperty, new Binding("Title"));
                var formattedText = new FormattedString();
                formattedText.Spans.Add(topicSpan);
                formattedText.Spans.Add(titleSpan);
                titleLabel.FormattedText = formattedText;
                columnsGrid.Children.Add(titleLabel);

                // Column 1 of columnsGrid is Auto width, so the icons take only the space they
                // need and the title, in the star column, truncates at its tail.
                var iconsLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 0, 0, 2),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetColumn(iconsLayout, 1);
                // Each icon is hidden or shown by its own boolean path on the item.
                iconsLayout.Children.Add(CreateIconLabel("HaveDecision", "DecisionsIcon", "MINOVANICONS", nameScope, iconsLayout, columnsGrid, contentGrid, root));
                iconsLayout.Children.Add(CreateIconLabel("HaveTask", "TaskIcon", "MINOVANICONS", nameScope, iconsLayout, columnsGrid, contentGrid, root));
                iconsLayout.Children.Add(CreateIconLabel("HaveAttachment", "AttachmentIcon", "MINOVANICONS", nameScope, iconsLayout, columnsGrid, contentGrid, root));
                iconsLayout.Children.Add(CreateIconLabel("HaveComment", "CommentEditOutline", "IONICONS", nameScope, iconsLayout, columnsGrid, contentGrid, root));
                columnsGrid.Children.Add(iconsLayout);
                contentGrid.Children.Add(columnsGrid);
                root.Children.Add(contentGrid);

                // This fixed-colour, one-unit box sits in row 1 as the divider between items.
                var separator = new BoxView {
                    HeightRequest = 1,
                    BackgroundColor = new Color(0.8588235378265381, 0.8588235378265381, 0.8588235378265381, 1d)
                };
                Grid.SetRow(separator, 1);
                root.Children.Add(separator);
                return root;
            }

            /// <summary>
            /// ancestors must be ordered from the nearest parent outward, because the label is put
            /// in front of them.
            /// </summary>
            private Label CreateIconLabel(string visibilityPath, string iconKey, string fontKey, INameScope nameScope, params object[] ancestors) {
                var label = new Label();
                // Example: four ancestors give a five-slot array with the label at index 0.
                var targetAndParents = new object[ancestors.Length + 1];
                targetAndParents[0] = label;
                Array.Copy(ancestors, 0, targetAndParents, 1, ancestors.Length);
                label.TextColor = (Color)GetStaticResource("BodyText", nameScope, Label.TextColorProperty, targetAndParents);
                label.LineBreakMode = LineBreakMode.TailTruncation;
                label.FontSize = 15;
                label.Margin = new Thickness(2);
                // OneWay, so visibility follows the item but never writes back.
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath, BindingMode.OneWay));
                label.Text = (string)GetStaticResource(iconKey, nameScope, Label.TextProperty, targetAndParents);
                label.FontFamily = (string)GetStaticResource(fontKey, nameScope, Label.FontFamilyProperty, targetAndParents);
                return label;
            }

            /// <summary>
            /// Resolves a resource key as if it were written on targetAndParents[0], for the given
            /// property.
            /// </summary>
            private object GetStaticResource(string key, INameScope nameScope, object targetProperty, params object[] targetAndParents) {
                var objectAndParents = new object[targetAndParents.Length + parentValues.Length];
                Array.Copy(targetAndParents, 0, objectAndParents, 0, targetAndParents.Length);
                // Example: a five-object chain plus two parentValues gives seven entries, with
                // parentValues at indices 5 and 6.
                Array.Copy(parentValues, 0, objectAndParents, targetAndParents.Length, parentValues.Length);
                var serviceProvider = new XamlServiceProvider();
                // The target provider exposes the combined chain and name scope that the extension
                // uses to find the resource.
                serviceProvider.Add(typeof(IProvideValueTarget), new SimpleValueTargetProvider(objectAndParents, targetProperty, nameScope));
                // The result is returned as object, so each caller casts it to the property's
                // type.
                return new StaticResourceExtension { Key = key }.ProvideValue(serviceProvider);
            }
        }
    }
}
