/*
 * Takes over the UWP rendering of every Xamarin.Forms Entry. Once the base renderer has created
 * the native text box, it removes the border and centers the text box vertically.
 */
using MinoVan.Client.App.UWP.CustomRenderers;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms.Platform.UWP;
[assembly: Xamarin.Forms.ExportRenderer(
    typeof(Xamarin.Forms.Entry),
    typeof(BorderlessEntryRenderer))]
namespace MinoVan.Client.App.UWP.CustomRenderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Custom visual options here
                if (Control != null)
                {
                    Control.BorderThickness = new Thickness(0);
                    Control.VerticalAlignment = VerticalAlignment.Center;

                    // The implicit style is keyed by the ContentControl type and stored in the
                    // text box's own resources, so it centers only ContentControl elements inside
                    // that control.
                    var style = new Style(typeof(ContentControl));
                    style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));

                    Control.Resources.Add(typeof(ContentControl), style);
                }
            }
        }
    }
}
