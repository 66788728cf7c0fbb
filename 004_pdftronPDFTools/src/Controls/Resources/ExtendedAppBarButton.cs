/*
 * Adds a LabelOpacity dependency property to the app bar button, with a default of 1.0 (fully
 * opaque), read and written through GetValue and SetValue so that styles and bindings can set it.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;

namespace pdftron.PDF.Tools.Controls.Resources
{
    public class ExtendedAppBarButton : AppBarButton
    {
        public static readonly DependencyProperty LabelOpacityProperty =
            DependencyProperty.RegisterAttached("LabelOpacity", typeof(double), typeof(ExtendedAppBarButton), new PropertyMetadata(1.0));

        public ExtendedAppBarButton()
        {
        }

        public double LabelOpacity
        {
            get { return (double)GetValue(LabelOpacityProperty); }
            set { SetValue(LabelOpacityProperty, value); }
        }
    }
}
