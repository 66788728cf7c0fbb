/*
 * Exports the open PDF to a file the user picks, then offers to open that file in another app.
 * SaveAsAndOpenLauncher builds a suggested name and shows the save picker. If the user confirms,
 * it either saves the in-memory document with its annotations or copies the file the document came
 * from. It then shows the app chooser for the new file. Any exception along the way is logged and
 * swallowed, so the returned task always completes normally.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.System;
using System.IO;
using Windows.Storage.Pickers;
using Windows.UI.Popups;
using System.Threading.Tasks;
using pdftron.PDF;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;

namespace MinoVan.Client.App.UWP.PdfViewer
{
    public sealed class ExportPdfInteraction
    {
        private PDFDoc _pdfDocument;
        private PdfViewerViewModel _viewModel;
        private ILoggerService _loggerService;

        public ExportPdfInteraction(ILoggerService loggerService)
        {
            _loggerService = loggerService;
        }

        public async Task SaveAsAndOpenLauncher(PDFDoc pdfDocument, PdfViewerViewModel viewModel, bool includeAnnotations = true)
        {
            _pdfDocument = pdfDocument;
            _viewModel = viewModel;

            try
            {
                // The suggested name keeps the source name and adds the time of day, so "plan.pdf"
                // exported at 14:05:09 becomes "plan_copy_140509.pdf". If the selected item is not
                // an OverviewItem, the cast yields null and the resulting exception is caught
                // below.
                var copiedFileName = Path.GetFileNameWithoutExtension((_viewModel.AttachmentContext.SelectedOverviewItem as OverviewItem).FileName)
                    + "_copy_"
                    + DateTime.Now.ToString("HHmmss") + ".pdf";
                var savedFile = await pickFileSaveLocation(copiedFileName);

                // The save picker returns null when the user cancels, and then nothing is written
                // or launched.
                if (savedFile != null)
                {
                    if (includeAnnotations)
                    {
                        // An incremental save appends the in-memory changes, such as annotations,
                        // to the document data written to the picked file.
                        await _pdfDocument.SaveAsync(savedFile, pdftron.SDF.SDFDocSaveOptions.e_incremental);
                    }

                    // if unflattened copy the original file
                    else
                    {
                        await copyOriginalFile(savedFile);
                    }

                    await this.showLauncherForSavedFile(savedFile);
                }

            }

            catch (Exception ex)
            {
                this._loggerService.LogError("Error when exporting file", ex);
            }
        }

        private async Task copyOriginalFile(StorageFile pickedFile)
        {
            var filePath = this._viewModel.AttachmentContext.PdfFilePath;
            var storageFile = await StorageFile.GetFileFromPathAsync(filePath);
            // Overwrites the file the picker created with the source file on disk, so in-memory
            // edits are left out.
            await storageFile.CopyAndReplaceAsync(pickedFile);
        }

        private async Task<StorageFile> pickFileSaveLocation(string fileName)
        {
            var savePicker = new Windows.Storage.Pickers.FileSavePicker();
            savePicker.CommitButtonText = "Save";
            savePicker.FileTypeChoices.Add("PDF Document", new List<string>() { ".pdf" });
            savePicker.SuggestedFileName = fileName;
            return await savePicker.PickSaveFileAsync();
        }

        private async Task showLauncherForSavedFile(StorageFile savedFile)
        {
            var launcherOptions = new LauncherOptions();
            // Shows the system app chooser instead of opening the default handler directly.
            launcherOptions.DisplayApplicationPicker = true;
            await Windows.System.Launcher.LaunchFileAsync(savedFile, launcherOptions);
        }
    }
}
