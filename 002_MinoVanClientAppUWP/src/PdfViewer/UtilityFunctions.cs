/*
 * Static helpers for pdftron documents. They map a screen rectangle into annotation-canvas
 * coordinates, collect page heights by page number, and find annotations by their unique id. An
 * annotation can be removed directly or through its id. Page numbers are 1-based, matching the
 * page loop here.
 */
using System;
using System.Collections.Generic;
using pdftron.PDF;
using pdftron.Common;
using System.Linq;
using Windows.Foundation;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public class UtilityFunctions
    {
        /**
        * Finds the corresponding PDV canvas location in UI thread coordinates from user-defined screen space rectangle.
        */
        public static pdftron.PDF.Rect ConvertFromScreenRectToAnnotationCanvasRect(PDFViewCtrl ctrl, pdftron.PDF.Rect rect)
        {
            // Each corner is wrapped in a DoubleRef so the conversion call can overwrite it in
            // place. The two corners are converted independently.
            DoubleRef x1 = new DoubleRef(rect.x1);
            DoubleRef y1 = new DoubleRef(rect.y1);
            DoubleRef x2 = new DoubleRef(rect.x2);
            DoubleRef y2 = new DoubleRef(rect.y2);

            ctrl.ConvScreenPtToAnnotationCanvasPt(x1, y1);
            ctrl.ConvScreenPtToAnnotationCanvasPt(x2, y2);

            return new pdftron.PDF.Rect(x1.Value, y1.Value, x2.Value, y2.Value);
        }

        public static Dictionary<int, double> GetPageHeightList(PDFDoc pdfDocument)
        {
            var pageHeightList = new Dictionary<int, double>();
            // A null document gives a null page count, and the method returns an empty dictionary.
            var pageCount = pdfDocument?.GetPageCount();
            if (pageCount.HasValue)
            {
                for (int i = 1; i <= pageCount; i++)
                {
                    // Pages whose height comes back null are left out, so the dictionary can have
                    // gaps in its page numbers.
                    var pageHeight = pdfDocument?.GetPage(i)?.GetPageHeight();
                    if (pageHeight.HasValue)
                    {
                        pageHeightList.Add(i, pageHeight.Value);
                    }
                }
            }

            return pageHeightList;
        }

        public static IAnnot FindAnnotationByUniqueId(PDFDoc pdfDocument, int pageNr, string annotationId)
        {
            var page = pdfDocument.GetPage(pageNr);
            IAnnot foundAnnotation = null;
            // Annotation indexes start at 0, unlike page numbers. The first annotation whose id
            // matches ends the search.
            for (int i = 0; i < page.GetNumAnnots(); i++)
            {
                try
                {
                    var annotation = page.GetAnnot(i);
                    // The id comparison ignores case. An annotation with no unique id yields null
                    // and does not match a non-null annotationId.
                    if (String.Equals(annotation?.GetUniqueID()?.GetAsPDFText(), annotationId, StringComparison.OrdinalIgnoreCase))
                    {
                        foundAnnotation = annotation;
                        break;
                    }
                }
                catch
                {
                    // Any exception while reading an annotation ends the whole search with null;
                    // it does not skip to the next annotation.
                    return null;
                }

            }

            return foundAnnotation;
        }
        public static void RemoveAnnotation(PDFDoc pdfDocument, int pageNr, IAnnot annotation)
        {
            // A null annotation makes the removal a no-op, and the page is not fetched.
            if (annotation == null)
            {
                return;
            }
            var page = pdfDocument.GetPage(pageNr);
            page.AnnotRemove(annotation);
        }

        public static void RemoveAnnotationByUniqueId(PDFDoc pdfDocument, int pageNr, string annotationId)
        {
            // When no matching annotation is found, or the search ends on an error, nothing is
            // removed.
            var annotationToRemove = FindAnnotationByUniqueId(pdfDocument, pageNr, annotationId);
            if (annotationToRemove != null)
            {
                RemoveAnnotation(pdfDocument, pageNr, annotationToRemove);
            }
        }
    }
}
