/*
 * Builds in code the list cell for each landscape side-bar entry. The cell is an outer transparent
 * button. Its command comes from the nearest ContainerViewModel and its parameter is the item
 * itself. It wraps a grid that holds a thin selection stripe and a centred inner button, which
 * shows an icon label above a small title label. The item's IconText, FontFamily, Title and
 * IsSelected values drive the visuals through bindings, so the cell keeps no state of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.App.Resources.Templates
{
    public partial class ListViewTemplates : ResourceDictionary
    {
        private ViewCell LoadDataTemplateSideBar()
        {
            ViewCell DataTemplateSideBar = new ViewCell();
            var nameScope = new NameScope();
            // Gives each cell its own name scope, so names registered inside one row cannot clash
            // with those of another row or the page.
            NameScope.SetNameScope(DataTemplateSideBar, nameScope);            
            // Path "." binds to the whole item, so the command receives the tapped side-bar item
            // object rather than one of its properties.
            var buttonbind = new Binding(".");
            var sfButton = new Syncfusion.XForms.Buttons.SfButton();
            sfButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandParameterProperty, buttonbind);
            // The relative source walks up ancestors to the first whose BindingContext is a
            // ContainerViewModel. This lets a cell bound to an item reach a command held by the
            // page's view model.
            var propertyBind = new Binding("SelectionChangedSideBarItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MinoVan.Client.App.ViewModels.ContainerViewModel)));
            sfButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandProperty, propertyBind);
            
            sfButton.SetValue(Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Color.Transparent);

            var grid = new Grid();
            grid.SetValue(VisualElement.HeightRequestProperty, 60.0);
            grid.SetValue(Grid.ColumnSpacingProperty, 0.0);
            var colDefinition = new ColumnDefinition();
            // Column 0 is a fixed 4-unit strip for the selection line, and column 1 takes all
            // remaining width.
            colDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("4"));
            grid.ColumnDefinitions.Add(colDefinition);
            var contentColumn = new ColumnDefinition();
            contentColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
            grid.ColumnDefinitions.Add(contentColumn);

            // Looks in this dictionary first and falls back to the application resources. If the
            // resource is not an IValueConverter, the cast below yields null and the binding runs
            // without a converter.
            var converterSelectedItemLine = TryGetValue("ConverterSelectedItemLine", out var resource) ? resource : Application.Current.Resources["ConverterSelectedItemLine"];
            var bindingSelectedItemLine = new Binding("IsSelected", converter: converterSelectedItemLine as IValueConverter);

            var boxView = new BoxView();
            boxView.SetValue(Grid.ColumnProperty, 0);
            // The stripe colour follows the item's IsSelected value, passed through the converter,
            // so the selected entry shows a coloured left edge.
            boxView.SetBinding(VisualElement.BackgroundColorProperty, bindingSelectedItemLine);
            grid.Children.Add(boxView);

            var contentButton = new Syncfusion.XForms.Buttons.SfButton();
            contentButton.SetValue(Grid.ColumnProperty, 1);

            contentButton.SetValue(Syncfusion.XForms.Buttons.SfButton.BorderColorProperty, Color.Transparent);
            contentButton.SetValue(Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Color.Transparent);
            contentButton.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            contentButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            var stacklayout = new StackLayout();
            stacklayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
            stacklayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            stacklayout.SetValue(View.MarginProperty, new Thickness(8));

            var iconLabel = new Label();
            iconLabel.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
            iconLabel.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
            iconLabel.SetValue(Label.TextColorProperty, Color.LightGray);

            var fontfamily = new Binding("FontFamily");
            iconLabel.SetBinding(Label.FontFamilyProperty, fontfamily);

            var icontext = new Binding("IconText");
            iconLabel.SetBinding(Label.TextProperty, icontext);
            iconLabel.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("25"));
            stacklayout.Children.Add(iconLabel);

            // The title uses the custom label and is bound through its TextValue property instead
            // of Label.Text.
            var titleLabel = new Control.CustomTranslatLabel();
            titleLabel.SetValue(Label.TextColorProperty, Color.LightGray);

            var title = new Binding("Title");
            titleLabel.SetBinding(Control.CustomTranslatLabel.TextValueProperty, title);
            titleLabel.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("10"));           

            stacklayout.Children.Add(titleLabel);

            // The stack layout becomes the inner button's content. The grid, holding both the
            // stripe and the inner button, then becomes the outer button's content.
            contentButton.SetValue(Syncfusion.XForms.Buttons.SfButton.ContentProperty, stacklayout);

            grid.Children.Add(contentButton);
            sfButton.SetValue(Syncfusion.XForms.Buttons.SfButton.ContentProperty, grid);        

            // The outer button is the cell's root view. A new cell and view tree are created on
            // every call.
            DataTemplateSideBar.View = sfButton;
            return DataTemplateSideBar;
        }
    }
}
