/*
 * A segment defined by three points. The three-argument constructor stores the given references in
 * order as P1, P2 and P3.
 */
namespace MinoVan.Models.Shared.Annotation
{
    public class PdfSegment
    {
        public PdfSegment()
        {

        }
        public PdfSegment(PdfPoint p1, PdfPoint p2, PdfPoint p3)
        {
            P1 = p1;
            P2 = p2;
            P3 = p3;
        }
        public PdfPoint P1 { get; set; }
        public PdfPoint P2 { get; set; }
        public PdfPoint P3 { get; set; }

    }
}
