/*
 * Converts a straight line between the app's PdfAnnotation, which holds a start and end point, and
 * an XFDF line element. It uses the base converter for the shared XDocument, the coordinate
 * mapping and building the result. ToXFDF flips each Y against PageHeight after GetCoordinate,
 * writes start, end and a bounding rect, then passes fixed line defaults to EnsureAttributeValue.
 * FromXFDF reads start and end back, undoes the flip before GetCoordinateReverse, and restores the
 * stroke width.
 */
using MinoVan.Models.Shared.Annotation;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    public class LineAnnotationConverter : BaseAnnotationConverter
    {
        #region Constructors

        /// <summary>
        /// Constructor for base converter.
        /// </summary>
        /// <param name="pageHeight"></param>
        /// <param name="currentAuthorEmail"></param>
        public LineAnnotationConverter(double pageHeight, string currentAuthorEmail) : base(pageHeight, currentAuthorEmail)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an XFDF line annotation object.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var x1 = GetCoordinate(annotation.StartingPoint.X);
            var y1 = PageHeight - GetCoordinate(annotation.StartingPoint.Y); // reverse because (0,0) at bottom left
            var x2 = GetCoordinate(annotation.EndingPoint.X);
            var y2 = PageHeight - GetCoordinate(annotation.EndingPoint.Y);
            // The rect attribute is written as smallest x, largest flipped y, largest x, smallest
            // flipped y. For example, with PageHeight 800 and GetCoordinate giving Y values 100
            // and 300, y1 is 700 and y2 is 500, so 700 goes second and 500 fourth.
            var leftBound = Math.Max(y1, y2);
            var topBound = Math.Min(y1, y2);
            var bottomBound = Math.Min(x1, x2);
            var rightBound = Math.Max(x1, x2);

            xdoc.Root.SetAttributeValue(XName.Get("rect"), $"{GetStringifiedFloat(bottomBound)},{GetStringifiedFloat(leftBound)},{GetStringifiedFloat(rightBound)},{GetStringifiedFloat(topBound)}");
            // Unlike rect, start and end keep the drawn order of the two points, so FromXFDF can
            // restore which end the line began at.
            xdoc.Root.SetAttributeValue(XName.Get("start"), $"{GetStringifiedFloat(x1)},{GetStringifiedFloat(y1)}");
            xdoc.Root.SetAttributeValue(XName.Get("end"), $"{GetStringifiedFloat(x2)},{GetStringifiedFloat(y2)}");

            // make sure these the rest were there
            EnsureAttributeValue(xdoc, "style", "solid");
            EnsureAttributeValue(xdoc, "width", GetStringifiedFloat(annotation.StrokeThickness));
            EnsureAttributeValue(xdoc, "head", "None");
            EnsureAttributeValue(xdoc, "tail", "None");
            EnsureAttributeValue(xdoc, "leaderLength", "0");
            EnsureAttributeValue(xdoc, "leaderExtend", "0");
            EnsureAttributeValue(xdoc, "IT", "LineDimension");
            // The root must already carry a color attribute: Attribute returns null when it is
            // absent, and reading Value then throws.
            EnsureAttributeValue(xdoc, "interior-color", xdoc.Root.Attribute(XName.Get("color")).Value);
            EnsureAttributeValue(xdoc, "caption-style", "Inline");
            EnsureAttributeValue(xdoc, "caption", "no");

            return BuildXfdfAnnotation(xdoc.ToString(), annotation);
        }

        /// <summary>
        /// Converts an XFDF line annotation and returns the generic PDF line annotation.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var result = BuildPdfAnnotation(xdoc, annotation);
            // start and end must both be present as "x,y"; a missing attribute or a value without
            // a comma throws rather than giving a default.
            var startValues = xdoc.Root.Attribute(XName.Get("start")).Value.Split(',');
            var endValues = xdoc.Root.Attribute(XName.Get("end")).Value.Split(',');
            var x1 = Convert.ToDouble(startValues[0], CultureInfo.InvariantCulture);
            var y1 = Convert.ToDouble(startValues[1], CultureInfo.InvariantCulture);
            var x2 = Convert.ToDouble(endValues[0], CultureInfo.InvariantCulture);
            var y2 = Convert.ToDouble(endValues[1], CultureInfo.InvariantCulture);

            // all values are reversed because (0,0) is bottom left
            result.StartingPoint = new PdfPoint(GetCoordinateReverse(x1), GetCoordinateReverse(PageHeight - y1));
            result.EndingPoint = new PdfPoint(GetCoordinateReverse(x2), GetCoordinateReverse(PageHeight - y2));

            // width
            result.StrokeThickness = (System.Convert.ToDouble(xdoc.Root.Attribute(XName.Get("width"))?.Value ?? "1", CultureInfo.InvariantCulture));

            return result;
        }

        #endregion
    }
}
