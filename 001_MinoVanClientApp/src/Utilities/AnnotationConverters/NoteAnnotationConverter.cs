/*
 * Converts a point note between PdfAnnotation's StartingPoint and an XFDF note element whose rect
 * is a 20-unit square centred on that point. ToXFDF also sets the icon and a default color.
 * FromXFDF recovers the point from the rect's first corner.
 */
using MinoVan.Models.Shared.Annotation;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    public class NoteAnnotationConverter : BaseAnnotationConverter
    {
        #region Constructors

        /// <summary>
        /// Constructor for base converter.
        /// </summary>
        /// <param name="pageHeight"></param>
        /// <param name="currentAuthorEmail"></param>
        public NoteAnnotationConverter(double pageHeight, string currentAuthorEmail) : base(pageHeight, currentAuthorEmail)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Return an XFDF annotation as text.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            // Bounds are 10 either side of the flipped point. With PageHeight 800 and
            // GetCoordinate giving a Y of 100, the centre is 700, top is 690 and bottom is 710.
            var topBound = PageHeight - GetCoordinate(annotation.StartingPoint.Y) - 10;
            var bottomBound = PageHeight - GetCoordinate(annotation.StartingPoint.Y) + 10;
            var leftBound = GetCoordinate(annotation.StartingPoint.X) - 10;
            var rightBound = GetCoordinate(annotation.StartingPoint.X) + 10;
            // The icon comes from the first AdditionalProperties entry keyed "icon". It is
            // "Comment" when there is no such entry or no property list at all.
            var icon = annotation.AdditionalProperties != null && annotation.AdditionalProperties.Any(p => p.Key == "icon") ? annotation.AdditionalProperties.FirstOrDefault(p => p.Key == "icon").Value : "Comment";
            
            xdoc.Root.SetAttributeValue(XName.Get("rect"), $"{GetStringifiedFloat(leftBound)},{GetStringifiedFloat(topBound)},{GetStringifiedFloat(rightBound)},{GetStringifiedFloat(bottomBound)}");
            xdoc.Root.SetAttributeValue(XName.Get("icon"), icon);

            var colorAttrib = xdoc.Root.Attribute(XName.Get("color"))?.Value;
            // A color that is absent, empty or the literal "[COLOR]" is replaced with yellow,
            // #ffff00.
            bool hasValue = !string.IsNullOrEmpty(colorAttrib) && colorAttrib != "[COLOR]";
            
            if (!hasValue)
                xdoc.Root.SetAttributeValue(XName.Get("color"), "#ffff00");

            return BuildXfdfAnnotation(xdoc.ToString(), annotation);
        }

        /// <summary>
        /// Convert xfdf to annotation representation.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var result = BuildPdfAnnotation(xdoc, annotation);
            var rectValues = xdoc.Root.Attribute(XName.Get("rect")).Value.Split(',');
            // Adding 10 to rect's first x and y undoes the offset ToXFDF subtracted, so a top of
            // 690 gives a flipped y of 700 again. This holds only for a rect laid out with left
            // and top first, as ToXFDF writes it.
            var x1 = Convert.ToDouble(rectValues[0], CultureInfo.InvariantCulture) + 10;
            var y1 = Convert.ToDouble(rectValues[1], CultureInfo.InvariantCulture) + 10;

            result.StartingPoint = new PdfPoint(GetCoordinateReverse(x1), GetCoordinateReverse(PageHeight - y1));

            return result;
        }

        #endregion
    }
}
