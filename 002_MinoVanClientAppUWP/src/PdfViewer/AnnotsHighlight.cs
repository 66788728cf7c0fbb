/*
 * Pairs a Highlight annotation with its page number.
 */
using pdftron.PDF.Annots;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed class AnnotsHighlight
    {
        public int PageNumber { get; set; }
        public Highlight Highlight { get; set; }
    }
}
