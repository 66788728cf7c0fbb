/*
 * Holds a list of PdfAnnotation results and an Errors list. The constructor sets both to empty
 * lists, so callers can add items without checking for null.
 */
using System;
using System.Collections.Generic;

namespace MinoVan.Models.Shared.Annotation
{
    public class AnnotationsReturn
    {
        public AnnotationsReturn()
        {
            Annotations = new List<PdfAnnotation>();
            Errors = new List<string>();
        }

        public List<PdfAnnotation> Annotations { get; set; }

        /// <summary>
        /// Carries ObsoleteAttribute but is still set to an empty list by the constructor.
        /// </summary>
        [Obsolete()]
        public List<string> Errors { get; set; }
    }
}
