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
            NameScope.SetNameScope(DataTemplateSideBar, nameScope);            
            // Binding to "." passes the whole item to the command, so the handler receives the
            // tapped entry itself.
            var buttonbind = new Binding(".");
            var sfButton = new Syncfusion.XForms.Buttons.SfButton();
            sfButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandParameterProperty, buttonbind);
            // The command comes from the nearest ancestor whose BindingContext is a
            // ContainerViewModel, not from the item, so every entry forwards taps to the one
            // selection command; with no such ancestor the command stays unset and taps do
            // nothing.
            var propertyBind = new Binding("SelectionChangedSideBarItemCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(MinoVan.Client.App.ViewModels.ContainerViewModel)));
            sfButton.SetBinding(Syncfusion.XForms.Buttons.SfButton.CommandProperty, propertyBind);
            
            // The outer button is transparent so the stripe and the inner content stay visible.
            sfButton.SetValue(Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Color.Transparent);

            var grid = new Grid();
            grid.SetValue(VisualElement.HeightRequestProperty, 60.0);
            grid.SetValue(Grid.ColumnSpacingProperty, 0.0);
            var colDefinition = new ColumnDefinition();
            // Column 0 is a fixed 4-unit stripe and column 1 takes the remaining width, so a
            // 4-unit strip at the left edge of the 60-unit row shows the selection colour.
            colDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("4"));
            grid.ColumnDefinitions.Add(colDefinition);
            var colDefinition2 = new ColumnDefinition();
            colDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
            grid.ColumnDefinitions.Add(colDefinition2);

            // A local resource of this dictionary takes precedence; otherwise the application-wide
            // one is used, which throws if neither defines the key.
            var converterSelectedItemLine = TryGetValue("ConverterSelectedItemLine", out var resource) ? resource : Application.Current.Resources["ConverterSelectedItemLine"];
            // If the resource is not an IValueConverter, the cast yields null and the raw
            // IsSelected value reaches BackgroundColor.
            var bindingSelectedItemLine = new Binding("IsSelected", converter: converterSelectedItemLine as IValueConverter);

            var boxView = new BoxView();
            boxView.SetValue(Grid.ColumnProperty, 0);
            boxView.SetBinding(VisualElement.BackgroundColorProperty, bindingSelectedItemLine);
            grid.Children.Add(boxView);

            var sfButton2 = new Syncfusion.XForms.Buttons.SfButton();
            sfButton2.SetValue(Grid.ColumnProperty, 1);

            sfButton2.SetValue(Syncfusion.XForms.Buttons.SfButton.BorderColorProperty, Color.Transparent);
            sfButton2.SetValue(Syncfusion.XForms.Buttons.SfButton.BackgroundColorProperty, Color.Transparent);
            sfButton2.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            sfButton2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            var stacklayout = new StackLayout();
            stacklayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
            stacklayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            stacklayout.SetValue(View.MarginProperty, new Thickness(8));

            var label1 = new Label();
            label1.SetValue(Label.VerticalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
            label1.SetValue(Label.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("Center"));
            label1.SetValue(Label.TextColorProperty, Color.LightGray);

            var fontfamily = new Binding("FontFamily");
            label1.SetBinding(Label.FontFamilyProperty, fontfamily);

            var icontext = new Binding("IconText");
            label1.SetBinding(Label.TextProperty, icontext);
            label1.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("25"));
            stacklayout.Children.Add(label1);

            // Title is bound to TextValue rather than Text, leaving the displayed text to
            // CustomTranslatLabel.
            var label2 = new Control.CustomTranslatLabel();
            label2.SetValue(Label.TextColorProperty, Color.LightGray);

            var title = new Binding("Title");
            label2.SetBinding(Control.CustomTranslatLabel.TextValueProperty, title);
            label2.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("10"));           

            stacklayout.Children.Add(label2);

            sfButton2.SetValue(Syncfusion.XForms.Buttons.SfButton.ContentProperty, stacklayout);

            grid.Children.Add(sfButton2);
            sfButton.SetValue(Syncfusion.XForms.Buttons.SfButton.ContentProperty, grid);        

            // The outer button owns the tap across the whole row, the stripe included.
            DataTemplateSideBar.View = sfButton;
            return DataTemplateSideBar;
        }
    }
}
