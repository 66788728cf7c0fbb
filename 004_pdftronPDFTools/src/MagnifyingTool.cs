using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Shapes;
using Windows.Devices.Input;
using Windows.Foundation;
using Windows.UI.Input;

namespace pdftron.PDF.Tools
{
    /// <summary>
    /// MagnifyingRectangleTool is responsible for providing users with ability to draw a magnifying rectangle on the canvas
    /// </summary>
    public class MagnifyingTool : Tool
    {
        #region Appearance properties
        private const double _WidgetThickness = 1.0;
        private readonly Brush _WidgetStrokeBrush = new SolidColorBrush(Windows.UI.Colors.Blue);
        private readonly Brush _EllipseFillBrush = new SolidColorBrush(Windows.UI.Colors.Blue);
        private const double _EllipseRadius = 7.0;
        private const double[] _WidgetStrokeDash = null;
        #endregion
        private bool mScrollingEnabled = true;
        private bool mEnablePinchZooming = true;
        private TouchScrollingModes mTouchScrollingmode;

        private ControlPoints mCurrentControlPoint = ControlPoints.None;
        private uint mCurrentPointerID = 0;
        private Point mViewerDownPoint = new Point(0, 0);
        private Rect mWidgetRectOnManipulationStarted;
        private Rect mWidgetBoundsOnScreen;
        private Size mWidgetMinSize = new Size(30,30);
        private double mEllipseHitRadius = 15.0;
        private Rect mWidgetPosition;
        private Windows.UI.Xaml.Controls.Primitives.Popup mWidgetPopup;
        private Path mMagnifyingRectangle;
        private Ellipse mResizeEllipse;

        public MagnifyingTool(PDFViewCtrl ctrl, ToolManager tMan)
            : base(ctrl, tMan)
        {
            this.mToolMode = ToolType.e_magnifying_rectangle;
            this.mNextToolMode = ToolType.e_magnifying_rectangle;            
        }

        /// <summary>
        /// Called when a tool is created. Use to initialize resources.
        /// </summary>
        internal override void OnCreate()
        {
            mWidgetPosition = new Rect();
            mWidgetBoundsOnScreen = new Rect();

            // This changes the empty rectangle to the minimum size at (0,0), which attaches the
            // popup and creates the shapes. Position, SnapWidget and the pointer handlers rely on
            // them existing.
            Size = WidgetMinSize;

            base.OnCreate();
        }

        /// <summary>
        /// Called when a tool is being discarded
        /// </summary>
        internal override void OnClose()
        {
            if(mWidgetPopup != null)
            {
                // The popup holds the widget above the document, so it has to be closed to remove
                // the widget from view.
                mWidgetPopup.IsOpen = false;
            }

            base.OnClose();
        }

        #region events

        /// <summary>
        /// Triggered when the position of the widget is changed
        /// </summary>
        public event RoutedEventHandler PositionChanged;

        #endregion

        #region private methods
        /// <summary>
        /// Returns the widget's path
        /// </summary>
        Path GetWidgetPath()
        {
            
            Path widget = new Path();
            widget.StrokeThickness = _WidgetThickness;
            widget.Stroke = _WidgetStrokeBrush;
            widget.StrokeLineJoin = PenLineJoin.Miter;
            widget.StrokeEndLineCap = PenLineCap.Flat;
            widget.StrokeStartLineCap = PenLineCap.Flat;
           
            
            //Each point of path is created with 1px difference from original point, because the origin is set in middle
            //of a pixel.
            //Hence Height and Width difference of 1 is added for creating a line passing through the middle.

            PathGeometry geometry = new PathGeometry(); 
            PathFigure pathFigure = new PathFigure();

            // These four segments are placeholders. PositionWidget sets their points and expects
            // exactly four.
            pathFigure.Segments.Add(new LineSegment()); 
            pathFigure.Segments.Add(new LineSegment()); 
            pathFigure.Segments.Add(new LineSegment()); 
            pathFigure.Segments.Add(new LineSegment());           

            geometry.Figures.Add(pathFigure);
            widget.Data = geometry;

            return widget;
        }

        /// <summary>
        /// Returns the widget's draggable ellipse
        /// </summary>
        Ellipse GetEllipse()
        {
            Ellipse ellipse = new Ellipse();
            ellipse.StrokeThickness = 0.0;
            ellipse.Fill = _EllipseFillBrush;
            ellipse.Width = _EllipseRadius*2;
            ellipse.Height = _EllipseRadius*2;
            return ellipse;
        }

