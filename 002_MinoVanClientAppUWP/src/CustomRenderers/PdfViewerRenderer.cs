/*
 * Hosts the PDF viewer view on UWP inside a native XAML Page. The constructor receives a logger
 * and a PdfViewerControl. On the first element change, the renderer creates the page and starts
 * the viewer control on it. The viewer control is disposed when the old element is detached or the
 * renderer is disposed.
 */
using MinoVan.Client.App.Control;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.UWP.CustomRenderers;
using MinoVan.Client.App.UWP.PdfViewer;
using MinoVan.Client.App.Views;
using System;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MinoVan.Client.App.Views.PdfViewer), typeof(PdfViewerRenderer))]
namespace MinoVan.Client.App.UWP.CustomRenderers
{
    public class PdfViewerRenderer : ViewRenderer<Views.PdfViewer, Page>
    {
        private Page _page;
        private PdfViewerControl _pdfViewerControl;
        private ILoggerService _loggerService;

        public PdfViewerRenderer(ILoggerService loggerService, PdfViewerControl pdfViewerControl)
        {
            _loggerService = loggerService ?? throw new ArgumentNullException(nameof(loggerService));
            _pdfViewerControl = pdfViewerControl;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Views.PdfViewer> e)
        {
            base.OnElementChanged(e);

            // isNew limits Start to the single call that created the native page, so later element
            // changes don't start the viewer again.
            var isNew = false;

            if (Control == null && _page == null)
            {
                isNew = true;
                _page = new Page();
                SetNativeControl(_page);
            }

            if (e.OldElement != null)
            {
                disposePdfViewer();
            }

            // A failure during Start is logged and not rethrown, so the renderer stays attached
            // even if the viewer did not load.
            if (e.NewElement != null && isNew)
            {
                try
                {
                    _loggerService.Log("Loading PdfViewer");
                    _pdfViewerControl.Start(Control, Element);
                }
                catch (Exception ex)
                {
                    _loggerService.LogError("Error while loading PdfViewer", ex);
                }
            }
        }

        /// <summary>
        /// Arranges the native page over the full area it is given, from the origin, so it fills
        /// the renderer's bounds.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Control.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            disposePdfViewer();
        }

        /// <summary>
        /// Clearing the field after Dispose makes a second call do nothing, because the
        /// null-conditional then skips it.
        /// </summary>
        private void disposePdfViewer()
        {
            _pdfViewerControl?.Dispose();
            _pdfViewerControl = null;
        }
    }
}
