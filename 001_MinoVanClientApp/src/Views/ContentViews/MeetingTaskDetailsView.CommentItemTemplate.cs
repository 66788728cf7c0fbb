/*
 * Builds the visual tree for one comment row: a SwipeView whose right-hand swipe items hold delete
 * and edit buttons, and whose content shows the comment text, a share-type icon, the date and user
 * name, an edited marker and inline edit and delete buttons. Every binding is relative to the
 * row's BindingContext, the comment item. Fonts, colours, glyphs and converters come from
 * FindResource, which searches parentValues first and then the application resources. All four
 * buttons call handlers on root, with the comment item passed as CommandParameter. Both fields
 * must be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingTaskDetailsView : ContentView
    {
        private sealed partial class CommentItemTemplate
        {
            /// <summary>
            /// Objects searched in array order by FindResource; only entries that are
            /// VisualElements are checked, and any other entry is skipped.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Owning view whose click handlers are subscribed by every button, so it must be
            /// non-null before LoadDataTemplate is called.
            /// </summary>
            internal MeetingTaskDetailsView root;

            /// <summary>
            /// Creates new controls on each call, so each row gets its own tree and name scope, and
            /// returns the root SwipeView typed as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // One colour value is reused for both swipe item grids and their buttons, so the
                // two swipe items match.
                Color swipeBackground = new Color(0.9490196108818054, 0.9490196108818054,
                    0.9490196108818054, 1);

                SwipeView swipeView = new SwipeView();
                // A separate name scope per row lets the same two names be registered in every row
                // without clashing.
                NameScope nameScope = new NameScope();
                NameScope.SetNameScope(swipeView, nameScope);

                swipeView.BackgroundColor = Color.White;
                // Swiping and interaction in the whole row follow IsEditableOnAndroidIOS; the
                // inline buttons below are controlled separately by IsEditableOnUWP.
                swipeView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEditableOnAndroidIOS"));

                // Swipe item: delete
                Button deleteCommentButton = new Button
                {
                    Text = (string)FindResource("DeleteOutline"),
                    FontFamily = (string)FindResource("MaterialIconFont"),
                    TextColor = Color.IndianRed,
                    FontSize = 25,
                    BackgroundColor = swipeBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                ((INameScope)nameScope).RegisterName("DeleteCommentButton", deleteCommentButton);
                // The registered name is copied to StyleId only when nothing has set it yet, so an
                // existing value is kept.
                if (deleteCommentButton.StyleId == null)
                    deleteCommentButton.StyleId = "DeleteCommentButton";
                Grid.SetRow(deleteCommentButton, 0);
                deleteCommentButton.Clicked += root.DeleteCommentButtonClicked;
                // Binding to "." passes the whole comment item as CommandParameter, which is what
                // tells the shared handler which row was tapped.
                deleteCommentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                BoxView deleteItemLine = new BoxView
                {
                    BackgroundColor = (Color)FindResource("CotainerLineColor")
                };
                Grid.SetRow(deleteItemLine, 1);

                Grid deleteItemGrid = new Grid
                {
                    WidthRequest = 50,
                    BackgroundColor = swipeBackground
                };
                // The 1-unit row holds the separator line, and the star row takes all remaining
                // height; at a total height of 60 the button row gets 59 and the line gets 1.
                deleteItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) });
                deleteItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                deleteItemGrid.Children.Add(deleteCommentButton);
                deleteItemGrid.Children.Add(deleteItemLine);

                SwipeItemView deleteItemView = new SwipeItemView { Content = deleteItemGrid };

                // Swipe item: edit
                Button editCommentButton = new Button
                {
                    Text = (string)FindResource("CommentEditOutline"),
                    FontFamily = (string)FindResource("IONICONS"),
                    TextColor = new Color(0.2666666805744171, 0.2666666805744171, 0.2666666805744171, 1),
                    FontSize = 25,
                    BackgroundColor = swipeBackground,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                ((INameScope)nameScope).RegisterName("EditCommentButton", editCommentButton);
                if (editCommentButton.StyleId == null)
                    editCommentButton.StyleId = "EditCommentButton";
                Grid.SetRow(editCommentButton, 0);
                editCommentButton.Clicked += root.EditCommentButton_Clicked;
                editCommentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                BoxView editItemLine = new BoxView
                {
                    BackgroundColor = (Color)FindResource("CotainerLineColor")
                };
                Grid.SetRow(editItemLine, 1);

                Grid editItemGrid = new Grid
                {
                    WidthRequest = 50,
                    BackgroundColor = swipeBackground
                };
                editItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) });
                editItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                editItemGrid.Children.Add(editCommentButton);
                editItemGrid.Children.Add(editItemLine);

                SwipeItemView editItemView = new SwipeItemView { Content = editItemGrid };

                // Swipe items appear in the order they are added, so delete comes before edit.
                SwipeItems rightItems = new SwipeItems();
                rightItems.Add(deleteItemView);
                rightItems.Add(editItemView);
                swipeView.RightItems = rightItems;

                // Comment content
                ReadMoreReadLessControl commentControl = new ReadMoreReadLessControl
                {
                    Margin = new Thickness(0)
                };
                commentControl.SetBinding(ReadMoreReadLessControl.TextProperty, new Binding("Comment"));

                Span shareTypeSpan = new Span
                {
                    TextColor = (Color)FindResource("PrimaryColor1")
                };
                // Both the glyph and its font family come from ShareType through two different
                // converters, so the icon and its font change together.
                shareTypeSpan.SetBinding(Span.TextProperty, new Binding("ShareType",
                    converter: (IValueConverter)FindResource("ConverterSharedCommentTypeIconText")));
                shareTypeSpan.SetBinding(Span.FontFamilyProperty, new Binding("ShareType",
                    converter: (IValueConverter)FindResource("ConverterSharedCommentTypeIconFontFamily")));

                FormattedString shareTypeText = new FormattedString();
                shareTypeText.Spans.Add(shareTypeSpan);

                Label shareTypeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 10,
                    FormattedText = shareTypeText
                };

                Span createdSpan = new Span();
                // Created is converted to local time before formatting, and the format keeps only
                // year, month and day.
                createdSpan.SetBinding(Span.TextProperty, new Binding("Created",
                    converter: (IValueConverter)FindResource("ConverterDateTimeToLocalTime"),
                    stringFormat: "{0:yyyy-MM-dd}"));
                Span userNameSpan = new Span();
                userNameSpan.SetBinding(Span.TextProperty, new Binding("User.Name"));

                FormattedString detailsText = new FormattedString();
                // Literal spaces separate the share icon, date and user name, producing text of
                // the form " date name".
                detailsText.Spans.Add(new Span { Text = " " });
                detailsText.Spans.Add(createdSpan);
                detailsText.Spans.Add(new Span { Text = " " });
                detailsText.Spans.Add(userNameSpan);

                Label detailsLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    TextColor = (Color)FindResource("BlackMinoVan"),
                    FormattedText = detailsText
                };

                Span editedSpan = new Span
                {
                    TextColor = (Color)FindResource("PrimaryColor1")
                };
                // The translate extension is asked for a binding with no service provider, and
                // that binding supplies the marker's text for key EDITED.
                editedSpan.SetBinding(Span.TextProperty,
                    ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "EDITED" }).ProvideValue(null));

                FormattedString editedText = new FormattedString();
                editedText.Spans.Add(new Span { Text = " - " });
                editedText.Spans.Add(editedSpan);

                Label editedLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 10,
                    FormattedText = editedText
                };
                // Whether the edited marker shows is decided by the converter applied to
                // RelatedToId, using the parameter string exactly as written.
                editedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RelatedToId",
                    converter: (IValueConverter)FindResource("ConvertIsNotNullOrEmptyString"),
                    converterParameter: "True?False:True"));

                // Inline edit and delete buttons
                Button inlineEditButton = new Button
                {
                    WidthRequest = 40,
                    Text = (string)FindResource("CommentEditOutline"),
                    FontFamily = (string)FindResource("IONICONS"),
                    TextColor = (Color)FindResource("BlackMinoVan"),
                    FontSize = 13,
                    BackgroundColor = Color.White,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // The inline buttons reuse the same handlers and CommandParameter binding as the
                // swipe items, so both paths act on the comment in the same way.
                inlineEditButton.Clicked += root.EditCommentButton_Clicked;
                inlineEditButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                Button inlineDeleteButton = new Button
                {
                    WidthRequest = 40,
                    Text = (string)FindResource("DeleteOutline"),
                    FontFamily = (string)FindResource("MaterialIconFont"),
                    TextColor = (Color)FindResource("BlackMinoVan"),
                    BackgroundColor = Color.White,
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                inlineDeleteButton.Clicked += root.DeleteCommentButtonClicked;
                inlineDeleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));

                StackLayout inlineButtons = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // These buttons are visible only when IsEditableOnUWP is true, while the swipe
                // path depends on IsEditableOnAndroidIOS.
                inlineButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditableOnUWP"));
                inlineButtons.Children.Add(inlineEditButton);
                inlineButtons.Children.Add(inlineDeleteButton);

                StackLayout infoRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };
                infoRow.Children.Add(shareTypeLabel);
                infoRow.Children.Add(detailsLabel);
                infoRow.Children.Add(editedLabel);
                // Children are laid out left to right in the order added; EndAndExpand on the
                // button stack pushes it to the far end of the row.
                infoRow.Children.Add(inlineButtons);

                StackLayout commentLayout = new StackLayout
                {
                    Padding = new Thickness(20, 4, 4, 4),
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(commentLayout, 0);
                commentLayout.Children.Add(commentControl);
                // The comment text sits above the info row, and the 20-unit left padding indents
                // both.
                commentLayout.Children.Add(infoRow);

                BoxView bottomLine = new BoxView
                {
                    BackgroundColor = (Color)FindResource("CotainerLineColor")
                };
                Grid.SetRow(bottomLine, 1);

                // Uses the same two-row pattern as the swipe items: content in the star row and a
                // 1-unit line beneath it.
                Grid contentGrid = new Grid();
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                contentGrid.Children.Add(commentLayout);
                contentGrid.Children.Add(bottomLine);

                // The content grid becomes the swipe view's body, and the swipe items from above
                // are revealed from the right edge.
                swipeView.Content = contentGrid;
                return swipeView;
            }

            /// <summary>
            /// Resolves a static resource key, returning the first value found. Each caller casts
            /// the result directly, so a value of the wrong type fails at the cast.
            /// </summary>
            private object FindResource(string key)
            {
                // Earlier entries in parentValues win over later ones and over application
                // resources, so the nearest definition of a key overrides outer ones.
                foreach (object parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                        return value;
                }

                // Application resources are checked only after no element in parentValues defines
                // the key, and only when an application instance exists.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;

                // A missing key stops building the row with this exception, so the casting call
                // sites never receive null from a failed lookup.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
