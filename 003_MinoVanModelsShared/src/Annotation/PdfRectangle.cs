/*
 * Box given by its top-left and bottom-right corner points.
 */
namespace MinoVan.Models.Shared.Annotation
{
    public class PdfRectangle
    {
        public PdfRectangle()
        {
            
        }
        public PdfPoint TopLeft { get; set; }
        public PdfPoint BottomRight { get; set; }
    }

}
