/*
 * Renders every Xamarin.Forms Entry as the base UWP TextBox but with its border thickness set to
 * zero.
 */
using Xamarin.Forms.Platform.UWP;

namespace LordaDex.UWP.Renderr
{
    public sealed class CustomMinoVanEntryRenderer : EntryRenderer
    {
        protected override sealed void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.BorderThickness = new Windows.UI.Xaml.Thickness(0);
            }
        }
    }
}
