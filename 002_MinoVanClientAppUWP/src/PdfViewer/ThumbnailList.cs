/*
 * Builds a thumbnail list for every page of the document open in a PDFViewCtrl and stores the
 * images as JPEG files under the app data folder. SetupAsync returns a task backed by _tcs. It
 * finishes at once if the view model already holds one item per page. Otherwise it reuses
 * thumbnails that already exist on disk and asks the control for the rest. The
 * OnThumbnailGenerated handler writes each returned image and adds its item. Once items plus
 * unavailable pages equal the page count, the handler unsubscribes and completes the task.
 * SetupAsync must run before any thumbnail events, because the handler relies on the fields it
 * sets.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using pdftron.PDF;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Xamarin.Essentials;
using pdftron.Common;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public partial class ThumbnailList
    {
        private pdftron.PDF.PDFViewCtrl _pdfViewCtrl;
        private MinoVan.Client.App.ViewModels.PdfViewerViewModel _viewModel;
        /// <summary>
        /// Created in the constructor, so the task returned by SetupAsync belongs to this instance
        /// and completes at most once.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private int _pageCount;
        /// <summary>
        /// Counts pages for which the control reported that it found no thumbnail.
        /// </summary>
        private int _missingCount;

        public ThumbnailList()
        {
            _tcs = new TaskCompletionSource<bool>();
        }

        public Task<bool> SetupAsync(pdftron.PDF.PDFViewCtrl pdfViewCtrl, MinoVan.Client.App.ViewModels.PdfViewerViewModel viewModel)
        {
            _pdfViewCtrl = pdfViewCtrl;
            _viewModel = viewModel;

            _pageCount = _pdfViewCtrl.GetDoc().GetPageCount();

            // if already generated, nothing left to do
            if (_viewModel.ThumbnailItems.Count() == _pageCount)
            {
                _tcs.SetResult(true);
                return _tcs.Task;
            }

            // The handler is subscribed before any thumbnail is requested.
            addThumbnailListener();

            // Thumbnails are grouped in a folder named after the document's file name without its
            // extension, so each document gets its own folder.
            var thumbBasePath = getThumbBasePath();
            Directory.CreateDirectory(thumbBasePath);

            for (int pageNumber = 1; pageNumber <= _pageCount; pageNumber++)
            {
                var filePath = string.Format("{0}\\{1}.jpg", thumbBasePath, pageNumber);

                // A thumbnail is requested when its page has no item or its JPEG is missing on
                // disk. If the file exists but the item does not, the item is added directly from
                // that file.
                if (_viewModel.ThumbnailItems.All(t => t.PageNumber != pageNumber) || !File.Exists(filePath))
                {
                    _pdfViewCtrl.GetThumbAsync(pageNumber);
                }
                else if (_viewModel.ThumbnailItems.All(t => t.PageNumber != pageNumber))
                {
                    _viewModel.ThumbnailItems.Add(new ViewModels.ThumbnailItemViewModel { PageNumber = pageNumber, FilePath = filePath });
                }
            }

            return _tcs.Task;
        }

        /// <summary>
        /// Pages reported with wasThumbFound false add no item; they are counted separately so the
        /// task still completes once every page has been reported.
        /// </summary>
        private async void _pdfViewCtrl_OnThumbnailGenerated(int pageNumber, bool wasThumbFound, byte[] thumb, int width, int height)
        {
            if (wasThumbFound)
            {
                string filePath = string.Format("{0}\\{1}.jpg", getThumbBasePath(), pageNumber);

                var basePathFolder = await StorageFolder.GetFolderFromPathAsync(getThumbBasePath());

                StorageFile fileSource =
                    await basePathFolder.CreateFileAsync(string.Format("{0}.jpg", pageNumber), CreationCollisionOption.ReplaceExisting);

                using (var ras = new InMemoryRandomAccessStream())
                {
                    using (var rasData = await fileSource.OpenAsync(FileAccessMode.ReadWrite))
                    {
                       
                        // The thumb bytes are read as BGRA8 pixels, four bytes per pixel, at the
                        // width and height the control reported.
                        Windows.Graphics.Imaging.SoftwareBitmap encoderInput = new Windows.Graphics.Imaging.SoftwareBitmap(Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8, width, height);

                        encoderInput.CopyFromBuffer(thumb.AsBuffer());

                        // The JPEG is encoded into an in-memory stream first and then copied into
                        // the file.
                        var encoder = await Windows.Graphics.Imaging.BitmapEncoder.CreateAsync(Windows.Graphics.Imaging.BitmapEncoder.JpegEncoderId, ras);

                        encoder.SetSoftwareBitmap(encoderInput);

                        await encoder.FlushAsync();

                        // The stream is rewound after encoding so the copy starts at the first
                        // byte and not at the end.
                        ras.Seek(0);

                        await RandomAccessStream.CopyAsync(ras, rasData);

                        await rasData.FlushAsync();
                    }
                }

                _viewModel.ThumbnailItems.Add(new ViewModels.ThumbnailItemViewModel { PageNumber = pageNumber, FilePath = filePath });
              
                // The task completes only when items plus missing pages reach the page count.
                if (_viewModel.ThumbnailItems.Count() + _missingCount == _pageCount)
                {
                    disposeThumbnailListener();
                    _tcs.TrySetResult(true);
                    return;
                }

            }
            else
            {
                // A page without a thumbnail adds no item but still counts toward completion.
                _missingCount++;
                if (_viewModel.ThumbnailItems.Count() + _missingCount == _pageCount)
                {
                    disposeThumbnailListener();
                    _tcs.TrySetResult(true);
                }
            }

        }

        private string getThumbBasePath()
        {
            var fileName = Path.GetFileNameWithoutExtension(_pdfViewCtrl.GetDoc().GetFileName());
            // AppDataDirectory comes from Xamarin.Essentials. The path ends in thumbs plus the
            // document's base file name.
            return Xamarin.Essentials.FileSystem.AppDataDirectory + "\\thumbs\\" + fileName;
        }

        /// <summary>
        /// Static, so it can cancel pending thumbnail requests on any control without needing a
        /// ThumbnailList instance.
        /// </summary>
        public static void CancelAllRequests(pdftron.PDF.PDFViewCtrl pdfViewCtrl)
        {
            pdfViewCtrl.CancelAllThumbRequests();
        }

        private void addThumbnailListener()
        {
            _pdfViewCtrl.OnThumbnailGenerated += _pdfViewCtrl_OnThumbnailGenerated;
        }

        private void disposeThumbnailListener()
        {
            _pdfViewCtrl.OnThumbnailGenerated -= _pdfViewCtrl_OnThumbnailGenerated;
        }
    }
}
