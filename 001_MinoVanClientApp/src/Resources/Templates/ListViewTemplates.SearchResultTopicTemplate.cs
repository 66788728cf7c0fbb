/*
 * Builds the visual cell for one topic search result as a ViewCell wrapping a two-row,
 * three-column grid. The top row holds an icon tile, the topic name with its meeting title and
 * timestamp, and a thin selection bar; the bottom row holds a one-unit separator. Text, date and
 * selection state come from bindings, while colours, the icon glyph, its font and font sizes are
 * resolved through helpers that build a XAML service provider for each lookup. Every such lookup
 * passes the element's parent chain, extended with parentValues, which must be set before
 * LoadDataTemplate runs.
 */
#pragma warning disable RECS0026 // Possible unassigned object created by 'new'
#pragma warning disable RECS0122 // Initializer replaced with object initializer
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void

using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Xamarin.Forms.Xaml.Internals;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : global::Xamarin.Forms.ResourceDictionary
    {
        private sealed partial class SearchResultTopicItemTemplate
        {
            /// <summary>
            /// Extra ancestor objects appended after each element's own parent chain in every
            /// lookup. CreateServiceProvider reads its Length, so it must be non-null before
            /// LoadDataTemplate is called, or the first resource lookup throws.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Returns a new, fully built ViewCell on each call, so each list row gets its own
            /// element tree and its own name scope.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var viewCell = new global::Xamarin.Forms.ViewCell();
                // A separate name scope per cell keeps any names registered inside one row apart
                // from every other row.
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(viewCell, nameScope);

                var grid = new global::Xamarin.Forms.Grid();
                // Zero row spacing keeps the separator row directly under the content row with no
                // gap.
                grid.SetValue(global::Xamarin.Forms.Grid.RowSpacingProperty, 0.0);

                var iconColumn = new global::Xamarin.Forms.ColumnDefinition();
                // Column widths are Auto for the icon, star for the details, which take all
                // remaining width, and a fixed 5 for the selection bar.
                iconColumn.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid.ColumnDefinitions.Add(iconColumn);
                var detailsColumn = new global::Xamarin.Forms.ColumnDefinition();
                detailsColumn.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.ColumnDefinitions.Add(detailsColumn);
                var selectionColumn = new global::Xamarin.Forms.ColumnDefinition();
                selectionColumn.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("5"));
                grid.ColumnDefinitions.Add(selectionColumn);
                var contentRow = new global::Xamarin.Forms.RowDefinition();
                // The content row takes all spare height, while the second row is fixed at 1 for
                // the separator.
                contentRow.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.RowDefinitions.Add(contentRow);
                var separatorRow = new global::Xamarin.Forms.RowDefinition();
                separatorRow.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1"));
                grid.RowDefinitions.Add(separatorRow);

                var iconContainer = new global::Xamarin.Forms.StackLayout();
                iconContainer.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                iconContainer.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(1));
                // A fixed 60 by 60 request with 10 padding on every side, less the 1 margin,
                // leaves the inner coloured tile about 38 units square.
                iconContainer.SetValue(global::Xamarin.Forms.VisualElement.WidthRequestProperty, 60.0);
                iconContainer.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 60.0);
                iconContainer.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(10));

                var iconBackground = new global::Xamarin.Forms.StackLayout();
                // Resolved before the tile is attached to any parent, so the parent chain is
                // passed explicitly, innermost first, for the static resource search to walk. The
                // two trailing numbers are the line and column handed to the line info provider.
                iconBackground.BackgroundColor = (Color)ProvideStaticResource("PrimaryColor1", new object[] { iconBackground, iconContainer, grid, viewCell, }, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, nameScope, 414, 36);
                iconBackground.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                iconBackground.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                // Horizontal padding only, so the glyph keeps its full height inside the tile.
                iconBackground.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(5, 0, 5, 0));

                var iconLabel = new global::Xamarin.Forms.Label();
                // One shared parent chain for the three lookups below, starting with the label
                // itself and running outward to the cell.
                var iconParents = new object[] { iconLabel, iconBackground, iconContainer, grid, viewCell, };
                iconLabel.Text = (string)ProvideStaticResource("TopicItemIcon", iconParents, global::Xamarin.Forms.Label.TextProperty, nameScope, 419, 33);
                // The glyph text and the font family are both static resources, so the icon shows
                // correctly only when the font resource is a font that contains that glyph.
                iconLabel.FontFamily = (string)ProvideStaticResource("IONICONS", iconParents, global::Xamarin.Forms.Label.FontFamilyProperty, nameScope, 420, 33);
                iconLabel.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                iconLabel.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                iconLabel.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                iconLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // The size goes through ConvertFontSize rather than a plain double so the
                // converter receives the target context; "25" parses as a numeric size.
                iconLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ConvertFontSize("25", iconParents, nameScope, 425, 33));
                iconLabel.SetValue(global::Xamarin.Forms.Label.TextColorProperty, Color.LightGray);
                iconBackground.Children.Add(iconLabel);
                iconContainer.Children.Add(iconBackground);
                // No row is set, so the icon tile sits in row 0 by default.
                grid.Children.Add(iconContainer);

                var detailsLayout = new global::Xamarin.Forms.StackLayout();
                detailsLayout.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                detailsLayout.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                // Vertical margins of 12 centre the two text lines within the row, given that the
                // icon tile's height is fixed.
                detailsLayout.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(4, 12, 0, 12));
                detailsLayout.SetValue(global::Xamarin.Forms.Layout.PaddingProperty, new global::Xamarin.Forms.Thickness(5, 0, 0, 0));

                var nameLabel = new global::Xamarin.Forms.Label();
                {
                    // A binding with only a Path and no Source reads Name from the cell's binding
                    // context, which is the item shown in this row.
                    var valueProvider = new global::Xamarin.Forms.Xaml.BindingExtension { Path = "Name", };
                    // No service provider is passed here, unlike the static resource lookups, so
                    // the binding is built only from the properties set on the extension.
                    nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, ((IMarkupExtension<BindingBase>)valueProvider).ProvideValue(null));
                }
                // Long names are cut at the end with an ellipsis so they stay on one line.
                nameLabel.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.TailTruncation);
                nameLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ConvertFontSize("15", new object[] { nameLabel, detailsLayout, grid, viewCell, }, nameScope, 436, 25));
                nameLabel.SetValue(global::Xamarin.Forms.Label.TextColorProperty, Color.Gray);
                detailsLayout.Children.Add(nameLabel);

                var meetingLabel = new global::Xamarin.Forms.Label();
                var meetingParents = new object[] { meetingLabel, detailsLayout, grid, viewCell, };
                meetingLabel.TextColor = (Color)ProvideStaticResource("BlackMinoVan", meetingParents, global::Xamarin.Forms.Label.TextColorProperty, nameScope, 439, 25);
                meetingLabel.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, ConvertFontSize("10", meetingParents, nameScope, 440, 25));

                // The meeting line is assembled from five spans in order: the bound meeting title,
                // the fixed text " at ", the date, " - ", then the time. For example, a title
                // Weekly with a DateStamp gives Weekly at followed by the day, short month name
                // and four-digit year, then a dash and the 24-hour time.
                var meetingText = new global::Xamarin.Forms.FormattedString();
                {
                    var valueProvider = new global::Xamarin.Forms.Xaml.BindingExtension { Path = "MeetingTitle", };
                    var titleSpan = new global::Xamarin.Forms.Span();
                    titleSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, ((IMarkupExtension<BindingBase>)valueProvider).ProvideValue(null));
                    meetingText.Spans.Add(titleSpan);
                }
                {
                    var atSpan = new global::Xamarin.Forms.Span();
                    atSpan.SetValue(global::Xamarin.Forms.Span.TextProperty, " at ");
                    meetingText.Spans.Add(atSpan);
                }
                {
                    // This span and the time span below bind to the same DateStamp property, each
                    // with its own format string, so the date and the time are formatted
                    // separately from one value.
                    var valueProvider = new global::Xamarin.Forms.Xaml.BindingExtension { StringFormat = "{0:dd MMM yyyy}", Path = "DateStamp", };
                    var dateSpan = new global::Xamarin.Forms.Span();
                    dateSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, ((IMarkupExtension<BindingBase>)valueProvider).ProvideValue(null));
                    meetingText.Spans.Add(dateSpan);
                }
                {
                    var dashSpan = new global::Xamarin.Forms.Span();
                    dashSpan.SetValue(global::Xamarin.Forms.Span.TextProperty, " - ");
                    meetingText.Spans.Add(dashSpan);
                }
                {
                    var valueProvider = new global::Xamarin.Forms.Xaml.BindingExtension { StringFormat = "{0:HH:mm}", Path = "DateStamp", };
                    var timeSpan = new global::Xamarin.Forms.Span();
                    timeSpan.SetBinding(global::Xamarin.Forms.Span.TextProperty, ((IMarkupExtension<BindingBase>)valueProvider).ProvideValue(null));
                    meetingText.Spans.Add(timeSpan);
                }
                // FormattedText is assigned after all spans are added, so the label receives the
                // complete sequence of spans.
                meetingLabel.SetValue(global::Xamarin.Forms.Label.FormattedTextProperty, meetingText);
                detailsLayout.Children.Add(meetingLabel);
                grid.Children.Add(detailsLayout);

                // Fills the 5-wide third column of the content row and shows whether this row is
                // selected.
                var selectionLine = new global::Xamarin.Forms.BoxView();
                selectionLine.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
                selectionLine.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                {
                    var valueProvider = new global::Xamarin.Forms.Xaml.BindingExtension();
                    // The converter is resolved as a static resource. The chain here starts with
                    // the binding extension, and the target is given as the extension's Converter
                    // property rather than a bindable property.
                    valueProvider.Converter = (global::Xamarin.Forms.IValueConverter)ProvideStaticResource("ConverterSelectedItemLine", new object[] { valueProvider, selectionLine, grid, viewCell, }, typeof(global::Xamarin.Forms.Xaml.BindingExtension).GetRuntimeProperty("Converter"), nameScope, 454, 26);
                    valueProvider.Path = "IsSelected";
                    // The bar's background colour is whatever the converter returns for the item's
                    // IsSelected value.
                    selectionLine.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, ((IMarkupExtension<BindingBase>)valueProvider).ProvideValue(null));
                }
                grid.Children.Add(selectionLine);

                var separator = new global::Xamarin.Forms.Frame();
                separator.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                separator.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                // Spanning all three columns of row 1 draws the separator across the full width of
                // the cell.
                separator.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 3);
                // The outline colour has equal red, green and blue components and full opacity,
                // and the shadow is turned off, so only a flat line shows.
                separator.SetValue(global::Xamarin.Forms.Frame.OutlineColorProperty, new global::Xamarin.Forms.Color(0.8941176533699036, 0.8941176533699036, 0.8941176533699036, 1));
                separator.SetValue(global::Xamarin.Forms.Frame.HasShadowProperty, false);
                // The 1-unit height request matches the fixed height of the second grid row.
                separator.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 1.0);
                grid.Children.Add(separator);

                // The grid is assigned as the cell's view only after all children are added.
                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Looks up the resource named by key through a StaticResourceExtension. The search
            /// walks the objects in parents and then parentValues, so the result depends on which
            /// dictionaries that chain can reach.
            /// </summary>
            private object ProvideStaticResource(string key, object[] parents, object targetProperty, INameScope nameScope, int line, int column)
            {
                var valueProvider = new global::Xamarin.Forms.Xaml.StaticResourceExtension { Key = key, };
                var serviceProvider = CreateServiceProvider(parents, targetProperty, nameScope, line, column);
                return ((IMarkupExtension)valueProvider).ProvideValue(serviceProvider);
            }

            /// <summary>
            /// Turns a font size string into a value for the Label FontSize property, always using
            /// that property as the target regardless of which element is passed.
            /// </summary>
            private object ConvertFontSize(string value, object[] parents, INameScope nameScope, int line, int column)
            {
                var serviceProvider = CreateServiceProvider(parents, global::Xamarin.Forms.Label.FontSizeProperty, nameScope, line, column);
                return ((IExtendedTypeConverter)new global::Xamarin.Forms.FontSizeConverter()).ConvertFromInvariantString(value, serviceProvider);
            }

            /// <summary>
            /// Builds the context a markup extension or converter needs: the target object and
            /// property, the ancestor chain, a type resolver and a source position.
            /// </summary>
            private XamlServiceProvider CreateServiceProvider(object[] parents, object targetProperty, INameScope nameScope, int line, int column)
            {
                // The combined chain puts the caller's parents first and parentValues after them.
                // For example, the five icon parents plus two parent values give seven entries,
                // with parentValues starting at index 5.
                var allParents = new object[parents.Length + parentValues.Length];
                Array.Copy(parents, 0, allParents, 0, parents.Length);
                Array.Copy(parentValues, 0, allParents, parents.Length, parentValues.Length);

                // One provider answers for both the value target and the reference lookups, so
                // both see the same parent chain and name scope.
                var targetProvider = new SimpleValueTargetProvider(allParents, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), targetProvider);
                serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), targetProvider);

                // Prefix mappings let the type resolver map XAML type names to CLR types: the
                // default prefix and x map to the standard namespaces, and the others map to the
                // app's view model, helper and control namespaces and a button library.
                var namespaceResolver = new XmlNamespaceResolver();
                namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
                namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                namespaceResolver.Add("viewModels", "clr-namespace:MinoVan.Client.App.ViewModels");
                namespaceResolver.Add("Localization", "clr-namespace:MinoVan.Client.App.Helpers");
                namespaceResolver.Add("buttons", "clr-namespace:Syncfusion.XForms.Buttons;assembly=Syncfusion.Buttons.XForms");
                namespaceResolver.Add("control", "clr-namespace:MinoVan.Client.App.Control");
                // Types are resolved against the assembly that contains this template class.
                serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new XamlTypeResolver(namespaceResolver, typeof(SearchResultTopicItemTemplate).GetTypeInfo().Assembly));
                // The line and column given by the caller become the position reported for this
                // lookup.
                serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(line, column)));
                return serviceProvider;
            }
        }
    }
}
