/*
 * Builds, in code, the visual tree for one comment in the topic detail list and returns it to the
 * template that asked for it. The root is a SwipeView. Its right-hand swipe items hold delete and
 * edit buttons, and its content holds the comment text, a line of details (share type, date,
 * author, edited marker) and an inline pair of edit and delete buttons. Each control takes its
 * data from the item's binding context. Every button's Clicked event is routed to handlers on the
 * owning TopicDetailView. Fonts, icon glyphs, colours and converters are looked up by key through
 * FindResource, which throws if a key is absent.
 */
namespace MinoVan.Client.App.Views.ContentViews
{
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using global::MinoVan.Client.App.Control;
    using global::MinoVan.Client.App.Helpers;

    public partial class TopicDetailView : ContentView
    {
        private sealed partial class CommentItemTemplate
        {
            /// <summary>
            /// Objects scanned for resources before the application resources; FindResource walks
            /// them from index 0 upward, so an entry earlier in the array wins over a later one
            /// with the same key.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Owning view whose handlers receive button clicks; it must be set before
            /// LoadDataTemplate runs, because the handler wiring reads it and would throw a
            /// NullReferenceException on null.
            /// </summary>
            internal TopicDetailView root;

            /// <summary>
            /// Creates a fresh, unshared tree on each call. Any resource key that is missing aborts
            /// the whole build with the KeyNotFoundException from FindResource.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var swipeView = new SwipeView { BackgroundColor = Color.White };
                // Gives this item its own name scope, so the button names registered below do not
                // clash between list items.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(swipeView, nameScope);
                // The whole swipe view follows the item's IsEditableOnAndroidIOS value.
                swipeView.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsEditableOnAndroidIOS"));

                var swipeItems = new SwipeItems();

