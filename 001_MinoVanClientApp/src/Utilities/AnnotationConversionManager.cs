/*
 * Picks a converter for each annotation by its type and uses it to turn PdfAnnotation objects into
 * XfdfPdfAnnotation objects and back. The page height and author email given to the constructor
 * are passed to every converter it creates, and a new converter is built on each call. Both
 * directions catch any exception, log it and return null. They also return null when the type has
 * no converter, so callers must handle a null result.
 */
using System;

using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Utilities.AnnotationConverters;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.Utilities
{
    public class AnnotationConversionManager
    {
        private double _pageHeight { get; set; }
        private string _currentAuthorEmail { get; set; }
        private ILoggerService _loggerService;

        public AnnotationConversionManager(ILoggerService loggerService, double pageHeight, string currentAuthorEmail)
        {
            _loggerService = loggerService;
            _pageHeight = pageHeight;
            _currentAuthorEmail = currentAuthorEmail;
        }

        public XfdfPdfAnnotation ToXfdf(PdfAnnotation annotation)
        {
            try
            {
                var converter = getConverter(annotation);
                return converter?.ToXFDF(annotation);
            }
            catch (Exception ex)
            {
                _loggerService.LogError("Error during Annotation Conversion ToXfdf", ex);
                return null;
            }
        }

        public PdfAnnotation FromXfdf(XfdfPdfAnnotation annotation)
        {
            try
            {
                var converter = getConverter(annotation);
                return converter?.FromXFDF(annotation);
            }
            catch (Exception ex)
            {
                _loggerService.LogError("Error during Annotation Conversion FromXfdf", ex);
                return null;
            }
        }

        /// <summary>
        /// Types not listed in the switch reach the final return and get null, which ToXfdf and
        /// FromXfdf pass on as a null result through their null-conditional call.
        /// </summary>
        private BaseAnnotationConverter getConverter(BasePdfAnnotation annotation)
        {
            // A null annotation throws here; the catch blocks in ToXfdf and FromXfdf log that and
            // return null.
            switch (annotation.Type)
            {
                case AnnotationType.TextHighlight:
                case AnnotationType.TextUnderline:
                case AnnotationType.TextStrikethrough:
                    return new TextSelectAnnotationConverter(_pageHeight, _currentAuthorEmail);
                case AnnotationType.Ellipse:
                case AnnotationType.Rectangle:
                    return new ShapeAnnotationConverter(_pageHeight, _currentAuthorEmail);
                // FreeText shares the line converter, and the Highlight marker shares the ink
                // converter, not the text select one.
                case AnnotationType.FreeText:
                case AnnotationType.Line:
                    return new LineAnnotationConverter(_pageHeight, _currentAuthorEmail);
                case AnnotationType.Note:
                    return new NoteAnnotationConverter(_pageHeight, _currentAuthorEmail);
                case AnnotationType.Pen:
                case AnnotationType.Highlight:
                    return new InkAnnotationConverter(_pageHeight, _currentAuthorEmail);
            }
            return null;
        }
    }
}
