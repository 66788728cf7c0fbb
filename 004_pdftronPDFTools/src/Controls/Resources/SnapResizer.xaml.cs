/*
 * Shows a horizontal resize handle that snaps between a list of x offsets, where Position is the
 * index of the offset the handle rests on. A change to Offsets, to Position or to the control's
 * size rebuilds one hint rectangle per offset and calls ResetView, which places the handle and
 * resizer at Offsets[Position]. A mouse press inside the handle starts a drag. Each move slides
 * the handle with the pointer, tracks the nearest offset in _ResizerPosition and runs the snap
 * storyboard toward it. On release, that index is copied to Position and PositionUpdated is raised
 * if it changed, while capture loss or cancel ends the drag with Position unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Input;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;

namespace pdftron.PDF.Tools.Controls.Resources
{
    public sealed partial class SnapResizer : UserControl
    {
        /// <summary>
        /// Both properties are registered in the static constructor, and both change callbacks call
        /// UpdatePosition on the instance.
        /// </summary>
        private static DependencyProperty OffsetsProperty;
        private static DependencyProperty PositionProperty;

        /// <summary>
        /// Index of the offset nearest the pointer during a drag. It starts as Position on press
        /// and is copied back to Position only on release.
        /// </summary>
        private int _ResizerPosition = 0;
        /// <summary>
        /// _HasContactPoint and _CurrentContactPoint together mark an active drag, and the handlers
        /// ignore events from any other pointer id.
        /// </summary>
        private bool _HasContactPoint = false;
        private bool _ContactPointIsInsideRadius = false;
        private uint _CurrentContactPoint = 0;

        private double _HandleHalfSize = 0.0;
        private double _ResizerHalfSize = 0.0;

        // ReSharper disable once UnusedMember.Local
        static SnapResizer()
        {
            // The default list holds a single 0.0, so with no value set there is one snap point at
            // x = 0 and Position 0 is valid. The callback runs only when the property value itself
            // is replaced, so adding items to the current list in place does not refresh the
            // layout.
            OffsetsProperty = DependencyProperty.Register("Offsets", typeof(List<double>), typeof(SnapResizer), new PropertyMetadata(new List<double> { 0.0 }, OnOffsetsChanged));
            PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(SnapResizer), new PropertyMetadata(0, OnPositionChanged));
        }

        private static void OnOffsetsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SnapResizer resizer)
            {
                resizer.UpdatePosition();
            }
        }

        public List<double> Offsets
        {
            get { return (List<double>)GetValue(OffsetsProperty); }
            set { SetValue(OffsetsProperty, value); }
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SnapResizer resizer)
            {
                resizer.UpdatePosition();
            }
        }

        // Ignore warning - we need this to be a property and not a method because we want to
        // bind it to a state in the page for this to work
        public int Position
        {
            // ReSharper disable once UnusedMember.Global
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

 
        // Ignore warning - we can be connected to PositionUpdated externally
        public event RoutedEventHandler PositionUpdated;

        /// <summary>
        /// A zero width or height is ignored, so nothing is placed until the control has a real
        /// size.
        /// </summary>
        private void SnapResizer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Width > 0.0 && e.NewSize.Height > 0.0)
            {
                UpdatePosition(e.NewSize.Width, e.NewSize.Height);
            }
        }

        /// <summary>
        /// The property callbacks use this overload because they have no new size. It does nothing
        /// until the control has been laid out.
        /// </summary>
        private void UpdatePosition()
        {
            if (ActualWidth > 0.0 && ActualHeight > 0.0)
            {
                UpdatePosition(ActualWidth, ActualHeight);
            }
        }

        private void UpdatePosition(double width, double height)
        {
            // A Position at or past the end of Offsets hides the handle instead of indexing out of
            // range. For example, Offsets {0, 120} with Position 2 collapses it.
            if (Offsets == null || Offsets.Count == 0 || Position >= Offsets.Count)
            {
                // Hide resize handle
                ResizeHandle.Visibility = Visibility.Collapsed;
                return;
            }

            // Clear the hints and add new ones based on the new offsets
            ResizeHintHost.Children.Clear();
            // The hints are rebuilt from scratch, so a shorter Offsets list leaves no stale hints
            // behind.
            foreach (double offset in Offsets)
            {
                var resizeHint = new Rectangle
                {
                    Style = Resources["HorizontalResieHintRectStyle"] as Style
                };
                ResizeHintHost.Children.Add(resizeHint);
                // The margin centres the hint on its offset: an offset of 100 with a
                // ResizeHintSize of 8 gives a left margin of 96. The resource is unboxed as a
                // double, so it must be stored as one.
                resizeHint.Margin = new Thickness(offset - ((double)Resources["ResizeHintSize"] / 2), 0.0, 0.0, 0.0);
            }

            // Update the handle position
            ResetView();
        }

        /// <summary>
        /// Attaches the six pointer handlers to ResizeHandle, and the drag logic below depends on
        /// them. Calling this twice would attach each handler twice.
        /// </summary>
        private void SetupInteraction()
        {
            ResizeHandle.PointerPressed += ResizeHandle_PointerPressed;
            ResizeHandle.PointerMoved += ResizeHandle_PointerMoved;
            ResizeHandle.PointerReleased += ResizeHandle_PointerReleased;
            ResizeHandle.PointerCaptureLost += ResizeHandle_PointerCaptureLost;
            ResizeHandle.PointerCanceled += ResizeHandle_PointerCanceled;
            ResizeHandle.PointerExited += ResizeHandle_PointerExited;
        }

        private void ResizeHandle_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            // Only a mouse can start a drag, and only while Position indexes a valid offset,
            // because the move handler reads Offsets[Position].
            if (Offsets == null || Offsets.Count == 0 || Position >= Offsets.Count || e.Pointer.PointerDeviceType != PointerDeviceType.Mouse)
            {
                return;
            }

            Point currentPoint = e.GetCurrentPoint(ResizeHandle).Position;

            // A press outside the handle's bounds changes nothing except clearing this flag.
            _ContactPointIsInsideRadius = IsInsideHandleRadius(currentPoint);
            if (_ContactPointIsInsideRadius)
            {
                _ResizerPosition = Position;
                _CurrentContactPoint = e.Pointer.PointerId;
                _HasContactPoint = true;
                HorizontalResizer.Visibility = Visibility.Visible;
                ResizeHintHost.Visibility = Visibility.Visible;
                // Capturing the pointer keeps move and release events coming to the handle after
                // the pointer leaves it, so the drag can be ended.
                ResizeHandle.CapturePointer(e.Pointer);
                ResizeHintHost.IsHitTestVisible = true;

                // Cache these values since we don't _ want to look-up them up on each mouse-move event
                _HandleHalfSize = (double)Resources["HandleTargetThickness"] / 2;
                _ResizerHalfSize = (double)Resources["ResizerSize"] / 2;

                if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse)
                {
                    UtilityFunctions.SetCursor(CoreCursorType.SizeWestEast);
                }
            }
        }

        private void ResizeHandle_PointerMoved(object sender, PointerRoutedEventArgs e)
        {
            // There are three cases. The dragging pointer moves the handle. With no drag, a mouse
            // over the handle only changes the cursor. Any other pointer during a drag resets the
            // cursor to the arrow.
            if (_HasContactPoint && e.Pointer.PointerId == _CurrentContactPoint)
            {
                // The point is taken relative to MainGrid and compared directly with Offsets.
                // Because the margin places the handle at Offsets[Position], the translation is
                // the pointer's distance from that offset: a resting offset of 100 and a pointer
                // at 130 give a translation of 30.
                PointerPoint point = e.GetCurrentPoint(MainGrid);

                // We need to adjust our point with the drag handle adjustment to make the snapping work nice
                ResizeHandleTranslation.X = point.Position.X - (Offsets[Position]);

                // The animation starts only when the nearest index changes, not on every move.
                // With Offsets {0, 100, 250}, dragging from 100 to 140 keeps index 1, while
                // reaching 180 switches to index 2 (a distance of 70 against 80).
                int closesetSnapPoint = FindClosestSnapPoint(point.Position.X);
                if (closesetSnapPoint != _ResizerPosition)
                {
                    _ResizerPosition = closesetSnapPoint;

                    // Subtracting half the resizer size centres the animated target on the offset,
                    // using the same formula ResetView uses for HorizontalResizerTranslation.
                    VerticalSnapAnimation.To = Offsets[closesetSnapPoint] - _ResizerHalfSize;
                    VerticalSnapStoryboard.Begin();
                }
            }
            else if (!_HasContactPoint)
            {
                if (e.Pointer.PointerDeviceType == PointerDeviceType.Mouse)
                {
                    Point currentPoint = e.GetCurrentPoint(ResizeHandle).Position;

                    bool isInside = IsInsideHandleRadius(currentPoint);
                    if (isInside)
                    {
                        UtilityFunctions.SetCursor(CoreCursorType.SizeWestEast);
                    }
                    else
                    {
                        UtilityFunctions.SetCursor(CoreCursorType.Arrow);
                    }
                }
            }
            else
            {
                UtilityFunctions.SetCursor(CoreCursorType.Arrow);
            }
        }

        private void ResizeHandle_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            // Only the pointer that started the drag can finish it.
            if (_HasContactPoint && e.Pointer.PointerId == _CurrentContactPoint)
            {
                // Compared the position to the initial. If it has changed we want to trigger that event
                if (_ResizerPosition != Position)
                {
                    // Setting Position runs OnPositionChanged synchronously, which rebuilds the
                    // hints and resets the view before PositionUpdated is raised.
                    Position = _ResizerPosition;
                    PositionUpdated?.Invoke(this, new RoutedEventArgs());
                }

                ResizeHandle.ReleasePointerCapture(e.Pointer);

                _HasContactPoint = false;
                ResetView();
            }
        }

        /// <summary>
        /// Losing capture or a cancel ends the drag without committing _ResizerPosition, so
        /// Position keeps its value and PositionUpdated is not raised.
        /// </summary>
        private void ResizeHandle_PointerCaptureLost(object sender, PointerRoutedEventArgs e)
        {
            if (_HasContactPoint && e.Pointer.PointerId == _CurrentContactPoint)
            {
                AbortMove();
            }
        }

        private void ResizeHandle_PointerCanceled(object sender, PointerRoutedEventArgs e)
        {
            if (_HasContactPoint && e.Pointer.PointerId == _CurrentContactPoint)
            {
                AbortMove();
            }
        }

        private void ResizeHandle_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // During a drag, exits of the dragging pointer leave the resize cursor in place.
            if (!_HasContactPoint || e.Pointer.PointerId != _CurrentContactPoint)
            {
                UtilityFunctions.SetCursor(CoreCursorType.Arrow);
            }
        }

        private void AbortMove()
        {
            _HasContactPoint = false;
            ResetView();
        }

        /// <summary>
        /// Returns the handle and resizer to Offsets[Position] and hides the drag visuals. Position
        /// must be a valid index here, which UpdatePosition checks before calling this.
        /// </summary>
        private void ResetView()
        {
            _HasContactPoint = false;
            _ContactPointIsInsideRadius = false;

            // Hide the hint rects
            ResizeHintHost.IsHitTestVisible = false;
            HorizontalResizer.Visibility = Visibility.Collapsed;
            ResizeHintHost.Visibility = Visibility.Collapsed;

            // An offset of 100 with a ResizerSize of 20 gives a translation of 90, which centres
            // the resizer on the offset.
            HorizontalResizerTranslation.X = Offsets[Position] - ((double)Resources["ResizerSize"] / 2);

            // Snap back handle to snapping position
            ResizeHandle.Margin = new Thickness(Offsets[Position] - ((double)Resources["HandleTargetThickness"] / 2), 0.0, 0.0, 0.0);
            // The drag translation is cleared because the margin now holds the snapped position.
            ResizeHandleTranslation.X = 0.0;

            UtilityFunctions.SetCursor(CoreCursorType.Arrow);
        }

        private bool IsInsideHandleRadius(Point p)
        {
            // Tests the handle's whole rectangle in its own coordinates, with the edges included.
            return (p.X >= 0.0 && p.X <= ResizeHandle.ActualWidth && p.Y >= 0.0 && p.Y <= ResizeHandle.ActualHeight);
        }

        private int FindClosestSnapPoint(double offset)
        {
            // Scans every offset for the smallest distance, with -1 meaning no candidate yet. Ties
            // keep the earlier index, so with Offsets {0, 100} an offset of 50 gives 0, and an
            // empty list returns 0.
            int closest = 0;
            double closesetDifference = -1.0;
            for (int i = 0; i < Offsets.Count; ++i)
            {
                double difference = Math.Abs(offset - Offsets[i]);
                if (closesetDifference < 0.0 || difference < closesetDifference)
                {
                    closesetDifference = difference;
                    closest = i;
                }
            }

            return closest;
        }
    }
}
