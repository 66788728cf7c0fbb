/*
 * Adds pointer-over and pressed brushes and a properties-indicator visibility to the extended app
 * bar button, each stored as a dependency property. Every CLR property is a thin wrapper that goes
 * straight to GetValue or SetValue on its registered property. No value lives in the class itself,
 * so a value set in XAML, in code or through a binding is one and the same. The brushes default to
 * null and the indicator to Collapsed. The inherited LabelOpacity property comes from
 * ExtendedAppBarButton.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;

namespace pdftron.PDF.Tools.Controls.Resources
{
    public class AppBarTabButton : ExtendedAppBarButton
    {	
        /// <summary>
        /// These are registered with RegisterAttached and owned by AppBarTabButton, but in this
        /// class they are read and written only through the instance wrappers below. A null default
        /// means no brush is supplied until a style or caller sets one.
        /// </summary>
        public static readonly DependencyProperty PointerOverBackgroundBrushProperty =
            DependencyProperty.RegisterAttached("PointerOverBackgroundBrush", typeof(Brush), typeof(AppBarTabButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PointerOverForegroundBrushProperty =
            DependencyProperty.RegisterAttached("PointerOverForegroundBrush", typeof(Brush), typeof(AppBarTabButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PointerPressedBackgroundBrushProperty =
            DependencyProperty.RegisterAttached("PointerPressedBackgroundBrush", typeof(Brush), typeof(AppBarTabButton), new PropertyMetadata(null));

        public static readonly DependencyProperty PointerPressedForegroundBrushProperty =
            DependencyProperty.RegisterAttached("PointerPressedForegroundBrush", typeof(Brush), typeof(AppBarTabButton), new PropertyMetadata(null));

        /// <summary>
        /// The type is Visibility rather than bool, so an element's Visibility can bind straight to
        /// it without a converter.
        /// </summary>
        public static readonly DependencyProperty PropertiesIndicatorProperty =
            DependencyProperty.RegisterAttached("PropertiesIndicator", typeof(Visibility), typeof(AppBarTabButton), new PropertyMetadata(Visibility.Collapsed));
		
        /// <summary>
        /// The CLR brush properties below read and write the registered properties above, not
        /// these instance fields.
        /// </summary>
        private Brush _PointerOverBackgroundBrush;

        private Brush _PointerOverForegroundBrush;

        private Brush _PointerPressedBackgroundBrush;

        private Brush _PointerPressedForegroundBrush;

        public AppBarTabButton()
        {
        }

        /// <summary>
        /// The cast in each getter also works for the null default, because casting a null
        /// reference yields null.
        /// </summary>
        public Brush PointerOverBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(PointerOverBackgroundBrushProperty);
            }
            set
            {
                SetValue(PointerOverBackgroundBrushProperty, value);
            }
        }
		
        public Brush PointerOverForegroundBrush
        {
            get
            {
                return (Brush)GetValue(PointerOverForegroundBrushProperty);
            }
            set
            {
                SetValue(PointerOverForegroundBrushProperty, value);
            }
        }
		
        public Brush PointerPressedBackgroundBrush
        {
            get
            {
                return (Brush)GetValue(PointerPressedBackgroundBrushProperty);
            }
            set
            {
                SetValue(PointerPressedBackgroundBrushProperty, value);
            }
        }
		
        public Brush PointerPressedForegroundBrush
        {
            get
            {
                return (Brush)GetValue(PointerPressedForegroundBrushProperty);
            }
            set
            {
                SetValue(PointerPressedForegroundBrushProperty, value);
            }
        }

        /// <summary>
        /// Like the brush properties, this goes through GetValue and SetValue, so styles and
        /// bindings see the same value.
        /// </summary>
        public Visibility PropertiesIndicator
        {
            get
            {
                return (Visibility)GetValue(PropertiesIndicatorProperty);
            }
            set
            {
                SetValue(PropertiesIndicatorProperty, value);
            }
        }
    }
}
