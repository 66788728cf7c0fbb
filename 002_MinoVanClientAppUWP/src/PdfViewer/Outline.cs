/*
 * Fills the view model's outline list from the document's bookmark tree, once per view model.
 * Setup clears OutlineItems and walks the bookmarks depth-first from the first one, adding an
 * OutlineItemViewModel with a title, depth and optional page number for each. OutlineLoaded is set
 * only after a walk, so a document without bookmarks leaves it false and is scanned again on the
 * next Setup.
 */
using MinoVan.Client.App.ViewModels;

using pdftron.PDF;

using System.Collections.Generic;
using System.Linq;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    /// <summary>
    /// A class that handles outlines.
    /// </summary>
    public sealed class Outline
    {
        private PdfViewerViewModel _viewModel;
        private PDFDoc _pdfDocument;

        /// <summary>
        /// Setup the outline.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <param name="pdfDocument">The PDF document.</param>
        public void Setup(PdfViewerViewModel viewModel, PDFDoc pdfDocument)
        {
            _viewModel = viewModel;
            _pdfDocument = pdfDocument;

            // An outline that is already loaded is kept as it is, without clearing.
            if (_viewModel.OutlineLoaded)
            {
                return;
            }

            _viewModel.OutlineItems.Clear();

            using (Bookmark first = _pdfDocument.GetFirstBookmark())
            {
                if (!first.IsValid())
                {
                    return;
                }

                this.iterateFromBookmark(first);
            }

            _viewModel.OutlineLoaded = true;
        }

        /// <summary>
        /// Walks one sibling chain. Each bookmark is added, then its children at depth + 1, then
        /// the next sibling, so a tree A(A1, A2), B yields A at 0, A1 at 1, A2 at 1 and B at 0.
        /// </summary>
        private void iterateFromBookmark(Bookmark first, int depth = 0)
        {
            var bookmarks = new List<Bookmark>();

            bookmarks.Add(first);
            this.addBookmarkContentToOutline(first, depth);

            if (first.HasChildren())
            {
                this.iterateFromBookmark(first.GetFirstChild(), depth + 1);
            }

            var j = true;
            while (j)
            {
                // Last() is the most recently added sibling, so GetNext steps along the chain
                // until it returns null or an invalid bookmark.
                Bookmark nextBm = bookmarks.Last().GetNext();
                if (nextBm != null && nextBm.IsValid())
                {
                    bookmarks.Add(nextBm);
                    this.addBookmarkContentToOutline(nextBm, depth);

                    if (nextBm.HasChildren())
                    {
                        this.iterateFromBookmark(nextBm.GetFirstChild(), depth + 1);
                    }
                }
                else
                {
                    j = false;
                }
            }

            // Disposes every sibling collected at this depth once the chain has been walked.
            foreach (var bm in bookmarks)
            {
                bm.Dispose();
            }
        }

        private void addBookmarkContentToOutline(Bookmark bookmark, int depth)
        {
            // Stays null unless the bookmark has a valid action whose destination and page are
            // both valid.
            int? pageNumber = null;
            string title = bookmark.GetTitle();
            Action action = bookmark.GetAction();

            if (action.IsValid())
            {
                Destination dest = action.GetDest();

                if (dest.IsValid())
                {
                    Page page = dest.GetPage();
                    if (page.IsValid())
                    {
                        pageNumber = page.GetIndex();
                    }
                }
            }

            _viewModel.OutlineItems.Add(new OutlineItemViewModel() {Title = title, Depth = depth, PageNumber = pageNumber});
        }
    }
}
