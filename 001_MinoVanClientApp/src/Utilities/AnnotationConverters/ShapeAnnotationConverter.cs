/*
 * Converts a shape between two corner points on PdfAnnotation and an XFDF element described by its
 * rect and stroke width. ToXFDF orders the corners into min and max bounds, with Y flipped against
 * PageHeight. FromXFDF reads rect's two x,y pairs back as StartingPoint and EndingPoint.
 */
using MinoVan.Models.Shared.Annotation;
using System;
using System.Globalization;
using System.Xml.Linq;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    public class ShapeAnnotationConverter : BaseAnnotationConverter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeAnnotationConverter"/> class.
        /// </summary>
        /// <param name="pageHeight"></param>
        /// <param name="currentAuthorEmail"></param>
        public ShapeAnnotationConverter(double pageHeight, string currentAuthorEmail) : base(pageHeight, currentAuthorEmail)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// convert to Xfdf shape.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation)
        {
            // start with base do-doc
            var xdoc = GetXDocument(annotation);
            // The larger Y is flipped to give topBound, so after the flip topBound is the smaller
            // number. With PageHeight 800 and GetCoordinate giving 300 for the larger Y and 100
            // for the smaller, top is 500 and bottom is 700.
            var topBound = PageHeight - GetCoordinate(Math.Max(annotation.StartingPoint.Y, annotation.EndingPoint.Y));
            var bottomBound = PageHeight - GetCoordinate(Math.Min(annotation.StartingPoint.Y, annotation.EndingPoint.Y));
            var leftBound = GetCoordinate(Math.Min(annotation.StartingPoint.X, annotation.EndingPoint.X));
            var rightBound = GetCoordinate(Math.Max(annotation.StartingPoint.X, annotation.EndingPoint.X));

            // rect coords
            xdoc.Root.SetAttributeValue(XName.Get("rect"), $"{GetStringifiedFloat(leftBound)},{GetStringifiedFloat(topBound)},{GetStringifiedFloat(rightBound)},{GetStringifiedFloat(bottomBound)}");

            // make sure width is there
            EnsureAttributeValue(xdoc, "width", annotation.StrokeThickness.ToString(CultureInfo.InvariantCulture));

            return BuildXfdfAnnotation(xdoc.ToString(), annotation);
        }

        /// <summary>
        /// Convert an xfdf to a pdf annotion type.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var result = BuildPdfAnnotation(xdoc, annotation);
            // rect must hold four comma-separated numbers. Fewer throws IndexOutOfRangeException,
            // and a missing rect attribute throws on Value.
            var rectValues = xdoc.Root.Attribute(XName.Get("rect")).Value.Split(',');
            var x1 = Convert.ToDouble(rectValues[0], CultureInfo.InvariantCulture);
            var y1 = Convert.ToDouble(rectValues[1], CultureInfo.InvariantCulture);
            var x2 = Convert.ToDouble(rectValues[2], CultureInfo.InvariantCulture);
            var y2 = Convert.ToDouble(rectValues[3], CultureInfo.InvariantCulture);

            // rect stores only bounds, so StartingPoint is rebuilt from the left/top pair and
            // EndingPoint from the right/bottom pair, whichever corner the shape was first drawn
            // from.
            result.StartingPoint = new PdfPoint(GetCoordinateReverse(x1), GetCoordinateReverse(PageHeight - y1));
            result.EndingPoint = new PdfPoint(GetCoordinateReverse(x2), GetCoordinateReverse(PageHeight - y2));
            // Width defaults to 1 when the attribute is missing.
            result.StrokeThickness = (System.Convert.ToDouble(xdoc.Root.Attribute(XName.Get("width"))?.Value ?? "1", CultureInfo.InvariantCulture));

            return result;
        }

        #endregion
    }
}
