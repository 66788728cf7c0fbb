using MinoVan.Models.Shared.Annotation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    /// <summary>
    /// Converts freehand ink between the app's segment model and an XFDF ink element. The bounds
    /// fields below are reset at the start of each conversion to XFDF, so the rect only covers
    /// the annotation being converted.
    /// </summary>
    public class InkAnnotationConverter : BaseAnnotationConverter
    {
        #region Fields

        /// <summary>
        /// A value of -1 means no point has been seen yet. A real coordinate of exactly -1 is
        /// treated as unset as well.
        /// </summary>
        private double _maxTopY = -1;
        private double _maxBottomY = -1;
        private double _maxLeftX = -1;
        private double _maxRightX = -1;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for base converter
        /// </summary>
        /// <param name="pageHeight"></param>
        /// <param name="currentAuthorEmail"></param>
        public InkAnnotationConverter(double pageHeight, string currentAuthorEmail) : base(pageHeight, currentAuthorEmail)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Converts a PDF annotation to an XFDF Widget Ink Annotation.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation)
        {
            // start with base do-doc
            var xdoc = GetXDocument(annotation);
            _maxTopY = _maxBottomY = _maxLeftX = _maxRightX = -1;
            // Style and width are always overwritten here, unlike the other converters, which only
            // fill in missing attributes.
            xdoc.Root.SetAttributeValue(XName.Get("style"), "solid");
            xdoc.Root.SetAttributeValue(XName.Get("width"), annotation.StrokeThickness);
            var inkList = new XElement(XName.Get("inklist"));

            // Each cluster becomes its own gesture. Loose top-level segments become one further
            // gesture, added after them.
            if (annotation.Clusters != null)
            {
                foreach (PdfCluster c in annotation.Clusters)
                    addSegmentsAsGesture(inkList, c.Segments, c.StartingPoint);
            }

            if (annotation.Segments != null)
                addSegmentsAsGesture(inkList, annotation.Segments);

            xdoc.Root.Add(inkList);
            // The rect is written as left, top, right, bottom. With no points at all, every value
            // stays -1.
            xdoc.Root.SetAttributeValue(XName.Get("rect"), $"{GetStringifiedFloat(_maxLeftX)},{GetStringifiedFloat(_maxTopY)},{GetStringifiedFloat(_maxRightX)},{GetStringifiedFloat(_maxBottomY)}");

            return BuildXfdfAnnotation(xdoc.ToString(), annotation);
        }

        /// <summary>
        /// Converts an XFDF annotation to a PDF ink annotation.
        /// </summary>
        /// <param name="annotation"></param>
        /// <returns></returns>
        public override PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation)
        {
            var xdoc = GetXDocument(annotation);
            var result = BuildPdfAnnotation(xdoc, annotation);
            // A missing width defaults to 1. It is parsed with the invariant culture, so "1.5"
            // reads the same on any device locale.
            result.StrokeThickness = System.Convert.ToDouble(xdoc.Root.Attribute(XName.Get("width"))?.Value ?? "1", CultureInfo.InvariantCulture);
            var inkList
                = xdoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "inklist");
            // This throws if the root has no inklist element, because FirstOrDefault then returns
            // null.
            var gesturesElements = inkList.Elements().Where(e => e.Name.LocalName == "gesture");

            foreach (var gestureElement in gesturesElements)
            {
                // Each gesture becomes a separate cluster. Gesture order is kept, so redrawing
                // matches the stroke order in the XFDF.
                addGestureAsCluster(gestureElement, result);
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes gesture element and adds it as a Cluster to the given PDF annotation.
        /// </summary>
        /// <param name="gestureElement"></param>
        /// <param name="pdfAnnotation"></param>
        private void addGestureAsCluster(XElement gestureElement, PdfAnnotation pdfAnnotation)
        {
            /* a gesture element contains a list of coordinates (points) that we need to turn into 'Segments'
             * each segment is built from up to 3 consecutive points
             */

            string[] coords = gestureElement.Value.Split(';');
            // The first coordinate becomes the cluster's starting point. Each later group of up to
            // three becomes one segment.
            var coordQueue = new Queue<string>(coords);
            var segments = new List<PdfSegment>();

            // This throws on an empty gesture only if the split yields nothing. An empty string
            // still yields one entry, and parsing that entry then fails.
            var startingPoint = getPdfPointFromString(coordQueue.Dequeue());
            while (coordQueue.Count > 0)
            {
                var p1 = getPdfPointFromString(coordQueue.Dequeue());
                // Short tails are padded by repeating the last point. For example, 5 points after
                // the start give one segment of 3 points, then one of (p4, p5, p5).
                var p2 = coordQueue.Count > 0 ? getPdfPointFromString(coordQueue.Dequeue()) : new PdfPoint(p1.X, p1.Y);
                var p3 = coordQueue.Count > 0 ? getPdfPointFromString(coordQueue.Dequeue()) : new PdfPoint(p2.X, p2.Y);
                // Only p1 feeds the bounds here, and it uses the point overload with model-space
                // Y.
                updateMaxBounds(p1);

                segments.Add(new PdfSegment(p1, p2, p3));
            }

            if (pdfAnnotation.Clusters == null)
                pdfAnnotation.Clusters = new List<PdfCluster>();

            pdfAnnotation.Clusters.Add(new PdfCluster() { Segments = segments, StartingPoint = startingPoint });
        }

        /// <summary>
        /// Get the PDF points from coordinates string.
        /// </summary>
        private PdfPoint getPdfPointFromString(string coords)
        {
            var coordVals = coords.Split(',');

            var x = Convert.ToDouble(coordVals[0], CultureInfo.InvariantCulture);
            var y = Convert.ToDouble(coordVals[1], CultureInfo.InvariantCulture);

            // XFDF Y grows upward from the page bottom, so it is flipped against PageHeight before
            // being scaled back. For example, with PageHeight 800, y=700 becomes 100 before
            // reverse scaling.
            return new PdfPoint(GetCoordinateReverse(x), GetCoordinateReverse(PageHeight - y));
        }

        /// <summary>
        /// Adds the given segments to the xml as 'gestures' which are the points of each segment,
        /// after the starting point when there is one, as addGestureAsCluster reads it back.
        /// </summary>
        /// <param name="inkList"></param>
        /// <param name="segments"></param>
        /// <param name="startingPoint"></param>
        private void addSegmentsAsGesture(XElement inkList, List<PdfSegment> segments, PdfPoint startingPoint = null)
        {
            // A null segment list adds no gesture at all, so no empty gesture element is ever
            // written.
            var currentGestureCoords = new List<string>();

            if (segments == null)
                return;

            if (startingPoint != null)
            {
                var startX = GetCoordinate(startingPoint.X);
                var startY = PageHeight - GetCoordinate(startingPoint.Y);
                currentGestureCoords.Add($"{GetStringifiedFloat(startX)},{GetStringifiedFloat(startY)}");
                updateMaxBounds(startX, startY);
            }

            foreach (PdfSegment segment in segments)
                addSegmentToGestureList(currentGestureCoords, segment);

            // create a gesture for the path
            var gesture = new XElement(XName.Get("gesture"), string.Join(";", currentGestureCoords));

            inkList.Add(gesture);
        }

        /// <summary>
        /// Gets the gesture list of coordinates for a given point.
        /// </summary>
        private void addSegmentToGestureList(List<string> gestureList, PdfSegment segment)
        {
            var p1X = GetCoordinate(segment.P1.X);
            var p1Y = PageHeight - GetCoordinate(segment.P1.Y);
            var p2X = GetCoordinate(segment.P2.X);
            var p2Y = PageHeight - GetCoordinate(segment.P2.Y);
            var p3X = GetCoordinate(segment.P3.X);
            var p3Y = PageHeight - GetCoordinate(segment.P3.Y);

            // All three points are written for every segment, so a shared endpoint between
            // consecutive segments appears twice in the gesture.
            gestureList.Add($"{GetStringifiedFloat(p1X)},{GetStringifiedFloat(p1Y)}");
            gestureList.Add($"{GetStringifiedFloat(p2X)},{GetStringifiedFloat(p2Y)}");
            gestureList.Add($"{GetStringifiedFloat(p3X)},{GetStringifiedFloat(p3Y)}");

            // Bounds are tracked in XFDF space, after scaling and the Y flip.
            updateMaxBounds(p1X, p1Y);
            updateMaxBounds(p2X, p2Y);
            updateMaxBounds(p3X, p3Y);
        }

        /// <summary>
        /// Helper method to update our max bound variable with an X and Y value.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void updateMaxBounds(double x, double y)
        {
            // Y coords will be inverted
            if (y > _maxTopY || _maxTopY == -1)
                _maxTopY = y;

            if (y < _maxBottomY || _maxBottomY == -1)
                _maxBottomY = y;

            if (x < _maxLeftX || _maxLeftX == -1)
                _maxLeftX = x;

            if (x > _maxRightX || _maxRightX == -1)
                _maxRightX = x;
        }

        /// <summary>
        /// Helper method to update our max bound variable with an X and Y value.
        /// </summary>
        /// <param name="p"></param>
        private void updateMaxBounds(PdfPoint p)
        {
            // Y coords will be inverted
            if (p.Y < _maxTopY || _maxTopY == -1)
                _maxTopY = p.Y;

            if (p.Y > _maxBottomY || _maxBottomY == -1)
                _maxBottomY = p.Y;

            if (p.X < _maxLeftX || _maxLeftX == -1)
                _maxLeftX = p.X;

            if (p.X > _maxRightX || _maxRightX == -1)
                _maxRightX = p.X;
        }

        #endregion
    }
}
