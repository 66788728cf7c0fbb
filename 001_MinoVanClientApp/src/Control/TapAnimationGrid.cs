/*
 * Provides a Grid that gives visual tap feedback through its bindable Tapped property. Any change
 * of Tapped, to true or to false, sets the background to the application resource "Gray-100",
 * waits 100 ms, and then sets it to White. The final background is therefore always White,
 * whatever it was before.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.App.Control
{
    [Preserve(AllMembers = true)]
    public class TapAnimationGrid : Grid
    {
        public bool Tapped
        {
            get => (bool)GetValue(TappedProperty);
            set => SetValue(TappedProperty, value);
        }
        
        /// <summary>
        /// The default is false and the default binding is TwoWay; the handler runs only when the
        /// value actually changes, so assigning the same value twice flashes once.
        /// </summary>
        public static readonly BindableProperty TappedProperty = BindableProperty.Create(
            propertyName: "Tapped",
            returnType: typeof(bool),
            declaringType: typeof(TapAnimationGrid),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnTapped);

        /// <summary>
        /// Being async void, the handler returns to the setter before the 100 ms delay ends.
        /// </summary>
        private static async void OnTapped(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = (TapAnimationGrid)bindable;
            Application.Current.Resources.TryGetValue("Gray-100", out var retVal);
            // Requires a Color resource under this key in the application resources, because the
            // cast needs a Color value.
            grid.BackgroundColor = (Color)retVal;
            await Task.Delay(100);
            grid.BackgroundColor = Color.White;
        }
    }
}
