/*
 * Builds an XFDF command document that lists which annotations to add, modify or delete, by
 * comparing annotation view models against a reference XFDF string given to the constructor. An
 * annotation whose StringId matches no name attribute in the reference annots element is added. A
 * matching one is modified only when its TimeLastModified is later than the reference date. Any
 * annotation with Deleted set is deleted. AnnotationsUpdated reports whether Compile wrote
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.App.Utilities
{
    public class CommandStringCreator
    {
        private XDocument _compareXdocument;
        private XDocument _xdocument;

        private XElement _addElement;
        private XElement _modifyElement;
        private XElement _deleteElement;

        public bool AnnotationsUpdated {get; private set;}

        public CommandStringCreator(string compareXfdfString)
        {
            _compareXdocument = XDocument.Parse(compareXfdfString);
            _xdocument = XDocument.Parse(@"<xfdf xmlns=""http://ns.adobe.com/xfdf/"" xml:space=""preserve""></xfdf>");

            // AddFirst inserts at the front, so after these three calls the root's children are
            // ordered delete, modify, add.
            _xdocument.Root.AddFirst(new XElement(XName.Get("add", Constants.PdfTronXfdfNamespace)));
            _xdocument.Root.AddFirst(new XElement(XName.Get("modify", Constants.PdfTronXfdfNamespace)));
            _xdocument.Root.AddFirst(new XElement(XName.Get("delete", Constants.PdfTronXfdfNamespace)));

            _addElement = _xdocument.Root.Descendants(XName.Get("add", Constants.PdfTronXfdfNamespace)).FirstOrDefault();
            _modifyElement = _xdocument.Root.Descendants(XName.Get("modify", Constants.PdfTronXfdfNamespace)).FirstOrDefault();
            _deleteElement = _xdocument.Root.Descendants(XName.Get("delete", Constants.PdfTronXfdfNamespace)).FirstOrDefault();

            AnnotationsUpdated = false;
        }

        public string Compile(List<AnnotationViewModel> annotations)
        {
            var annots = _compareXdocument.Root.Elements(XName.Get("annots", Constants.PdfTronXfdfNamespace)).FirstOrDefault();
            
            foreach (var annotation in annotations
                .Where(a => a != null)
                .Where(a => a.Deleted == null))
            {

                // When the reference has no annots element, annots is null and element stays null,
                // so every non-deleted annotation lands in the add section.
                var element = annots?.Elements().FirstOrDefault(e => (e.Attribute(XName.Get("name"))?.Value ?? "") == annotation.StringId);
                if (element == null)
                {
                    _addElement.Add(XElement.Parse(annotation.XFDFString));
                    AnnotationsUpdated = true;
                }
                else
                {
                    // A matched element with no date attribute makes .Value throw a
                    // NullReferenceException, which Compile does not catch.
                    var lastModifiedDate = SharedUtilityFunctions.ConvertXfdfDateTime(element.Attributes().FirstOrDefault(a => a.Name.LocalName == "date").Value);
                    if (lastModifiedDate < annotation.TimeLastModified)
                    {
                        _modifyElement.Add(XElement.Parse(annotation.XFDFString));
                        AnnotationsUpdated = true;
                    }
                }
            }

            // Deleted annotations are always written to the delete section, whether or not they
            // appear in the reference. Null entries are skipped here as well.
            if (annotations.Any(a => a != null && a.Deleted != null))
            {
                foreach (var annotation in annotations.Where(a => a != null && a.Deleted != null))
                    _deleteElement.Add(XElement.Parse(annotation.XFDFString));

                AnnotationsUpdated = true;
            }

            return _xdocument.ToString();

        }
    }
}
