/*
 * Converts a text selection, held as a list of PdfRectangle objects, to and from an XFDF element
 * whose coords attribute lists four corners per rectangle. ToXFDF writes the corners and a padded
 * bounding rect through addCoords. FromXFDF parses coords back into rectangles through
 * addRectangles, then sets StartingPoint and EndingPoint from them. Both directions flip Y against
 * PageHeight and pass an extra 10, with the rectangle height, to the base coordinate methods.
 */
using MinoVan.Models.Shared.Annotation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    public class TextSelectAnnotationConverter : BaseAnnotationConverter
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TextSelectAnnotationConverter"/> class.
        /// </summary>
        /// <param name="pageHeight"></param>
        /// <param name="currentAuthorEmail"></param>
        public TextSelectAnnotationConverter(double pageHeight, string currentAuthorEmail) : base(pageHeight, currentAuthorEmail)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// convert to Xfdf text selection annotation.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation)
        {
            // start with base do-doc
            var xdoc = GetXDocument(annotation);
            addCoords(xdoc, annotation);

            return BuildXfdfAnnotation(xdoc.ToString(), annotation);
        }

        public override PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var result = BuildPdfAnnotation(xdoc, annotation);
            // Stroke thickness is fixed at 1; any width attribute is not read.
            result.StrokeThickness = 1;
            addRectangles(xdoc, result);

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adds Rectangler paths to our PdfAnnotation object.
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="pdfAnnotation"></param>
        private void addRectangles(XDocument xdoc, PdfAnnotation pdfAnnotation)
        {
            // coords is read eight numbers at a time, so its count must be a multiple of eight. A
            // shorter tail or an empty attribute throws from Dequeue or from parsing.
            var coordsValues = xdoc.Root.Attribute(XName.Get("coords")).Value.Split(',');
            var coordQueue = new Queue<string>(coordsValues);

            pdfAnnotation.Rectangles = new List<PdfRectangle>();

            PdfPoint start = null, end = null;

            while (coordQueue.Count > 0)
            {
                // Each group holds the corners top-left, top-right, bottom-left and bottom-right,
                // as addCoords writes them. Every Y is flipped against PageHeight on the way in.
                var x1 = Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var y1 = PageHeight - Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var x2 = Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var y2 = PageHeight - Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);

                var x3 = Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var y3 = PageHeight - Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var x4 = Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);
                var y4 = PageHeight - Convert.ToDouble(coordQueue.Dequeue(), CultureInfo.InvariantCulture);

                // height is the flipped bottom-left Y minus the flipped top-left Y. It is passed,
                // together with 10, to GetCoordinateReverse for both edges.
                var height = y3 - y1;

                // TopLeft takes x1 and y1; BottomRight takes the right edge x2 with the bottom
                // edge y4.
                var rect = new PdfRectangle()
                {
                    TopLeft = new PdfPoint(GetCoordinateReverse(x1), GetCoordinateReverse(y1, 10, height)),
                    // NOTE: for some reason we have to add 10 to the height
                    BottomRight = new PdfPoint(GetCoordinateReverse(x2), GetCoordinateReverse(y4, 10, height))
                };

                // start moves whenever a rectangle's top-left is smaller in X or in Y than the
                // current start, so it is not a per-axis minimum. end is simply the last
                // rectangle's bottom-right.
                if (start == null || rect.TopLeft.X < start.X || rect.TopLeft.Y < start.Y)
                    start = new PdfPoint(rect.TopLeft.X, rect.TopLeft.Y);

                end = new PdfPoint(rect.BottomRight.X, rect.BottomRight.Y);

                pdfAnnotation.Rectangles.Add(rect);
            }

            pdfAnnotation.StartingPoint = start;
            pdfAnnotation.EndingPoint = end;
        }

        /// <summary>
        /// Add coords from PdfRectangle objects to the xml doc.
        /// </summary>
        /// <param name="xdoc"></param>
        /// <param name="annotation"></param>
        private void addCoords(XDocument xdoc, PdfAnnotation annotation)
        {
            // Rectangles must not be null. The -1 values mark bounds not yet set.
            var coords = "";
            double minTopY = -1, maxBottomY = -1, minLeftX = -1, maxRightX = -1;

            // start and end coords
            foreach (PdfRectangle rect in annotation.Rectangles)
            {
                if (coords != "")
                    coords += ",";

                var leftX = GetCoordinate(rect.TopLeft.X);
                var rightX = GetCoordinate(rect.BottomRight.X);
                var topY = PageHeight - GetCoordinate(rect.TopLeft.Y, 10, rect);
                var bottomY = PageHeight - GetCoordinate(rect.BottomRight.Y, 10, rect);
                
                // Each rectangle adds eight numbers in the order addRectangles reads them:
                // left-top, right-top, left-bottom, right-bottom.
                coords += $"{GetStringifiedFloat(leftX)},{GetStringifiedFloat(topY)},{GetStringifiedFloat(rightX)},{GetStringifiedFloat(topY)}";
                coords += $",{GetStringifiedFloat(leftX)},{GetStringifiedFloat(bottomY)},{GetStringifiedFloat(rightX)},{GetStringifiedFloat(bottomY)}";

                // update basic max height and width so far
                if (topY > minTopY || minTopY == -1)
                    minTopY = topY;

                if (bottomY < maxBottomY || maxBottomY == -1)
                    maxBottomY = bottomY;

                if (leftX < minLeftX || minLeftX == -1)
                    minLeftX = leftX;

                if (rightX > maxRightX || maxRightX == -1)
                    maxRightX = rightX;
            }

            xdoc.Root.SetAttributeValue(XName.Get("coords"), coords);
            // rect is padded by 5 on each side. With no rectangles, coords stays empty and rect
            // comes from the -1 starting values, giving -6,4,4,-6.
            xdoc.Root.SetAttributeValue(XName.Get("rect"), $"{GetStringifiedFloat(minLeftX - 5)},{GetStringifiedFloat(minTopY + 5)},{GetStringifiedFloat(maxRightX + 5)},{GetStringifiedFloat(maxBottomY - 5)}");
        }

        #endregion
    }
}
