/*
 * Shows a downloaded file in a page backed by a view model resolved from DependencyService, and
 * sizes the master column and the search bar from the display orientation and device idiom. That
 * sizing runs at construction, when the display orientation changes and whenever the page is given
 * a size. OnAppearing attaches the display, messaging-center and connectivity handlers and tells
 * both panes the page appeared, and OnDisappearing undoes each of these. On leaving, the view
 * model is disposed and two messages are sent. Export choices and thumbnail requests are passed on
 * to the messaging center or to the view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using Xamarin.Essentials;
using MinoVan.Client.App.Services;

namespace MinoVan.Client.App.Views
{
    /// <summary>
    /// Pdf viwer page using to show downloaded pdf files.
    /// </summary>
#pragma warning disable RCS1037 // Remove trailing white-space.
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfViewerPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext for the page's XAML, and disposed both on disappearing and on
        /// back press.
        /// </summary>
        private PdfViewerViewModel _viewModel;
        /// <summary>
        /// Last orientation acted on. The display-change handler compares against it, so layout is
        /// only redone when the orientation really changes.
        /// </summary>
        private DisplayOrientation _displayOrientation;

        public PdfViewerPage(DownloadInfo fileInfo)
        {
            // The file info is set before SetAttachmentContext runs, so that call sees the file.
            _viewModel = DependencyService.Resolve<PdfViewerViewModel>();
            _viewModel.DownloadFileInfo = fileInfo;
            _viewModel.SetAttachmentContext();

            // BindingContext is assigned before InitializeComponent, so the XAML bindings find the
            // view model as they are built.
            BindingContext = _viewModel;
            InitializeComponent();

            // SearBarInPdf is only usable after InitializeComponent has created it. An orientation
            // other than Landscape or Portrait matches neither branch and leaves the XAML sizes as
            // they are.
            _displayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

            //Pdf Search Bar handling
            if (_displayOrientation == DisplayOrientation.Landscape)
            {
                SearBarInPdf.HorizontalOptions = LayoutOptions.Center;
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    // A landscape phone gets a 200 master column and a 300 wide search bar, and
                    // any other idiom gets 300 and 400.
                    _viewModel.GridMasterColumnWidth = 200;
                    SearBarInPdf.WidthRequest = 300;
                }
                else
                {
                    _viewModel.GridMasterColumnWidth = 300;
                    SearBarInPdf.WidthRequest = 400;
                }
            }
            else if (_displayOrientation == DisplayOrientation.Portrait)
            {
                if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                {
                    // In portrait the master column is collapsed to 0 width on every idiom. Only
                    // the search bar width and alignment differ: 350 at the start on a phone, 250
                    // centred otherwise.
                    _viewModel.GridMasterColumnWidth = 0;
                    SearBarInPdf.WidthRequest = 350;
                    SearBarInPdf.HorizontalOptions = LayoutOptions.StartAndExpand;
                }
                else
                {
                    SearBarInPdf.HorizontalOptions = LayoutOptions.Center;
                    _viewModel.GridMasterColumnWidth = 0;
                    SearBarInPdf.WidthRequest = 250;
                }
            }
        }

        protected override void OnAppearing()
        {
            // Keeps the screen awake while the file is open, and OnDisappearing turns this off
            // again.
            DeviceDisplay.KeepScreenOn = true;
            DeviceDisplay.MainDisplayInfoChanged += DeviceDisplay_MainDisplayInfoChanged;
            MasterPane.OnPageAppearing();
            DetailPane.OnPageAppearing();
            // Each subscription made here is removed in OnDisappearing, so reopening the page does
            // not add duplicate handlers.
            MessagingCenterSubscribe();
            //Listen for connectivitychanged.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            DeviceDisplay.KeepScreenOn = false;
            DeviceDisplay.MainDisplayInfoChanged -= DeviceDisplay_MainDisplayInfoChanged;
            _viewModel.Dispose();
            MasterPane.OnPageDisappearing();
            DetailPane.OnPageDisappearing();
            MessagingCenterUnSubscribe();
            //UnSubscribe connectivitychanged.
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            var viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            // These message names must match the strings the subscribers listen for, and the page
            // itself is sent as the sender.
            MessagingCenter.Send(this, "UpdateAttachmentsDownloadStatus");
            MessagingCenter.Send(this, "CheckIsMinutesDownloaded");
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Back closes the viewer as its close button does, through the navigation service, so
            // the current page name follows and a file can be opened again; the view model is
            // disposed here as well as in OnDisappearing, so Dispose can be called twice.
            _viewModel.Dispose();
            _viewModel.ClosePdfViewerCommand.Execute(null);
            // Returning true marks the press as handled, so the default page pop does not run as
            // well as the close command.
            return true;
        }

        private async void exportPdf(object sender, EventArgs e)
        {
            var cancel = Localization.Localize("CANCEL");
            var withAnnotations = Localization.Localize("EXPORT_WITHANNOTATIONS");
            var withoutAnnotations = Localization.Localize("EXPORT_WITHOUTANNOTATIONS");
            var export = Localization.Localize("EXPORT");

            // Cancel returns the cancel label and a dismissed sheet returns null. Neither equals
            // an export label, so nothing is sent.
            var action = await DisplayActionSheet(export, cancel, null, withAnnotations, withoutAnnotations);

            if (action == withAnnotations || action == withoutAnnotations)
            {
                // The bool payload is true for "with annotations" and false for "without".
                MessagingCenter.Send(this, "ExportPdf", action == withAnnotations);
            }

        }

        private void showThumbnails(object sender, EventArgs e)
        {
            // The null-conditional call does nothing when no handler has been assigned.
            _viewModel.ShowThumbnailModal?.Invoke();
        }

        #region Pdf - UI Size changes
        /// <summary>
        /// Handles the Pdf devise orientation changes and to invokes while changed regarding UI size changes.
        /// </summary>
        /// <param name="sender">Sender view.</param>
        /// <param name="e">DeviceDisplayEventArgs.</param>
        private void DeviceDisplay_MainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // An Unknown orientation is ignored. In fullscreen the new orientation is still
            // recorded but the layout is left untouched.
            if (_displayOrientation != e.DisplayInfo.Orientation && e.DisplayInfo.Orientation != DisplayOrientation.Unknown)
            {
                _displayOrientation = e.DisplayInfo.Orientation;
                if (!_viewModel.Fullscreen)
                {
                    // Applies the same widths as the constructor for the new orientation.
                    if (e.DisplayInfo.Orientation == DisplayOrientation.Landscape)
                    {
                        SearBarInPdf.HorizontalOptions = LayoutOptions.Center;
                        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                        {
                            _viewModel.GridMasterColumnWidth = 200;
                            SearBarInPdf.WidthRequest = 300;
                        }
                        else
                        {
                            _viewModel.GridMasterColumnWidth = 300;
                            SearBarInPdf.WidthRequest = 400;
                        }
                    }
                    else if (e.DisplayInfo.Orientation == DisplayOrientation.Portrait)
                    {
                        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
                        {
                            _viewModel.GridMasterColumnWidth = 0;
                            SearBarInPdf.WidthRequest = 350;
                            SearBarInPdf.HorizontalOptions = LayoutOptions.StartAndExpand;
                        }
                        else
                        {
                            SearBarInPdf.HorizontalOptions = LayoutOptions.Center;
                            _viewModel.GridMasterColumnWidth = 0;
                            SearBarInPdf.WidthRequest = 250;
                        }
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Called to determine the size of the ContentPage.
        /// </summary>
        /// <param name="width">Width changed value.</param>
        /// <param name="height">Height changed value.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout is decided by the allocated size here, not by the reported orientation. For
            // example, 600 wide by 900 high collapses the master column to 0, while 900 by 600
            // sets it to 300 on any idiom.
            if (!_viewModel.Fullscreen)
            {
                if (height > width)
                {
                    _viewModel.GridMasterColumnWidth = 0;
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        // Only on UWP is the search bar resized here: 200 when the page is taller
                        // than wide, 500 otherwise.
                        SearBarInPdf.WidthRequest = 200;
                    }
                }
                else
                {
                    _viewModel.GridMasterColumnWidth = 300;
                    if (Device.RuntimePlatform == Device.UWP)
                    {
                        SearBarInPdf.WidthRequest = 500;
                    }
                }
            }
            
        }

        private void MessagingCenterSubscribe()
        {
            // The view model hides the back button and navigation bar with this message and
            // restores them with ShowTitleView.
            MessagingCenter.Subscribe<PdfViewerViewModel>(this, "HideTitleView", (sender) =>
            {
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetHasNavigationBar(this, false);
            });

            MessagingCenter.Subscribe<PdfViewerViewModel>(this, "ShowTitleView", (sender) =>
            {
                NavigationPage.SetHasBackButton(this, true);
                NavigationPage.SetHasNavigationBar(this, true);
            });
        }

        private void MessagingCenterUnSubscribe()
        {
            // Unsubscribing needs the same sender type and message name used when subscribing, or
            // the handlers stay attached.
            MessagingCenter.Unsubscribe<PdfViewerViewModel>(this, "HideTitleView");
            MessagingCenter.Unsubscribe<PdfViewerViewModel>(this, "ShowTitleView");
        }

        private void SearBarInPdf_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only clearing the text reaches the view model here. Non-empty text does not start a
            // search from this handler.
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                _viewModel.ClearSearchPdf(e.NewTextValue);
            }
        }

    }
}
#pragma warning restore RCS1037 // Remove trailing white-space.
