// Stand-in for 002's CustomRenderers/PdfViewerRenderer.cs and PdfViewer/PdfViewerControl.cs (PDFTron on
// Windows): when a Views.PdfViewer first shows, it fills the delegates the shared code calls, and the
// console shows the viewer as the open document's path and page.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MinoVan.Client.App.Views;

namespace MinoVan.Client.Host
{
    sealed class PdfViewerConsole
    {
        static readonly ConditionalWeakTable<PdfViewer, PdfViewerConsole> Viewers = new ConditionalWeakTable<PdfViewer, PdfViewerConsole>();
        readonly TextWriter _out;
        string _path;
        int _page, _pageCount;
        bool _annotationBar;

        PdfViewerConsole(TextWriter output) { _out = output; }

        public static void Register(ConsoleUi ui, TextWriter output)
        {
            ui.Attach[typeof(PdfViewer)] = e => Viewers.Add((PdfViewer)e, new PdfViewerConsole(output).Start((PdfViewer)e));
            ui.Describe[typeof(PdfViewer)] = e => Viewers.TryGetValue((PdfViewer)e, out var v) ? v.ToString() : "(not started)";
        }

        PdfViewerConsole Start(PdfViewer element)
        {
            element.OpenPdf = open;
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

        void open(string path)
        {
            _path = path;
            _page = 1;
            // Pages counted from the file's page objects; 0 when the file cannot be read that way.
            _pageCount = File.Exists(path) ? Regex.Matches(Encoding.Latin1.GetString(File.ReadAllBytes(path)), @"/Type\s*/Page(?![a-zA-Z])").Count : 0;
            _out.WriteLine($"[pdf] opened {this}");
        }

        void jumpToPage(int pageNumber)
        {
            // Clamped to 1..page count, as the Windows viewer does.
            pageNumber = pageNumber <= 1 ? 1 : pageNumber;
            _page = _pageCount > 0 && pageNumber >= _pageCount ? _pageCount : pageNumber;
        }

        public override string ToString() =>
            _path == null ? "(no document)" : $"{_path} page {_page}{(_pageCount > 0 ? "/" + _pageCount : "")}{(_annotationBar ? " [annotation bar]" : "")}";
    }
}
