/*
 * A user control that arranges two inner toolbars, InkOptionsToolbar and NavigationOptionsToolbar,
 * plus a DragHostElement that holds a caller-supplied drag handle. Each public dependency property
 * has a static change callback that copies the new value onto those named elements. The elements'
 * own settings therefore stay in force until a property actually changes, because
 * dependency-property callbacks do not fire for the registered default values.
 */
using pdftron.PDF.Tools.Controls.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;

namespace pdftron.PDF.Tools.Controls
{
    public sealed partial class MagnifyingToolbar : UserControl
    {
        #region "Orientation
        /// <summary>
        /// Both inner toolbars share this orientation, and their alignments are recomputed each
        /// time it changes.
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// The default is Horizontal, so the callback runs only after the orientation is first set
        /// to Vertical or moved away from its default.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(MagnifyingToolbar), new PropertyMetadata(Orientation.Horizontal, new PropertyChangedCallback(OnOrientationChanged)));

        /// <summary>
        /// The property is registered on this class, so d is the toolbar whose value changed, and
        /// e.NewValue holds the boxed Orientation.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Orientation orientation = (Orientation)e.NewValue;
            MagnifyingToolbar toolbar = d as MagnifyingToolbar;
            toolbar.InkOptionsToolbar.Orientation = orientation;
            toolbar.NavigationOptionsToolbar.Orientation = orientation;
            // When horizontal, both toolbars stretch across the width, with ink options pinned to
            // the top and navigation options pinned to the bottom edge.
            if (orientation == Orientation.Horizontal)
            {
                toolbar.InkOptionsToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                toolbar.InkOptionsToolbar.VerticalAlignment = VerticalAlignment.Top;
                toolbar.NavigationOptionsToolbar.HorizontalAlignment = HorizontalAlignment.Stretch;
                toolbar.NavigationOptionsToolbar.VerticalAlignment = VerticalAlignment.Bottom;
            }
            else
            {
                // When vertical, both toolbars stretch down the height instead, with ink options
                // on the left edge and navigation options on the right.
                toolbar.InkOptionsToolbar.HorizontalAlignment = HorizontalAlignment.Left;
                toolbar.InkOptionsToolbar.VerticalAlignment = VerticalAlignment.Stretch;
                toolbar.NavigationOptionsToolbar.HorizontalAlignment = HorizontalAlignment.Right;
                toolbar.NavigationOptionsToolbar.VerticalAlignment = VerticalAlignment.Stretch;
            }
        }
        #endregion
        #region "Presentation"
        public Visibility InkOptionsVisibility
        {
            get { return (Visibility)GetValue(InkOptionsVisibilityProperty); }
            set { SetValue(InkOptionsVisibilityProperty, value); }
        }

        /// <summary>
        /// Visible is the default, so hiding the ink options takes an explicit Collapsed value.
        /// </summary>
        public static readonly DependencyProperty InkOptionsVisibilityProperty = DependencyProperty.Register(
            "InkOptionsVisibility", typeof(Visibility), typeof(MagnifyingToolbar), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnInkOptionsVisibilityChanged)));

        private static void OnInkOptionsVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Visibility vis = (Visibility)e.NewValue;
            MagnifyingToolbar toolbar = d as MagnifyingToolbar;
            // This affects only the ink toolbar's Visibility and leaves its layout and orientation
            // as they are.
            toolbar.InkOptionsToolbar.Visibility = vis;
        }

        public Visibility NavigationOptionsVisibility
        {
            get { return (Visibility)GetValue(NavigationOptionsVisibilityProperty); }
            set { SetValue(NavigationOptionsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty NavigationOptionsVisibilityProperty = DependencyProperty.Register(
            "NavigationOptionsVisibility", typeof(Visibility), typeof(MagnifyingToolbar), new PropertyMetadata(Visibility.Visible, new PropertyChangedCallback(OnNavigationOptionsVisibilityChanged)));

        private static void OnNavigationOptionsVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Visibility vis = (Visibility)e.NewValue;
            MagnifyingToolbar toolbar = d as MagnifyingToolbar;
            toolbar.NavigationOptionsToolbar.Visibility = vis;
        }
        #endregion

        // -- Drag -- //

        #region "Dragging"

        // Host element that we place the users drag handle element into

        public UIElement DragHandle
        {
            get { return (UIElement)GetValue(DragHandleProperty); }
            set { SetValue(DragHandleProperty, value); }
        }

        /// <summary>
        /// A null default leaves the host empty until a handle element is supplied.
        /// </summary>
        public static readonly DependencyProperty DragHandleProperty = DependencyProperty.Register(
            "DragHandle", typeof(UIElement), typeof(MagnifyingToolbar), new PropertyMetadata(null, new PropertyChangedCallback(OnDragHandleChanged)));

        private static void OnDragHandleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement val = e.NewValue as UIElement;
            MagnifyingToolbar toolbar = d as MagnifyingToolbar;

            // The new element replaces any previous handle as the host's single child, and a null
            // value clears the host.
            toolbar.DragHostElement.Child = val;
        }

        // Target being dragged
        public FrameworkElement DragTarget
        {
            // The host itself is returned rather than the handle, so moving this target carries
            // the handle with it.
            get { return DragHostElement; }
        }

        #endregion

        public MagnifyingToolbar()
        {
            // This builds the named elements that every change callback writes to, so it has to
            // run before any property is set on the instance.
            this.InitializeComponent();
        }

  
    }
}