                // Delete swipe item
                var deleteGrid = new Grid
                {
                    WidthRequest = 50,
                    BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9490196108818054, 1)
                };
                // A "9.5*" row takes all space left after the fixed rows, and "1" is an absolute
                // one-unit row, which holds the thin divider BoxView below.
                deleteGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("9.5*") });
                deleteGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") });

                var deleteCommentButton = new Button
                {
                    Text = (string)FindResource("DeleteOutline"),
                    FontFamily = (string)FindResource("MaterialIconFont"),
                    TextColor = Color.IndianRed,
                    FontSize = 25,
                    BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9490196108818054, 1),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                // StyleId is filled with the registered name only when nothing has set it already,
                // so an existing StyleId is kept.
                nameScope.RegisterName("DeleteCommentButton", deleteCommentButton);
                if (deleteCommentButton.StyleId == null)
                {
                    deleteCommentButton.StyleId = "DeleteCommentButton";
                }
                Grid.SetRow(deleteCommentButton, 0);
                // Both this swipe button and the inline delete button further down call the same
                // handler on the owning view.
                deleteCommentButton.Clicked += root.DeleteCommentButtonClicked;
                // Binding "." passes the whole list item as CommandParameter, so the shared
                // handler can reach the comment through the clicked button.
                deleteCommentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                deleteGrid.Children.Add(deleteCommentButton);

                // Row 1 of this grid is the one-unit divider line under the button.
                var deleteLine = new BoxView { BackgroundColor = (Color)FindResource("CotainerLineColor") };
                Grid.SetRow(deleteLine, 1);
                deleteGrid.Children.Add(deleteLine);

                // The delete item is added first and the edit item second, which sets their order
                // inside RightItems.
                swipeItems.Add(new SwipeItemView { Content = deleteGrid });

                // Edit swipe item
                var editGrid = new Grid
                {
                    WidthRequest = 50,
                    BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9490196108818054, 1)
                };
                editGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("9.5*") });
                editGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") });

                var editCommentButton = new Button
                {
                    Text = (string)FindResource("CommentEditOutline"),
                    FontFamily = (string)FindResource("IONICONS"),
                    TextColor = new Color(0.2666666805744171, 0.2666666805744171, 0.2666666805744171, 1),
                    FontSize = 25,
                    BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9490196108818054, 1),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start
                };
                nameScope.RegisterName("EditCommentButton", editCommentButton);
                if (editCommentButton.StyleId == null)
                {
                    editCommentButton.StyleId = "EditCommentButton";
                }
                Grid.SetRow(editCommentButton, 0);
                editCommentButton.Clicked += root.EditCommentButton_Clicked;
                editCommentButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                editGrid.Children.Add(editCommentButton);

                var editLine = new BoxView { BackgroundColor = (Color)FindResource("CotainerLineColor") };
                Grid.SetRow(editLine, 1);
                editGrid.Children.Add(editLine);

                swipeItems.Add(new SwipeItemView { Content = editGrid });

                // Both actions appear only when the row is swiped to reveal its right side.
                swipeView.RightItems = swipeItems;

                // Comment content
                var contentGrid = new Grid();
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("9.5*") });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") });

                var commentStack = new StackLayout
                {
                    Padding = new Thickness(20, 4, 4, 4),
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent
                };
                Grid.SetRow(commentStack, 0);

                var commentText = new ReadMoreReadLessControl { Margin = new Thickness(0) };
                // The comment text is handed to ReadMoreReadLessControl, which takes care of how
                // much of it is displayed.
                commentText.SetBinding(ReadMoreReadLessControl.TextProperty, new Binding("Comment"));
                commentStack.Children.Add(commentText);

                var infoStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0
                };

                // Share type icon
                var shareTypeLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 10
                };
                var shareTypeSpan = new Span { TextColor = (Color)FindResource("PrimaryColor1") };
                // The same ShareType value drives two converters, one for the icon glyph and one
                // for its font family, so the glyph renders in the matching icon font.
                shareTypeSpan.SetBinding(Span.TextProperty, new Binding("ShareType", converter: (IValueConverter)FindResource("ConverterSharedCommentTypeIconText")));
                shareTypeSpan.SetBinding(Span.FontFamilyProperty, new Binding("ShareType", converter: (IValueConverter)FindResource("ConverterSharedCommentTypeIconFontFamily")));
                var shareTypeText = new FormattedString();
                shareTypeText.Spans.Add(shareTypeSpan);
                shareTypeLabel.FormattedText = shareTypeText;
                infoStack.Children.Add(shareTypeLabel);

                // Date and author
                var createdLabel = new Label
                {
                    LineBreakMode = LineBreakMode.NoWrap,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 13,
                    TextColor = (Color)FindResource("BlackMinoVan")
                };
                var createdText = new FormattedString();
                // The literal single-space spans on either side of the date keep the icon, date
                // and author apart.
                createdText.Spans.Add(new Span { Text = " " });
                var createdSpan = new Span();
                // The converter runs first and StringFormat is applied to its result, giving a
                // four-digit year, two-digit month and two-digit day separated by dashes.
                createdSpan.SetBinding(Span.TextProperty, new Binding("Created", converter: (IValueConverter)FindResource("ConverterDateTimeToLocalTime"), stringFormat: "{0:yyyy-MM-dd}"));
                createdText.Spans.Add(createdSpan);
                createdText.Spans.Add(new Span { Text = " " });
                var userSpan = new Span();
                // This is a nested path, so the span stays empty if the item's User is null.
                userSpan.SetBinding(Span.TextProperty, new Binding("User.Name"));
                createdText.Spans.Add(userSpan);
                createdLabel.FormattedText = createdText;
                infoStack.Children.Add(createdLabel);

                // Edited marker
                var editedLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = 10
                };
                // The marker is shown or hidden from the converter's result for RelatedToId; the
                // converter parameter string is passed through unchanged.
                editedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RelatedToId", converter: (IValueConverter)FindResource("ConvertIsNotNullOrEmptyString"), converterParameter: "True?False:True"));
                var editedText = new FormattedString();
                editedText.Spans.Add(new Span { Text = " - " });
                var editedSpan = new Span { TextColor = (Color)FindResource("PrimaryColor1") };
                // TranslateExtension is used as a markup extension whose provided BindingBase
                // supplies the localized text for the "EDITED" key; it is given no service
                // provider.
                editedSpan.SetBinding(Span.TextProperty, ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "EDITED" }).ProvideValue(null));
                editedText.Spans.Add(editedSpan);
                editedLabel.FormattedText = editedText;
                infoStack.Children.Add(editedLabel);

                // Inline edit and delete buttons
                var buttonStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // These inline buttons repeat the swipe actions and use the same handlers and
                // CommandParameter binding; they are shown only when IsEditableOnUWP is true.
                buttonStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEditableOnUWP"));

                var inlineEditButton = new Button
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
                // Clicking the inline edit button runs the same handler as the swipe edit button,
                // so both edit entry points behave alike.
                inlineEditButton.Clicked += root.EditCommentButton_Clicked;
                inlineEditButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonStack.Children.Add(inlineEditButton);

                var inlineDeleteButton = new Button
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
                // Clicking the inline delete button runs the same handler as the swipe delete
                // button, so both delete entry points behave alike.
                inlineDeleteButton.Clicked += root.DeleteCommentButtonClicked;
                inlineDeleteButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
                buttonStack.Children.Add(inlineDeleteButton);

                infoStack.Children.Add(buttonStack);
                commentStack.Children.Add(infoStack);
                contentGrid.Children.Add(commentStack);

                // Row 1 of the content grid is the one-unit divider that separates this comment
                // from the next.
                var bottomLine = new BoxView { BackgroundColor = (Color)FindResource("CotainerLineColor") };
                Grid.SetRow(bottomLine, 1);
                contentGrid.Children.Add(bottomLine);

                // The content is attached last, after the swipe items are complete, and the
                // finished SwipeView is returned as the template's root.
                swipeView.Content = contentGrid;
                return swipeView;
            }

            /// <summary>
            /// Looks a key up first in the Resources of each VisualElement in parentValues, in
            /// array order, then in the application resources. It returns the first match. Entries
            /// that are not VisualElements, or that have no Resources, are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                // If there is no current Application, this fallback is skipped and the method goes
                // straight to the exception.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                // The key is reported as a KeyNotFoundException rather than returned as null, so a
                // missing key never surfaces later as a failed cast of null.
                throw new KeyNotFoundException($"No resource found for key {key}.");
            }
        }
    }
}