        /// <summary>
        /// Snaps the mWidgetPosition to boundary.
        /// </summary>
        public void SnapWidget()
        {

            // The right and bottom edges are corrected before the left and top ones. When the
            // widget is larger than the bounds, the left/top edge wins and the widget overhangs on
            // the right/bottom. For example, with bounds 0..99 and a widget of width 150 at x1 20,
            // the first step gives -51..99 and the second gives 0..150.
            UpdateWidgetBoundsOnScreen();
            if (mWidgetPosition.x2 > mWidgetBoundsOnScreen.x2)
            {
                mWidgetPosition.x1 = mWidgetBoundsOnScreen.x2 - mWidgetPosition.Width();
                mWidgetPosition.x2 = mWidgetBoundsOnScreen.x2;
            }


            if (mWidgetPosition.y2 > mWidgetBoundsOnScreen.y2)
            {
                mWidgetPosition.y1 = mWidgetBoundsOnScreen.y2 - mWidgetPosition.Height();
                mWidgetPosition.y2 = mWidgetBoundsOnScreen.y2;
            }

            if (mWidgetPosition.x1 < mWidgetBoundsOnScreen.x1)
            {
                mWidgetPosition.x2 = mWidgetBoundsOnScreen.x1 + mWidgetPosition.Width();
                mWidgetPosition.x1 = mWidgetBoundsOnScreen.x1;
            }

            if (mWidgetPosition.y1 < mWidgetBoundsOnScreen.y1)
            {
                mWidgetPosition.y2 = mWidgetBoundsOnScreen.y1 + mWidgetPosition.Height();
                mWidgetPosition.y1 = mWidgetBoundsOnScreen.y1;
            }

            PositionWidget();

            if (PositionChanged != null)
            {
                PositionChanged(this, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Moves the widget in specified direction by the distance of its own dimension 
        /// It won't cross boundary of the canvas, and automatically snap to it
        /// </summary>
        /// <param name="direction">The direction to move the widget in</param>
        public void MoveWidget(NavigationDirections direction)
        {
            // Each step moves by the widget's own size, or by the remaining space if that is
            // smaller. For example, a widget 100 wide with 40 px left to the bound moves 40.
            double availableSpace = GetAvailableSpace(direction);

            switch (direction)
            {
                case NavigationDirections.Left:
                    Position = new Point(Math.Max(this.Position.X - this.Size.Width, this.Position.X - availableSpace), this.Position.Y);
                    break;
                case NavigationDirections.Up:
                    Position = new Point(this.Position.X, Math.Max(this.Position.Y - this.Size.Height, this.Position.Y - availableSpace));
                    break;
                case NavigationDirections.Right:
                    Position = new Point(Math.Min(this.Position.X + this.Size.Width, this.Position.X + availableSpace), this.Position.Y);
                    break;
                case NavigationDirections.Down:
                    Position = new Point(this.Position.X, Math.Min(this.Position.Y + this.Size.Height, this.Position.Y + availableSpace));
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Gets or sets a boolean value that indicates whether scrolling while using the magnifying
        /// tool should be enabled.
        /// </summary>
        public bool ScrollingEnabled
        {
            get
            {
                return mScrollingEnabled;
            }
            set
            {
                mScrollingEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates the touch scrolling mode.  There are two supported modes:
        /// <list type="bullet"> 
        /// <item><description>system: it will utilize the OS default scrolling behavior. </description></item>
        /// <item><description>drag: will be set as follows.
        /// <list type="bullet"> 
        /// <item><description>1-finger drag: scroll if necessary and move the annotations.  If the
        /// touch behavior is over a control point, the widget size is modified accordingly. </description></item>
        /// <item><description>2-finger pinch: zoom in and out.</description></item>
        /// </list></description></item>
        /// </list>
        /// </summary>
        public TouchScrollingModes TouchScrollingmode
        {
            get
            {
                return mTouchScrollingmode;
            }
            set
            {
                mTouchScrollingmode = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that indicates whether zooming is possible using pinch while
        /// using the TouchScrollingMode "drag".
        /// </summary>
        public bool EnablePinchZooming
        {
            get
            {
                return mEnablePinchZooming;
            }
            set
            {
                mEnablePinchZooming = value;
            }
        }

        /// <summary>
        /// Gets or sets the position where the mWidgetPosition is drawn.
        /// Position specified is top left corner of mWidgetPosition and does not update mWidgetPosition's size while positioning.
        /// Actual mWidgetPosition bounds is retieved using Widget property
        /// To set the bounds of mWidgetPosition use this property and Size property together.
        /// </summary>
        public Windows.Foundation.Point Position
        {
            get
            {
                return new Point(mWidgetPosition.x1, mWidgetPosition.y1);
            }
            set
            {
                if (this.Position != value)
                {
                    // x2 and y2 are set before x1 and y1 because this.Size is derived from the
                    // current x1/y1. Setting x1 first would change the width being read, so x2
                    // would land in the wrong place.
                    mWidgetPosition.x2 = value.X + this.Size.Width;
                    mWidgetPosition.y2 = value.Y + this.Size.Height;
                    mWidgetPosition.x1 = value.X;
                    mWidgetPosition.y1 = value.Y;
                    // Snapping and drawing need a positive size. SnapWidget also raises
                    // PositionChanged, so one assignment can notify listeners twice.
                    if (this.Size.Width > 0 && this.Size.Height > 0)
                    {
                        SnapWidget();
                        PositionWidget();
                    }

                    // If no driver is set, InteractionDriver is set to Tool only while
                    // PositionChanged handlers run, so they can tell the source of the change. The
                    // finally block restores the previous value even if a handler throws.
                    var previousInteractionDriver = InteractionDriver;
                    try
                    {
                        if (InteractionDriver == InteractionDrivers.None)
                        {
                            InteractionDriver = InteractionDrivers.Tool;
                        }
                        if (PositionChanged != null)
                        {
                            PositionChanged(this, new RoutedEventArgs());
                        }
                    }
                    catch (Exception ex)
                    {


                        Utilities.AnalyticsHandlerBase.CURRENT.SendEvent("Tool_Exception",
                                                                     Utilities.AnalyticsHandlerBase.GetExceptionMessage(
                                                                         ex, "", "D:\\a\\1\\s\\MinoVan.Client.App\\PDFViewCtrlTools_VS2015\\MagnifyingTool.cs",
                                                                         "Position"));
                    }
                    finally
                    {
                        InteractionDriver = previousInteractionDriver;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Width of magnifying Widget.
        /// </summary>
        public Windows.Foundation.Size Size
        {
            get { return new Size(mWidgetPosition.Width(), this.mWidgetPosition.Height()); }
            set
            {
                // Requests below WidgetMinSize are raised to it. For example, (10, 50) with a
                // 30x30 minimum becomes (30, 50). If the clamped size equals the current size,
                // nothing changes and no event is raised.
                if (Size != value)
                {
                    //Snap to MinWidth
                    double sizeWidth = Math.Max(value.Width, WidgetMinSize.Width);
                    double sizeHeight = Math.Max(value.Height, WidgetMinSize.Height);

                    Size sizeToSet = new Size(sizeWidth, sizeHeight);  

                    if (Size != sizeToSet)
                    {
                        // The top-left corner stays fixed; only x2 and y2 move.
                        mWidgetPosition.x2 = this.mWidgetPosition.x1 + sizeToSet.Width;
                        mWidgetPosition.y2 = this.mWidgetPosition.y1 + sizeToSet.Height;

                        if (sizeToSet.Width > 0 && sizeToSet.Height > 0)
                        {
                            // The first positive size creates the popup and shapes. Later code
                            // that reads mWidgetPopup or the shapes depends on this having run.
                            EnsureAttached();
                            PositionWidget();
                        }

                        var previousInteractionDriver = InteractionDriver;
                        try
                        {
                            if (InteractionDriver == InteractionDrivers.None)
                            {
                                InteractionDriver = InteractionDrivers.Tool;
                            }
                            if (PositionChanged != null)
                            {
                                PositionChanged(this, new RoutedEventArgs());
                            }
                        }
                        catch (Exception ex)
                        {
                            Utilities.AnalyticsHandlerBase.CURRENT.SendEvent("Tool_Exception",
                                                                         Utilities.AnalyticsHandlerBase.GetExceptionMessage(
                                                                             ex, "", "D:\\a\\1\\s\\MinoVan.Client.App\\PDFViewCtrlTools_VS2015\\MagnifyingTool.cs",
                                                                             "Size"));
                        }
                        finally
                        {
                            InteractionDriver = previousInteractionDriver;
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Gets page of the top left corner of widget.
        /// </summary>
        public int PageOfTopLeftCorner
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets top left corner point of widget in document space.
        /// </summary>
        public Point TopLeftCornerInPageSpace
        {
            get { return new Point(); }
        }

        /// <summary>
        /// Gets or sets the minimum width of the magnifying tool.
        /// </summary>
        public Size WidgetMinSize
        {
            get { return this.mWidgetMinSize; }
            set
            {
                // Raising the minimum grows the widget if needed. Lowering it leaves the current
                // size as it is.
                if (mWidgetMinSize != value)
                {
                    mWidgetMinSize = value;

                    //Resize if needed
                    double sizeWidth = Math.Max(Size.Width, mWidgetMinSize.Width);
                    double sizeHeight = Math.Max(Size.Height, mWidgetMinSize.Height);

                    Size = new Size(sizeWidth, sizeHeight);
                }
            }
        }

        /// <summary>
        /// This radius is used only for hit testing; the drawn handle keeps its radius of 7.
        /// </summary>
        public double EllipseHitRadius
        {
            get { return mEllipseHitRadius; }
            set { mEllipseHitRadius = value; }
        }
        #endregion

        #region pointer event handlers

        #region control points
        enum ControlPoints
        {
            None,           // isn't any control point
            Pan,            // is viewer
            Rectangle,      // is rectangle
            Ellipse,        // is ellipse
        }
        #endregion

        /// <summary>
        /// PointerPressed event handler (mouse or pen/stylus down)
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Event arguments</param>
        internal override bool PointerPressedHandler(object sender, PointerRoutedEventArgs e)
        {
            base.PointerPressedHandler(sender, e);

            // Only a single contact starts an interaction. A second contact clears the control
            // point and the press snapshot and releases pointer capture, which ends any drag in
            // progress.
            if (mToolManager.ContactPoints.Count == 1)
            {
                Windows.UI.Input.PointerPoint currentPoint = e.GetCurrentPoint(mPDFView);
                mCurrentControlPoint = GetControlPoint(currentPoint.Position);

                // With system scrolling and touch on empty area, the viewer's own scrolling and
                // zooming take over. The control point is cleared so that PointerMoved ignores
                // this pointer. Mouse, pen, and drag mode fall through and pan through this tool.
                if (mCurrentControlPoint == ControlPoints.Pan && ScrollingEnabled && TouchScrollingmode == TouchScrollingModes.system && e.Pointer.PointerDeviceType == PointerDeviceType.Touch)
                {

                    mPDFView.SetZoomEnabled(EnablePinchZooming);
                    mPDFView.SetScrollEnabled(true);
                    this.mCurrentControlPoint = ControlPoints.None;
                }
                else
                {
                    mPDFView.SetZoomEnabled(false);
                    mPDFView.SetScrollEnabled(false);

                    // capture pointer, handle pointer moves off of the PDFViewCtrl
                    mPDFView.CapturePointer(e.Pointer);

                    // set current pointer id
                    mCurrentPointerID = e.Pointer.PointerId;

                    // store current pointer pdf view ctrl coordinates
                    mViewerDownPoint = currentPoint.Position;

                    // This snapshot of the rectangle at press time is the base for both dragging
                    // and resizing. Each move adds the total pointer offset since the press to it,
                    // so offsets do not pile up from move to move.
                    mWidgetRectOnManipulationStarted = new Rect(this.mWidgetPosition.x1, this.mWidgetPosition.y1, this.mWidgetPosition.x2, this.mWidgetPosition.y2);
                }

                // set interaction driver
                if (mCurrentControlPoint != ControlPoints.Pan)
                {
                    InteractionDriver = InteractionDrivers.Tool;
                }
            }
            else
            {
                mCurrentControlPoint = ControlPoints.None;
                mWidgetRectOnManipulationStarted = null;

                mPDFView.ReleasePointerCaptures();
            }

            return false;
        }

        /// <summary>
        /// PointerMoved event handler (mouse move or pen/stylus move (in contact with ink surface))
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Event arguments</param>
        internal override bool PointerMovedHandler(object sender, PointerRoutedEventArgs e)
        {
            // Only the pointer that started the interaction drives it. Moves from other pointers,
            // or moves with no active control point, return false.
            if (mCurrentControlPoint != ControlPoints.None && e.Pointer.PointerId == mCurrentPointerID)
            {
                Windows.Foundation.Point currentPoint = e.GetCurrentPoint(mPDFView).Position;

                if (mCurrentControlPoint == ControlPoints.Rectangle)
                {
                    this.MoveRectangle(currentPoint);
                    this.PositionWidget();
                    if (this.PositionChanged != null)
                    {
                        PositionChanged(this, new RoutedEventArgs());
                    }
                }
                else if (mCurrentControlPoint == ControlPoints.Ellipse)
                {
                    this.MoveEllipse(currentPoint);
                    this.PositionWidget();
                }
                else if (mCurrentControlPoint == ControlPoints.Pan && ScrollingEnabled)
                {
                        // pan
                        mPDFView.SetHScrollPos(mPDFView.GetHScrollPos() + (mViewerDownPoint.X - currentPoint.X));
                        mPDFView.SetVScrollPos(mPDFView.GetVScrollPos() + (mViewerDownPoint.Y - currentPoint.Y));
                        mViewerDownPoint = currentPoint;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// PointerReleased event handler (mouse or pen/stylus up)
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Event arguments</param>
        internal override bool PointerReleasedHandler(object sender, PointerRoutedEventArgs e)
        {
            base.PointerReleasedHandler(sender, e);

            // Release turns viewer zoom and scroll back on, whatever EnablePinchZooming holds.
            mPDFView.SetZoomEnabled(true);
            mPDFView.SetScrollEnabled(true);

            if (mCurrentControlPoint == ControlPoints.Ellipse)
            {
                if (PositionChanged != null)
                {
                    PositionChanged(this, new RoutedEventArgs());
                }
            }
            mCurrentControlPoint = ControlPoints.None;
            InteractionDriver = InteractionDrivers.None;

            // release captured pointers
            mPDFView.ReleasePointerCaptures();

            return false;
        }

        /// <summary>
        /// PointerCanceled event handler (mouse or pen/stylus cancel up)
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Event arguments</param>
        internal override bool PointerCanceledHandler(object sender, PointerRoutedEventArgs e)
        {
            mPDFView.SetZoomEnabled(true);
            mPDFView.SetScrollEnabled(true);

            if (mCurrentControlPoint == ControlPoints.Ellipse)
            {
                if (PositionChanged != null)
                {
                    PositionChanged(this, new RoutedEventArgs());
                }
            }

            mCurrentControlPoint = ControlPoints.None;
            InteractionDriver = InteractionDrivers.None;

            base.PointerCanceledHandler(sender, e);

            // release captured pointers
            mPDFView.ReleasePointerCaptures();

            return false;
        }

        /// <summary>
        /// PointerCaptureLost event handler
        /// </summary>
        /// <param name="sender">The event's sender</param>
        /// <param name="e">Event arguments</param>
        internal override bool PointerCaptureLostHandler(object sender, PointerRoutedEventArgs e)
        {
            mPDFView.SetZoomEnabled(true);
            mPDFView.SetScrollEnabled(true);

            if (mCurrentControlPoint == ControlPoints.Ellipse)
            {
                if (PositionChanged != null)
                {
                    PositionChanged(this, new RoutedEventArgs());
                }
            }

            mCurrentControlPoint = ControlPoints.None;
            InteractionDriver = InteractionDrivers.None;

            base.PointerCaptureLostHandler(sender, e);

            return false;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Determines which control point on mWidgetPosition is met
        /// </summary>
        /// <param name="positionInPDFviewCtrl">The position in PDFViewCtrl coordinates</param>
        /// <returns>Returns the control point (ellipse or rectangle) which position point is met, ControlPoints.Pan otherwise</returns>
        ControlPoints GetControlPoint(Point positionInPDFviewCtrl)
        {

            double differenceX = (mWidgetPosition.x2 - positionInPDFviewCtrl.X);
            double differenceY = (mWidgetPosition.y2 - positionInPDFviewCtrl.Y);

            // Ellipse boundary condition
            if (differenceX * differenceX + differenceY * differenceY <= mEllipseHitRadius * mEllipseHitRadius)
            {
                return ControlPoints.Ellipse;
            }

            // Canvas boundary condition
            if (positionInPDFviewCtrl.X >= (mWidgetPosition.x1 - _WidgetThickness) && positionInPDFviewCtrl.X <= (mWidgetPosition.x2 + _WidgetThickness)
                && positionInPDFviewCtrl.Y >= (mWidgetPosition.y1 - _WidgetThickness) && positionInPDFviewCtrl.Y <= (mWidgetPosition.y2 + _WidgetThickness))
            {
                return ControlPoints.Rectangle;
            }

            return ControlPoints.Pan;
        }

        /// <summary>
        /// Moves magnifying widget but keeps the widget's size
        /// </summary>
        /// <param name="pointerPosition">pointer's position</param>
        void MoveRectangle(Windows.Foundation.Point pointerPosition)
        { 
            // The size at press time is kept. Only the offset is clamped, so hitting a bound stops
            // the rectangle instead of shrinking it.
            double x0 = this.mWidgetRectOnManipulationStarted.x1 + pointerPosition.X - mViewerDownPoint.X;
            double y0 = this.mWidgetRectOnManipulationStarted.y1 + pointerPosition.Y - mViewerDownPoint.Y;
            double x1 = this.mWidgetRectOnManipulationStarted.x2 + pointerPosition.X - mViewerDownPoint.X;
            double y1 = this.mWidgetRectOnManipulationStarted.y2 + pointerPosition.Y - mViewerDownPoint.Y;

            UpdateWidgetBoundsOnScreen();

            //Canvas boundary condition
            if (x1 > mWidgetBoundsOnScreen.x2)
            {
                x0 += (mWidgetBoundsOnScreen.x2 - x1);
                x1 = mWidgetBoundsOnScreen.x2;
            }

            if (y1 > mWidgetBoundsOnScreen.y2)
            {
                y0 += (mWidgetBoundsOnScreen.y2 - y1);
                y1 = mWidgetBoundsOnScreen.y2;
            }


            // The same precedence as SnapWidget applies: left/top are clamped last, so they stay
            // inside the bounds when the widget is wider or taller than the bounds.
            if (x0 < mWidgetBoundsOnScreen.x1)
            {
                x1 += (mWidgetBoundsOnScreen.x1 - x0);
                x0 = mWidgetBoundsOnScreen.x1;
            }

            if (y0 < mWidgetBoundsOnScreen.y1)
            {
                y1 += (mWidgetBoundsOnScreen.y1 - y0);
                y0 = mWidgetBoundsOnScreen.y1;
            }

            mWidgetPosition.x1 = x0;
            mWidgetPosition.y1 = y0;
            mWidgetPosition.x2 = x1;
            mWidgetPosition.y2 = y1;
        }

        /// <summary>
        /// Changes the size of magnifying Widget
        /// </summary>
        /// <param name="pointerPosition">Pointer's position</param>
        void MoveEllipse(Point pointerPosition)
        {
            UpdateWidgetBoundsOnScreen();

            // Keep ratio fixed
            double ratio =   mWidgetPosition.Width() / mWidgetPosition.Height();

            int dominanceDirection = 1;

            // Resizing keeps the top-left corner fixed and moves only the bottom-right corner,
            // measured from the snapshot taken at press time.
            double x1 = mWidgetRectOnManipulationStarted.x2 + pointerPosition.X - mViewerDownPoint.X;
            double y1 = mWidgetRectOnManipulationStarted.y2 + pointerPosition.Y - mViewerDownPoint.Y;

            // dominanceDirection is fixed at 1, so this branch always runs. Vertical pointer
            // motion is ignored and the height follows the horizontal motion at the starting
            // aspect ratio. For example, a 60x30 rectangle dragged 20 px right becomes 80x40.
            if (dominanceDirection != 0)  // X direction
            {
                y1 = mWidgetRectOnManipulationStarted.y2 + (pointerPosition.X - mViewerDownPoint.X) / mWidgetRectOnManipulationStarted.Width() * mWidgetRectOnManipulationStarted.Height();
            }
            else  // Y direction
            {
                x1 = mWidgetRectOnManipulationStarted.x2 + (pointerPosition.Y - mViewerDownPoint.Y) / mWidgetRectOnManipulationStarted.Height() * mWidgetRectOnManipulationStarted.Width();
            }
            
            // keep lens bigger than specified size, snap if less
            if (x1 < mWidgetPosition.x1 + this.WidgetMinSize.Width)
            {
                x1 = mWidgetPosition.x1 + this.WidgetMinSize.Width;
                y1 = mWidgetPosition.y1 + this.WidgetMinSize.Width * (1 / ratio);
            }

            if (y1 < mWidgetPosition.y1 + this.WidgetMinSize.Height)
            {
                y1 = mWidgetPosition.y1 + this.WidgetMinSize.Height;
                x1 = mWidgetPosition.x1 + this.WidgetMinSize.Height * ratio;
            }

            // snap to max size
            if (x1 > mWidgetBoundsOnScreen.x2)
            {
                x1 = mWidgetBoundsOnScreen.x2;
                y1 =  mWidgetPosition.y1 + (x1 - mWidgetPosition.x1) * (1 / ratio);
            }

            if (y1 > mWidgetBoundsOnScreen.y2)
            {
                y1 = mWidgetBoundsOnScreen.y2;
                x1 =  mWidgetPosition.x1 + (y1 - mWidgetPosition.y1) * ratio;
            }

            mWidgetPosition.x2 = x1;
            mWidgetPosition.y2 = y1;

            //Widget size shouldn't be snapped when resizing because it re-calculates the widget size, which should not happen while resizing.            
            PositionWidget();

        }

        /// <summary>
        /// Updates the ContentBoundingBox
        /// This should be called while each dragging operation
        /// </summary>
        void UpdateWidgetBoundsOnScreen()
        {
            Rect contentBoundingBox = mPDFView.GetContentBoundingBox();

            // Bounds are the document content intersected with the viewer's area, in viewer
            // coordinates. The far edges are reduced by 1 so they name the last pixel column and
            // row. For example, ActualWidth 800 and content ending at 1000 give x2 799.
            mWidgetBoundsOnScreen.x1 = Math.Max(contentBoundingBox.x1, 0.0);
            mWidgetBoundsOnScreen.y1 = Math.Max(contentBoundingBox.y1, 0.0);
            mWidgetBoundsOnScreen.x2 = Math.Min(contentBoundingBox.x2, mPDFView.ActualWidth) - 1.0;
            mWidgetBoundsOnScreen.y2 = Math.Min(contentBoundingBox.y2, mPDFView.ActualHeight) - 1.0;

            // Popup.HorizontalOffset and VerticalOffset are relative to the upper left corner of the app window.
            // So to make translation from element's local coordinates to page coordinates we need to add this offset to each widget's points.
            Windows.Foundation.Rect pdfViewCtrlRect = UtilityFunctions.GetElementRect(mPDFView);
            // The popup is placed at the viewer's position in the window, so widget points in
            // viewer coordinates land over the viewer.
            mWidgetPopup.HorizontalOffset = pdfViewCtrlRect.X;
            mWidgetPopup.VerticalOffset = pdfViewCtrlRect.Y;

            // Clip the pdfviewrect since it can be > than the window
            RectangleGeometry clipping = new RectangleGeometry();
            clipping.Rect = new Windows.Foundation.Rect(0, 0, pdfViewCtrlRect.Width, pdfViewCtrlRect.Height);
            // The clip is in viewer-local coordinates, so nothing is drawn outside the viewer's
            // rectangle.
            this.Clip = clipping;
        }

        /// <summary>
        /// Attach the widget on top of the visual tree.
        /// </summary>
        /// The widget needs to be on top of the visual tree in order to render well
        /// on top of the document
        void EnsureAttached()
        {
            if(mWidgetPopup == null)
            {
                mWidgetPopup = new Windows.UI.Xaml.Controls.Primitives.Popup();
                // The popup does not take pointer input. Presses reach the viewer, and
                // GetControlPoint decides whether they hit the widget.
                mWidgetPopup.IsHitTestVisible = false;
                mWidgetPopup.IsOpen = true;

                Windows.UI.Xaml.Controls.Canvas widgetHolder = new Windows.UI.Xaml.Controls.Canvas();
                mWidgetPopup.Child = widgetHolder;
                // The tool itself is the element shown in the popup; the path and the ellipse are
                // its children.
                widgetHolder.Children.Add(this);

                if(mMagnifyingRectangle == null)
                {
                    CreateWidget();
                }
            }
        }

        /// <summary>
        /// Create the UI widget
        /// </summary>
        void CreateWidget()
        {
            if (mMagnifyingRectangle == null)
            {
                mMagnifyingRectangle = GetWidgetPath();
                this.Children.Add(mMagnifyingRectangle);
            }

            if (mResizeEllipse == null)
            {
                mResizeEllipse = GetEllipse();
                this.Children.Add(mResizeEllipse);
            }

        }

        /// <summary>
        /// Positions the widget based on the values in mWidgetPosition
        /// </summary>
        void PositionWidget()
        {
            if(mWidgetPosition != null)
            {
                // The half-pixel offset and the extra 1 put the 1 px stroke just outside the
                // rectangle. For x1 10 and x2 40, the vertical lines lie at 9.5 and 40.5.
                Point point1 = new Point(mWidgetPosition.x2 + 0.5, mWidgetPosition.y2 + 0.5);
                Point point2 = new Point(point1.X, point1.Y - (mWidgetPosition.Height() + 1));
                // The outline starts at the bottom-right corner and runs up, left, down and back
                // right. The fifth point closes it, because the figure itself is not marked
                // closed.
                Point point3 = new Point(point2.X - (this.mWidgetPosition.Width() + 1), point2.Y);
                Point point4 = new Point(point3.X, point3.Y + (mWidgetPosition.Height() + 1));
                Point point4prime = new Point(point4.X + (mWidgetPosition.Width() + 1), point4.Y);

                // This relies on GetWidgetPath building exactly one figure with four line
                // segments.
                PathFigure figure = (mMagnifyingRectangle.Data as PathGeometry).Figures[0] as PathFigure;
                figure.StartPoint = point1;
                (figure.Segments[0] as LineSegment).Point = point2;
                (figure.Segments[1] as LineSegment).Point = point3;
                (figure.Segments[2] as LineSegment).Point = point4;
                (figure.Segments[3] as LineSegment).Point = point4prime;

                // The handle is centred on the bottom-right corner (x2, y2).
                mResizeEllipse.SetValue(Windows.UI.Xaml.Controls.Canvas.LeftProperty, mWidgetPosition.x2 - _EllipseRadius);
                mResizeEllipse.SetValue(Windows.UI.Xaml.Controls.Canvas.TopProperty, mWidgetPosition.y2 - _EllipseRadius);
            }
        }

        /// <summary>
        /// Calculated the available space along the given direction
        /// </summary>
        /// <param name="direction">The direction to measure along</param>
        /// <returns>The available space, never negative</returns>
        double GetAvailableSpace(NavigationDirections direction)
        {
            //Recalculate widget bounds on the screen in case the widget has been moved off the bounds.
            UpdateWidgetBoundsOnScreen();

            switch (direction)
            {
                case NavigationDirections.Left:
                    // A widget already past a bound gives 0 here rather than a negative value, so
                    // a move never runs in the opposite direction.
                    return Math.Max(Position.X - mWidgetBoundsOnScreen.x1, 0.0);
                case NavigationDirections.Up:
                    return Math.Max(Position.Y - mWidgetBoundsOnScreen.y1, 0.0);
                case NavigationDirections.Right:
                    return Math.Max(mWidgetBoundsOnScreen.x2 - Position.X - this.Size.Width, 0.0);
                case NavigationDirections.Down:
                    return Math.Max(mWidgetBoundsOnScreen.y2 - Position.Y - this.Size.Height, 0.0);
                default:
                    return 0.0;
            }
        }
        #endregion

        #region public types
        /// <summary>
        /// Defines navigation directions that is accepted by MoveWidget method
        /// </summary>
        public enum NavigationDirections
        {
            /// <summary>
            /// Navigation to the left
            /// </summary>
            Left,

            /// <summary>
            /// Navigation upwards
            /// </summary>
            Up,

            /// <summary>
            /// Navigation to the right
            /// </summary>
            Right,

            /// <summary>
            /// Navigation downwards
            /// </summary>
            Down
        }
        /// <summary>
        /// Defines possible scrolling behaviors when trying to scroll with direct touch input.
        /// </summary>
        public enum TouchScrollingModes
        {
            /// <summary>
            /// Use the default OS touch scrolling.
            /// </summary>
            system,
            /// <summary>
            /// Drag scrolling. 1-finger dragging will cause the viewer to scroll. 2-finger pinch
            /// pinch will zoom if enabled.
            /// </summary>
            drag
        }

        /// <summary>
        /// Defines interaction drivers
        /// </summary>
        public enum InteractionDrivers
        {
            None,
            Tool,
            User
        }
        #endregion

        /// <summary>
        /// PositionChanged listeners can read this to tell whether a change came from the tool or
        /// from elsewhere. The pointer handlers reset it to None when an interaction ends.
        /// </summary>
        public InteractionDrivers InteractionDriver { get; set; }

        internal override bool RightTappedHandler(object sender, Windows.UI.Xaml.Input.RightTappedRoutedEventArgs e)
        {
            Windows.Foundation.Point currentPoint = e.GetPosition(mPDFView);

            // The current corner is treated as the press point, so the corner jumps toward the
            // tapped X position. This measures from the snapshot of the last press, or from the
            // current rectangle if there is no snapshot.
            if (mWidgetRectOnManipulationStarted == null)
            {
                mWidgetRectOnManipulationStarted = new Rect(this.mWidgetPosition.x1, this.mWidgetPosition.y1, this.mWidgetPosition.x2, this.mWidgetPosition.y2);
            }
            mViewerDownPoint = new Point(mWidgetPosition.x2, mWidgetPosition.y2);
            this.MoveEllipse(currentPoint);
            this.PositionWidget();

            return true;
        }
    }
}
