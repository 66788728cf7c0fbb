/*
 * Builds in code the row view for one comment: a swipeable card with the comment text, a
 * share-type icon, the local creation date and user name, an "edited" marker, and edit and delete
 * buttons. Every control binds to property paths on the row's binding context, so the view only
 * fills in once that context is set. Resources are found through GetStaticResource, which checks
 * this view before the application. The swipe items and the inline buttons call the same two
 * handlers. IsEditableOnUWP controls whether the inline buttons show, and IsEditableOnAndroidIOS
 * sets whether the swipe view is enabled.
 */
using System;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingDecisionDetailView : ContentView
    {
        /// <summary>
        /// Used for both the swipe button and its grid, so the button shows no separate background
        /// patch.
        /// </summary>
        private static readonly Color SwipeItemBackgroundColor = Color.FromHex("#F2F2F2");

        /// <summary>
        /// Checks the view's own dictionary first and then the application's. A key missing from
        /// both, or a value of the wrong type, throws instead of returning a default.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds one comment row: text and a details line stacked above a thin separator, all
        /// wrapped in a SwipeView whose right-hand items expose delete and edit.
        /// </summary>
        private SwipeView CreateCommentItemView()
        {
            // Swipe items appear in this order, with delete before edit.
            var rightItems = new SwipeItems
            {
                CreateSwipeItem("DeleteCommentButton", "DeleteOutline", "MaterialIconFont", Color.IndianRed, DeleteCommentButtonClicked),
                CreateSwipeItem("EditCommentButton", "CommentEditOutline", "IONICONS", Color.FromHex("#444444"), EditCommentButton_Clicked)
            };

            var commentText = new ReadMoreReadLessControl { Margin = new Thickness(0) };
            // String paths resolve against the row's binding context at runtime, so a misspelled
            // path leaves the control empty and raises no error.
            commentText.SetBinding(ReadMoreReadLessControl.TextProperty, "Comment");

            var shareTypeSpan = new Span { TextColor = GetStaticResource<Color>("PrimaryColor1") };
            // Two converters read the same ShareType, one for the glyph and one for the font
            // family. A glyph only renders correctly in its matching icon font, so both converters
            // must agree.
            shareTypeSpan.SetBinding(Span.TextProperty,
                new Binding("ShareType", converter: GetStaticResource<IValueConverter>("ConverterSharedCommentTypeIconText")));
            shareTypeSpan.SetBinding(Span.FontFamilyProperty,
                new Binding("ShareType", converter: GetStaticResource<IValueConverter>("ConverterSharedCommentTypeIconFontFamily")));

            var shareTypeLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = 10,
                FormattedText = new FormattedString { Spans = { shareTypeSpan } }
            };

            var createdSpan = new Span();
            // The value is converted to local time before formatting, and yyyy-MM-dd keeps only
            // the date, so the time of day is not shown.
            createdSpan.SetBinding(Span.TextProperty,
                new Binding("Created",
                    converter: GetStaticResource<IValueConverter>("ConverterDateTimeToLocalTime"),
                    stringFormat: "{0:yyyy-MM-dd}"));

            var userNameSpan = new Span();
            userNameSpan.SetBinding(Span.TextProperty, "User.Name");

            // Literal space spans separate the icon, date and user name, because FormattedString
            // adds no spacing between spans.
            var createdLabel = new Label
            {
                LineBreakMode = LineBreakMode.NoWrap,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 13,
                TextColor = GetStaticResource<Color>("BlackMinoVan"),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = " " },
                        createdSpan,
                        new Span { Text = " " },
                        userNameSpan
                    }
                }
            };

            var editedSpan = new Span { TextColor = GetStaticResource<Color>("PrimaryColor1") };
            // Calls ProvideValue directly on the translate extension to get the same localized
            // binding that XAML would create for the "EDITED" key.
            var editedText = ((IMarkupExtension<BindingBase>)new TranslateExtension { Text = "EDITED" }).ProvideValue(null);
            editedSpan.SetBinding(Span.TextProperty, editedText);

            var editedLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = 10,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = " - " },
                        editedSpan
                    }
                }
            };
            // Shows the label based on whether RelatedToId is null or empty. The parameter string
            // is handed to the converter as written to choose which result maps to visible.
            editedLabel.SetBinding(IsVisibleProperty,
                new Binding("RelatedToId",
                    converter: GetStaticResource<IValueConverter>("ConvertIsNotNullOrEmptyString"),
                    converterParameter: "True?False:True"));

            // EndAndExpand pushes the buttons to the right end of the details row.
            var inlineButtons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Children =
                {
                    CreateInlineButton("CommentEditOutline", "IONICONS", EditCommentButton_Clicked),
                    CreateInlineButton("DeleteOutline", "MaterialIconFont", DeleteCommentButtonClicked)
                }
            };
            // These buttons are the non-swipe way to reach edit and delete, and they show only
            // when IsEditableOnUWP is true.
            inlineButtons.SetBinding(IsVisibleProperty, "IsEditableOnUWP");

            var detailsLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { shareTypeLabel, createdLabel, editedLabel, inlineButtons }
            };

            var contentLayout = new StackLayout
            {
                Padding = new Thickness(20, 4, 4, 4),
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent,
                Children = { commentText, detailsLayout }
            };
            // Row 0 takes the star-sized height, and row 1 holds the separator.
            Grid.SetRow(contentLayout, 0);

            var separator = new BoxView { BackgroundColor = GetStaticResource<Color>("CotainerLineColor") };
            Grid.SetRow(separator, 1);

            // Row 0 is 9.5 star and row 1 is a fixed 1 unit, so the content fills all height
            // except a one-unit separator line.
            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1) }
                },
                Children = { contentLayout, separator }
            };

            var swipeView = new SwipeView
            {
                BackgroundColor = Color.White,
                RightItems = rightItems,
                Content = contentGrid
            };
            // The enabled state follows IsEditableOnAndroidIOS, so the swipe items are only
            // reachable when that flag is true.
            swipeView.SetBinding(IsEnabledProperty, "IsEditableOnAndroidIOS");
            return swipeView;
        }

        /// <summary>
        /// Wraps a styled icon button and a bottom separator in a 50-wide grid. This copies the
        /// row's own two-row layout so the lines line up when the card is swiped.
        /// </summary>
        private SwipeItemView CreateSwipeItem(string name, string textKey, string fontKey, Color textColor, EventHandler clicked)
        {
            var button = new Button
            {
                StyleId = name,
                Text = GetStaticResource<string>(textKey),
                FontFamily = GetStaticResource<string>(fontKey),
                TextColor = textColor,
                FontSize = 25,
                BackgroundColor = SwipeItemBackgroundColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start
            };
            button.Clicked += clicked;
            // The "." path binds the whole row item as CommandParameter, which lets the shared
            // handler tell which comment was tapped.
            button.SetBinding(Button.CommandParameterProperty, ".");
            Grid.SetRow(button, 0);

            var separator = new BoxView { BackgroundColor = GetStaticResource<Color>("CotainerLineColor") };
            Grid.SetRow(separator, 1);

            var grid = new Grid
            {
                WidthRequest = 50,
                BackgroundColor = SwipeItemBackgroundColor,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1) }
                },
                Children = { button, separator }
            };

            // SwipeItemView is used so the item can hold this custom grid instead of a plain
            // text-and-icon item.
            return new SwipeItemView { Content = grid };
        }

        /// <summary>
        /// Creates a 40-wide icon button for the inline row. It binds its CommandParameter in the
        /// same way as the swipe buttons, so both routes give the handlers the same item.
        /// </summary>
        private Button CreateInlineButton(string textKey, string fontKey, EventHandler clicked)
        {
            var button = new Button
            {
                WidthRequest = 40,
                Text = GetStaticResource<string>(textKey),
                FontFamily = GetStaticResource<string>(fontKey),
                TextColor = GetStaticResource<Color>("BlackMinoVan"),
                FontSize = 13,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            button.Clicked += clicked;
            button.SetBinding(Button.CommandParameterProperty, ".");
            return button;
        }
    }
}
