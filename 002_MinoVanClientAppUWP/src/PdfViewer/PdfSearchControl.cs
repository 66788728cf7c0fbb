/*
 * Runs text searches over a PDF, marks every hit with a highlight annotation and steps between
 * hits. Setup stores the viewer, the view element and the document, then hands two callbacks to
 * the view element: one runs a search, the other moves to the previous or next hit. A search
 * removes the old annotations, adds one highlight per hit rectangle to its page and records each
 * in _annotsHighlightList in the order found. The hit at _currenAnnotsHighlightNumber is
 * recoloured and scrolled into view. Dispose detaches the callbacks and disposes the document and
 * viewer.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Views;
using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.Annots;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed class PdfSearchControl : IDisposable
    {
        ILoggerService _loggerService;

        private PdfViewerUI _pdfViewerUI;
        private Highlights _highlightsSearch;
        private int _pageNumber;
        /// <summary>
        /// Index into _annotsHighlightList of the hit shown as current.
        /// </summary>
        private int _currenAnnotsHighlightNumber;
        /// <summary>
        /// The hit currently drawn in the selection colour; the next jump sets it back to yellow.
        /// </summary>
        private AnnotsHighlight _currentAnnotsHighlight;
        private TextSearch _txtSearch;
        private PDFDoc _pdfDocument;
        private MinoVan.Client.App.Views.PdfViewer _pdfViewerElement;
        /// <summary>
        /// Every highlight added by the last search, paired with its page number, so that each can
        /// be removed from the right page later.
        /// </summary>
        private ObservableCollection<AnnotsHighlight> _annotsHighlightList = new ObservableCollection<AnnotsHighlight>();

        public PdfSearchControl(ILoggerService loggerService)
        {
            _loggerService = loggerService;
            // One collector is kept for the object's lifetime and is emptied by clearHighlights.
            this._highlightsSearch = new Highlights();
        }

        /// <summary>
        /// Must run before the view element invokes its callbacks, because they use the fields set
        /// here.
        /// </summary>
        public void Setup(PdfViewerUI pdfViewerUI, MinoVan.Client.App.Views.PdfViewer pdfViewerElement, PDFDoc PdfDocument)
        {
            this._pdfViewerUI = pdfViewerUI;
            this._pdfViewerElement = pdfViewerElement;
            this._pdfDocument = PdfDocument;
            registerDelegates();
        }

        private void registerDelegates()
        {
            _pdfViewerElement.SearchPdfText = new Action<string>(this.searchPdfText);
            _pdfViewerElement.MoveSearchUpDown = new Action<bool>(this.moveSearchUpDown);
        }

        private void disposeDelegates()
        {
            if (_pdfViewerElement != null)
            {
                _pdfViewerElement.SearchPdfText = null;
                _pdfViewerElement.MoveSearchUpDown = null;
            }
        }

        private void searchPdfText(string searchText)
        {
            // An empty string removes all highlights. A single character returns early, leaving
            // the previous results on screen.
            if (searchText == "")
            {
                clearHighlights();
                return;
            }

            if (searchText.Length == 1)
            {
                return;
            }

            var pdfViewerUI = this._pdfViewerUI;
            this._currenAnnotsHighlightNumber = 0;
            // These references are filled in by Run as it advances through the document.
            var startPage = new Int32Ref(0);
            var startPosition = new StringRef();
            var endPosition = new StringRef();
            clearHighlights();

            var searchMode = (int)TextSearchMode.e_highlight;
            var searchPattern = searchText;
            var pageCount = _pdfDocument.GetPageCount();
            _txtSearch = new TextSearch();
            // Searches pages 1 through the last page in highlight mode, so each found match fills
            // _highlightsSearch with its quads.
            _txtSearch.Begin(_pdfDocument, searchPattern, searchMode, 1, pageCount);

            // e_found means a match was found, and its highlights are processed. e_page means a
            // page ended without a match, so the search goes on. Any other code ends the loop.
            while (true)
            {
                var result = _txtSearch.Run(startPage, startPosition, endPosition, _highlightsSearch);

                if (result == TextSearchResultCode.e_found)
                {
                    this._highlightsSearch.Begin(_pdfDocument);

                    while (_highlightsSearch.HasNext())
                    {
                        var page = _pdfDocument.GetPage(_highlightsSearch.GetCurrentPageNumber());
                        var pageNumber = this._highlightsSearch.GetCurrentPageNumber();
                        var quads = this._highlightsSearch.GetCurrentQuads();

                        // Each quad is 8 numbers, four x,y corner pairs, so 16 values give 2
                        // quads, as when a match wraps onto a second line.
                        var quadCount = quads.Length / 8;

                        for (int i = 0; i < quadCount; i++)
                        {
                            int xStart = 8 * i;

                            // The bounding box takes x from the even positions and y from the odd
                            // ones. Corners (10,700), (50,700), (50,712) and (10,712) give the
                            // rectangle 10,700 to 50,712.
                            var x1 = Math.Min(Math.Min(Math.Min(quads[xStart], quads[xStart + 2]), quads[xStart + 4]), quads[xStart + 6]);
                            var x2 = Math.Max(Math.Max(Math.Max(quads[xStart], quads[xStart + 2]), quads[xStart + 4]), quads[xStart + 6]);
                            var y1 = Math.Min(Math.Min(Math.Min(quads[xStart + 1], quads[xStart + 3]), quads[xStart + 5]), quads[xStart + 7]);
                            var y2 = Math.Max(Math.Max(Math.Max(quads[xStart + 1], quads[xStart + 3]), quads[xStart + 5]), quads[xStart + 7]);

                            Highlight highlight = pdftron.PDF.Annots.Highlight.Create(_pdfDocument.GetSDFDoc(), new pdftron.PDF.Rect(x1, y1, x2, y2));
                            highlight.RefreshAppearance();
                            // The annotation is added to the page in the document itself, not just
                            // drawn on screen.
                            page.AnnotPushBack(highlight);

                            pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(highlight, pageNumber);
                            // Records the annotation and its page so clearHighlights can remove it
                            // and the navigation can reach it.
                            this.addAnnotsHighlight(highlight, pageNumber);
                        }

                        this._highlightsSearch.Next();
                    }
                }
                else if (result != TextSearchResultCode.e_page)
                {
                    break;
                }
            }

            // Selects the first hit. With no hits, the jump below does nothing.
            this._currenAnnotsHighlightNumber = 0;
            jumpToAnnotsHightlight();
        }

        private void clearHighlights()
        {
            _highlightsSearch.Clear();

            if (_annotsHighlightList.Count != 0)
            {
                foreach (AnnotsHighlight annots in this._annotsHighlightList)
                {
                    // Each annotation is removed from its page and that page region is redrawn
                    // before the list is emptied.
                    this._pdfDocument.GetPage(annots.PageNumber).AnnotRemove(annots.Highlight);
                    this._pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(annots.Highlight, annots.PageNumber);
                }
            }

            this._annotsHighlightList.Clear();
        }

        private void addAnnotsHighlight(Highlight annots_Highlight, int current_PageNumber)
        {
            AnnotsHighlight annots = new AnnotsHighlight()
            {
                Highlight = annots_Highlight,
                PageNumber = current_PageNumber
            };
            this._annotsHighlightList.Add(annots);
        }

        private void moveSearchUpDown(bool moveStatus)
        {
            var pdfViewCtrl = this._pdfViewerUI.PdfViewCtrl;
            int currentPageNumber = pdfViewCtrl.GetCurrentPage();
            // The list is in page order, so this is the first hit on or after the viewer's page.
            // When one exists, the stored index is kept as it is.
            AnnotsHighlight annots = _annotsHighlightList.Where(highlight => highlight.PageNumber >= currentPageNumber).FirstOrDefault();

            if (annots == null)
            {
                // No hit lies at or after the current page, so the index moves to the first hit in
                // the list. With an empty list this is null and IndexOf gives -1, which the jump
                // below ignores because the list is empty.
                annots = _annotsHighlightList.Where(highlight => highlight.PageNumber <= currentPageNumber).FirstOrDefault();
                this._currenAnnotsHighlightNumber = this._annotsHighlightList.IndexOf(annots);
            }

            // True steps back and false steps forward, both wrapping around. With 5 hits, going
            // back from index 0 gives 4, and going forward from 4 gives 0.
            if (moveStatus)
            {
                _currenAnnotsHighlightNumber -= 1;
                if (_currenAnnotsHighlightNumber < 0)
                    _currenAnnotsHighlightNumber = _annotsHighlightList.Count() - 1;
            }
            else
            {
                _currenAnnotsHighlightNumber += 1;
                if (_currenAnnotsHighlightNumber == _annotsHighlightList.Count())
                    _currenAnnotsHighlightNumber = 0;
            }

            jumpToAnnotsHightlight();
        }

        private void jumpToAnnotsHightlight()
        {
            var pdfViewerUI = this._pdfViewerUI;
            if(_annotsHighlightList != null && _annotsHighlightList.Count != 0)
            {
                // Yellow, as RGB components from 0 to 1, restores the previous current hit before
                // the new one is coloured.
                var default_color = new ColorPt(1.0, 1.0, 0);
                resetAnnotsHighlightColor(_currentAnnotsHighlight, default_color);
                _currentAnnotsHighlight = _annotsHighlightList[_currenAnnotsHighlightNumber];

                if (_currentAnnotsHighlight != null)
                {
                    _pageNumber = _currentAnnotsHighlight.PageNumber;
                    // The appearance is removed, recoloured with 3 RGB components and then
                    // rebuilt, so the viewer draws the new colour.
                    _currentAnnotsHighlight.Highlight.RemoveAppearance();
                    _currentAnnotsHighlight.Highlight.SetColor(new ColorPt(0.49, 0.698, 0.219), 3);
                    _currentAnnotsHighlight.Highlight.RefreshAppearance();
                    pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(_currentAnnotsHighlight.Highlight, _currentAnnotsHighlight.PageNumber);
                    // Moves to the page first, then takes the hit's screen rectangle in annotation
                    // canvas coordinates. Normalizing makes x1 ≤ x2 and y1 ≤ y2, which the
                    // comparisons in ScrollRectIntoView rely on.
                    pdfViewerUI.PdfViewCtrl.SetCurrentPage(_pageNumber);
                    pdftron.PDF.Rect canvasRect;
                    pdftron.PDF.Rect screenRect = (pdfViewerUI.PdfViewCtrl.GetScreenRectForAnnot(_currentAnnotsHighlight.Highlight, _currentAnnotsHighlight.PageNumber));
                    canvasRect = UtilityFunctions.ConvertFromScreenRectToAnnotationCanvasRect(_pdfViewerUI.PdfViewCtrl, screenRect);
                    canvasRect.Normalize();
                    ScrollRectIntoView(_currentAnnotsHighlight.PageNumber, canvasRect);
                }
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name. The method also overwrites _pageNumber
        /// with the page of the hit it resets.
        /// </summary>
        private void resetAnnotsHighlightColor(AnnotsHighlight _currentAnnotsHighlight, ColorPt defaultColor)
        {
            var pdfViewerUI = this._pdfViewerUI;
            if (_currentAnnotsHighlight != null)
            {
                _pageNumber = _currentAnnotsHighlight.PageNumber;
                _currentAnnotsHighlight.Highlight.RemoveAppearance();
                _currentAnnotsHighlight.Highlight.SetColor(defaultColor, 3);
                _currentAnnotsHighlight.Highlight.RefreshAppearance();
                pdfViewerUI.PdfViewCtrl.UpdateWithAnnot(_currentAnnotsHighlight.Highlight, _currentAnnotsHighlight.PageNumber);
            }
        }

        public void ScrollRectIntoView(int pageNumber, pdftron.PDF.Rect rect)
        {
            var pdfViewerUI = this._pdfViewerUI;
            // Converting screen point (0,0) gives the canvas position of the viewport's top-left
            // corner. Adding the control's size gives the visible rectangle.
            DoubleRef x = new DoubleRef(0), y = new DoubleRef(0);
            pdfViewerUI.PdfViewCtrl.ConvScreenPtToAnnotationCanvasPt(x, y);
            // view port rect in annotation coordinates
            pdftron.PDF.Rect view_port = new pdftron.PDF.Rect(x.Value, y.Value, x.Value + pdfViewerUI.PdfViewCtrl.ActualWidth, y.Value + pdfViewerUI.PdfViewCtrl.ActualHeight);
            if (view_port.Width() < 1 || view_port.Height() < 1)
            {
                // PdfViewCtrl has not been set up yet
                return;
            }

            pdftron.PDF.Rect visible_rect_of_annot = new pdftron.PDF.Rect();
            // Scrolls only when the rectangle is off screen or clipped by more than one unit in
            // either direction.
            if (!visible_rect_of_annot.IntersectRect(view_port, rect) || visible_rect_of_annot.Width() < rect.Width() - 1 || visible_rect_of_annot.Height() < rect.Height() - 1)
            {
                double annot_width = rect.Width();
                double annot_height = rect.Height();
                double view_port_width = view_port.Width();
                double view_port_height = view_port.Height();
                double target_h_scroll_pos = -1;
                double target_v_scroll_pos = -1;
                double target_zoom_factor = 1;
                // Margins of 10 units are kept between the hit and the viewport edges when room
                // allows.
                double initial_w_gap = 10;
                double initial_h_gap = 10;

                if (annot_width > 0 && annot_height > 0)
                {

                    //
                    // determine horizontal scroll position
                    //
                    if (view_port_width < annot_width)
                    {
                        //annot too large to fit into the display. Scroll to the middle of the annot.
                        target_zoom_factor = view_port_width / annot_width;
                        // Centres the hit and shrinks the zoom to fit it. A viewport 200 wide and
                        // a hit from x 100 to 500 give a zoom factor of 0.5 and a scroll position
                        // of (600 − 200) / 2 = 200, so the view shows 200 to 400 around the centre
                        // at 300.
                        target_h_scroll_pos = (rect.x1 + rect.x2 - view_port_width) / 2;
                    }
                    else
                    {
                        //align the left edge first, if not enough room, try aligning the right edge.
                        double gap = Math.Min(initial_w_gap, (view_port_width - annot_width) / 2);

                        if (view_port.x1 > rect.x1 - gap)//annot is more to the left, need to scroll to the left
                        {
                            // Scroll positions are clamped at 0, the start of the canvas.
                            target_h_scroll_pos = Math.Max(rect.x1 - gap, 0.0);
                        }
                        else if (view_port.x2 < rect.x2 + gap)//annot is more to right, need to scroll right
                        {
                            // With the viewport at 0 to 200 and a hit ending at x 300, the
                            // position is 300 + 10 − 200 = 110, so the view shows 110 to 310.
                            target_h_scroll_pos = Math.Max(rect.x2 + gap - view_port_width, 0.0);
                        }
                    }


                    //
                    // determine vertical scroll position
                    //
                    if (view_port_height < annot_height)
                    {
                        //annot too large to fit into the display. Scroll to the middle of the annot.					
                        target_zoom_factor = Math.Min(view_port_height / (annot_height), target_zoom_factor);
                        target_v_scroll_pos = (rect.y1 + rect.y2 - view_port_height) / 2;

                    }
                    else
                    {
                        //align the top edge first, if not enough room, try aligning the bottom edge.
                        double gap = Math.Min(initial_h_gap, (view_port_height - annot_height) / 2);

                        if (view_port.y1 > rect.y1 - gap)//annot is higher, need to scroll up
                        {
                            target_v_scroll_pos = Math.Max((rect.y1 - gap), 0.0);
                        }
                        else if (view_port.y2 < rect.y2 + gap)//annot is lower, need to scroll down
                        {
                            target_v_scroll_pos = Math.Max((rect.y2 + gap - view_port_height), 0.0);
                        }
                    }

                    // Next scroll the annot into the view, if necessary
                    if (target_h_scroll_pos >= 0.0)
                    {
                        pdfViewerUI.PdfViewCtrl.SetHScrollPos(target_h_scroll_pos);
                    }

                    if (target_v_scroll_pos >= 0.0)
                    {
                        pdfViewerUI.PdfViewCtrl.SetVScrollPos(target_v_scroll_pos);
                    }

                    // The zoom is only ever reduced, and only after both scroll positions are
                    // applied.
                    if (target_zoom_factor < 1.0)
                    {
                        pdfViewerUI.PdfViewCtrl.SetZoom(pdfViewerUI.PdfViewCtrl.GetZoom() * target_zoom_factor);
                    }
                }
            }
        }
        /// <summary>
        /// Detaches the callbacks first so the view element stops calling into this object. It also
        /// disposes the document and viewer given to Setup, so they must not be used afterwards.
        /// The null checks cover Dispose being called before Setup.
        /// </summary>
        public void Dispose()
        {
            this._loggerService.Log("Closing PdfSearchControl");
            disposeDelegates();
            this._pdfDocument?.Dispose();
            this._pdfViewerUI?.Dispose();
            this._pdfDocument = null;
            _pdfViewerUI = null;
        }
    }
}
