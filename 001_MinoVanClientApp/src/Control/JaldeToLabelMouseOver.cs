/*
 * A Label with an added plain, non-bindable MouseOverColor property.
 */
using Xamarin.Forms;

namespace MinoVan.Client.App.Control
{
    public class JaldeToLabelMouseOver : Label
    {        
        public Color MouseOverColor { get; set; }
    }
}
