/*
 * A Label that gets its text through the bindable TextValue property rather than through Text.
 * When TextValue changes, the handler reads the label's BindingContext as a BaseItem. It then
 * writes either the localized form of the new value or the raw value into Text, depending on that
 * item's IsTranslate flag.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class CustomTranslatLabel : Label
    {
        public string TextValue
        {
            get => (string) GetValue(TextValueProperty);
            set => SetValue(TextValueProperty, value);
        }

        /// <summary>
        /// Registered with Label as owner, an empty-string default and two-way binding; Text is
        /// only ever filled by the change handler below.
        /// </summary>
        public static readonly BindableProperty TextValueProperty = BindableProperty.Create("TextValue",
                                                                                            typeof(string),
                                                                                            typeof(Label),
                                                                                            "",
                                                                                            BindingMode.TwoWay,
                                                                                            propertyChanged: TextValueChanged);

        private static void TextValueChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // If the BindingContext is not set or is not a BaseItem, or the new value is null,
            // nothing is written and Text keeps its previous value.
            if (bindable != null && bindable.BindingContext != null && newvalue != null)
            {
                var data = bindable.BindingContext as BaseItem;
                var control = bindable as Label;
                if (data != null && control != null)
                {
                    if (data.IsTranslate)
                    {
                        control.Text = Localization.Localize(newvalue.ToString());
                    }
                    else
                    {
                        control.Text = newvalue.ToString();
                    }
                }
            }
        }
    }
}
