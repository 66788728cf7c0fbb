/*
 * Builds, in code, the visual tree for one attachment row: a three-row grid holding a tappable
 * icon-and-name strip with a delete button, a thin download progress bar and a divider line.
 * Resources are looked up by key through the elements in parentValues first and then the
 * application dictionary, so parentValues must be set before LoadDataTemplate runs. Most visuals
 * bind to properties of the row's own item, while the open and delete commands come from the
 * nearest ancestor whose binding context is a TopicDetailViewModel, with the item itself passed as
 * the command parameter.
 */
using MinoVan.Client.App.Control;

using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class TopicDetailView : ContentView
    {
        private sealed partial class AttachmentItemTemplate
        {
            /// <summary>
            /// Ordered chain of candidate resource owners, so earlier entries win when several
            /// define the same key; entries that are not VisualElements are skipped, and a null
            /// array makes the foreach throw.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns null when no owner has the key: the `as IValueConverter` uses then leave a
            /// binding without a converter, the string casts give null text, and the Color casts
            /// throw when unboxing null, so those keys must resolve.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // Application-level fallback; Application.Current is checked because it can be
                // null when no application instance exists.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object applicationValue))
                    return applicationValue;
                return null;
            }

            /// <summary>
            /// Creates a fresh Grid on each call, so every row gets its own elements and bindings
            /// and nothing is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // grid
                Grid grid1 = new Grid();
                grid1.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid1.Padding = new Thickness(0d, 0d, 0d, 0d);
                // grid.BackgroundColor
                Binding binding1 = new Binding();
                // Row background follows the item's IsSelected through the resource converter; if
                // that key is missing, the raw bool is bound with no conversion.
                binding1.Converter = FindResource("ConverterSelectedItemToGray") as Xamarin.Forms.IValueConverter;
                binding1.Path = "IsSelected";
                grid1.SetBinding(Grid.BackgroundColorProperty, binding1);
                // grid.RowDefinitions
                RowDefinition rowDefinition1 = new RowDefinition();
                // Row heights are 40 units for the name strip, Auto for the progress bar (its
                // 2-unit request, or nothing while hidden) and 1 unit for the divider.
                rowDefinition1.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("40"));
                grid1.RowDefinitions.Add(rowDefinition1);
                RowDefinition rowDefinition2 = new RowDefinition();
                rowDefinition2.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid1.RowDefinitions.Add(rowDefinition2);
                RowDefinition rowDefinition3 = new RowDefinition();
                rowDefinition3.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("1"));
                grid1.RowDefinitions.Add(rowDefinition3);

                // attachmentBackground
                StackLayout attachmentBackground = new StackLayout();
                attachmentBackground.SetValue(Grid.RowProperty, 0);
                attachmentBackground.SetValue(StackLayout.SpacingProperty, 0d);
                attachmentBackground.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(15d, 0d, 4d, 0d));
                attachmentBackground.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                StackLayout attachmentInfo = new StackLayout();
                attachmentInfo.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                attachmentInfo.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                Binding binding2 = new Binding();
                // The command is searched up the ancestors rather than on the row, because the
                // row's binding context is the attachment item, not the view model.
                binding2.Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.TopicDetailViewModel));
                binding2.Path = "OpenAttachmentSelectedCommand";
                Binding binding3 = new Binding();
                // Path "." binds to the whole binding context, so the command receives the tapped
                // attachment item.
                binding3.Path = ".";
                recognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, binding3);
                recognizer.SetBinding(TapGestureRecognizer.CommandProperty, binding2);
                // The recognizer sits on attachmentInfo only, so it covers the icon and the name
                // but not the delete button beside them.
                attachmentInfo.GestureRecognizers.Add(recognizer);
                // attachmentIcon
                Label attachmentIcon = new Label();
                attachmentIcon.Text = (string)FindResource("AttachmentIcon");
                attachmentIcon.FontFamily = (string)FindResource("MINOVANICONS");
                Binding binding4 = new Binding();
                binding4.Converter = FindResource("ConvertAttacmentIconColor") as Xamarin.Forms.IValueConverter;
                // The parameter string is handed unchanged to the converter, and its meaning is
                // defined there.
                binding4.ConverterParameter = "True?False:True";
                binding4.Path = "IsFileDownLoaded";
                attachmentIcon.SetBinding(Label.TextColorProperty, binding4);
                attachmentIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                attachmentIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                attachmentInfo.Children.Add(attachmentIcon);
                // attachmentName
                Label attachmentName = new Label();
                attachmentName.TextColor = (Color)FindResource("BlackMinoVan");
                Binding binding5 = new Binding();
                binding5.Path = "FileName";
                attachmentName.SetBinding(Label.TextProperty, binding5);
                attachmentName.FontSize = 15d;
                // Tail truncation keeps long names on one line inside the fixed 40-unit row,
                // ending them with an ellipsis.
                attachmentName.LineBreakMode = LineBreakMode.TailTruncation;
                attachmentName.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                attachmentInfo.Children.Add(attachmentName);
                attachmentBackground.Children.Add(attachmentInfo);
                // attachmentDelete
                SfButtonExt attachmentDelete = new SfButtonExt();
                attachmentDelete.SetValue(SfButtonExt.PaddingProperty, new Thickness(1d));
                attachmentDelete.Text = (string)FindResource("DeleteOutline");
                attachmentDelete.FontFamily = (string)FindResource("MaterialIconFont");
                attachmentDelete.TextColor = (Color)FindResource("BlackMinoVan");
                attachmentDelete.SetValue(SfButtonExt.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                attachmentDelete.SetValue(SfButtonExt.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
                attachmentDelete.SetValue(SfButtonExt.BackgroundColorProperty, Color.Transparent);
                Binding binding6 = new Binding();
                binding6.Path = "IsFileDownLoaded";
                // The delete button is shown only while IsFileDownLoaded is true.
                attachmentDelete.SetBinding(SfButtonExt.IsVisibleProperty, binding6);

                Binding binding7 = new Binding();
                // Same ancestor lookup as the open command, so both commands resolve on the same
                // TopicDetailViewModel.
                RelativeBindingSource relativeBindingSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.TopicDetailViewModel));
                binding7.Source = relativeBindingSource;
                binding7.Path = "DeleteAttachmentSelectedCommand";
                Binding binding8 = new Binding();
                binding8.Path = ".";
                attachmentDelete.SetBinding(SfButtonExt.CommandParameterProperty, binding8);
                attachmentDelete.SetBinding(SfButtonExt.CommandProperty, binding7);
                attachmentBackground.Children.Add(attachmentDelete);
                grid1.Children.Add(attachmentBackground);
                // progressBar
                ProgressBar progressBar = new ProgressBar();
                // In row 1, the 2-unit height request makes the bar thin; Progress is read from
                // DownloadProgress on the 0-to-1 scale ProgressBar uses.
                progressBar.SetValue(Grid.RowProperty, 1);
                progressBar.SetValue(VisualElement.HeightRequestProperty, 2d);
                Binding binding9 = new Binding();
                binding9.Path = "DownloadProgress";
                progressBar.SetBinding(ProgressBar.ProgressProperty, binding9);
                Binding binding10 = new Binding();
                binding10.Path = "IsProgressVisible";
                progressBar.SetBinding(ProgressBar.IsVisibleProperty, binding10);

                progressBar.ProgressColor = (Color)FindResource("PrimaryColor1");
                grid1.Children.Add(progressBar);
                // bottomLine
                BoxView bottomLine = new BoxView();
                // Placed in the 1-unit row, the BoxView fills it and draws a divider under each
                // attachment.
                bottomLine.SetValue(Grid.RowProperty, 2);
                bottomLine.BackgroundColor = (Color)FindResource("CotainerLineColor");
                grid1.Children.Add(bottomLine);
                return grid1;
            }
        }
    }
}
