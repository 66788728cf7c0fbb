/*
 * Scrolls a PDFViewCtrl to an annotation picked from a list and briefly flashes a red rectangle
 * over it. JumpToAnnotation stores the control and builds a fresh rectangle and storyboard. It
 * then moves to the annotation's page and finds the annotation under a read lock.
 * ScrollRectIntoView scrolls, and zooms out if needed, so the annotation is visible, and the
 * annotation's canvas rectangle is then computed again. flashAnnotation adds the rectangle to the
 * annotation canvas and starts the storyboard, whose Completed handler removes the rectangle.
 * ScrollRectIntoView reads _pdfViewCtrl and the FlashAnimation setter reads _flashingRectangle, so
 * both depend on a JumpToAnnotation call having set that shared state.
 */
using MinoVan.Client.App.ViewModels;

using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.Annots;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Shapes;

#pragma warning disable CS0108 // Member hides inherited member; missing new keyword
#pragma warning disable IDE1006 // Naming Styles

namespace MinoVan.Client.App.UWP.PdfViewer
{
    /// <summary>
    /// A class that handles annotation list.
    /// </summary>
    [SuppressMessage("Roslynator", "RCS1090:Call 'ConfigureAwait(false)'.", Justification = "Not needed.")]
    public sealed class AnnotationListInteraction
    {
        /// <summary>
        /// Starts transparent; each initFlashingRectangleAnimation call replaces it with a red
        /// brush and uses it as the rectangle's fill.
        /// </summary>
        Brush _flashBrush = new SolidColorBrush(Colors.Transparent);

        /// <summary>
        /// Set on every JumpToAnnotation call and read by ScrollRectIntoView and flashAnnotation,
        /// so calling the public ScrollRectIntoView before any jump finds it null.
        /// </summary>
        PDFViewCtrl _pdfViewCtrl;

        /// <summary>
        /// A new rectangle and storyboard are built on each jump; the rectangle's Tag later records
        /// the canvas it was added to.
        /// </summary>
        Rectangle _flashingRectangle = null;
        Storyboard _FlashAnimation = null;

        /// <summary>
        /// Jump to an annotation.
        /// </summary>
        /// <param name="pdfViewCtrl">The PdfViewCtrl object.</param>
        /// <param name="annotationViewModel">The annotation view model to jump to.</param>
        public void JumpToAnnotation(
            PDFViewCtrl pdfViewCtrl,
            AnnotationViewModel annotationViewModel)
        {
            _pdfViewCtrl = pdfViewCtrl;

            // Must run before the flash, since the FlashAnimation setter binds the storyboard to
            // the rectangle created here.
            initFlashingRectangleAnimation();

            int pageNumber = annotationViewModel.Page;
            // Moves to the page first, so the screen rectangle read below belongs to a page on
            // display.
            _pdfViewCtrl.SetCurrentPage(pageNumber);

            Rect annotScreenRect = null;
            try
            {
                // The read lock covers the lookup and rectangle reads; finally releases it, also
                // on the early return when the annotation is missing or invalid.
                _pdfViewCtrl.DocLockRead();
                var annot = UtilityFunctions.FindAnnotationByUniqueId(
                    _pdfViewCtrl.GetDoc(),
                    annotationViewModel.Page,
                    annotationViewModel.StringId);

                if (annot == null || !annot.IsValid())
                {
                    return;
                }

                var rect = _pdfViewCtrl.GetScreenRectForAnnot(annot, pageNumber);

                annotScreenRect = UtilityFunctions.ConvertFromScreenRectToAnnotationCanvasRect(_pdfViewCtrl, rect);
                // Normalize orders the corners so that x1 <= x2 and y1 <= y2, which the scroll
                // maths and the Canvas.Left/Top placement rely on.
                annotScreenRect.Normalize();
                this.ScrollRectIntoView(pageNumber, annotScreenRect);

                // Scrolling or zooming moves the annotation on screen, so its rectangle is read
                // again for the flash.
                rect = _pdfViewCtrl.GetScreenRectForAnnot(annot, pageNumber);

                annotScreenRect = UtilityFunctions.ConvertFromScreenRectToAnnotationCanvasRect(_pdfViewCtrl, rect);
                annotScreenRect.Normalize();
            }
            catch (Exception)
            {
                // Consume
            }
            finally
            {
                _pdfViewCtrl.DocUnlockRead();
            }

            // Stays null when the lookup found nothing or an exception came before the first
            // conversion; in that case nothing flashes.
            if (annotScreenRect == null)
            {
                return;
            }

            if (this.FlashAnimation != null)
            {
                this.flashAnnotation(pageNumber, annotScreenRect);
            }
        }

