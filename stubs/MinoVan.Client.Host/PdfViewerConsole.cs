// Stand-in for 002's CustomRenderers/PdfViewerRenderer.cs and PdfViewer/PdfViewerControl.cs, PdfViewerEventBus.cs,
// AnnotationManager.cs and ThumbnailList.cs (PDFTron on Windows): when a Views.PdfViewer first shows, it fills the
// delegates the shared code calls, reports the opened document to the view model, keeps the document's annotations
// as XFDF and merges what the view model hands back; the console shows the viewer as the open document's path and page.
// `pick pdfViewer note <text>` adds a sticky note on the current page and `pick pdfViewer remove <n>` removes the
// document's n-th annotation, as PDFTron's tools do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;

namespace MinoVan.Client.Host
{
    sealed class PdfViewerConsole
    {
        static readonly ConditionalWeakTable<PdfViewer, PdfViewerConsole> Viewers = new ConditionalWeakTable<PdfViewer, PdfViewerConsole>();
        static readonly XNamespace Xfdf = "http://ns.adobe.com/xfdf/";
        readonly TextWriter _out;
        PdfViewer _element;
        string _path;
        int _page, _pageCount;
        bool _annotationBar;
        XElement _annots = new XElement(Xfdf + "annots");

        PdfViewerViewModel viewModel => _element.BindingContext as PdfViewerViewModel;

        PdfViewerConsole(TextWriter output) { _out = output; }

        // Page changes reach the view model as the Windows viewer's OnPageNumberChanged does.
        void showPage(int page)
        {
            _page = page;
            if (_element.BindingContext is PdfViewerViewModel viewModel) viewModel.PageNumber = page;
        }

        public static void Register(ConsoleUi ui, TextWriter output)
        {
            ui.Attach[typeof(PdfViewer)] = e => Viewers.Add((PdfViewer)e, new PdfViewerConsole(output).Start((PdfViewer)e));
            ui.Describe[typeof(PdfViewer)] = e => Viewers.TryGetValue((PdfViewer)e, out var v) ? v.ToString() : "(not started)";
            ui.Picks[typeof(PdfViewer)] = (e, choice) => { if (Viewers.TryGetValue((PdfViewer)e, out var v)) v.useTool(choice); };
        }

        PdfViewerConsole Start(PdfViewer element)
        {
            _element = element;
            // As on Windows, the document of the element's view model opens once the page has loaded; the page
            // number is kept when the document is switched or the viewer's page leaves (its renderer is disposed).
            Device.BeginInvokeOnMainThread(() =>
            {
                Element page = element;
                while (page != null && !(page is Page)) page = page.Parent;
                if (page != null) ((Page)page).Disappearing += (s, e) => { if (((Page)s).Parent == null) beforeClose(); };
                open(viewModel?.AttachmentContext?.PdfFilePath, false);
            });
            element.OpenPdf = path => { beforeClose(); open(path, true); };
            element.JumpToPage = jumpToPage;
            element.JumpToAnnotation = a => { _out.WriteLine($"[pdf] jump to annotation {a.StringId}"); jumpToPage(a.Page); };
            element.ToggleAnnotationBar = () => _annotationBar = !_annotationBar;
            element.SetupOutline = () => _out.WriteLine($"[pdf] outline asked for {_path}: no outline view in the console");
            element.SetupThumbnails = () =>
            {
                // One thumbnail item per page, as ThumbnailList does (the console draws no image).
                for (int i = 1; i <= _pageCount; i++)
                    if (viewModel.ThumbnailItems.All(t => t.PageNumber != i)) viewModel.ThumbnailItems.Add(new ThumbnailItemViewModel { PageNumber = i });
                return Task.FromResult(true);
            };
            element.ExportPdf = withAnnotations => _out.WriteLine($"[pdf] export {_path}{(withAnnotations ? " with annotations" : "")}");
            element.SearchPdfText = text => _out.WriteLine($"[pdf] search \"{text}\" in {_path}");
            element.MoveSearchUpDown = up => _out.WriteLine($"[pdf] search {(up ? "up" : "down")}");
            return this;
        }

