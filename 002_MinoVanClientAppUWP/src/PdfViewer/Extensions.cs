/*
 * Converts a PDFTron annotation to the app's AnnotationType by passing its type code and
 * line-ending styles to SharedUtilityFunctions.ConvertAnnotationType. Only line annotations supply
 * their real start and end styles; every other type passes e_None for both.
 */
using MinoVan.Client.App.Utilities;
using MinoVan.Models.Shared.Enums;

using pdftron.PDF;
using pdftron.PDF.Annots;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public static class Extensions
    {
        public static AnnotationType ConvertToAnnotationType(this IAnnot annotation)
        {
            var startStyle = LineEndingStyle.e_None;
            var endStyle = LineEndingStyle.e_None;

            if (annotation.GetAnnotType() == AnnotType.e_Line)
            {
                var line = annotation as Line;
                startStyle = line.GetStartStyle();
                endStyle = line.GetEndStyle();
            }

            return SharedUtilityFunctions.ConvertAnnotationType((int)annotation.GetAnnotType(), (int)startStyle, (int)endStyle);
        }
    }
}