        /// <summary>
        /// Builds a one-second storyboard on Opacity with key frames 0.7 at 250 ms, 0 at 500 ms,
        /// 0.7 at 750 ms and 0 at 1000 ms, which gives two fades in and out from the starting
        /// opacity of 0.
        /// </summary>
        private void initFlashingRectangleAnimation()
        {
            this._flashBrush = new SolidColorBrush(Colors.Red);

            _flashingRectangle = new Rectangle();
            _flashingRectangle.Opacity = 0;
            _flashingRectangle.Fill = FlashBrush;

            // Create animation.

            Storyboard storyboard = new Storyboard();

            var flashAnimation = new DoubleAnimationUsingKeyFrames();
            flashAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 1));

            var fadeIn1 = new LinearDoubleKeyFrame();
            fadeIn1.Value = 0.7;
            fadeIn1.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 250));
            flashAnimation.KeyFrames.Add(fadeIn1);

            var fadeOut1 = new LinearDoubleKeyFrame();
            fadeOut1.Value = 0;
            fadeOut1.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 500));
            flashAnimation.KeyFrames.Add(fadeOut1);

            var fadeIn2 = new LinearDoubleKeyFrame();
            fadeIn2.Value = 0.7;
            fadeIn2.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 750));
            flashAnimation.KeyFrames.Add(fadeIn2);

            var fadeOut2 = new LinearDoubleKeyFrame();
            fadeOut2.Value = 0;
            fadeOut2.KeyTime = KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 1000));
            flashAnimation.KeyFrames.Add(fadeOut2);

            storyboard.Children.Add(flashAnimation);

            Storyboard.SetTargetProperty(flashAnimation, "Opacity");

            // Assigning through the property rather than the field binds the storyboard to
            // _flashingRectangle and hooks Completed, so the rectangle is removed when the flash
            // ends.
            FlashAnimation = storyboard;
        }

        private void flashAnnotation(int pagenumber, Rect rect)
        {
            // Takes the rectangle off any canvas it was placed on before adding it again, because
            // a UI element can have only one parent.
            DetachFlashingRectangle();

            var canvas = _pdfViewCtrl.GetAnnotationCanvas();

            canvas.Children.Add(_flashingRectangle);

            // Tag remembers the canvas, so DetachFlashingRectangle can remove the rectangle
            // without searching for it.
            _flashingRectangle.Tag = canvas;
            _flashingRectangle.Opacity = 0;
            _flashingRectangle.Width = rect.Width();
            _flashingRectangle.Height = rect.Height();

            DoubleRef top = new DoubleRef(rect.x1);
            DoubleRef left = new DoubleRef(rect.y1);

            _pdfViewCtrl.GetPagePresentationMode();

            // The rect is already in annotation-canvas coordinates, so x1 becomes Canvas.Left and
            // y1 becomes Canvas.Top.
            _flashingRectangle.SetValue(Canvas.LeftProperty, top.Value);
            _flashingRectangle.SetValue(Canvas.TopProperty, left.Value);

            FlashAnimation.Begin();
        }

        /// <summary>
        /// The brush property.
        /// </summary>
        public Brush FlashBrush
        {
            get => _flashBrush;
            // Keeps an existing rectangle's fill in step with the new brush; before any rectangle
            // exists, only the field changes.
            set
            {
                _flashBrush = value;

                if (_flashingRectangle != null)
                {
                    _flashingRectangle.Fill = value;
                }
            }
        }

        /// <summary>
        /// The flash animation property.
        /// </summary>
        public Storyboard FlashAnimation
        {
            get => _FlashAnimation;
            // Reads _flashingRectangle.Name, so a rectangle must exist before assignment; each
            // assignment adds a Completed handler to the new storyboard.
            set
            {
                _FlashAnimation = value;
                Storyboard.SetTarget(FlashAnimation, _flashingRectangle);
                Storyboard.SetTargetName(FlashAnimation, _flashingRectangle.Name);
                _FlashAnimation.Completed += FlashAnimation_Completed;
            }
        }

        private void FlashAnimation_Completed(object sender, object e)
        {
            this.DetachFlashingRectangle();
        }

        /// <summary>
        /// Scroll rectangle into view.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="rect">The rectangle to scroll into view.</param>
        public void ScrollRectIntoView(int pageNumber, Rect rect)
        {
            DoubleRef x = new DoubleRef(0), y = new DoubleRef(0);
            _pdfViewCtrl.ConvScreenPtToAnnotationCanvasPt(x, y);
            Rect canvasRect = new Rect(x.Value, y.Value, x.Value + _pdfViewCtrl.ActualWidth, y.Value + _pdfViewCtrl.ActualHeight);

            // Returns when the control has less than one unit of width or height, for example
            // before layout.
            if (canvasRect.Width() < 1 || canvasRect.Height() < 1)
            {
                return;
            }

            Rect intersection = new Rect();
            if (!intersection.IntersectRect(canvasRect, rect) || intersection.Width() < rect.Width() - 1.0
                    || intersection.Height() < rect.Height() - 1.0)
            {

                double annot_w = rect.Width();
                double annot_h = rect.Height();
                double view_w = canvasRect.Width();
                double view_h = canvasRect.Height();

                // A value of -1 means no scroll on that axis; it stays that way when the
                // annotation already sits inside the view with its margin.
                double posx = -1;
                double posy = -1;
                double zoom_coeff = 1;
                // A margin of up to 10 units is kept around the annotation; it shrinks to half the
                // spare room when the view is only slightly larger.
                double buffer = 10;

                if (annot_w > 0 && annot_h > 0)
                {

                    // When the annotation is wider than the view, the view is centred on it and
                    // zoom shrinks. For example, view 400 and annotation 800 give zoom_coeff 0.5
                    // and posx = (x1 + x2 - 400) / 2.
                    if (view_w < annot_w)
                    {
                        zoom_coeff = view_w / annot_w;
                        posx = (rect.x1 + rect.x2 - view_w) / 2;
                    }
                    else
                    {
                        double buffer_w = Math.Min(buffer, ((view_w - annot_w) / 2.0));
                        // Scrolls so the annotation's edge sits buffer_w inside the view. For
                        // example, view_w 400, annot_w 100, rect.x1 300 and view x1 500 give
                        // buffer_w 10 and posx 290, clamped at 0.
                        if (canvasRect.x1 > rect.x1 - buffer_w)
                        {
                            posx = Math.Max(rect.x1 - buffer_w, 0);
                        }
                        else if (canvasRect.x2 < rect.x2 + buffer_w)
                        {
                            posx = Math.Max(rect.x2 + buffer_w - view_w, 0);
                        }
                    }

                    if (view_h < annot_h)
                    {
                        // Takes the smaller of the two ratios so the annotation fits on both axes.
                        zoom_coeff = Math.Min(view_h / annot_h, zoom_coeff);
                        posy = (rect.y1 + rect.y2 - view_h) / 2;
                    }
                    else
                    {
                        double buffer_h = Math.Min(buffer, ((view_h - annot_h) / 2.0));

                        if (canvasRect.y1 > rect.y1 - buffer_h)
                        {
                            posy = Math.Max(rect.y1 - buffer_h, 0);
                        }
                        else if (canvasRect.y2 < rect.y2 + buffer_h)
                        {
                            posy = Math.Max(rect.y2 + buffer_h - view_h, 0);
                        }
                    }
                }

                if (posx >= 0)
                {
                    _pdfViewCtrl.SetHScrollPos(posx);
                }

                if (posy >= 0)
                {
                    _pdfViewCtrl.SetVScrollPos(posy);
                }

                // Applied after scrolling, and only to zoom out, by multiplying the current zoom
                // by zoom_coeff.
                if (zoom_coeff < 1.0)
                {
                    _pdfViewCtrl.SetZoom(_pdfViewCtrl.GetZoom() * zoom_coeff);
                }
            }
        }

        /// <summary>
        /// Does nothing when the rectangle was never added to a canvas, since its Tag is then not a
        /// Canvas.
        /// </summary>
        private void DetachFlashingRectangle()
        {
            if (_flashingRectangle.Tag is Canvas canvas)
            {
                canvas.Children.Remove(_flashingRectangle);
            }
        }
    }
}
