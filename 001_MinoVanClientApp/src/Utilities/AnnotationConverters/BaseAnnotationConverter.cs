/*
 * Converts one annotation between the app's PdfAnnotation model and XFDF XML, as a base that
 * derived converters build on through ToXFDF and FromXFDF. On the way out,
 * GetXDocument(PdfAnnotation) fills a root element named after the annotation type with the id,
 * author, zero-based page, dates, lock flags, color, opacity, contents, an optional popup and any
 * extra properties. On the way back, BuildPdfAnnotation reads name, color, opacity, contents and
 * popup from the parsed XML and copies every other field from the XfdfPdfAnnotation wrapper. The
 * two name lists decide which attributes round-trip through AdditionalProperties:
 * ReservedPropertyNames are dropped when reading, and ExcludePropertiesFromAutoInsert are skipped
 * when writing. Stroke strings are laid out as "#", then two alpha characters, then six color
 * digits, with the alpha read and written as a decimal percentage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;

namespace MinoVan.Client.App.Utilities.AnnotationConverters
{
    public abstract class BaseAnnotationConverter
    {
        /// <summary>
        /// Not read anywhere in this class; derived converters receive it through the constructor.
        /// </summary>
        protected double PageHeight { get; set; }
        /// <summary>
        /// Compared, ignoring case, with each annotation's AuthorEmail in GetXDocument, and
        /// annotations by anyone else are written with read-only and locked flags.
        /// </summary>
        protected string CurrentAuthorEmail { get; set; }

        public BaseAnnotationConverter(double pageHeight, string currentAuthorEmail)
        {
            PageHeight = pageHeight;
            CurrentAuthorEmail = currentAuthorEmail;
        }

        public abstract XfdfPdfAnnotation ToXFDF(PdfAnnotation annotation);

        public abstract PdfAnnotation FromXFDF(XfdfPdfAnnotation annotation);

        protected XDocument GetXDocument(PdfAnnotation annotation)
        {
            // The template fixes the attribute order. Every placeholder except rect is overwritten
            // or removed below. An unlisted type still parses, because getElementName then returns
            // "unknown" as the element name.
            var xdoc = XDocument.Parse(
                "<" + getElementName(annotation) +
                " color=\"[COLOR]\" opacity=\"1\" creationdate=\"[CREATEDDATE]\" date=\"[MODIFIEDDATE]\" name=\"[UNIQUEID]\" page=\"[PAGEINDEX]\" rect=\"[RECT]\" subject=\"[SUBJECT]\" title=\"[TITLE]\" />");
            var currentUserDoc = String.Equals(annotation.AuthorEmail, CurrentAuthorEmail, StringComparison.InvariantCultureIgnoreCase);
            xdoc.Root.SetAttributeValue(XName.Get("subject"), getSubjectName(annotation));
            xdoc.Root.SetAttributeValue(XName.Get("name"), annotation.GetStringId());
            xdoc.Root.SetAttributeValue(XName.Get("title"), annotation.Author);
            // Model pages count from 1 and XFDF pages from 0, so page 3 is written as 2.
            // BuildPdfAnnotation takes Page from the wrapper, not from this attribute.
            xdoc.Root.SetAttributeValue(XName.Get("page"), annotation.Page - 1);
            // The trailing Z is not a date format specifier, so it is written literally, e.g.
            // "D:20240131120000Z"; ConvertXfdfDateTime parses this layout.
            xdoc.Root.SetAttributeValue(XName.Get("creationdate"), "D:" + annotation.Created.ToString("yyyyMMddHHmmssZ"));
            xdoc.Root.SetAttributeValue(XName.Get("date"), "D:" + annotation.TimeLastModified.ToString("yyyyMMddHHmmssZ"));
            // The current user's own annotations get "print" only. Anyone else's get
            // "print,readonly,locked,lockedcontents".
            xdoc.Root.SetAttributeValue(XName.Get("flags"), "print" + (!currentUserDoc ? ",readonly,locked,lockedcontents" : ""));

            if (!String.IsNullOrEmpty(annotation.Text))
                xdoc.Root.Add(new XElement(XName.Get("contents"), annotation.Text));
            // Runs only when AdditionalProperties has a "popupRect" entry. Its value is copied
            // verbatim into a child popup element, and ExcludePropertiesFromAutoInsert keeps the
            // same key out of the attribute loop below.
            if (annotation.AdditionalProperties?.Any(p => p.Key == "popupRect") == true)
            {
                //we consider the popupRect "reserved" and use it to save the state of the "comment" popup window...
                var popupRect = annotation.AdditionalProperties.FirstOrDefault(p => p.Key == "popupRect").Value; ;
                var popupElement = new XElement(XName.Get("popup"));
                popupElement.SetAttributeValue(XName.Get("date"), "D:" + annotation.Created.ToString("yyyyMMddHHmmssZ"));
                popupElement.SetAttributeValue(XName.Get("rect"), popupRect);
                popupElement.SetAttributeValue(XName.Get("page"), annotation.Page - 1);
                xdoc.Root.Add(popupElement);
            }

            // "#40112233" gives color "#112233" and, via getOpacityString, opacity "0.4". With
            // seven characters or fewer both are null, and setting a null value removes that
            // attribute from the template.
            var color = annotation.Stroke.Length > 7 ? "#" + annotation.Stroke.Substring(3) : null;
            var opacity = annotation.Stroke.Length > 7 ? getOpacityString(annotation.Stroke) : null;

            xdoc.Root.SetAttributeValue(XName.Get("color"), color);
            xdoc.Root.SetAttributeValue(XName.Get("opacity"), opacity);

            // Add the additional properties as attributes if they were specified
            if (annotation.AdditionalProperties != null)
            {
                // Runs last, so any remaining key equal to an attribute set above (for example
                // "rect") replaces its value. "name" is excluded because BuildPdfAnnotation copies
                // the name attribute back into AdditionalProperties, and "popupRect" because it
                // was already written as a child element.
                var extraProperties = annotation.AdditionalProperties.Where(p => ExcludePropertiesFromAutoInsert.All(e => e != p.Key));
                foreach (var element in extraProperties)
                {
                    xdoc.Root.SetAttributeValue(XName.Get(element.Key), element.Value);
                }
            }

            return xdoc;
        }

        private string getOpacityString(string stroke)
        {
            // Takes the two alpha characters after "#" as a decimal percentage, mirroring
            // getColorString: "40" becomes 0.4, and "66" becomes 0.7 after rounding to one
            // decimal. "ff" is special-cased as 1.
            var hexstring = stroke.Substring(1, 2);
            if (hexstring == "ff")
                return "1";

            var d = Double.Parse(hexstring, System.Globalization.CultureInfo.InvariantCulture);
            return Math.Round(d / 100d, 1).ToString(CultureInfo.InvariantCulture);
        }

        protected XDocument GetXDocument(XfdfPdfAnnotation annotation)
        {
            // The whole XFDFString must parse as one XML document whose root is the annotation
            // element that BuildPdfAnnotation reads.
            return XDocument.Parse(annotation.XFDFString);
        }

        protected PdfAnnotation BuildPdfAnnotation(XDocument xdoc, XfdfPdfAnnotation annotation)
        {
            // The name attribute must exist and contain at least one "_", or the split below
            // throws.
            var nameAndCreator = xdoc.Root.Attribute(XName.Get("name")).Value;
            var id = nameAndCreator.Split('_')[0];
            // Splitting into at most two parts keeps underscores inside the email:
            // "abc_first_last@x" gives "first_last@x".
            var authorEmail = nameAndCreator.Split(new[] { '_' }, 2)[1];
            var stroke = getColorString(xdoc, annotation.Type);
            var text = xdoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "contents")?.Value;
            var popupMaybe = xdoc.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "popup");
            var popupCoords = popupMaybe?.Attributes().FirstOrDefault(a => a.Name.LocalName == "rect")?.Value; ;

            // Identity, sharing, dates, deletion state and page come from the wrapper object; only
            // AuthorEmail, Stroke and Text come from the XML.
            var result = new PdfAnnotation()
            {
                Id = annotation.Id,
                UniqueIdentifier = annotation.UniqueIdentifier,
                MeetingId = annotation.MeetingId,
                AttachmentId = annotation.AttachmentId,
                Type = annotation.Type,
                ShareType = annotation.ShareType,
                SharedList = annotation.SharedList,

                AuthorEmail = authorEmail,
                Author = annotation.Author,

                Created = annotation.Created,
                TimeLastModified = annotation.TimeLastModified,
                Deleted = annotation.Deleted,

                Page = annotation.Page,

                Stroke = stroke,
                Text = text
            };

            result.AdditionalProperties = new Dictionary<string, string>();
            foreach (var attribute in xdoc.Root.Attributes())
            {
                // Each root attribute whose name is not in ReservedPropertyNames, ignoring case,
                // is kept. This lets custom attributes and "name" survive a round trip through
                // GetXDocument.
                if (!ReservedPropertyNames.Any(n => String.Equals(n, attribute.Name.LocalName, StringComparison.InvariantCultureIgnoreCase)))
                    result.AdditionalProperties.Add(attribute.Name.LocalName, attribute.Value);
            }
            // Restores the key that GetXDocument turned into a popup element.
            if (!string.IsNullOrEmpty(popupCoords))
            {
                //the popup is not part of any "standard" XFDF element, 
                //so we path it as an additional property to minovan
                result.AdditionalProperties.Add("popupRect", popupCoords);
            }
            // An empty dictionary becomes null, which GetXDocument's null checks treat as having
            // no extra properties.
            if (!result.AdditionalProperties.Any())
                result.AdditionalProperties = null;

            return result;
        }

        /// <summary>
        /// Writes opacity times 100 as a decimal alpha, e.g. 0.4 gives "#40" plus the color;
        /// opacity 1 gives "ff", and a TextHighlight at full opacity gets "66". Missing color becomes
        /// "000000".
        /// </summary>
        private string getColorString(XDocument xdoc, AnnotationType type)
        {
            var opacity = Convert.ToDouble(xdoc.Root.Attribute(XName.Get("opacity"))?.Value??"1", System.Globalization.CultureInfo.InvariantCulture);
            var alpha = opacity == 1 ? "ff" : Math.Round(opacity * 100d, 0).ToString(CultureInfo.InvariantCulture);

            if (alpha == "ff" && type == AnnotationType.TextHighlight)
                alpha = "66";

            // The color loses its "#" and is lowercased, so color "#FF0000" at opacity 0.4 gives
            // "#40ff0000".
            return "#" + alpha + (xdoc.Root.Attribute(XName.Get("color"))?.Value.Replace("#", "").ToLower() ?? "000000");
        }

        /// <summary>
        /// Sets the attribute only when it is missing or empty, and leaves any existing value
        /// untouched.
        /// </summary>
        protected void EnsureAttributeValue(XDocument xdoc, string key, string value)
        {
            var currentColor = xdoc.Root.Attribute(XName.Get(key))?.Value;
            if (string.IsNullOrEmpty(currentColor))
                xdoc.Root.SetAttributeValue(XName.Get(key), value);
        }

        /// <summary>
        /// Types not listed, such as Arrow and Squiggly, get "Unknown".
        /// </summary>
        private string getSubjectName(PdfAnnotation annotation)
        {
            switch (annotation.Type)
            {
                case AnnotationType.Ellipse:
                case AnnotationType.Rectangle:
                    return "Vorm";
                case AnnotationType.Line:
                    return "Lijn";
                case AnnotationType.TextHighlight:
                    return "Highlight";
                case AnnotationType.TextStrikethrough:
                    return "Strikethrough";
                case AnnotationType.TextUnderline:
                    return "Underline";
                case AnnotationType.Note:
                    return "Note";
                // Shares the subject "Highlight" with TextHighlight; getElementName tells them
                // apart as "ink" versus "highlight".
                case AnnotationType.Highlight:
                    return "Highlight";
                case AnnotationType.Pen:
                    return "Pen";
            }

            return "Unknown";
        }

        private string getElementName(PdfAnnotation annotation)
        {
            switch (annotation.Type)
            {
                case AnnotationType.Ellipse:
                    return "circle";
                case AnnotationType.Rectangle:
                    return "square";
                case AnnotationType.Line:
                    return "line";
                case AnnotationType.TextHighlight:
                    return "highlight";
                case AnnotationType.TextStrikethrough:
                    return "strikeout";
                case AnnotationType.TextUnderline:
                    return "underline";
                case AnnotationType.Note:
                    return "text";
                // Highlight and Pen both become ink elements.
                case AnnotationType.Highlight:
                case AnnotationType.Pen:
                    return "ink";
            }

            return "unknown";
        }

        /// <summary>
        /// Rounds to three decimals with invariant culture, so the separator is always ".", e.g.
        /// 12.34567 gives "12.346".
        /// </summary>
        protected static string GetStringifiedFloat(double value)
        {
            return Math.Round(value, 3).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Scales by 100/133 after an optional shift. The shift is yCorrectionPercentage percent of
        /// the rectangle's height (BottomRight.Y minus TopLeft.Y) and applies only when both are
        /// given. For example, coord 266 alone gives 200, while 10 percent of a height of 50 gives
        /// (266 + 5) / 133 * 100, about 203.76.
        /// </summary>
        protected static double GetCoordinate(double coord, int? yCorrectionPercentage = null, PdfRectangle rectangle = null
            )
        {
            var offset = 0.0;

            if (rectangle != null && yCorrectionPercentage.HasValue)
                offset = rectangle.BottomRight.Y - rectangle.TopLeft.Y;

            return ((!yCorrectionPercentage.HasValue ? coord : coord + ((offset / 100.0) * (yCorrectionPercentage.Value))) / 133.0) * 100;
        }

        /// <summary>
        /// Subtracts yCorrectionPercentage percent of distance, then scales by 133/100, so 200
        /// gives 266. It undoes GetCoordinate when distance is the rectangle height expressed in
        /// the scaled units.
        /// </summary>
        protected static double GetCoordinateReverse(double coord, int? yCorrectionPercentage = null, double distance = 0
            )
        {
            return ((!yCorrectionPercentage.HasValue ? coord : coord - ((distance / 100.0) * (yCorrectionPercentage.Value))) / 100.0) * 133;
        }

        /// <summary>
        /// Attribute names that BuildPdfAnnotation never copies into AdditionalProperties, matched
        /// ignoring case. "name" is not listed, so it is copied.
        /// </summary>
        protected static readonly string[] ReservedPropertyNames = new[]
        {
            "xmlns", "flags", "color", "creationdate", "date", "page", "rect", "coords", "subject", "title", "width",
            "start", "end", "opacity"
        };

        /// <summary>
        /// Keys that GetXDocument skips when writing AdditionalProperties as attributes, matched
        /// case-sensitively.
        /// </summary>
        protected static readonly string[] ExcludePropertiesFromAutoInsert = new[]
        {
            "name", "popupRect"
        };

        protected XfdfPdfAnnotation BuildXfdfAnnotation(string xfdfString, PdfAnnotation annotation)
        {
            return new XfdfPdfAnnotation(annotation, xfdfString);
        }
    }
}
