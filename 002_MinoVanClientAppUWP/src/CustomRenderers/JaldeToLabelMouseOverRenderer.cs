/*
 * Renders a JaldeToLabelMouseOver label on UWP and recolors its text when the pointer enters and
 * leaves it. OnElementChanged stores the element and subscribes both pointer handlers to the
 * native TextBlock. On enter, the handler converts the element's MouseOverColor into a solid
 * brush. On exit, it restores the element's TextColor, or clears the local foreground when no
 * TextColor is set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.UWP.CustomRenderers;
using Windows.UI.Xaml.Media;

[assembly: ExportRenderer(typeof(JaldeToLabelMouseOver), typeof(JaldeToLabelMouseOverRenderer))]
namespace MinoVan.Client.App.UWP.CustomRenderers
{
    internal class JaldeToLabelMouseOverRenderer : LabelRenderer
    {
        private JaldeToLabelMouseOver jaldeToLabelMouseOver;

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }

            // The element is stored in a field so the pointer handlers read its colors when the
            // event fires, not when the renderer is attached.
            this.jaldeToLabelMouseOver = e.NewElement as JaldeToLabelMouseOver;

            if (this.Control != null)
            {
                this.Control.PointerEntered += this.Control_PointerEntered;

                this.Control.PointerExited += this.Control_PointerExited;
            }
        }

        private void Control_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var control = sender as TextBlock;

            // A default TextColor means no color was set, so the local value is cleared and the
            // TextBlock falls back to its inherited or styled foreground.
            if (this.jaldeToLabelMouseOver.TextColor.IsDefault)
            {
                control.ClearValue(TextBlock.ForegroundProperty);
                return;
            }

            // Xamarin color channels are doubles from 0 to 1 and are scaled to bytes, with the
            // cast truncating. For example, 0.5 * 255 = 127.5 becomes 127, and 1.0 becomes 255.
            Windows.UI.Color color = Windows.UI.Color.FromArgb(
                                                               (byte)(this.jaldeToLabelMouseOver.TextColor.A * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.TextColor.R * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.TextColor.G * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.TextColor.B * 255));

            control.Foreground = new SolidColorBrush(color);
        }

        private void Control_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            var control = sender as TextBlock;

            // The same 0–1 to 0–255 conversion as on exit, applied to MouseOverColor.
            Windows.UI.Color color = Windows.UI.Color.FromArgb(
                                                               (byte)(this.jaldeToLabelMouseOver.MouseOverColor.A * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.MouseOverColor.R * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.MouseOverColor.G * 255),
                                                               (byte)(this.jaldeToLabelMouseOver.MouseOverColor.B * 255));

            control.Foreground = new SolidColorBrush(color);
        }
    }
}
