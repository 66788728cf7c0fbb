/*
 * Packages an annotation and its page number for event handlers, adding a Handled flag that starts
 * false and is the only value a handler can change.
 */
using System;
using static System.FormattableString;

namespace pdftron
{
    namespace PDF
    {

        namespace Tools
        {
         
            public class InterceptAnnotationEventArgs : EventArgs
            {
                private bool handled;
                private IAnnot annotation;
                private int pageNumber;
                public InterceptAnnotationEventArgs(IAnnot annotation, int pageNumber)
                {
                    this.annotation = annotation;
                    this.pageNumber = pageNumber;
                    handled = false;
                }
                /// <summary>
                /// This setter lets a handler mark the event as handled, and nothing in this class
                /// resets the flag afterwards.
                /// </summary>
                public bool Handled { get { return handled; } set { handled = value; } }
                public IAnnot Annotation
                {
                    get{ return annotation; }
                }
                public int PageNumber { get { return pageNumber; } }
            };
        }
    }
}
