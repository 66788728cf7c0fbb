/*
 * Builds the comment rows of a decision's detail view in code rather than XAML. Each comment
 * becomes a swipeable row that shows the comment text, a share-type icon, the local creation date,
 * the author name, an optional edited marker and inline edit and delete buttons. The swipe items
 * and the inline buttons are wired to the same two click handlers, and each button carries its
 * row's comment as its CommandParameter. IsEditableOnAndroidIOS enables the swipe view and
 * IsEditableOnUWP shows the inline buttons, so the two flags pick which set of controls can be
 * used. Colors, fonts, glyphs and converters come from FindResource, which checks the view's own
 * dictionary before the application's.
 */
namespace MinoVan.Client.App.Views.ContentViews
{
	using System;
	using Xamarin.Essentials;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using MinoVan.Client.App.Control;
	using MinoVan.Client.App.Helpers;
	using MinoVan.Client.App.Services;
	using MinoVan.Client.App.ViewModels;

	public partial class DecisionDetailView : ContentView
	{
		/// <summary>
		/// Used for both the swipe button and its surrounding grid, so the whole revealed swipe
		/// area is one color.
		/// </summary>
		private static readonly Color SwipeItemBackgroundColor = Color.FromHex("#F2F2F2");

		private DataTemplate CreateCommentTemplate()
		{
			// The factory form of DataTemplate calls CreateCommentView once for each row it
			// creates, so no controls are shared between rows.
			return new DataTemplate(CreateCommentView);
		}

		private View CreateCommentView()
		{
			var swipeItems = new SwipeItems
			{
				CreateSwipeItem("DeleteCommentButton", "DeleteOutline", "MaterialIconFont", Color.IndianRed, DeleteCommentButtonClicked),
				CreateSwipeItem("EditCommentButton", "CommentEditOutline", "IONICONS", Color.FromHex("#444444"), EditCommentButton_Clicked)
			};

			var commentText = new ReadMoreReadLessControl { Margin = new Thickness(0) };
			commentText.SetBinding(ReadMoreReadLessControl.TextProperty, "Comment");

			var shareTypeSpan = new Span { TextColor = FindResource<Color>("PrimaryColor1") };
			shareTypeSpan.SetBinding(Span.TextProperty, new Binding("ShareType", converter: FindResource<IValueConverter>("ConverterSharedCommentTypeIconText")));
			shareTypeSpan.SetBinding(Span.FontFamilyProperty, new Binding("ShareType", converter: FindResource<IValueConverter>("ConverterSharedCommentTypeIconFontFamily")));
			var shareTypeLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				LineBreakMode = LineBreakMode.NoWrap,
				FontSize = 10,
				FormattedText = new FormattedString { Spans = { shareTypeSpan } }
			};

			var createdSpan = new Span();
			// Created is converted to local time before formatting, and the format keeps only the
			// date part.
			createdSpan.SetBinding(Span.TextProperty, new Binding("Created", converter: FindResource<IValueConverter>("ConverterDateTimeToLocalTime"), stringFormat: "{0:yyyy-MM-dd}"));
			var userSpan = new Span();
			userSpan.SetBinding(Span.TextProperty, "User.Name");
			var infoLabel = new Label
			{
				LineBreakMode = LineBreakMode.NoWrap,
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 13,
				TextColor = FindResource<Color>("BlackMinoVan"),
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span { Text = " " },
						createdSpan,
						new Span { Text = " " },
						userSpan
					}
				}
			};

			// ProvideValue is called through the generic interface so its result is a BindingBase
			// that SetBinding accepts, and null is passed as the service provider.
			IMarkupExtension<BindingBase> editedText = new TranslateExtension { Text = "EDITED" };
			var editedSpan = new Span { TextColor = FindResource<Color>("PrimaryColor1") };
			editedSpan.SetBinding(Span.TextProperty, editedText.ProvideValue(null));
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
			// Whether the edited marker shows is decided from RelatedToId by the converter, using
			// the given parameter string.
			editedLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("RelatedToId", converter: FindResource<IValueConverter>("ConvertIsNotNullOrEmptyString"), converterParameter: "True?False:True"));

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
			inlineButtons.SetBinding(VisualElement.IsVisibleProperty, "IsEditableOnUWP");

			var detailsRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				Children = { shareTypeLabel, infoLabel, editedLabel, inlineButtons }
			};

			var commentLayout = new StackLayout
			{
				Padding = new Thickness(20, 4, 4, 4),
				Orientation = StackOrientation.Vertical,
				BackgroundColor = Color.Transparent,
				Children = { commentText, detailsRow }
			};

			// The star row is the only proportional row, so it takes all height left after the
			// 1-unit row that holds the separator line.
			var contentGrid = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1) }
				}
			};
			contentGrid.Children.Add(commentLayout, 0, 0);
			contentGrid.Children.Add(new BoxView { BackgroundColor = FindResource<Color>("CotainerLineColor") }, 0, 1);

			var swipeView = new SwipeView
			{
				BackgroundColor = Color.White,
				RightItems = swipeItems,
				Content = contentGrid
			};
			// The whole row, swipe items included, is enabled or disabled by this flag.
			swipeView.SetBinding(VisualElement.IsEnabledProperty, "IsEditableOnAndroidIOS");
			return swipeView;
		}

		/// <summary>
		/// Wraps an icon-font button in a fixed 50-wide grid with the same separator row as the
		/// comment, so the revealed item lines up with the row's bottom line. The name is kept as
		/// the button's StyleId.
		/// </summary>
		private SwipeItemView CreateSwipeItem(string name, string textKey, string fontKey, Color textColor, EventHandler clicked)
		{
			var button = new Button
			{
				StyleId = name,
				Text = FindResource<string>(textKey),
				FontFamily = FindResource<string>(fontKey),
				TextColor = textColor,
				FontSize = 25,
				BackgroundColor = SwipeItemBackgroundColor,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start
			};
			button.Clicked += clicked;
			// Binding "." sets the parameter to the row's whole binding context, which is the
			// comment item itself.
			button.SetBinding(Button.CommandParameterProperty, ".");

			var grid = new Grid
			{
				WidthRequest = 50,
				BackgroundColor = SwipeItemBackgroundColor,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(9.5, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1) }
				}
			};
			grid.Children.Add(button, 0, 0);
			grid.Children.Add(new BoxView { BackgroundColor = FindResource<Color>("CotainerLineColor") }, 0, 1);

			return new SwipeItemView { Content = grid };
		}

		/// <summary>
		/// Builds one inline icon button for the row's details line, wired to a row handler and
		/// carrying the row's comment like the swipe buttons do.
		/// </summary>
		private Button CreateInlineButton(string textKey, string fontKey, EventHandler clicked)
		{
			var button = new Button
			{
				WidthRequest = 40,
				Text = FindResource<string>(textKey),
				FontFamily = FindResource<string>(fontKey),
				TextColor = FindResource<Color>("BlackMinoVan"),
				FontSize = 13,
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			button.Clicked += clicked;
			button.SetBinding(Button.CommandParameterProperty, ".");
			return button;
		}

		/// <summary>
		/// The indexer on the application dictionary throws if the key is absent there too, and the
		/// cast throws if the stored value is not a T.
		/// </summary>
		private T FindResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return (T)value;
			}

			return (T)Application.Current.Resources[key];
		}
	}
}
