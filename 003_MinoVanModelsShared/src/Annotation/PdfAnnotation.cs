/*
 * Adds text, stroke styling, geometry (points, three-point segments, clusters, rectangles) and
 * free-form string properties to the base annotation. GetStringId derives the text key that
 * XfdfPdfAnnotation stores as StringId.
 */
using System.Collections.Generic;
using System.Linq;

namespace MinoVan.Models.Shared.Annotation
{
    public class PdfAnnotation : BasePdfAnnotation
    {
        public PdfAnnotation()
        {
        }
        public string Text { get; set; }
        public double StrokeThickness { get; set; }
        public string Stroke { get; set; }
        public PdfPoint StartingPoint { get; set; }
        public PdfPoint EndingPoint { get; set; }
        public List<PdfSegment> Segments { get; set; }
        public List<PdfCluster> Clusters { get; set; }
        public List<PdfRectangle> Rectangles { get; set; }
        public Dictionary<string, string> AdditionalProperties { get; set; }


        /// <summary>
        /// Returns the "name" entry of AdditionalProperties if it exists and is non-null. Otherwise
        /// it returns UniqueIdentifier and AuthorEmail joined by an underscore, so Guid g and email
        /// e give "g_e". A null dictionary also gives the second form.
        /// </summary>
        public string GetStringId()
        {
            var stringName = AdditionalProperties?.Any(p => p.Key == "name") == true
                    ? AdditionalProperties?.FirstOrDefault(p => p.Key == "name").Value
                    : null;

            var identifier = stringName ?? $"{UniqueIdentifier}_{AuthorEmail}";

            return identifier;
        }
    }
}
