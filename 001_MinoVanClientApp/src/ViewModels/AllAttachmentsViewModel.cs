/*
 * Backs the list of a meeting's attachments. The list arrives by message, and each attachment can
 * be opened in the PDF viewer when already downloaded, downloaded on demand, or deleted locally; a
 * "download all" command fetches the missing files one after another. Download state lives on each
 * Attachment (IsFileDownLoaded, DownloadProgress, IsProgressVisible) and is changed by
 * DownloadManager callbacks. File locations come from SetFileDetail, which combines the attachment
 * with the current meeting in MinoVanContext. A batch download is a chain: each download's
 * completion callback starts the next one by index into UnLoadedFiles.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.Views;
using MinoVan.Client.App.WebCallbackServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class AllAttachmentsViewModel : BasePropertyChanged, IDisposable
    {
        ISecureStorageService _secureStorage;
        private readonly INavigationService _navigationService;
        private readonly ViewNavigationService _viewNavigationService;
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        AttachmentRelativePathHelper _attachmentRelativePath;
        FileStorageService _fileStorageService;

        private DownloadInfo _downloadFileInfo;

        ObservableCollection<Attachment> _allAttachments;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        /// <summary>
        /// Index into UnLoadedFiles of the file being batch-downloaded.
        /// DownloadAllAttachmentClicked resets it to 0 for each batch, and DownloadNextFile
        /// advances it.
        /// </summary>
        private int _currentDownlaodNumber;
        /// <summary>
        /// Snapshot of the attachments not yet downloaded at the moment "download all" was pressed.
        /// Later deletions do not add to it.
        /// </summary>
        ObservableCollection<Attachment> _unLoadedFiles;
        public ObservableCollection<Attachment> UnLoadedFiles
        {
            get => _unLoadedFiles;
            set
            {
                _unLoadedFiles = value;
                OnPropertyChanged(nameof(UnLoadedFiles));
            }
        }

        public int CurrentDownlaodNumber
        {
            get => _currentDownlaodNumber;
            set
            {
                _currentDownlaodNumber = value;
                OnPropertyChanged(nameof(CurrentDownlaodNumber));
            }
        }

        public bool HaveInternet
        {
            get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            }
        }
        public GridLength ViewHeaderHeight
        {
            get => _viewHeaderHeight;
            set
            {
                if (_viewHeaderHeight.Equals(value)) return;
                _viewHeaderHeight = value;
                OnPropertyChanged("ViewHeaderHeight");
            }
        }
        public GridLength ViewBodyHeight
        {
            get => _viewBodyHeight;
            set
            {
                if (_viewBodyHeight.Equals(value)) return;
                _viewBodyHeight = value;
                OnPropertyChanged("ViewBodyHeight");
            }
        }
        /// <summary>
        /// Replaced as a whole by the "SetAllAttachmentList" message. The setter skips assigning
        /// the same reference again.
        /// </summary>
        public ObservableCollection<Attachment> AllAttachments
        {
            get => _allAttachments;
            set
            {
                if (_allAttachments == value)
                    return;
                _allAttachments = value;
                OnPropertyChanged(nameof(AllAttachments));
            }
        }

        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value)
                    return;
                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }

        #region Command

        public IAsyncCommand<Attachment> OpenAttachmentSelectedCommand { get; set; }
        /// <summary>
        /// A plain synchronous Command, because deleting does no awaited work.
        /// </summary>
        public Command<Attachment> DeleteAttachmentSelectedCommand { get; set; }
        public Command CloseAllAttachmentCommand { get; set; }
        public IAsyncCommand AllAttachmentsBackButtonCommand { get; set; }
        public IAsyncCommand DownloadAllAttachmentCommand { get; set; }
        #endregion Command

        #region Constructors/Initialization/LifeCycle

        private bool IsDisposed = false;
        public AllAttachmentsViewModel()
        {
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _attachmentRelativePath = new AttachmentRelativePathHelper();
            _fileStorageService = new FileStorageService();
            InitailCommands();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }
        private void SetDefaultValues()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(0.6, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.4, GridUnitType.Star);
                    break;
                case TargetIdiom.Desktop:
                    ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
                default:
                    break;
            }
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }
        private void InitailCommands()
        {
            OpenAttachmentSelectedCommand = new AsyncCommand<Attachment>((attachment) => OpenAttachmentSelected(attachment));
            DeleteAttachmentSelectedCommand = new Command<Attachment>((attachment) =>
            {
                DeleteAttachmentSelected(attachment);
            });
            CloseAllAttachmentCommand = new Command(CloseAllAttachmentClicked);
            AllAttachmentsBackButtonCommand = new AsyncCommand(AllAttachmentsBackButtonClicked);
            DownloadAllAttachmentCommand = new AsyncCommand(DownloadAllAttachmentClicked);
        }

        #endregion Constructors/Initialization/LifeCycle

        #region Command Action

        /// <summary>
        /// Starts only the first download of the batch; each completion callback starts the next
        /// one. If nothing is missing, nothing starts. For example, 5 attachments with 2 already
        /// downloaded give a snapshot of 3, and the batch begins at index 0.
        /// </summary>
        private async Task DownloadAllAttachmentClicked()
        {
            UnLoadedFiles = (AllAttachments.Where(attachment => !attachment.IsFileDownLoaded)).ToObservableCollection();
            
            if (UnLoadedFiles != null && UnLoadedFiles.Count > 0)
            {
                CurrentDownlaodNumber = 0;
               await DownloadMultiAttachment(UnLoadedFiles[CurrentDownlaodNumber]);
            }
        }
        private void CloseAllAttachmentClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
        }

        /// <summary>
        /// Scrolls back to the meeting detail before closing the attachments view.
        /// </summary>
        private async Task AllAttachmentsBackButtonClicked()
        {
            
            await _viewNavigationService.ScrollToMeetingDetailAsync();
            CloseAllAttachmentClicked();
        }

        /// <summary>
        /// Leaves alone any file that MinoVanContext lists as currently loading, matched by file
        /// name. The path is the relative folder plus "/" plus the file name. Only when removal
        /// succeeds are the matching attachments marked as not downloaded and this attachment's
        /// progress reset.
        /// </summary>
        private void DeleteAttachmentSelected(Attachment attachment)
        {
            var fileDetail = SetFileDetail(attachment);
            // The comparison with true makes a null LoadingAttachment list count as "not loading".
            if (MinoVanContext.Instance.LoadingAttachment?.Contains(fileDetail.FileName) != true)
            {
                var path = _fileStorageService.GetCorrectRelativePath(fileDetail) + "/" + fileDetail.FileName;

                if (!string.IsNullOrEmpty(path)
                    && _fileStorageService.RemoveFile(path))
                {
                    SetAttacmentIsNotDownloaded(attachment.FileName);
                    attachment.DownloadProgress = 0;
                }
            }
        }
        /// <summary>
        /// Matches by FileName, so every attachment sharing that name is reset, not only the one
        /// deleted.
        /// </summary>
        private void SetAttacmentIsNotDownloaded(string fileName)
        {
            foreach (var attachment in AllAttachments)
            {
                if (attachment.FileName == fileName)
                {
                    attachment.IsFileDownLoaded = false;
                }
            }
        }
        /// <summary>
        /// A downloaded file opens in the PDF viewer unless that page is already current. Otherwise
        /// the file is downloaded, and DownloadAttachment opens it once it is saved.
        /// </summary>
        private async Task OpenAttachmentSelected(Attachment attachment)
        {
            var fileDetail = SetFileDetail(attachment);
            if (attachment.IsFileDownLoaded)
            {
                if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                {
                    await _navigationService.OpenFileOnPdfViewer(fileDetail);
                }
            }
            else
            {
                // attachment is ready to download
                await DownloadAttachment(attachment, fileDetail);
            }
        }

        /// <summary>
        /// Returns at once if the file is already loading. StartDownload is not awaited, so this
        /// method returns while the download runs; the progress and completion callbacks update the
        /// attachment later.
        /// </summary>
        private async Task DownloadAttachment(Attachment attachment, FileDetail fileDetail)
        {
            if (MinoVanContext.Instance.LoadingAttachment.Contains(fileDetail.FileName)) return;

            DownloadManager downloadManager = new DownloadManager();
            downloadManager.OnProgressUpdate = new Action<DownloadProgressUpdate>((progress) =>
            {
                // Percentage is scaled by 100, so 45 becomes 0.45.
                attachment.DownloadProgress = (progress.Percentage / 100.0);
            });
            downloadManager.OnCompleted = new Action<DownloadResult>(async (DownloadResult result) =>
            {
                if (result.FileSaved)
                {
                    attachment.IsProgressVisible = false;
                    attachment.IsFileDownLoaded = true;
                    attachment.DownloadProgress = 100;
                    // Opens the saved file unless the PDF viewer page is already showing, so it is
                    // not pushed twice.
                    if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                        await _navigationService.OpenFileOnPdfViewer(fileDetail);
                }
            });

            // An expired token is refreshed before the access token is read, so the download
            // request carries the current token.
            var checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();

            if (checkTokenIsExpired)
            {
                MinoVanService minovanService = new MinoVanService();
                await minovanService.RefreshToken();
            }
            string accessToken = await MinoVanContext.Instance.GetAccessToken();
            string idProperty = "attachmentId";
            DownloadInfo downloadInfo = downloadManager.SetAttachmentDownloadInfo(attachment, fileDetail, accessToken,idProperty);
            downloadManager.StartDownload(downloadInfo);
        }
        /// <summary>
        /// Batch variant of DownloadAttachment. It does not check LoadingAttachment and never opens
        /// the file. On completion it marks the attachment downloaded only if saved, hides the
        /// progress bar either way, and then hands off to DownloadNextFile.
        /// </summary>
        private async Task DownloadMultiAttachment(Attachment attachment)
        {
            
            DownloadManager downloadManager = new DownloadManager();
            downloadManager.OnProgressUpdate = new Action<DownloadProgressUpdate>((progress) =>
            {
                attachment.DownloadProgress = (progress.Percentage / 100.0);
            });
            downloadManager.OnCompleted = new Action<DownloadResult>(async (DownloadResult result) =>
            {
                if (result.FileSaved)
                    attachment.IsFileDownLoaded = true;
                attachment.IsProgressVisible = false;

                if (UnLoadedFiles != null)
                {
                    await DownloadNextFile(attachment);
                }
            });

            var checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();

            if (checkTokenIsExpired)
            {
                MinoVanService minovanService = new MinoVanService();
                await minovanService.RefreshToken();
            }
            string accessToken = await MinoVanContext.Instance.GetAccessToken();
            string idProperty = "attachmentId";

            var fileDetail = SetFileDetail(attachment);
            DownloadInfo downloadInfo = downloadManager.SetAttachmentDownloadInfo(attachment, fileDetail, accessToken, idProperty);
            
            downloadManager.StartDownload(downloadInfo);
        }
        /// <summary>
        /// Advances the index first and continues only if the file just finished was saved and the
        /// new index is in range. With 3 files, finishing index 2 makes the number 3, which is not
        /// less than 3, so the chain stops. An unsaved file also stops the chain, and the remaining
        /// files are not attempted.
        /// </summary>
        private async Task DownloadNextFile(Attachment attachment)
        {
            CurrentDownlaodNumber += 1;
            if (attachment.IsFileDownLoaded && UnLoadedFiles.Count != 0 && CurrentDownlaodNumber < UnLoadedFiles.Count)
            {
                await DownloadMultiAttachment(UnLoadedFiles[CurrentDownlaodNumber]);
            }
        }
        /// <summary>
        /// Rechecks every attachment against local storage. Files that are found get progress 0 and
        /// a hidden progress bar; for files that are missing, only IsFileDownLoaded is set to
        /// false.
        /// </summary>
        private async Task CheckIfAllFileDownloaded()
        {
            foreach (var item in AllAttachments)
            {
                var fileDetail = SetFileDetail(item);
                item.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);
                if (item.IsFileDownLoaded)
                {
                    item.DownloadProgress = 0;
                    item.IsProgressVisible = false;
                }
            }
        }

        /// <summary>
        /// Combines the current meeting's Id, Title and AllUsers with the attachment's Id and
        /// TenantId, so the result depends on MinoVanContext.Instance.CurrentMeeting being set.
        /// </summary>
        private FileDetail SetFileDetail(Attachment attachment)
        {
            FileDetail fileDetail = new FileDetail(
                    MinoVanContext.Instance.CurrentMeeting.Id,
                    MinoVanContext.Instance.CurrentMeeting.Title,
                    attachment.Id,
                    false,
                    attachment.TenantId,
                    MinoVanContext.Instance.CurrentMeeting.AllUsers);

            return fileDetail;
        }

        #endregion Command Action

        #region Event Subscriptions
        void SubscribeMessagCenter()
        {

            // Each message replaces the whole list with a new collection built from the sent list.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, List<Attachment>>(this, "SetAllAttachmentList", (sender, attachmentList) =>
            {
                AllAttachments = attachmentList.ToObservableCollection();
            });
            // Sent by the PDF viewer page; triggers a recheck of download status against local
            // storage.
            MessagingCenter.Subscribe<PdfViewerPage>(this, "UpdateAttachmentsDownloadStatus", async (sender ) =>
            {
                await CheckIfAllFileDownloaded();
            });
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });
            // Same orientation rule as the account screen: only phones resize, using a 1:9 star
            // split in landscape and a 50-unit absolute header in portrait.
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
            {
                IsLandScapeMode = isLandScapeMode;
                if (IsLandScapeMode)
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9, GridUnitType.Star);
                    }
                }
                else
                {
                    if (Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(50, GridUnitType.Absolute);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }

            });
        }
        /// <summary>
        /// Must list the same sender types and message names as SubscribeMessagCenter, or those
        /// handlers stay registered.
        /// </summary>
        void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, List<Attachment>>(this, "SetAllAttachmentList");
            MessagingCenter.Unsubscribe<PdfViewerPage>(this, "UpdateAttachmentsDownloadStatus");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
        }
        #endregion Event Subscriptions

        #region Clean-up

        /// <summary>
        /// Removes the four subscriptions. Downloads already started keep running and still invoke
        /// their callbacks.
        /// </summary>
        public void Dispose() { UnSubscribeMessagCenter(); IsDisposed = true; }

        #endregion Clean-up
    }
}
