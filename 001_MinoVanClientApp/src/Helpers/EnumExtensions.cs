/*
 * Maps shared enum values to display assets: annotation types become platform-specific image
 * resource names, and share types become icon-font glyphs.
 */
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.App.Helpers
{
    public static class EnumExtensions
    {
        public static string GetAnnotationIconResourcePath(this AnnotationType annotationType)
        {
            // Platforms other than the three below keep this empty prefix, which gives bare names
            // such as "pen.png".
            string prefix = "";

            // Each platform names its bundled images differently. A Highlight becomes
            // "icon_annotation_highlight.png" on Android, "icon-annotation-highlight.png" on iOS
            // and "Assets/icon-annotation-highlight.png" on UWP.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    prefix = "icon_annotation_";
                    break;
                case Device.iOS:
                    prefix = "icon-annotation-";
                    break;
                case Device.UWP:
                    prefix = "Assets/icon-annotation-";
                    break;
            }

            switch (annotationType)
            {
                case AnnotationType.Highlight:
                    return $"{prefix}highlight.png";
                case AnnotationType.Note:
                    return $"{prefix}note.png";
                case AnnotationType.Pen:
                    return $"{prefix}pen.png";
                case AnnotationType.TextUnderline:
                    return $"{prefix}textunderline.png";
                // Squiggly uses the "textsquiggly" file name, not one that matches the enum name.
                case AnnotationType.Squiggly:
                    return $"{prefix}textsquiggly.png";
                case AnnotationType.TextStrikethrough:
                    return $"{prefix}textstrikethrough.png";
                case AnnotationType.TextHighlight:
                    return $"{prefix}texthighlight.png";
                case AnnotationType.Signature:
                    return $"{prefix}signature.png";
                case AnnotationType.FreeText:
                    return $"{prefix}freetext.png";
                case AnnotationType.Arrow:
                    return $"{prefix}arrow.png";
                case AnnotationType.Ellipse:
                    return $"{prefix}ellipse.png";
                case AnnotationType.Rectangle:
                    return $"{prefix}rectangle.png";
                case AnnotationType.Line:
                    return $"{prefix}line.png";
            }

            // Annotation types without a case get an empty string instead of a path.
            return "";
        }

        /// <summary>
        /// Returns an icon-font glyph. Public and Shared share one glyph, and every
        /// other ShareType falls through to the second.
        /// </summary>
        public static string GetSharingIcon(this ShareType shareType)
        {
            switch (shareType)
            {
                case ShareType.Public:
                case ShareType.Shared:
                    return "\uF47B";
            }

            return "\uF47D";
        }
    }
}
