/*
 * Groups a run of three-point segments between a starting and an ending point.
 */
using System.Collections.Generic;

namespace MinoVan.Models.Shared.Annotation
{
    public class PdfCluster
    {
        public PdfCluster()
        {

        }
        public PdfPoint StartingPoint { get; set; }
        public PdfPoint EndingPoint { get; set; }
        public List<PdfSegment> Segments { get; set; }
    }
}
