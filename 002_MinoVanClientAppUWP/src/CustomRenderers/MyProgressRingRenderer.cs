/*
 * Renders a CutomActivityIndicator on UWP as a WinUI ProgressRing. The ring is built once, set to
 * spin from the start, painted opaque white and sized 40 by 40. It then becomes the renderer's
 * native control, and no other element properties are read.
 */
using MinoVan.Client.App.Control;
using MinoVan.Client.App.UWP.CustomRenderers;
using Windows.UI;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xamarin.Forms.Platform.UWP;
[assembly: Xamarin.Forms.ExportRenderer(
    typeof(CutomActivityIndicator),
    typeof(MyProgressRingRenderer))]
namespace MinoVan.Client.App.UWP.CustomRenderers
{
    public class MyProgressRingRenderer : ViewRenderer<CutomActivityIndicator, Microsoft.UI.Xaml.Controls.ProgressRing>
    {
        Microsoft.UI.Xaml.Controls.ProgressRing _ring;
        protected override void OnElementChanged(ElementChangedEventArgs<CutomActivityIndicator> e)
        {
            base.OnElementChanged(e);
            // The _ring check keeps the ring from being built and attached again when
            // OnElementChanged runs more than once.
            if (Control == null && _ring == null)
            {
                _ring = new Microsoft.UI.Xaml.Controls.ProgressRing();
                _ring.IsActive = true;
                _ring.Visibility = Windows.UI.Xaml.Visibility.Visible;
                // Alpha 255 with full red, green and blue gives opaque white.
                _ring.Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                _ring.IsEnabled = true;
                _ring.Width = 40;
                _ring.Height = 40;
                SetNativeControl(_ring);
            }
        }
    }
}
