/*
 * View model behind a PDF viewer page. It holds the bindable state for paging, search, side panes,
 * fullscreen and annotation sharing, and passes search actions to subscribers through
 * MessagingCenter. Setup runs in order: assign DownloadFileInfo, call SetAttachmentContext to
 * build the meeting overview list and restore the saved pane, then call DocumentLoaded once the
 * view knows the page count, which clears annotations and starts a one-minute sync loop.
 * Annotation changes reported by the view are saved locally and synced. Sync results are merged
 * into Annotations and handed back to the view through UpdateAnnotationsOnPdf. Dispose cancels the
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.WebCallbackServices;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using Xamarin.Essentials;
using Attachment = MinoVan.Client.App.Models.Attachment;

namespace MinoVan.Client.App.ViewModels
{
    public class PdfViewerViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Replaced every time a share panel is built, by shareAnnotation or
        /// editSharingSettingsCommand. It is called with the chosen share type, the users and
        /// whether anything changed. Both assigned callbacks do nothing when that flag is false.
        /// </summary>
        public Action<ShareType, IEnumerable<UserViewModel>, bool> OnSubmit;

        private ILoggerService _loggerService;
        private IAnnotationSyncService _syncService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Set at the start of each sync and cleared when the loop is stopped. The loop syncs when
        /// this is null or old enough, and passes HasValue as isSilentError, so the first sync
        /// after a restart is not silent and later ones are.
        /// </summary>
        private DateTime? _lastSyncDate;
        /// <summary>
        /// While a sync is awaiting, further syncAnnotations calls see this flag and return at once
        /// instead of running a second sync.
        /// </summary>
        private bool _busySyncing;
        /// <summary>
        /// A new source is created on each start of the sync loop, and the loop checks it on every
        /// tick. Cancelling it, or leaving it null, makes the ticks return without syncing.
        /// </summary>
        private CancellationTokenSource _syncCancellationTokenSource;
        private List<OverviewItem> _overviewItems;
        private ObservableCollection<SwitchCellViewModel<UserViewModel>> _switches;
        private DownloadInfo _downloadFileInfo;
        private string _explanationShareAnnotion;
        /// <summary>
        /// Created in the constructor to run syncAnnotations with isSilentError false, so errors
        /// from a sync started by hand are not silenced.
        /// </summary>
        public IAsyncCommand SyncAnnotationsCommand;
        public Command EditSharingSettingsCommand;
        public Command<AnnotationViewModel> ShareAnnotationCommand;
        public Command<AnnotationViewModel> DeleteAnnotationCommand;
        #region Propeties

        /// <summary>
        /// Copied from the annotation's own settings or from the attachment-level settings whenever
        /// a share panel is opened.
        /// </summary>
        public MinoVan.Models.Shared.Enums.ShareType ShareType { get; set; }

        public DownloadInfo DownloadFileInfo
        {
            get => _downloadFileInfo;
            set
            {
                _downloadFileInfo = value;
                OnPropertyChanged();
            }
        }
        public string ExplanationShareAnnotion
        {
            get => _explanationShareAnnotion;
            set
            {
                _explanationShareAnnotion = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<SwitchCellViewModel<UserViewModel>> Switches
        {
            get => _switches;
            set
            {
                _switches = value;
                OnPropertyChanged();
            }
        }
        public List<OverviewItem> OverviewItems
        {
            get => _overviewItems;
            set
            {
                _overviewItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Pops the current page through the navigation service.
        /// </summary>
        public IAsyncCommand ClosePdfViewerCommand { get; set; }
        public Command ChangeTitleViewCommannd
        {
            get
            {
                return _changeTitleViewCommannd;
            }
            set
            {
                _changeTitleViewCommannd = value;
            }
        }
        public Command ToggleToolbarCommand { get; set; }
        public Command DownSearchCommannd
        {
            get
            {
                return _downSearchCommannd;
            }
            set
            {
                _downSearchCommannd = value;
            }
        }
        public Command UpSearchCommannd
        {
            get
            {
                return _upSearchCommannd;
            }
            set
            {
                _upSearchCommannd = value;
            }
        }
        public Command<object> SearchBarCommand
        {
            get
            {
                // Created on first read if none was assigned. It passes its parameter to SearcPdf,
                // which ignores anything that is not a non-empty string.
                return _searchBarCommand ?? (_searchBarCommand = new Command<object>((searchText) => SearcPdf(searchText)));
            }
            set
            {
                _searchBarCommand = value;
            }
        }
        #endregion

        private string _fileRelativePath;
        /// <summary>
        /// Set by the view. DeleteAnnotationCommand only forwards the annotation here, so this
        /// class removes nothing on that path by itself.
        /// </summary>
        public Action<AnnotationViewModel> DeleteAnnotation;
        /// <summary>
        /// Receives the whole converted result of each sync, including annotations marked deleted,
        /// so the view can redraw or remove them.
        /// </summary>
        public Action<List<AnnotationViewModel>> UpdateAnnotationsOnPdf;

        private FileStorageService _fileStorageService;
        /// <summary>
        /// Set in DocumentLoaded from AttachmentContext.RelativePath.
        /// </summary>
        public string CurrentlyLoadedFilePath { get; set; }
        /// <summary>
        /// Invoked when the share panel for a single annotation opens.
        /// </summary>
        public Action ResetTools;
        /// <summary>
        /// Invoked from the Fullscreen setter with the opposite of the new fullscreen state, so
        /// leaving fullscreen passes true.
        /// </summary>
        public Action<bool> ToggleThumbnailSlider;
        public Action ShowThumbnailModal;

        private Command _changeTitleViewCommannd;

        private Command _downSearchCommannd;

        private Command _upSearchCommannd;

        private Command<object> _searchBarCommand;

        private bool _isTitleViewContainer;
        /// <summary>
        /// Starts true. ToggleToolbar sets it false on entering fullscreen and true on leaving.
        /// </summary>
        public bool IsTitleViewContainer
        {
            get
            {
                return _isTitleViewContainer;
            }
            set
            {
                if (_isTitleViewContainer != value)
                {
                    _isTitleViewContainer = value;
                    OnPropertyChanged();
                }
            }
        }

        private async Task ClosePdfViewerClicked()
        {
             await _navigationService.PopAsync(true);
        }
        /// <summary>
        /// Null until SetAttachmentContext runs. DocumentLoaded, syncing and every annotation
        /// method read it, so they must only be called after it is set.
        /// </summary>
        public AttachmentContextViewModel AttachmentContext { get; set; }
        /// <summary>
        /// Annotations currently known for the open file. Events from the view match entries by
        /// StringId; sync results match them by LocalIdentifier.
        /// </summary>
        public ObservableCollection<AnnotationViewModel> Annotations { get; set; }
        public ObservableCollection<OutlineItemViewModel> OutlineItems { get; set; }
        public ObservableCollection<ThumbnailItemViewModel> ThumbnailItems { get; set; }

        private AnnotationViewModel _selectedAnnotation;
        public AnnotationViewModel SelectedAnnotation
        {
            get { return _selectedAnnotation; }
            set
            {
                if (_selectedAnnotation != value)
                {
                    _selectedAnnotation = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _searchBarText;

        public string SearchBarText
        {
            get
            {
                return _searchBarText;
            }
            set
            {
                if (_searchBarText != value)
                {
                    _searchBarText = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool OutlineLoaded { get; set; }
        public bool ShowThumbnailSlider { get; set; }
        /// <summary>
        /// Toggles between the search bar and the standard title view. An empty search string is
        /// always sent first on SearchPdfText, in both directions. Opening the bar also empties
        /// SearchBarText, but SearchText keeps the last term.
        /// </summary>
        void ChangeTitleView()
        {
            MessagingCenter.Send(this, "SearchPdfText", "");
            if (!SearchBarVisible)
            {
                SearchBarVisible = true;
                StandardTitleViewPdfVisible = false;
                SearchBarText = "";
            }
            else
            {
                StandardTitleViewPdfVisible = true;
                SearchBarVisible = false;
            }
        }

        /// <summary>
        /// Sends false on MoveSearchUpDown; UpSearch sends true. The flag is the only difference
        /// between the two.
        /// </summary>
        public void DownSearch()
        {
            MessagingCenter.Send(this, "MoveSearchUpDown", false);
        }

        public void UpSearch()
        {
            MessagingCenter.Send(this, "MoveSearchUpDown", true);
        }
        public void ClearSearchPdf(string searchWord)
        {
            MessagingCenter.Send(this, "SearchPdfText", searchWord);
        }

        /// <summary>
        /// Null, non-string and empty input are ignored. Otherwise the term is stored in SearchText
        /// and broadcast on SearchPdfText.
        /// </summary>
        private void SearcPdf(object searchText)
        {
            string openPath = searchText as string;
            if (!string.IsNullOrEmpty(openPath))
            {
                SearchText = openPath;
                MessagingCenter.Send(this, "SearchPdfText", openPath);
            }
        }

        private bool _fullscreen;

        /// <summary>
        /// The setter keeps HasNavigationBar the opposite of Fullscreen and tells the thumbnail
        /// slider to show when not fullscreen. The constructor writes the field directly, so
        /// neither callback runs at construction.
        /// </summary>
        public bool Fullscreen
        {
            get { return _fullscreen; }
            set
            {
                if (_fullscreen != value)
                {
                    _fullscreen = value;
                    HasNavigationBar = !(value);
                    OnPropertyChanged("Fullscreen");
                    ToggleThumbnailSlider?.Invoke(!_fullscreen);
                }
            }
        }

        private int _pageNumber;

        /// <summary>
        /// Also raises PageNumberText because that text is built from this value. For example, page
        /// 3 of 12 reads "3 / 12".
        /// </summary>
        public int PageNumber
        {
            get { return _pageNumber; }
            set
            {
                if (_pageNumber != value)
                {
                    _pageNumber = value;
                    OnPropertyChanged(nameof(PageNumberText));
                    OnPropertyChanged();
                }
            }
        }

        private int _pageCount;

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount != value)
                {
                    _pageCount = value;
                    OnPropertyChanged(nameof(PageNumberText));
                    OnPropertyChanged();
                }
            }
        }

        private string _searchText;

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Filled by DocumentLoaded and handed to the sync service in SetSyncSettings before each
        /// sync.
        /// </summary>
        public Dictionary<int, double> PageHeightList { get; set; }

        public string PageNumberText
        {
            get { return $"{_pageNumber} / {_pageCount}"; }
        }

        /// <summary>
        /// Starts at 10 on every side. With the annotation bar shown, an iOS tablet sets the bottom
        /// to 50 while an iOS phone keeps 10, Android adds 8 (18), and UWP adds 40 (50). The
        /// thumbnail slider then adds 40, so Android with both comes to 10+8+40 = 58. Only the
        /// ShowAnnotationBar setter raises a change for this property, because ShowThumbnailSlider
        /// is a plain auto-property.
        /// </summary>
        public Thickness MarginThatAvoidsAnnotationBarOverlap
        {
            get
            {
                var margin = new Thickness(10);
                if (ShowAnnotationBar)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        if (Device.Idiom == TargetIdiom.Tablet) margin.Bottom = 50;
                    if (Device.RuntimePlatform == Device.Android) margin.Bottom += 8;
                    if (Device.RuntimePlatform == Device.UWP) margin.Bottom += 40;
                }

                if (ShowThumbnailSlider)
                {
                    margin.Bottom += 40;
                }

                return margin;
            }
        }

        private bool _pageNumberIndicatorVisible;

        public bool PageNumberIndicatorVisible
        {
            get { return _pageNumberIndicatorVisible; }
            set
            {
                if (_pageNumberIndicatorVisible != value)
                {
                    _pageNumberIndicatorVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _hasNavigationBar;

        public bool HasNavigationBar
        {
            get { return _hasNavigationBar; }
            set
            {
                if (_hasNavigationBar != value)
                {
                    _hasNavigationBar = value;
                    OnPropertyChanged();
                }
            }
        }

        private int _selectedPaneIndex;

        public int SelectedPaneIndex
        {
            get { return _selectedPaneIndex; }
            set
            {
                if (_selectedPaneIndex != value)
                {
                    _selectedPaneIndex = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Index 0 shows the agenda overview, 1 the annotation list and 2 the document outline; any
        /// other value hides all three. The index is stored under "VisiblePane", keyed by the
        /// user's email, only when savePreference is set and that email is non-empty.
        /// </summary>
        public void SetSelectedPaneIndex(int index, bool savePreference)
        {
            SelectedPaneIndex = index;
            ShowAgendaOverview = index == 0;
            ShowAnnotationList = index == 1;
            ShowDocumentOutline = index == 2;

            if (savePreference && !string.IsNullOrEmpty(AttachmentContext?.CurrentUser?.Emailaddress))
            {
                IPreferencesService _preferencesService = DependencyService.Resolve<IPreferencesService>();
                _preferencesService.Set("VisiblePane", _selectedPaneIndex, AttachmentContext.CurrentUser.Emailaddress);
            }
        }

        private bool _showAnnotationBar;

        /// <summary>
        /// Also raises MarginThatAvoidsAnnotationBarOverlap, since that margin depends on this
        /// flag. The constructor sets the field directly, without notifying.
        /// </summary>
        public bool ShowAnnotationBar
        {
            get { return _showAnnotationBar; }
            set
            {
                if (_showAnnotationBar != value)
                {
                    _showAnnotationBar = value;
                    OnPropertyChanged(nameof(MarginThatAvoidsAnnotationBarOverlap));
                    OnPropertyChanged();
                }
            }
        }

        private bool _showShareAnnotationsView;

        public bool ShowShareAnnotationsView
        {
            get { return _showShareAnnotationsView; }
            set
            {
                if (_showShareAnnotationsView != value)
                {
                    _showShareAnnotationsView = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _showAgendaOverview;

        public bool ShowAgendaOverview
        {
            get { return _showAgendaOverview; }
            set
            {
                if (_showAgendaOverview != value)
                {
                    _showAgendaOverview = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _showAnnotationList;

        public bool ShowAnnotationList
        {
            get { return _showAnnotationList; }
            set
            {
                if (_showAnnotationList != value)
                {
                    _showAnnotationList = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _showDocumentOutline;

        public bool ShowDocumentOutline
        {
            get { return _showDocumentOutline; }
            set
            {
                if (_showDocumentOutline != value)
                {
                    _showDocumentOutline = value;
                    OnPropertyChanged();
                }
            }
        }

        private GridLength _gridMasterColumnWidth;

        /// <summary>
        /// Also raises MasterPaneVisible, which depends on this width. The value starts at 300 in
        /// landscape and 0 otherwise, and ToggleToolbar sets 0 or 300 through GridLength's implicit
        /// conversion from double to an absolute width.
        /// </summary>
        public GridLength GridMasterColumnWidth
        {
            get
            {
                return _gridMasterColumnWidth;
            }
            set
            {
                if (!_gridMasterColumnWidth.Equals(value))
                {
                    _gridMasterColumnWidth = value;
                    OnPropertyChanged(nameof(MasterPaneVisible));
                    OnPropertyChanged();
                }
            }
        }

        private bool _searchBarVisible;

        public bool SearchBarVisible
        {
            get
            {
                return _searchBarVisible;
            }
            set
            {
                if (!_searchBarVisible.Equals(value))
                {
                    _searchBarVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool _standardTitleViewPdfVisible;
        public bool StandardTitleViewPdfVisible
        {
            get
            {
                return _standardTitleViewPdfVisible;
            }
            set
            {
                if (!_standardTitleViewPdfVisible.Equals(value))
                {
                    _standardTitleViewPdfVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        private GridLength _gridDetailColumnWidth;

        public GridLength GridDetailColumnWidth
        {
            get
            {
                return _gridDetailColumnWidth;
            }
            set
            {
                if (!_gridDetailColumnWidth.Equals(value))
                {
                    _gridDetailColumnWidth = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True whenever the width's Value is above zero. A star width such as 1* has Value 1 and
        /// so also counts as visible.
        /// </summary>
        public bool MasterPaneVisible
        {
            get
            {
                return GridMasterColumnWidth.Value > 0;
            }
        }
        #region constructor
        /// <summary>
        /// All services are resolved through DependencyService except the logger, which is passed
        /// in. Several values are written straight to their fields, so no PropertyChanged is raised
        /// for them. The thumbnail slider is shown only on Android, and the annotation bar is
        /// hidden only on iOS phones.
        /// </summary>
        public PdfViewerViewModel(ILoggerService loggerService)
        {
            _busySyncing = false;
            _syncService = DependencyService.Resolve<IAnnotationSyncService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _fileStorageService = new FileStorageService();
            _loggerService = loggerService;
            IsTitleViewContainer = true;
            SyncAnnotationsCommand = new AsyncCommand(() => syncAnnotations(false));
            EditSharingSettingsCommand = new Command(editSharingSettingsCommand);
            ShareAnnotationCommand = new Command<AnnotationViewModel>(shareAnnotation);
            DeleteAnnotationCommand = new Command<AnnotationViewModel>(deleteAnnotation);
            UpSearchCommannd = new Command(UpSearch);
            DownSearchCommannd = new Command(DownSearch);
            ChangeTitleViewCommannd = new Command(ChangeTitleView);
            ClosePdfViewerCommand = new AsyncCommand(ClosePdfViewerClicked);
            _pageNumberIndicatorVisible = true;
            _fullscreen = false;
            _showAgendaOverview = true;
            OutlineLoaded = false;
            ShowThumbnailSlider = Device.RuntimePlatform == Device.Android;
            SelectedAnnotation = null;
            Annotations = new ObservableCollection<AnnotationViewModel>();
            OutlineItems = new ObservableCollection<OutlineItemViewModel>();
            ThumbnailItems = new ObservableCollection<ThumbnailItemViewModel>();
            // Orientation is read only here, once; rotating later does not change this width.
            int gridMasterColumnWidth = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape ? 300 : 0;
            GridMasterColumnWidth = new GridLength(gridMasterColumnWidth);
            GridDetailColumnWidth = new GridLength(1, GridUnitType.Star);
            StandardTitleViewPdfVisible = true;
            ToggleToolbarCommand = new Command(ToggleToolbar);
            OverviewItems = new List<OverviewItem>();
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Phone)
            {
                _showAnnotationBar = false;
            }
            else
            {
                _showAnnotationBar = true;
            }
        }
        #endregion

        /// <summary>
        /// Needs DownloadFileInfo and its FileDetail set beforehand. The file name defaults to
        /// "minutes.pdf". A non-null FileId on a file that is not minutes gives
        /// "&lt;FileId&gt;.pdf" instead: FileId abc gives a RelativePath ending in "/abc.pdf".
        /// </summary>
        public void SetAttachmentContext()
        {
            string fileName = "minutes.pdf";

            if (DownloadFileInfo.FileDetail.FileId != null && !DownloadFileInfo.FileDetail.IsMinutes)
            {
                fileName = DownloadFileInfo.FileDetail.FileId + ".pdf";
            }

            // Appends to the list created in the constructor, and the context built below takes
            // that same list. Calling this method a second time appends the items again.
            CreateOverViewItems(DownloadFileInfo);
            AttachmentContext attachmentContext = new AttachmentContext
            {
                AllUsers = DownloadFileInfo.FileDetail.Users,
                BaseDownloadUrl = new Uri(new Uri(MinoVanContext.Instance.BaseUri), "/api/1.2.0/Attachment/DownloadFile").ToString(),
                CurrentUser = new MinoVan.Client.App.Models.User()
                {
                    Emailaddress = MinoVanContext.Instance.GetLoginUserEmail,
                    Name = MinoVanContext.Instance.GetLoginUserName
                },
                MeetingId = DownloadFileInfo.FileDetail.MeetingId,
                OverviewItems = OverviewItems,
                RelativePath = DownloadFileInfo.RelativePath + "/" + fileName,
                TenantId = DownloadFileInfo.TenantId,
                PreferredLanguage = MinoVanContext.Instance.AppLanguage
            };

            // Wraps the context and picks the selected overview item. Syncing and annotation
            // loading both depend on that selection.
            var tempAttachmentContext = EnrichAttachmentContext(attachmentContext);

            AttachmentContext = tempAttachmentContext;

            IPreferencesService _preferencesService = DependencyService.Resolve<IPreferencesService>();

            // The default 0 opens the agenda overview. Passing false stops the value just read
            // from being written back.
            int index = _preferencesService.Get("VisiblePane", 0, AttachmentContext.CurrentUser.Emailaddress);
            SetSelectedPaneIndex(index, false);
        }

        /// <summary>
        /// Each OverviewItem is wrapped with the context's RelativePath. When no item ends up
        /// CurrentlySelected, SelectedOverviewItem stays null, and then syncAnnotations and
        /// loadAnnotationsForDocument do nothing.
        /// </summary>
        private AttachmentContextViewModel EnrichAttachmentContext(AttachmentContext attachmentContext)
        {
            var tempAttachmentContext = new AttachmentContextViewModel(attachmentContext);

            foreach (OverviewItem overviewItem in attachmentContext.OverviewItems)
            {
                tempAttachmentContext.OverviewItems.Add(new OverviewItemViewModel(overviewItem, attachmentContext.RelativePath));
            }

            // The first item marked CurrentlySelected (the attachment or minutes whose path is the
            // opened one) becomes the selected item.
            tempAttachmentContext.SelectedOverviewItem = tempAttachmentContext.OverviewItems.FirstOrDefault(o => (o as OverviewItemViewModel).CurrentlySelected) as OverviewItemViewModel;

            return tempAttachmentContext;
        }

        /// <summary>
        /// There are three cases. Opening an attachment while the current meeting has a minutes
        /// file adds a minutes entry built from that meeting. Opening minutes adds a minutes entry
        /// from the opened file's own details. Anything else adds none. After that, the topic tree
        /// is appended only when the opened file belongs to the current meeting.
        /// </summary>
        private void CreateOverViewItems(DownloadInfo selectedAttachment)
        {
            //Support: Download full Meeting
            if (!string.IsNullOrEmpty(MinoVanContext.Instance.CurrentMeeting?.MinutesFileName) && !selectedAttachment.FileDetail.IsMinutes)
            {
                // Built from the current meeting, which the ?. check above has already shown to be
                // non-null.
                var fileDetail = SetMinuteFileDetails();

                var relativePath = _fileStorageService.GetCorrectRelativePath(fileDetail);
                OverviewItem item = new OverviewItem()
                {
                    Id = fileDetail.MeetingId,
                    Title = fileDetail.FileName,
                    Depth = 0,
                    EntityType = "minutes",
                    RelativePath = $"{relativePath}/{fileDetail.FileName}",
                    FileName = fileDetail.FileName
                };
                OverviewItems.Add(item);
            }
            //Support: Download Single file from attachment page.
            else if (selectedAttachment.FileDetail.IsMinutes)
            {
                var relativePath = _fileStorageService.GetCorrectRelativePath(selectedAttachment.FileDetail);
                OverviewItem item = new OverviewItem()
                {
                    Id = selectedAttachment.FileDetail.MeetingId,
                    Title = selectedAttachment.FileDetail.MeetingTitle,
                    Depth = 0,
                    EntityType = "minutes",
                    RelativePath = $"{relativePath}/{selectedAttachment.FileName}",
                    FileName = selectedAttachment.FileDetail.MeetingTitle
                };
                OverviewItems.Add(item);
            }

            //Support: Local Meeting is open a fill the it needs to open topics.
            //Support: Download all from attachment recursion
            if (MinoVanContext.Instance.CurrentMeeting != null && DownloadFileInfo.FileDetail.MeetingId == MinoVanContext.Instance.CurrentMeeting.Id)
            {
                foreach (Topic topic in MinoVanContext.Instance.CurrentMeeting.Topics)
                {
                    AddTopicToOverviewList(topic, selectedAttachment);
                }
            }
        }

        /// <summary>
        /// Describes the current meeting's minutes with no file id and the meeting's tenant and
        /// users. It requires CurrentMeeting to be non-null.
        /// </summary>
        private FileDetail SetMinuteFileDetails()
        {
            return new FileDetail(MinoVanContext.Instance.CurrentMeeting.Id,
                                MinoVanContext.Instance.CurrentMeeting.Title,
                                null,
                                isMinutes: true,
                                tenantId: MinoVanContext.Instance.CurrentMeeting.TenantId,
                                MinoVanContext.Instance.CurrentMeeting.AllUsers);
        }

        /// <summary>
        /// Keeps the last dot-separated part as the extension, strips ".pdf" and ".zip" anywhere in
        /// the name, then appends the extension. For example, "report.pdf" becomes "report" plus
        /// ".pdf", and "a.zip.pdf" becomes "a.pdf".
        /// </summary>
        private string ConvertFileName(string filename)
        {
            string[] parts = filename.Split('.');
            string last = parts[(parts.Length - 1)];
            return filename.Replace(".pdf", "").Replace(".zip", "").Replace("/[W_]/g", "") + "." + last;

        }
        /// <summary>
        /// One FileDetail, built from the current meeting plus the opened attachment's id and
        /// tenant, gives a single directory for every attachment in this topic tree. Only three
        /// levels are walked: the topic, its subtopics and their subtopics. Anything deeper is not
        /// added.
        /// </summary>
        private void AddTopicToOverviewList(Topic topic, DownloadInfo selectedAttachment)
        {
            var fileDetail = new FileDetail(MinoVanContext.Instance.CurrentMeeting.Id,
                    MinoVanContext.Instance.CurrentMeeting.Title,
                    selectedAttachment.AttachmentId,
                    isMinutes: false,
                    tenantId: selectedAttachment.TenantId,
                    MinoVanContext.Instance.CurrentMeeting.AllUsers);

            var attachmentDirectory = _fileStorageService.GetCorrectRelativePath(fileDetail);

            SetAttachmentOnOverviewItems(topic, selectedAttachment, attachmentDirectory);
            if (topic.SubTopics.Count() != 0)
            {
                foreach (Topic childTopic in topic.SubTopics)
                {
                    SetAttachmentOnOverviewItems(childTopic, selectedAttachment, attachmentDirectory);

                    if (childTopic.SubTopics.Count() != 0)
                    {
                        foreach (Topic grandChildTopic in childTopic.SubTopics)
                        {
                            SetAttachmentOnOverviewItems(grandChildTopic, selectedAttachment, attachmentDirectory);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Depth is 0 for a top topic, 1 when ParentPlaceInList is non-zero, and 2 when
        /// ParentOfParentPlaceInList is non-zero; the second check overrides the first. Each topic
        /// entry is added before its attachments, and the caller visits a parent before its
        /// children, so the flat list reads as a tree in pre-order.
        /// </summary>
        private void SetAttachmentOnOverviewItems(Topic topic, DownloadInfo selectedAttachment, string attachmentdirectory)
        {
            var topicItem = new OverviewItem
            {
                Id = topic.Id,
                Title = topic.Title,
                Depth = 0,
                EntityType = "topic",
                TopicNumber = topic.TopicInListString
            };

            if (topic.ParentPlaceInList != 0)
                topicItem.Depth = 1;

            if (topic.ParentOfParentPlaceInList != 0)
                topicItem.Depth = 2;

            OverviewItems.Add(topicItem);

            // Each attachment sits one level below its topic; under a depth 1 topic, attachments
            // get depth 2.
            foreach (Attachment attachment in topic.Attachments)
            {
                string filename = ConvertFileName(attachment.FileName);
                // Only the attachment whose id equals the opened one is marked CurrentlySelected.
                // RelativePath always ends in "<id>.pdf", while FileName keeps the original
                // extension.
                OverviewItem item = new OverviewItem
                {
                    Id = attachment.Id,
                    Title = attachment.FileName,
                    Depth = 1 + topicItem.Depth,
                    EntityType = "attachment",
                    DownloadProgress = 0,
                    CurrentlySelected = selectedAttachment.AttachmentId == attachment.Id,
                    RelativePath = attachmentdirectory + "/" + attachment.Id.ToString() + ".pdf",
                    FileName = filename,
                    FilePathOfCopy = attachment.FilePathOfCopy
                };
                OverviewItems.Add(item);

            }
        }
        /// <summary>
        /// Called by the view after the PDF loads. PageCount and PageNumber both raise
        /// PageNumberText. loadAnnotationsForDocument is async void, so this method returns before
        /// local cleanup finishes.
        /// </summary>
        public void DocumentLoaded(int pageCount, Dictionary<int, double> pageHeightList, int startPageNr)
        {
            OutlineLoaded = false;
            PageCount = pageCount;
            PageNumber = startPageNr;
            PageHeightList = pageHeightList;
            CurrentlyLoadedFilePath = AttachmentContext.RelativePath;
            loadAnnotationsForDocument();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Used by the share panel's submit callback to save and sync an annotation that was
        /// already built.
        /// </summary>
        public void AddOrUpdateAnnotation(AnnotationViewModel annotation)
        {
            addOrUpdateAnnotation(annotation);
        }
        /// <summary>
        /// For a StringId not seen before, a new annotation is created for the selected overview
        /// item, the logged-in user and the meeting. It is then selected, given the
        /// attachment-level default sharing settings, and saved. For a known StringId, only the
        /// type and XFDF are updated. Both paths save and then sync, and both need
        /// SelectedOverviewItem set.
        /// </summary>
        public void AddOrUpdateAnnotation(string stringId, int pageNumber, AnnotationType annotationType, string xfdfString)
        {
            if (!Annotations.Any(a => a.StringId == stringId))
            {
                var userEmail = MinoVanContext.Instance.GetLoginUserEmail;
                var annotation = new AnnotationViewModel(stringId, pageNumber, annotationType, xfdfString,
                    AttachmentContext.SelectedOverviewItem.Id, userEmail, AttachmentContext.MeetingId);
                Annotations.Add(annotation);
                setAnnotationAsSelectedItem(annotation);

                annotation.SetSharingSettings(AttachmentContext.AnnotationSharingSettings.ShareType, AttachmentContext.AnnotationSharingSettings.Users);
                addOrUpdateAnnotation(annotation);
            }
            else
            {
                var annotation = Annotations.First(a => a.StringId == stringId);
                annotation.Type = annotationType;
                annotation.Update(xfdfString);
                addOrUpdateAnnotation(annotation);
            }
        }

        /// <summary>
        /// An unknown id does nothing. A known one is removed from the list and from local storage
        /// by its LocalIdentifier. No sync is started here.
        /// </summary>
        public void RemoveAnnotation(string uniqueId, int pageNumber)
        {
            var annotation = Annotations.FirstOrDefault(a => a.StringId == uniqueId);
            if (annotation != null)
            {
                Annotations.Remove(annotation);
                var localStorageService = DependencyService.Resolve<IAnnotationLocalStorageService>();
                localStorageService.SetParams(AttachmentContext.CurrentUser.Emailaddress);
                localStorageService.Remove(annotation.LocalIdentifier);
            }
        }

        /// <summary>
        /// An unknown id leaves the selection as it is.
        /// </summary>
        public void SelectAnnotation(string uniqueId, int pageNumber)
        {
            var annotation = Annotations.FirstOrDefault(a => a.StringId == uniqueId);
            if (annotation != null)
                setAnnotationAsSelectedItem(annotation);
        }

        /// <summary>
        /// Clears every Selected flag. SelectedAnnotation itself is kept when
        /// onSelectionChangedEvent is true and is set to null otherwise.
        /// </summary>
        public void DeselectAnnotation(bool onSelectionChangedEvent = false)
        {
            foreach (var annotation in Annotations.Where(a => a.Selected))
                annotation.Selected = false;
            if (!onSelectionChangedEvent)
                SelectedAnnotation = null;
        }

        /// <summary>
        /// Returns without syncing when no overview item is selected or a sync is already running.
        /// The time is recorded before the await, so the loop measures from the start of a sync. A
        /// null result leaves Annotations unchanged. isSilentError only affects the online path.
        /// </summary>
        public async Task syncAnnotations(bool isSilentError)
        {
            if (AttachmentContext.SelectedOverviewItem != null)
            {
                if (_busySyncing)
                    return;
                _busySyncing = true;
                _lastSyncDate = DateTime.Now;
                AttachmentInfo attachmentInfo = new AttachmentInfo(AttachmentContext.SelectedOverviewItem.Id,
                                                                   AttachmentContext.SelectedOverviewItem.FileName,
                                                                   AttachmentContext.SelectedOverviewItem.AttachmentType,
                                                                   AttachmentContext.TenantId);
                _syncService.SetSyncSettings(attachmentInfo, AttachmentContext.CurrentUser.Emailaddress, PageHeightList);

                List<XfdfPdfAnnotation> annotations;

                // With no connection, or in offline mode, annotations are read from local storage
                // alone.
                if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
                    annotations = await _syncService.SyncNow(isSilentError);
                else
                    annotations = await _syncService.GetLocalAnnotations();

                // Only a non-null result is merged; a null result changes nothing here.
                if (annotations != null)
                    syncCompleted(annotations);

                _busySyncing = false;
            }
        }

        /// <summary>
        /// Flipping Fullscreen first also toggles the navigation bar and the thumbnail slider.
        /// Leaving fullscreen always sets the master column to 300, even when it was 0 before, as
        /// in portrait.
        /// </summary>
        private void ToggleToolbar()
        {
            Fullscreen = !Fullscreen;
            if (Fullscreen)
            {
                IsTitleViewContainer = false;
                GridMasterColumnWidth = 0;
            }
            else
            {
                IsTitleViewContainer = true;
                GridMasterColumnWidth = 300;
            }
           
        }

        /// <summary>
        /// Does nothing without a selected overview item. Otherwise it empties the list, has local
        /// storage drop annotations marked deleted for that item, then restarts the loop. Stopping
        /// clears _lastSyncDate, so the next tick syncs with errors shown.
        /// </summary>
        private async void loadAnnotationsForDocument()
        {
            if (AttachmentContext.SelectedOverviewItem != null)
            {
                Annotations.Clear();
                var storageService = DependencyService.Resolve<IAnnotationLocalStorageService>();
                storageService.SetParams(AttachmentContext.CurrentUser.Emailaddress);
                await storageService.ClearDeletedAnnotations(AttachmentContext.SelectedOverviewItem.Id);
                stopAnnotationSyncTimer();
                startAnnotationSyncTimer();
            }
        }

        /// <summary>
        /// The one-minute interval and the token go to the StartNewTaskContinuously helper. On each
        /// tick, a missing or cancelled source returns at once. Otherwise a sync runs on the main
        /// thread when none has been recorded or the Minutes part of the elapsed time is at least
        /// 1.
        /// </summary>
        private void startAnnotationSyncTimer()
        {
            _syncCancellationTokenSource = new CancellationTokenSource();
            var token = _syncCancellationTokenSource.Token;

            Task.Factory.StartNewTaskContinuously(
                () =>
                {
                    if (_syncCancellationTokenSource?.IsCancellationRequested ?? true)
                        return;
                    if (!_lastSyncDate.HasValue || DateTime.Now.Subtract(_lastSyncDate.Value).Minutes >= 1)
                        MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await syncAnnotations(_lastSyncDate.HasValue);
                    });
                }, token, TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// Storage is pointed at the current user before saving. The save and the following sync
        /// run on the main thread without being awaited, so callers return straight away. That sync
        /// does not silence errors.
        /// </summary>
        private void addOrUpdateAnnotation(XfdfPdfAnnotation annotation)
        {
            var storageService = DependencyService.Resolve<IAnnotationLocalStorageService>();
            storageService.SetParams(AttachmentContext.CurrentUser.Emailaddress);
            MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await storageService.Save(annotation);
                await syncAnnotations(false);
            });
        }

        /// <summary>
        /// Clears the previous selection's flag before setting the new one, so this path leaves
        /// only one annotation with Selected set.
        /// </summary>
        private void setAnnotationAsSelectedItem(AnnotationViewModel annotation)
        {
            if (SelectedAnnotation != null)
                SelectedAnnotation.Selected = false;
            annotation.Selected = true;
            SelectedAnnotation = annotation;
        }

        /// <summary>
        /// Builds the share panel for a single annotation: an "All" switch first, then one switch
        /// per user. With ShareType Public every user switch starts on, whatever user.Selected
        /// says.
        /// </summary>
        private void shareAnnotation(AnnotationViewModel annotation)
        {
            ShowShareAnnotationsView = true;
            Switches = new ObservableCollection<SwitchCellViewModel<UserViewModel>>();
            // Gives the view a chance to reset its annotation tools while the panel is open.
            ResetTools?.Invoke();
            ShareType = annotation.SharingSettings.ShareType;

            Switches.Add(new SwitchCellViewModel<UserViewModel>()
            {
                Key = "All",
                Text = Localization.Localize("FORMS_SHAREWITHEVERYONE"),
                On = annotation.SharingSettings.ShareType == ShareType.Public,
                TogglesAllSwitches = true
            });

            foreach (UserViewModel user in annotation.SharingSettings.Users)
            {
                Switches.Add(new SwitchCellViewModel<UserViewModel>()
                {
                    BaseObject = user,
                    Key = user.Emailaddress,
                    Text = user.Name,
                    On = (annotation.SharingSettings.ShareType == ShareType.Public) ? true : user.Selected,
                    TogglesAllSwitches = false
                });
            }

            ExplanationShareAnnotion = Localization.Localize("FORMS_SHAREANNOTATIONEXPLANATION");

            // The callback keeps this annotation. On a change it applies the new sharing, stamps
            // TimeLastModified in UTC, and saves and syncs through the public overload.
            OnSubmit = (shareType, users, isUpdated) =>
            {
                if (isUpdated)
                {
                    annotation.SetSharingSettings(shareType, users);
                    annotation.TimeLastModified = DateTimeOffset.UtcNow;
                    AddOrUpdateAnnotation(annotation);
                }
            };
        }

        private void deleteAnnotation(AnnotationViewModel annotation)
        {
            DeleteAnnotation?.Invoke(annotation);
        }

        /// <summary>
        /// A second call while the panel is open only closes it. This panel edits the
        /// attachment-level defaults that AddOrUpdateAnnotation copies onto each new annotation.
        /// </summary>
        private void editSharingSettingsCommand()
        {
            if (ShowShareAnnotationsView)
            {
                ShowShareAnnotationsView = false;
                return;
            }

            Switches = new ObservableCollection<SwitchCellViewModel<UserViewModel>>();
            ShowShareAnnotationsView = true;
            ShareType = AttachmentContext.AnnotationSharingSettings.ShareType;

            Switches.Add(new SwitchCellViewModel<UserViewModel>()
            {
                Key = "All",
                Text = Localization.Localize("FORMS_SHAREWITHEVERYONE"),
                On = AttachmentContext.AnnotationSharingSettings.ShareType == ShareType.Public,
                TogglesAllSwitches = true
            });

            foreach (UserViewModel user in AttachmentContext.AnnotationSharingSettings.Users)
            {
                Switches.Add(new SwitchCellViewModel<UserViewModel>()
                {
                    BaseObject = user,
                    Key = user.Emailaddress,
                    Text = user.Name,
                    On = (AttachmentContext.AnnotationSharingSettings.ShareType == ShareType.Public) ? true : user.Selected,
                    TogglesAllSwitches = false
                });
            }

            ExplanationShareAnnotion = Localization.Localize("FORMS_SHAREEXPLANATION");

            // On a change, each known user's Selected is taken from the submitted user with the
            // same email. Known users missing from the submission become unselected, and submitted
            // users not in the settings are ignored. Nothing is saved or synced here.
            OnSubmit = (shareType, users, isUpdated) =>
            {
                if (isUpdated)
                {
                    AttachmentContext.AnnotationSharingSettings.ShareType = shareType;

                    foreach (UserViewModel user in AttachmentContext.AnnotationSharingSettings.Users)
                    {
                        user.Selected = users.FirstOrDefault(u => u.Emailaddress == user.Emailaddress)?.Selected ?? false;
                    }
                }
            };
        }


        /// <summary>
        /// Runs on the main thread. Each result is wrapped with AllUsers and with whether its
        /// author email equals the current user's, ignoring case. Merging goes by LocalIdentifier:
        /// a known entry marked deleted is removed, a known entry otherwise is updated in place,
        /// and a new entry is added unless marked deleted. Local entries missing from the result
        /// stay.
        /// </summary>
        private void syncCompleted(List<XfdfPdfAnnotation> annotations)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var tempAnnotations = annotations
                    .Select(a => new AnnotationViewModel(a, AttachmentContext.AllUsers, 
                        string.Equals(a.AuthorEmail, AttachmentContext.CurrentUser.Emailaddress, 
                            StringComparison.InvariantCultureIgnoreCase))).ToList();
                foreach (AnnotationViewModel annotation in tempAnnotations)
                {
                    if (Annotations.Any(a => a.LocalIdentifier == annotation.LocalIdentifier))
                    {
                        AnnotationViewModel localAnnotation = Annotations.First(a => a.LocalIdentifier == annotation.LocalIdentifier);
                        if (annotation.Deleted.HasValue)
                            Annotations.Remove(localAnnotation);
                        else
                            localAnnotation.SetAnnotationProperties(annotation, AttachmentContext.AllUsers);
                    }
                    else
                    {
                        if (!annotation.Deleted.HasValue)
                            Annotations.Add(annotation);
                    }
                }

                // The full converted list goes to the view, deleted entries included.
                UpdateAnnotationsOnPdf?.Invoke(tempAnnotations);
            });
        }

        /// <summary>
        /// Passing false to Cancel means the token's callbacks do not stop at the first exception
        /// they throw. Clearing the date makes the next loop start sync on its first tick.
        /// </summary>
        private void stopAnnotationSyncTimer()
        {
            _syncCancellationTokenSource?.Cancel(false);
            _lastSyncDate = null;
        }

        /// <summary>
        /// Stops the annotation sync loop.
        /// </summary>
        public void Dispose()
        {
            stopAnnotationSyncTimer();
        }
    }
}
