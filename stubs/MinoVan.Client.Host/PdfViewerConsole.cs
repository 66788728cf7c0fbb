// Stand-in for 002's CustomRenderers/PdfViewerRenderer.cs and PdfViewer/PdfViewerControl.cs (PDFTron on
// Windows): when a Views.PdfViewer first shows, it fills the delegates the shared code calls, and the
// console shows the viewer as the open document's path and page.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views;
using Xamarin.Forms;

namespace MinoVan.Client.Host
{
    sealed class PdfViewerConsole
    {
        static readonly ConditionalWeakTable<PdfViewer, PdfViewerConsole> Viewers = new ConditionalWeakTable<PdfViewer, PdfViewerConsole>();
        readonly TextWriter _out;
        PdfViewer _element;
        string _path;
        int _page, _pageCount;
        bool _annotationBar;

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
        }

        PdfViewerConsole Start(PdfViewer element)
        {
            _element = element;
            // As on Windows, the document of the element's view model opens once the page has loaded.
            Device.BeginInvokeOnMainThread(() => open((element.BindingContext as PdfViewerViewModel)?.AttachmentContext?.PdfFilePath, false));
            element.OpenPdf = path => open(path, true);
            element.JumpToPage = jumpToPage;
            element.JumpToAnnotation = a => jumpToPage(a.Page);
            element.ToggleAnnotationBar = () => _annotationBar = !_annotationBar;
            element.SetupOutline = () => _out.WriteLine($"[pdf] outline asked for {_path}: no outline view in the console");
            element.SetupThumbnails = () => { _out.WriteLine($"[pdf] thumbnails asked for {_path}: none drawn in the console"); return Task.FromResult(false); };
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
            // Pages counted from the file's page objects; 0 when they are packed out of sight.
            _pageCount = Regex.Matches(Encoding.Latin1.GetString(File.ReadAllBytes(path)), @"/Type\s*/Page(?![a-zA-Z])").Count;
            showPage(1);
            _out.WriteLine($"[pdf] opened {this}");
        }

        void jumpToPage(int pageNumber)
        {
            // Clamped to 1..page count, as the Windows viewer does.
            pageNumber = pageNumber <= 1 ? 1 : pageNumber;
            showPage(_pageCount > 0 && pageNumber >= _pageCount ? _pageCount : pageNumber);
        }

        public override string ToString() =>
            _path == null ? "(no document)" : $"{_path} page {_page}{(_pageCount > 0 ? "/" + _pageCount : "")}{(_annotationBar ? " [annotation bar]" : "")}";
    }
}
