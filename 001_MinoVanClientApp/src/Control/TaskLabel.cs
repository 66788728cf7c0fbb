/*
 * Provides a Label whose Text follows the bindable TextValue: on each change, the new value is
 * passed to Localization.Localize and the result is written to Text.
 */
using MinoVan.Client.App.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.App.Control
{
    public class TaskLabel : Label
    {
        public string TextValue
        {
            get => (string)GetValue(TextValueProperty);
            set => SetValue(TextValueProperty, value);
        }

        /// <summary>
        /// The default is an empty string, and the change handler does not run for the default
        /// value. Text therefore stays unset until TextValue is first given a different value. The
        /// OneWay binding means edits to Text never flow back into TextValue.
        /// </summary>
        public static readonly BindableProperty TextValueProperty = BindableProperty.Create(
            propertyName: "TextValue",
            returnType: typeof(string),
            declaringType: typeof(Label),
            defaultValue: "",
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: TextValueChanged);

        /// <summary>
        /// Setting TextValue to null clears Text; otherwise the value passed in is taken as the key to
        /// Localize.
        /// </summary>
        private static void TextValueChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var label = (Label)bindable;
            var localized = newvalue?.ToString();
            label.Text = localized == null ? null : Localization.Localize(localized);
        }
    }
}
