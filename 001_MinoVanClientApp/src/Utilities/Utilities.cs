/*
 * Static helpers for annotation handling, plus a small zip extractor. CreateAnnotationId and
 * GetAuthorEmail read the signed-in email from MinoVanContext. ConvertAnnotationType maps numeric
 * annotation type codes and line-end styles onto AnnotationType. The XFDF helpers pull annotation
 * elements out of an annots node or parse XFDF dates. The path helpers resolve paths under the app
 * data directory, and the existence checks turn any exception into false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MinoVan.Models.Shared.Enums;
using ICSharpCode.SharpZipLib.Zip;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.Utilities
{
    /// <summary>
    /// Utility functions used by Shared Projects
    /// </summary>
    public static class SharedUtilityFunctions
    {
        public static string CreateAnnotationId()
        {
            // The id is a new GUID plus "_" plus the login email; BuildPdfAnnotation splits on the
            // first "_" only to get both back, so an email holding "_" comes back whole.
            var authorEmail = MinoVanContext.Instance.GetLoginUserEmail;
            return Guid.NewGuid() + "_" + authorEmail;
        }

        public static string GetAuthorEmail()
        {
            return MinoVanContext.Instance.GetLoginUserEmail;
        }

        public static AnnotationType ConvertAnnotationType(int pdftronAnnotationType, int lineStartStyle, int lineEndStyle)
        {
            switch (pdftronAnnotationType)
            {
                case 5: return AnnotationType.Ellipse;
                // Type 3 with a start or end style of 3, 4, 6 or 7 maps to Arrow, and any
                // other type 3 to Line, so this case must stay above the plain case 3.
                case 3 when lineStartStyle == 3 || lineStartStyle == 4 || lineStartStyle == 6 || lineStartStyle == 7 ||
                            lineEndStyle == 3 || lineEndStyle == 4 || lineEndStyle == 6 || lineEndStyle == 7:
                    return AnnotationType.Arrow;
                case 3:
                    return AnnotationType.Line;
                case 4: return AnnotationType.Rectangle;
                case 10: return AnnotationType.Squiggly;
                case 8: return AnnotationType.TextHighlight;
                case 11: return AnnotationType.TextStrikethrough;
                case 9: return AnnotationType.TextUnderline;
                case 2: return AnnotationType.FreeText;
                case 0: return AnnotationType.Note;
                case 14: return AnnotationType.Pen;
                case 12: return AnnotationType.Arrow;
                // Any code not listed, such as 1 or 13, returns Unknown rather than throwing.
                default: return AnnotationType.Unknown;
            }
        }

        public static string CleanJSArgument(string arg)
        {
            // Removes the two-character escape text \r or \n (a backslash followed by a letter) as
            // well as real carriage return and line feed characters, so both a\nb typed with a
            // backslash and a, newline, b become "ab".
            var r = new System.Text.RegularExpressions.Regex(@"(\\r|\\n|\r|\n)");
			return r.Replace(arg, "");
        }

        public static string GetFirstFromXFDF(string xfdfString, string uniqueId = null)
        {
			var xdoc = XDocument.Parse(xfdfString);
			// The annots element must be a direct child of the root in
			// Constants.PdfTronXfdfNamespace; if none is found, the method returns null.
			var annotsNode = xdoc.Root.Elements(XName.Get("annots", Constants.PdfTronXfdfNamespace)).FirstOrDefault();
			var annotations = annotsNode?.Elements();
			if (uniqueId != null)
				return annotations?.Where(a=>a.Attribute("name")?.Value == uniqueId)?.Select(e => e.ToString(SaveOptions.DisableFormatting))?.FirstOrDefault();
			else
            {
				return annotations?.Select(e => e.ToString(SaveOptions.DisableFormatting))?.FirstOrDefault();
			}
        }

		public static IEnumerable<string> GetListFromXFDF(string xfdfString)
		{
            var xdoc = XDocument.Parse(xfdfString);
            var annotsNode = xdoc.Root.Elements(XName.Get("annots", Constants.PdfTronXfdfNamespace)).FirstOrDefault();
            // Returns null, not an empty sequence, when there is no annots element; each item is
            // one annotation element as unformatted XML.
            return annotsNode?.Elements()?.Select(e => e.ToString(SaveOptions.DisableFormatting));
		}

		public static string GetFullPath(string path, string fileName = null)
		{
			var fragments = new List<string>
            {
                FileSystem.AppDataDirectory,
				path
			};

			if (fileName != null)
				fragments.Add(fileName);
            // If path is rooted, Path.Combine drops the app data directory, and Path.GetFullPath
            // then resolves any ".." segments into an absolute path.
            return Path.GetFullPath(Path.Combine(fragments.ToArray()));
		}

		public static DateTimeOffset ConvertXfdfDateTime(this string xfdfDatetime)
		{
			// Expects "D:" followed by at least 14 characters, e.g. "D:20240131120000Z" gives
			// 2024-01-31 12:00:00 UTC; a "+HH'mm'" or "-HH'mm'" suffix is taken as the offset. Shorter input throws.
			var s = xfdfDatetime.Substring(2);
			// AssumeUniversal makes a date with no offset part count as UTC.
			var dt = DateTimeOffset.ParseExact(s.Substring(0, 14), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);
			if (s.Length >= 17 && (s[14] == '+' || s[14] == '-'))
			{
				var sign = s[14] == '-' ? -1 : 1;
				var hours = int.Parse(s.Substring(15, 2), System.Globalization.CultureInfo.InvariantCulture);
				// Index 17 is the apostrophe after the hours, so "+05'30'" reads hours at 15–16
				// and minutes at 18–19; without minutes the offset is whole hours.
				var minutes = s.Length >= 20 ? int.Parse(s.Substring(18, 2), System.Globalization.CultureInfo.InvariantCulture) : 0;
				// Keeps the wall-clock time and swaps in the parsed offset, so 12:00 at +05:30
				// becomes 06:30 UTC on return. The sign applies to both parts, so "-05'30'" is
				// minus five and a half hours.
				dt = new DateTimeOffset(dt.DateTime, new TimeSpan(sign * hours, sign * minutes, 0));
			}
			return dt.ToUniversalTime();
		}

		public static bool FileExists(string filePath)
		{
			try
			{
				return File.Exists(filePath);
			}
			catch
			{
				// Any exception, such as an access error, is reported as a missing file.
				return false;
			}
		}


        public static bool DirectoryExists(string path)
        {
            try
            {
                return Directory.Exists(path);
            }
            catch
            {
                return false;
            }
        }
	}

    public class ZipManager
    {
        public void Extract(string pathToZip)
        {
            var fastZip = new FastZip();
            var directoryPath = Path.GetDirectoryName(pathToZip);
            // With a null filter, extracts every entry into the directory that holds the zip file.
            fastZip.ExtractZip(pathToZip, directoryPath, null);
        }
    }
}