        void open(string path, bool switchingDocument)
        {
            if (!File.Exists(path))
            {
                // What the Windows viewer sends when PDFNet cannot open the file.
                _out.WriteLine($"[pdf] cannot open '{path}'");
                MessagingCenter.Send("PdfViewerControl", "PdfDocumentCrash", !switchingDocument);
                return;
            }
            _path = path;
            _annots = new XElement(Xfdf + "annots");
            // Pages counted from the file's page objects; 0 when they are packed out of sight. Heights from the
            // media boxes, the last one standing for pages that inherit it.
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            _pageCount = Regex.Matches(text, @"/Type\s*/Page(?![a-zA-Z])").Count;
            var heights = Regex.Matches(text, @"/MediaBox\s*\[\s*[-\d.]+\s+([-\d.]+)\s+[-\d.]+\s+([-\d.]+)")
                .Select(m => double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
            var pageHeights = heights.Count == 0 ? new Dictionary<int, double>() : Enumerable.Range(1, _pageCount).ToDictionary(i => i, i => heights[Math.Min(i, heights.Count) - 1]);
            // PdfViewerEventBus.OnSetDoc: the page kept for this document, then the view model learns of it.
            var vm = viewModel;
            vm.DeleteAnnotation = delete;
            vm.UpdateAnnotationsOnPdf = merge;
            var pageNumber = CacheHelper.Get<int?>($"PageNumber_{vm.AttachmentContext.RelativePath}") ?? 1;
            showPage(pageNumber);
            _out.WriteLine($"[pdf] opened {this}");
            vm.DocumentLoaded(_pageCount, pageHeights, pageNumber);
        }

        // PdfViewerControl.beforeCloseDocument: the page being read is kept for the next opening.
        void beforeClose()
        {
            if (_path != null) CacheHelper.Add($"PageNumber_{viewModel.CurrentlyLoadedFilePath}", _page);
        }

        // AnnotationManager.merge: the view model's annotations against the document's, as an XFDF command.
        void merge(List<AnnotationViewModel> annotations)
        {
            var creator = new CommandStringCreator(new XDocument(new XElement(Xfdf + "xfdf", _annots)).ToString());
            var command = XDocument.Parse(creator.Compile(annotations));
            foreach (var section in command.Element(Xfdf + "xfdf")?.Elements() ?? Enumerable.Empty<XElement>())
                foreach (var annotation in section.Elements().ToList())
                {
                    _annots.Elements().Where(a => (string)a.Attribute("name") == (string)annotation.Attribute("name")).Remove();
                    if (section.Name != Xfdf + "delete") _annots.Add(annotation);
                }
            if (creator.AnnotationsUpdated) _out.WriteLine($"[pdf] annotations merged: {_annots.Elements().Count()} on the document");
        }

        // AnnotationManager.delete: off the document, then the view model is told as the tool manager does.
        void delete(AnnotationViewModel annotation)
        {
            _annots.Elements().Where(a => (string)a.Attribute("name") == annotation.StringId).Remove();
            _out.WriteLine($"[pdf] annotation {annotation.StringId} deleted");
            viewModel.RemoveAnnotation(annotation.StringId, annotation.Page);
        }

        // PDFTron's tools: the new or removed annotation reaches the view model through AnnotationManager.
        void useTool(string choice)
        {
            var parts = choice.Split(' ', 2);
            if (parts[0] == "note")
            {
                var id = SharedUtilityFunctions.CreateAnnotationId();
                var date = "D:" + DateTimeOffset.UtcNow.ToString("yyyyMMddHHmmss") + "Z";
                var note = new XElement(Xfdf + "text", new XAttribute("page", _page - 1), new XAttribute("rect", "100,700,120,720"),
                    new XAttribute("color", "#FFFF00"), new XAttribute("flags", "print"), new XAttribute("name", id),
                    new XAttribute("title", MinoVan.Client.App.MinoVanContext.Instance.GetLoginUserName ?? ""), new XAttribute("subject", "Note"),
                    new XAttribute("date", date), new XAttribute("creationdate", date), new XAttribute("icon", "Comment"),
                    new XElement(Xfdf + "contents", parts.Length > 1 ? parts[1] : ""));
                _annots.Add(note);
                viewModel.AddOrUpdateAnnotation(id, _page, AnnotationType.Note, note.ToString(SaveOptions.DisableFormatting));
            }
            else if (parts[0] == "remove" && int.TryParse(parts.ElementAtOrDefault(1), out var n) && n >= 0 && n < _annots.Elements().Count())
            {
                var annotation = _annots.Elements().ElementAt(n);
                annotation.Remove();
                viewModel.RemoveAnnotation((string)annotation.Attribute("name"), (int)annotation.Attribute("page") + 1);
            }
            else throw new ArgumentException("pdfViewer tools: note <text>, remove <n>");
        }

        void jumpToPage(int pageNumber)
        {
            // Clamped to 1..page count, as the Windows viewer does.
            pageNumber = pageNumber <= 1 ? 1 : pageNumber;
            showPage(_pageCount > 0 && pageNumber >= _pageCount ? _pageCount : pageNumber);
        }

        public override string ToString() =>
            _path == null ? "(no document)" : $"{_path} page {_page}{(_pageCount > 0 ? "/" + _pageCount : "")}{(_annotationBar ? " [annotation bar]" : "")}" +
            (_annots.HasElements ? $", annotations: {string.Join("; ", _annots.Elements().Select(a => $"{a.Name.LocalName} p{(int)a.Attribute("page") + 1} \"{a.Elements().FirstOrDefault(c => c.Name.LocalName == "contents")?.Value}\""))}" : "");
    }
}
