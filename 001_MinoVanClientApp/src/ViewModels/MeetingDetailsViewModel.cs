/*
 * Drives the meeting details pane: it loads one meeting's details, flattens its topic tree into a
 * single bindable list, and then attaches the meeting's attachments, tasks, decisions and comments
 * to the matching topics. When CheckConnection is true and offline mode is off, data comes from
 * the web services. Otherwise it comes from cache entries keyed by meeting id, and an expired
 * entry simply leaves that part empty. The commands open, close or scroll the side views through
 * the shared ViewNavigationService. State is shared with other view models through
 * MinoVanContext.Instance and MessagingCenter. SelectedMeeting must be assigned before the minutes
 * and attachment file checks, because those build their FileDetail from the context's
 * CurrentMeeting.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Views;
using MinoVan.Client.App.WebCallbackServices;
using MonkeyCache;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Identity.Client;
using MinoVan.Models.Shared.Enums;
using MinoVan.Client.App.Utilities;
using System.Linq;
using System.Collections.Generic;
using MinoVan.Models.Shared;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// Implements IDisposable so that Dispose can remove the MessagingCenter subscriptions made in
    /// the constructor. All collaborators are resolved through DependencyService or created
    /// directly; nothing is passed in.
    /// </summary>
    public class MeetingDetailsViewModel : BasePropertyChanged, IDisposable
    {
        #region Properties & Command & Refrenced Class's

        #region Injected Classes

        /// <summary>
        /// Resolved in the constructor but not read by any member of this class.
        /// </summary>
        private ISecureStorageService _secureStorage;
        protected IPreferencesService _preferencesService;
        private readonly INavigationService _navigationService;
        private readonly ViewNavigationService _viewNavigationService;

        /// <summary>
        /// The topic, task and decision detail view models are resolved once.
        /// SelectedTopicClickedAsync clears task or decision selections on them and pushes the
        /// tapped topic into _topicDetailViewModel, so those changes only reach the detail views if
        /// they are bound to these same resolved instances.
        /// </summary>
        private readonly TopicDetailViewModel _topicDetailViewModel;
        private readonly MeetingTaskDetailsViewModel _meetingTaskDetailsViewModel;
        private readonly MeetingDecisionDetailViewModel _meetingDecisionDetailViewModel;
        /// <summary>
        /// Created with new rather than resolved. It builds relative paths, removes the minutes
        /// file, and checks whether minutes and attachment files exist locally.
        /// </summary>
        private MinoVan.Client.App.WebCallbackServices.FileStorageService _fileStorageService;
        #endregion

        #region Main Detail Properties
        /// <summary>
        /// Flat, ordered list of topics, subtopics and sub-subtopics produced by FlattenTopicsList.
        /// Each load replaces it with a new collection rather than clearing it.
        /// MakeTopicItemSelected, UnSelectTopic and every Fill method iterate it.
        /// </summary>
        private ObservableCollection<Topic> topicsOnSelectedMeeting;
        public ObservableCollection<Topic> TopicsOnSelectedMeeting
        {
            get { return topicsOnSelectedMeeting; }
            set { SetProperty(ref topicsOnSelectedMeeting, value); }
        }

        /// <summary>
        /// Phone heights are set from the IsLandscapMode message, and tablet and desktop heights
        /// are set in SetDefaultValues.
        /// </summary>
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private bool _haveInternet;
        private bool _isLandScapeMode;
        public bool HaveInternet
        {
            get { return _haveInternet; }
            // Unlike the other setters there is no equality check, so every assignment raises
            // PropertyChanged, even when the value is unchanged.
            set
            {
                _haveInternet = value;
                OnPropertyChanged();
            }
        }
        public GridLength ViewHeaderHeight
        {
            get { return _viewHeaderHeight; }
            set
            {
                // GridLength equality compares both the numeric value and the unit type, so 1 Star
                // and 1 Absolute count as different and both raise a change.
                if (!_viewHeaderHeight.Equals(value))
                {
                    _viewHeaderHeight = value;
                    OnPropertyChanged();
                }
            }
        }
        public GridLength ViewBodyHeight
        {
            get { return _viewBodyHeight; }
            set
            {
                if (!_viewBodyHeight.Equals(value))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged();
                }
            }
        }

        private SearchResult _searchResult;
        public SearchResult SearchResult
        {
            get => _searchResult;
            set
            {
                // The static Equals handles null on either side and otherwise uses the type's own
                // equality, so assigning an equal result raises no notification.
                if (Equals(_searchResult, value)) return;
                _searchResult = value;
                OnPropertyChanged();
            }
        }
        private Topic _selectedTopic;
        public Topic SelectedTopic
        {
            get => _selectedTopic;
            set
            {
                // Assigning null skips MakeTopicItemSelected, so clearing the selection leaves
                // every topic's IsSelected flag as it was. UnSelectTopic resets those flags
                // separately.
                if (Equals(_selectedTopic, value))
                    return;
                _selectedTopic = value;
                if (_selectedTopic != null)
                {
                    // MakeTopicItemSelected walks TopicsOnSelectedMeeting, so a non-null topic can
                    // only be assigned after FlattenTopicsList has built that list.
                    MakeTopicItemSelected(_selectedTopic);
                }
                OnPropertyChanged();
            }
        }
        private Meeting _selectedMeeting;
        public Meeting SelectedMeeting
        {
            get => _selectedMeeting;
            set
            {
                if (value != null)
                {
                    // A value with the same Id as the current meeting but with no Topics is
                    // ignored while the current one has Topics. This keeps a topic-less copy of
                    // the same meeting from replacing loaded details. For example, if meeting X is
                    // loaded with topics and X arrives again with Topics null, the method returns
                    // without sending messages or raising a change.
                    if (_selectedMeeting != null && _selectedMeeting.Id == value.Id && _selectedMeeting.Topics != null && value.Topics == null)
                        return;
                }
                _selectedMeeting = value;
                if (_selectedMeeting != null)
                {
                    // Subscribers are told the meeting type id and meeting id first. The context
                    // copy set next is what SetMinuteFileDetails, SetFileDetail and
                    // GetAllTopicsCommentsOnMeeting read, which is why
                    // SetAllValuesOnSelectedMeeting assigns SelectedMeeting before the file
                    // checks.
                    MessagingCenter.Send(this, "CurrentMeetingTypeId", _selectedMeeting.MeetingTypeId);
                    MessagingCenter.Send(this, "CurrentMeetingId", _selectedMeeting.Id);

                    // Assigning null never reaches this line, so the context keeps the last
                    // non-null meeting.
                    MinoVanContext.Instance.CurrentMeeting = SelectedMeeting;
                }
                OnPropertyChanged();
            }
        }

        private bool _isMeetingLoading;
        public bool IsMeetingLoading
        {
            get => _isMeetingLoading;
            set
            {
                // The guard makes the IsMeetingLoading message fire only on a real transition, so
                // listeners see each true or false change once.
                if (_isMeetingLoading == value)
                    return;
                _isMeetingLoading = value;
                OnPropertyChanged();
                // The new loading state is broadcast with this instance as sender, in addition to
                // the binding notification.
                MessagingCenter.Send(this, "IsMeetingLoading", _isMeetingLoading);
            }
        }

        /// <summary>
        /// Set to true only when the cached meeting details have expired or are missing during an
        /// offline load. It is reset to false at the start of each load.
        /// </summary>
        private bool _meetingWithDetailsNotAvailable = false;
        public bool MeetingWithDetailsNotAvailable
        {
            get => _meetingWithDetailsNotAvailable;
            set
            {

                if (_meetingWithDetailsNotAvailable == value)
                    return;
                _meetingWithDetailsNotAvailable = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        #endregion
        #region Main Detail Command

        /// <summary>
        /// All commands are assigned once in InitialAllCommand. The async ones wrap Task-returning
        /// handlers so that exceptions and awaiting are handled by the toolkit's AsyncCommand.
        /// </summary>
        public IAsyncCommand MeetingDetailsBackButtonCommand { get; set; }
        public Command CloseMeetingDetailsViewCommand { get; set; }
        public IAsyncCommand OpenMinutesCommand { get; set; }
        public Command DeleteMinutesCommand { get; set; }
        public IAsyncCommand MeetingHistoryCommand { get; set; }
        public IAsyncCommand AllOpenTasksCommand { get; set; }
        public IAsyncCommand<Principal> GroupParticipantCommand { get; set; }
        public IAsyncCommand<object> SelectedTopicCommand { get; set; }
        public IAsyncCommand DownloadAllAttachmentCommand { get; set; }
        public IAsyncCommand ReloadCommand { get; set; }
        public IAsyncCommand OpenOnOrganizerCommand { get; set; }





        #endregion

        #endregion

        #region Constructor & SetDefaultValue Functions

        /// <summary>
        /// Set to true by Dispose.
        /// </summary>
        bool IsDisposed = false;
        public MeetingDetailsViewModel()
        {
            // Every service and detail view model is resolved before InitialAllCommand and the
            // subscriptions, because the command handlers and message handlers use these fields.
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _fileStorageService = new FileStorageService();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _topicDetailViewModel = DependencyService.Resolve<TopicDetailViewModel>();
            _meetingTaskDetailsViewModel = DependencyService.Resolve<MeetingTaskDetailsViewModel>();
            _meetingDecisionDetailViewModel = DependencyService.Resolve<MeetingDecisionDetailViewModel>();

            InitialAllCommand();
            // Any subscriptions held for this instance are removed before the full set is
            // registered, so each message ends up with one handler for this instance.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            // Layout defaults and the initial connectivity flag are applied last. Message handlers
            // registered just before may change them afterwards.
            SetDefaultValues();

        }

        private void SetDefaultValues()
        {
            // Only Tablet and Desktop get heights here. Phone heights are set by the
            // IsLandscapMode handler, and any other idiom keeps the unset GridLength values until
            // something assigns them.
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    {
                        // Star units split the height proportionally. 0.6 + 9.4 = 10 gives the
                        // header 6% and the body 94%. On desktop, 0.5 and 9.5 give 5% and 95%.
                        ViewHeaderHeight = new GridLength(0.6, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9.4, GridUnitType.Star);
                        break;
                    }
                case TargetIdiom.Desktop:
                    {
                        ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                        break;
                    }
            }

            // This is a snapshot taken at construction. Later changes arrive through the
            // IsAppHaveInternet message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        private void InitialAllCommand()
        {
            CloseMeetingDetailsViewCommand = new Command(CloseMeetingDetailsViewClicked);
            MeetingDetailsBackButtonCommand = new AsyncCommand(MeetingDetailsBackButtonClicked);
            OpenMinutesCommand = new AsyncCommand(OpenMinutesClicked);
            DeleteMinutesCommand = new Command(() => { DeleteMeetingMinutes(); });
            MeetingHistoryCommand = new AsyncCommand(MeetingHistoryClickedAsync);
            AllOpenTasksCommand = new AsyncCommand(ShowAllOpenTasksClicked);
            GroupParticipantCommand = new AsyncCommand<Principal>((principal) => GroupParticipantClicked(principal));
            SelectedTopicCommand = new AsyncCommand<object>((itemTappedEventArgs) => SelectedTopicClickedAsync(itemTappedEventArgs));
            DownloadAllAttachmentCommand = new AsyncCommand(DownloadAllAttachmentClicked);
            OpenOnOrganizerCommand = new AsyncCommand(OpenOnOrganizerClicked);
            ReloadCommand = new AsyncCommand(ReLoadCurrentMeeting);

        }

        private async Task ReLoadCurrentMeeting()
        {
            // Online here, as in every loader below, means CheckConnection is true and
            // OfflineModeStatus is false. A reload needs SelectedMeeting to be set, because its Id
            // is read.
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                await SetAllValuesOnSelectedMeeting(SelectedMeeting.Id);
            }
            else
            {

                // When offline, nothing is reloaded and the user only sees a localized attention
                // alert.
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERT_HEADER_ATTENTION"), Localization.Localize("MESSAGES_OFFLINE"), Localization.Localize("BUTTON_OK"));

            }

        }

        private async Task OpenOnOrganizerClicked()
        {

            // The confirmation text is localized with the meeting title inserted. Nothing opens
            // unless the user confirms.
            var confirmed = await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERT_HEADER_ATTENTION"), Localization.Localize("CONFIRM_EDITINORGANIZER", SelectedMeeting.Title), Localization.Localize("BUTTON_OK"), Localization.Localize("BUTTON_CANCEL"));
            if (confirmed)
            {


                // The base URL from the context is concatenated directly with the relative path,
                // so it has to end with a slash. The query string carries the signed-in user's
                // email, the meeting id and focusOnContent=true.
                Uri organizerLink = new Uri(MinoVanContext.Instance.OrganizerBaseUrl + "Meeting/Open?emailaddress=" + MinoVanContext.Instance.GetLoginUserEmail + @$"&meetingId={SelectedMeeting.Id}&focusOnContent=true");
                // SystemPreferred lets the platform choose its preferred in-app browser where one
                // is available.
                await Browser.OpenAsync(organizerLink, BrowserLaunchMode.SystemPreferred);
            }
        }

        private void UnSelectTopic()
        {
            // Setting SelectedTopic to null does not touch the IsSelected flags, so the loop below
            // clears them on every entry of the flat list.
            SelectedTopic = null;
            foreach (var item in TopicsOnSelectedMeeting)
            {
                item.IsSelected = false;
            }
            return;
        }

        private async Task DownloadAllAttachmentClicked()
        {
            // Like the other side-view commands, it first closes every sibling side view, so that
            // after the command runs only this one remains next to the meeting details.
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);

            // An already open attachments view is only scrolled into position, not reopened, so
            // its contents are not reloaded.
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingAllAttachmentsView))
            {
                _viewNavigationService.ScrollToLastViewMeeting();
            }
            else
            {
                await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingAllAttachmentsView);
            }

        }

        /// <summary>
        /// Receives the tapped item as object from the list binding. It highlights the topic in the
        /// flat list and opens or scrolls to the topic detail view. It hands the topic to the topic
        /// detail view model only after that view is open or scrolled to.
        /// </summary>
        private async Task SelectedTopicClickedAsync(object selectedTopic)
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);

            // The as cast yields null for anything that is not a Topic, and MakeTopicItemSelected
            // then dereferences it, so the command parameter must be a Topic.
            var selectedtopic = selectedTopic as Topic;
            MakeTopicItemSelected(selectedtopic);

            // At most one of these selections is cleared per tap. The task selection is checked
            // first, and a decision selection is cleared only when no task is selected.
            if (_meetingTaskDetailsViewModel.SelectedTask != null)
            {
                _meetingTaskDetailsViewModel.SelectedTask = null;
                _topicDetailViewModel.MakeTaskItemUnSelected();
            }
            else if (_meetingDecisionDetailViewModel.SelectedDecision != null)
            {
                _meetingDecisionDetailViewModel.SelectedDecision = null;
                _topicDetailViewModel.MakeDecisionItemUnSelected();
            }


            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTopicDetailView))
            {
                await _viewNavigationService.ScrollToTopicDetailAsync();
            }
            else
            {
                await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTopicDetailView);
            }

            // This path sets the highlight flags directly and does not assign this class's
            // SelectedTopic.
            _topicDetailViewModel.SelectedTopic = selectedtopic;
        }

        private void MakeTopicItemSelected(Topic selectedtopic)
        {
            // Returning early when the topic is already selected skips a full pass over the list.
            // For example, with A selected and B not, tapping B sets A false and B true, and
            // tapping B again changes nothing.
            var itemIsAlreadySelected = selectedtopic.IsSelected;
            if (itemIsAlreadySelected)
                return;
            foreach (var item in TopicsOnSelectedMeeting)
            {
                item.IsSelected = false;
            }
            // The flag is set even if the topic is not in TopicsOnSelectedMeeting, since only the
            // clearing pass walks the list.
            selectedtopic.IsSelected = true;

        }

        /// <summary>
        /// A null principal does nothing. Otherwise the principal is stored in the shared context
        /// before the users view opens.
        /// </summary>
        private async Task GroupParticipantClicked(Principal principal)
        {
            if (principal != null)
            {
                MinoVanContext.Instance.SelectedPrincipal = principal;

                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
                _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);


                if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingUsersOnGroupView))
                {
                    // When the users view is already open it is only scrolled to, and LoadUsers is
                    // not called again.
                    _viewNavigationService.ScrollToLastViewMeeting();
                }
                else
                {
                    await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingUsersOnGroupView);
                    // The users view model is resolved after the view is opened, and LoadUsers is
                    // called on it only when the view was just opened.
                    UsersOnGroupViewModel _usersOnGroupViewModel = DependencyService.Resolve<UsersOnGroupViewModel>();
                    _usersOnGroupViewModel.LoadUsers();
                }
            }
        }

        private async Task MeetingHistoryClickedAsync()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);

            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingHistoryView))
            {
                // An open history view is asked by message to scroll itself, instead of through
                // ScrollToLastViewMeeting as the other commands do.
                MessagingCenter.Send(this, "ScrollToMeetingHistoryView");
            }
            else
            {
                await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingHistoryView);
                // The load request is sent after OpenViewAsync completes, so whichever history
                // view model subscribes to it is created before the message arrives.
                MessagingCenter.Send(this, "LoadAllMeetingHistory");

            }
        }

        private async Task ShowAllOpenTasksClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);

            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingAllOpenTasksView))
            {
                _viewNavigationService.ScrollToLastViewMeeting();
            }
            else
            {
                await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingAllOpenTasksView);
                // Same order as the history command: the open-tasks load message goes out only
                // after the view has been opened.
                MessagingCenter.Send(this, "LoadAllOpenTask");
            }
        }

        private void DeleteMeetingMinutes()
        {
            // The file details come from the context's CurrentMeeting, not from SelectedMeeting.
            var meetingMinutes = SetMinuteFileDetails();
            // The path joins the storage service's relative folder for the minutes and the file
            // name with a forward slash.
            string fileName = _fileStorageService.GetCorrectRelativePath(meetingMinutes) + "/" + meetingMinutes.FileName;
            if (!string.IsNullOrEmpty(fileName))
            {
                // IsMinutesDownloaded is cleared only when RemoveFile reports success, so a failed
                // delete keeps the open command pointing at the viewer.
                if (_fileStorageService.RemoveFile(fileName))
                {
                    SelectedMeeting.IsMinutesDownloaded = false;
                }
            }
        }

        private FileDetail SetMinuteFileDetails()
        {
            // The fourth argument is true and the attachment id is null for minutes, where
            // SetFileDetail passes false and an attachment id. All values are read from
            // MinoVanContext.Instance.CurrentMeeting, which must already be set.
            return new FileDetail(MinoVanContext.Instance.CurrentMeeting.Id,
                MinoVanContext.Instance.CurrentMeeting.Title, null, true,
                MinoVanContext.Instance.CurrentMeeting.TenantId,
                MinoVanContext.Instance.CurrentMeeting.AllUsers);
        }

        private async Task<Meeting> GetDetailsOfMeeting(Guid meetingId)
        {
            // A new MeetingService is created on each call, and no state is kept between requests.
            var meetingService = new MeetingService();
            return await meetingService.GetMeetingDetails(meetingId);
        }

        private Meeting GetDetailsOfMeetingCachedData(Guid meetingId)
        {
            // The empty Meeting created here is always replaced, either by the cached value or by
            // null, before it is returned.
            var selectedMeetingCache = new Meeting();
            // The cache key embeds the meeting id, for example MeetingDetails_By_MeetingId_
            // followed by the GUID. An expired or missing entry yields null and raises
            // MeetingWithDetailsNotAvailable.
            if (!CacheHelper.IsExpired($"MeetingDetails_By_MeetingId_{meetingId}"))
            {
                MeetingWithDetailsNotAvailable = false;
                var meeting = CacheHelper.Get<Meeting>($"MeetingDetails_By_MeetingId_{meetingId}");
                selectedMeetingCache = meeting;

            }
            else
            {
                MeetingWithDetailsNotAvailable = true;
                selectedMeetingCache = null;
            }

            return selectedMeetingCache;
        }

        private async Task<bool> CheckMeetingOrganizerPermission(string hostUrl)
        {
            var meetingService = new MeetingService();
            // Asks the meeting service whether the user has organizer rights on the given host
            // URL. The caller stores the result on the meeting as HaveOrganizerPermission.
            return await meetingService.CheckMeetingPermission(hostUrl);
        }

        private async Task OpenMinutesClicked()
        {
            var fileDetail = SetMinuteFileDetails();
            if (SelectedMeeting.IsMinutesDownloaded)
            {
                // The page check compares the full type name string of the current page, so an
                // already open PDF viewer is not pushed a second time.
                if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                    await _navigationService.OpenFileOnPdfViewer(fileDetail);
            }
            else
            {
                // When the minutes are not on disk they are downloaded first. DownloadFile then
                // opens them in the viewer once the file is found on disk.
                await DownloadFile(fileDetail);
            }
        }

        private async Task DownloadFile(FileDetail fileDetail)
        {
            // A file name already present in the shared LoadingAttachment collection means a
            // download is in progress, so a second request returns at once.
            if (MinoVanContext.Instance.LoadingAttachment.Contains(fileDetail.FileName))
                return;
            var downloadHelper = new DownloadManager();
            // Both callbacks are assigned before StartDownload is called. They read
            // SelectedMeeting when they run, so they update whichever meeting is selected at that
            // moment.
            downloadHelper.OnProgressUpdate = (progress) =>
            {
                SelectedMeeting.IsProgressVisible = true;
                // Percentage is scaled into the 0 to 1 range, so 45 percent becomes 0.45.
                SelectedMeeting.DownloadMinutesProgress = progress.Percentage / 100d;
            };

            downloadHelper.OnCompleted = async (result) =>
            {
                SelectedMeeting.IsProgressVisible = false;
                if (result.FileSaved)
                    SelectedMeeting.DownloadMinutesProgress = 100;
                // The downloaded flag comes from checking the file on disk, not from the result
                // object. The viewer opens only when that check succeeds.
                SelectedMeeting.IsMinutesDownloaded = await _fileStorageService.CheckFileExists(fileDetail);

                if (SelectedMeeting.IsMinutesDownloaded)
                    await _navigationService.OpenFileOnPdfViewer(fileDetail);

            };
            // The token is refreshed when the context reports it expired, before the access token
            // is read, so the download request carries the refreshed token.
            var checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();
            if (checkTokenIsExpired)
            {
                var minovanService = new MinoVanService();
                await minovanService.RefreshToken();
            }
            var accessToken = await MinoVanContext.Instance.GetAccessToken();
            // Tells SetMinutesInfo which name the meeting id is sent under in the minutes download
            // request.
            var idProperty = "meetingId";
            var downloadInfo = downloadHelper.SetMinutesInfo(fileDetail, accessToken, idProperty);
            downloadHelper.StartDownload(downloadInfo);
        }

        private void CloseMeetingDetailsViewClicked()
        {
            // Closes all eight lazy views, including the details view itself, then asks the
            // meeting list and search list by message to drop their highlighted item.
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDetailsView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
            MessagingCenter.Send(this, "UnSelectMeetingListItems");

            MessagingCenter.Send(this, "UnSelectSearchMeetingListItem");
        }

        private async Task MeetingDetailsBackButtonClicked()
        {
            // The list is scrolled into view before the details views are closed.
            await _viewNavigationService.ScrollToMeetingListAsync();
            CloseMeetingDetailsViewClicked();
        }
        #endregion

        #region ChildFunctions
        /// <summary>
        /// Builds the flat list in depth-first order, three levels deep: each topic, then each of
        /// its subtopics, each followed by its own subtopics. For T1 with subtopics S1 (holding
        /// SS1) and S2, the result is T1, S1, SS1, S2. Levels below sub-subtopics are not added.
        /// The list holds the same objects as the meeting's tree, so later fills reach both.
        /// </summary>
        private void FlattenTopicsList(Meeting currentMeeting)
        {
            // A new collection replaces the old one, so the setter notifies bindings once instead
            // of once per added item.
            TopicsOnSelectedMeeting = new ObservableCollection<Topic>();

            // Topics and every SubTopics collection are read by Count, so the meeting must carry
            // non-null lists at all three levels.
            for (int i = 0; i < currentMeeting.Topics.Count; i++)
            {
                var topic = currentMeeting.Topics[i];
                ConvertTopic(topic);
                topic.HaveDescription = !string.IsNullOrEmpty(topic.Description);
                topic.PlaceInList = (topic.PlaceInList);
                topic.TopicPostion = TopicPostion.Topic;
                TopicsOnSelectedMeeting.Add(topic);

                if (topic.SubTopics.Count > 0)
                {
                    for (int j = 0; j < topic.SubTopics.Count; j++)
                    {
                        var subtopic = topic.SubTopics[j];
                        ConvertTopic(subtopic);



                        subtopic.HaveDescription = !string.IsNullOrEmpty(subtopic.Description);
                        // Subtopics record their parent's PlaceInList. Sub-subtopics below also
                        // record their grandparent's, so each row carries the numbers of its
                        // ancestors.
                        subtopic.ParentPlaceInList = topic.PlaceInList;
                        subtopic.TopicPostion = TopicPostion.SubTopic;
                        TopicsOnSelectedMeeting.Add(subtopic);

                        if (!(subtopic.SubTopics.Count > 0))
                            continue;
                        for (int t = 0; t < subtopic.SubTopics.Count; t++)
                        {
                            var subSubtopic = subtopic.SubTopics[t];
                            ConvertTopic(subSubtopic);
                            subSubtopic.HaveDescription = !string.IsNullOrEmpty(subSubtopic.Description);
                            subSubtopic.ParentPlaceInList = subtopic.PlaceInList;
                            subSubtopic.ParentOfParentPlaceInList = topic.PlaceInList;

                            subSubtopic.TopicPostion = TopicPostion.SubbSubTopic;

                            TopicsOnSelectedMeeting.Add(subSubtopic);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Resets the per-topic collections to new empty lists before the fill methods run. This
        /// guarantees that Attachments, Tasks, Decisions and Comments are non-null there, but it
        /// also drops anything attached earlier to the same object.
        /// </summary>
        private void ConvertTopic(Topic topic)
        {
            topic.Attachments = new List<Attachment>();
            topic.Tasks = new List<MinoVanTask>();
            topic.Decisions = new List<Decision>();
            topic.Comments = new ObservableCollection<MinoVanComment>();
            topic.ShowDetails = false;
            // The detail tab is reset to "0" and details are collapsed for every topic on each
            // load.
            topic.ViewTab = "0";

            if (string.IsNullOrEmpty(topic.ParentTopicId))
            {
                // A null parent id is replaced with an empty string, so later string comparisons
                // never see null.
                topic.ParentTopicId = "";
            }


        }

        private async Task GetAllAttachmentsOnMeeting(Meeting currentMeeting)
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var attachmentsService = new AttachmentsService();
                var allAttachmentMeeting = await attachmentsService.GetAttachmentsByMeetingId(currentMeeting.Id);
                // Results are applied only when the service returned a list and the meeting still
                // has its topic tree.
                if (allAttachmentMeeting != null && currentMeeting.Topics != null)
                {
                    currentMeeting.Attachments = allAttachmentMeeting.ToList();
                    // The full attachment list is broadcast before it is distributed to topics.
                    MessagingCenter.Send(this, "SetAllAttachmentList", currentMeeting.Attachments);
                    await SetAttachmentsOnCorrectTopic(allAttachmentMeeting);
                }
            }
            else
            {
                await GetAllAtachmentCachedData(currentMeeting);
            }
        }

        private async Task GetAllAtachmentCachedData(Meeting currentMeeting)
        {
            // An expired cache entry does nothing, so topics keep the empty attachment lists that
            // ConvertTopic gave them and no SetAllAttachmentList message is sent.
            if (!CacheHelper.IsExpired($"Attachments_By_MeetingId_{currentMeeting.Id}"))
            {
                var allAttachmentMeeting = new ObservableCollection<Attachment>(CacheHelper.Get<IEnumerable<Attachment>>($"Attachments_By_MeetingId_{currentMeeting.Id}"));
                currentMeeting.Attachments = allAttachmentMeeting.ToList();
                MessagingCenter.Send(this, "SetAllAttachmentList", currentMeeting.Attachments);
                await SetAttachmentsOnCorrectTopic(allAttachmentMeeting);
            }
        }

        /// <summary>
        /// For each attachment, every entry of the flat list is checked, along with that entry's
        /// children and grandchildren. Because the flat list already holds the subtopics, a
        /// subtopic is reached both as a flat entry and as a child. The Id check prevents a second
        /// insert. For example, an attachment of S1 is added while visiting T1's children and is
        /// skipped when S1 itself comes up.
        /// </summary>
        private async Task SetAttachmentsOnCorrectTopic(IEnumerable<Attachment> allAttachmentMeeting)
        {
            foreach (var attachmentsOnMeeting in allAttachmentMeeting)
            {
                // The FileDetail is built once per attachment from the context's current meeting
                // and reused for each existence check below.
                FileDetail fileDetail = SetFileDetail(attachmentsOnMeeting); ;
                foreach (var topic in TopicsOnSelectedMeeting)
                {
                    if (topic.Id == attachmentsOnMeeting.TopicId)
                    {
                        if (topic.Attachments.All(a => a.Id != attachmentsOnMeeting.Id))
                        {
                            topic.Attachments.Add(attachmentsOnMeeting);
                            topic.HaveAttachment = true;

                            // The file system is checked only when the attachment is actually
                            // inserted, so a duplicate visit does not repeat the check.
                            attachmentsOnMeeting.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);

                        }

                    }

                    // A topic with no children skips the nested loops. Its SubTopics must still be
                    // non-null for Count to work.
                    if (topic.SubTopics.Count() == 0)
                        continue;
                    foreach (var subTopic in topic.SubTopics)
                    {
                        if (subTopic.Id == attachmentsOnMeeting.TopicId)
                        {
                            if (subTopic.Attachments.All(a => a.Id != attachmentsOnMeeting.Id))
                            {
                                subTopic.Attachments.Add(attachmentsOnMeeting);
                                subTopic.HaveAttachment = true;

                                attachmentsOnMeeting.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);

                            }

                        }
                        if (subTopic.SubTopics.Count() == 0)
                            continue;
                        foreach (var subSubTopic in subTopic.SubTopics)
                        {
                            if (subSubTopic.Id == attachmentsOnMeeting.TopicId)
                            {
                                if (subSubTopic.Attachments.All(a => a.Id != attachmentsOnMeeting.Id))
                                {
                                    subSubTopic.Attachments.Add(attachmentsOnMeeting);
                                    subSubTopic.HaveAttachment = true;
                                    attachmentsOnMeeting.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);

                                }

                            }
                        }
                    }
                }
            }
        }

        private FileDetail SetFileDetail(Attachment attachment)
        {
            // Same context fields as SetMinuteFileDetails, but carrying the attachment's own id
            // and tenant and false as the fourth argument.
            return new FileDetail(MinoVanContext.Instance.CurrentMeeting.Id,
                MinoVanContext.Instance.CurrentMeeting.Title,
                attachment.Id, false, attachment.TenantId,
                MinoVanContext.Instance.CurrentMeeting.AllUsers);
        }

        private async Task GetAllTasksOnMeeting(Meeting currentMeeting)
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var tasksService = new TasksService();
                var allTasksOnMeeting = await tasksService.GetAllTasksByMeetingId(currentMeeting.Id);
                // The service result goes straight into FillTopicByTasks, which ignores a null
                // result.
                FillTopicByTasks(allTasksOnMeeting);
            }
            else
            {
                GetAllTaskCachedData(currentMeeting);
            }
        }

        private void GetAllTaskCachedData(Meeting currentMeeting)
        {
            // Key pattern AllTasks_By_MeetingId_ followed by the id. An expired entry leaves the
            // topics with empty task lists.
            if (!CacheHelper.IsExpired($"AllTasks_By_MeetingId_{currentMeeting.Id}"))
            {
                var allTasksOnMeeting = new ObservableCollection<MinoVanTask>(CacheHelper.Get<IEnumerable<MinoVanTask>>($"AllTasks_By_MeetingId_{currentMeeting.Id}"));
                FillTopicByTasks(allTasksOnMeeting);
            }
        }

        /// <summary>
        /// Each task is placed on the topic whose Id equals its TopicId, with a duplicate check by
        /// task Id. A break at the top level stops the search for that task. A break inside the
        /// subtopic or sub-subtopic loop exits only that loop, and the outer walk continues with
        /// the next flat entry.
        /// </summary>
        private void FillTopicByTasks(IEnumerable<MinoVanTask> allTasksOnMeetingResult)
        {
            if (allTasksOnMeetingResult != null && TopicsOnSelectedMeeting != null)
            {
                foreach (var taskOnMeeting in allTasksOnMeetingResult)
                {
                    // An empty flat list skips the work. A null list is already excluded by the
                    // check above.
                    if (TopicsOnSelectedMeeting.Count() != 0)
                    {
                        foreach (var topic in TopicsOnSelectedMeeting)
                        {
                            if (topic.Id == taskOnMeeting.TopicId)
                            {
                                if (topic.Tasks.All(a => a.Id != taskOnMeeting.Id))
                                {
                                    topic.Tasks.Add(taskOnMeeting);
                                    topic.HaveTask = true;
                                }
                                break;
                            }

                            // Children are also searched when the flat entry did not match, which
                            // reaches subtopics a second time. The Id check keeps them from
                            // getting the task twice.
                            foreach (var subtopics in topic.SubTopics)
                            {
                                if (subtopics.Id == taskOnMeeting.TopicId)
                                {
                                    if (subtopics.Tasks.All(a => a.Id != taskOnMeeting.Id))
                                    {
                                        subtopics.Tasks.Add(taskOnMeeting);
                                        subtopics.HaveTask = true;
                                    }
                                    break;
                                }
                                if (subtopics.SubTopics.Count() != 0)
                                {
                                    foreach (var subsubtopics in subtopics.SubTopics)
                                    {
                                        if (subsubtopics.Id == taskOnMeeting.TopicId)
                                        {
                                            if (subsubtopics.Tasks.All(a => a.Id != taskOnMeeting.Id))
                                            {
                                                subsubtopics.Tasks.Add(taskOnMeeting);
                                                subsubtopics.HaveTask = true;
                                            }
                                            break;
                                        }

                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        private async Task GetAllDecisionsOnMeeting(Meeting currentMeeting)
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var decisionsService = new DecisionsService();
                var allDecisions = await decisionsService.GetDecisionsByMeetingId(currentMeeting.Id);
                // Decisions follow the same placement rules as tasks, with duplicates detected by
                // decision Id.
                FillTopicsByDecisions(allDecisions);
            }
            else
            {
                GetAllDecsioncsCachedData(currentMeeting);
            }
        }

        private void GetAllDecsioncsCachedData(Meeting currentMeeting)
        {
            // Key pattern Decisions_By_MeetingId_ followed by the id. An expired entry leaves
            // every decision list empty.
            if (!CacheHelper.IsExpired($"Decisions_By_MeetingId_{currentMeeting.Id}"))
            {
                var allDecisions = new ObservableCollection<Decision>(CacheHelper.Get<IEnumerable<Decision>>($"Decisions_By_MeetingId_{currentMeeting.Id}"));
                FillTopicsByDecisions(allDecisions);
            }
        }

        /// <summary>
        /// Unlike the task fill, children of a flat entry are searched only in the else branch,
        /// when that entry itself did not match. Each break exits just the innermost loop it is in.
        /// </summary>
        private void FillTopicsByDecisions(IEnumerable<Decision> allDecisionsResult)
        {
            if (allDecisionsResult != null && TopicsOnSelectedMeeting != null)
            {
                foreach (var decisionsOnMeeting in allDecisionsResult)
                {
                    if (TopicsOnSelectedMeeting.Count() != 0)
                    {
                        foreach (var topic in TopicsOnSelectedMeeting)
                        {
                            if (topic.Id == decisionsOnMeeting.TopicId)
                            {
                                if (topic.Decisions.All(a => a.Id != decisionsOnMeeting.Id))
                                {
                                    topic.Decisions.Add(decisionsOnMeeting);
                                    topic.HaveDecision = true;
                                }
                                break;
                            }
                            else
                            {
                                foreach (var subtopics in topic.SubTopics)
                                {
                                    if (subtopics.Id == decisionsOnMeeting.TopicId)
                                    {
                                        if (subtopics.Decisions.All(a => a.Id != decisionsOnMeeting.Id))
                                        {
                                            subtopics.Decisions.Add(decisionsOnMeeting);
                                            subtopics.HaveDecision = true;
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        foreach (var subsubtopics in subtopics.SubTopics)
                                        {
                                            if (subsubtopics.Id == decisionsOnMeeting.TopicId)
                                            {
                                                if (subsubtopics.Decisions.All(a => a.Id != decisionsOnMeeting.Id))
                                                {
                                                    subsubtopics.Decisions.Add(decisionsOnMeeting);
                                                    subsubtopics.HaveDecision = true;
                                                }
                                                break;
                                            }
                                        }

                                    }

                                }
                            }
                        }
                    }
                }
            }
        }

        private async Task GetAllTopicsCommentsOnMeeting(Meeting currentMeeting)
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                // Pending comments are synced before the fetch, so the request runs after the sync
                // has completed.
                await commentHelper.SyncComments();
                // The id is read from the context's CurrentMeeting, not from the parameter. In
                // both load paths that is the same meeting, because SelectedMeeting was assigned
                // first.
                var allCommentsOnMeeting = await commentService.GetAllTopicCommentOnMeetingByMeetingId(MinoVanContext.Instance.CurrentMeeting.Id);
                FillTopicsByComments(allCommentsOnMeeting);
            }
            else
            {
                // The offline path reads the cache without an expiry check, unlike the other
                // cached lookups. If the cache returns null, FillTopicsByComments does nothing.
                var allCommentsOnTopic = CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Topic_Comments_OnMeeting_By_MeetingId_{MinoVanContext.Instance.CurrentMeeting.Id}");
                FillTopicsByComments(allCommentsOnTopic);
            }
        }

        /// <summary>
        /// Comments are checked with Contains and not with an Id match, so whether duplicates are
        /// skipped depends on how MinoVanComment defines equality.
        /// </summary>
        private void FillTopicsByComments(IEnumerable<MinoVanComment> allCommentsResult)
        {
            if (allCommentsResult != null && TopicsOnSelectedMeeting != null)
            {
                foreach (var comment in allCommentsResult)
                {
                    if (TopicsOnSelectedMeeting.Count() != 0)
                    {
                        // There is no break here, so every flat entry and all its children are
                        // visited for each comment. The Contains checks keep a comment from being
                        // added twice when a subtopic is reached both directly and as a child.
                        foreach (var topic in TopicsOnSelectedMeeting)
                        {
                            if (topic.Id == comment.TopicId)
                            {
                                if (!topic.Comments.Contains(comment))
                                {
                                    topic.Comments.Add(comment);
                                    topic.HaveComment = true;
                                }

                            }

                            foreach (var subtopics in topic.SubTopics)
                            {
                                if (subtopics.Id == comment.TopicId)
                                {
                                    if (!subtopics.Comments.Contains(comment))
                                    {
                                        subtopics.Comments.Add(comment);
                                        subtopics.HaveComment = true;
                                    }

                                }
                                foreach (var subsubtopics in subtopics.SubTopics)
                                {
                                    if (subsubtopics.Id == comment.TopicId)
                                    {
                                        if (!subsubtopics.Comments.Contains(comment))
                                        {
                                            subsubtopics.Comments.Add(comment);
                                            subsubtopics.HaveComment = true;
                                        }

                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shapes the view stack for a search hit before the meeting data has loaded. It opens the
        /// details view, closes every side view, then opens topic detail for anything other than a
        /// meeting hit, and also task or decision detail for those types. Attachment and topic hits
        /// end with only topic detail open beside the details view.
        /// </summary>
        private async Task OpenCorrectViewSearchItemData(SearchResult searchResultItem)
        {
            await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDetailsView);

            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            // A hit on the meeting itself leaves only the details view open.
            if (searchResultItem.EntityType != EntityType.Meeting)
            {
                await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTopicDetailView);
                if (searchResultItem.EntityType == EntityType.Task || searchResultItem.EntityType == EntityType.Decision)
                {
                    if (searchResultItem.EntityType == EntityType.Task)
                    {
                        // This close and the ones in the branches below repeat closes already done
                        // above.
                        _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);

                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTaskDetailView);
                    }
                    else
                    {
                        _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);

                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDecisionDetailView);
                    }
                }
                else if (searchResultItem.EntityType == EntityType.Attachment)
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
                }
            }
        }

        /// <summary>
        /// Searches SelectedMeeting's topic tree, not the flat list. Topic hits are matched by
        /// GUID, while attachment, task and decision hits are matched by file name or title string.
        /// A break leaves only the innermost loop, so a later match elsewhere in the tree sends the
        /// messages again and becomes SelectedTopic.
        /// </summary>
        private void LoadSearchItemData(SearchResult searchResultItem)
        {
            switch (searchResultItem.EntityType)
            {
                case EntityType.Topic:
                    if (SelectedMeeting != null && SelectedMeeting.Topics != null && SelectedMeeting.Topics.Count != 0)
                    {
                        // Guid.Parse throws a FormatException if the search result's Id is not a
                        // GUID string.
                        var searchResultItemId = Guid.Parse(searchResultItem.Id);
                        foreach (var topic in SelectedMeeting.Topics)
                        {
                            if (topic.Id == searchResultItemId)
                            {
                                // Setting SelectedTopic runs MakeTopicItemSelected on the flat
                                // list, which holds the same topic objects as this tree, so the
                                // highlight shows in the list.
                                SelectedTopic = topic;
                                MessagingCenter.Send(this, "LoadSelectedTopic", topic);
                                break;
                            }
                            if (topic.SubTopics.Count() != 0)
                            {

                                foreach (var subtopics in topic.SubTopics)
                                {
                                    if (subtopics.Id == searchResultItemId)
                                    {
                                        SelectedTopic = subtopics;
                                        MessagingCenter.Send(this, "LoadSelectedTopic", subtopics);
                                        break;
                                    }
                                    if (subtopics.SubTopics.Count() != 0)
                                    {
                                        foreach (var subsubtopics in subtopics.SubTopics)
                                        {
                                            if (subsubtopics.Id == searchResultItemId)
                                            {
                                                SelectedTopic = subsubtopics;
                                                MessagingCenter.Send(this, "LoadSelectedTopic", subsubtopics);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        return;
                    }
                    break;
                case EntityType.Attachment:
                    if (SelectedMeeting != null && SelectedMeeting.Topics != null && SelectedMeeting.Topics.Count != 0)
                    {
                        // Attachment, task and decision hits are searched at two levels only:
                        // top-level topics and their direct subtopics.
                        foreach (var topic in SelectedMeeting.Topics)
                        {
                            if (topic.Attachments != null && topic.Attachments.Count() != 0)
                            {
                                foreach (var attachment in topic.Attachments)
                                {
                                    if (attachment.FileName == searchResultItem.Name)
                                    {
                                        SelectedTopic = topic;
                                        MessagingCenter.Send(this, "LoadSelectedTopic", topic);
                                        MessagingCenter.Send(this, "SelectAttachment", attachment);
                                        break;
                                    }
                                }
                            }
                            if (topic.SubTopics != null && topic.SubTopics.Count() != 0)
                            {
                                foreach (var subtopic in topic.SubTopics)
                                {
                                    // Subtopic attachments are read without a null check.
                                    // ConvertTopic has already given every flattened topic an
                                    // empty list.
                                    if (subtopic.Attachments.Count() != 0)
                                    {
                                        foreach (var attachment in subtopic.Attachments)
                                        {
                                            if (attachment.FileName == searchResultItem.Name)
                                            {
                                                SelectedTopic = subtopic;
                                                MessagingCenter.Send(this, "LoadSelectedTopic", subtopic);
                                                MessagingCenter.Send(this, "SelectAttachment", attachment);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                    break;
                case EntityType.Task:
                    if (SelectedMeeting != null && SelectedMeeting.Topics != null && SelectedMeeting.Topics.Count != 0)
                    {
                        foreach (var topic in SelectedMeeting.Topics)
                        {
                            if (topic.Tasks != null && topic.Tasks.Count() != 0)
                            {
                                foreach (var task in topic.Tasks)
                                {
                                    if (task.Title == searchResultItem.Name)
                                    {

                                        // For tasks and decisions the load messages are sent
                                        // before SelectedTopic is set, while topic and attachment
                                        // hits set SelectedTopic first.
                                        MessagingCenter.Send(this, "LoadSelectedTopic", topic);
                                        MessagingCenter.Send(this, "LoadSelectedTask", task);
                                        SelectedTopic = topic;
                                        break;
                                    }
                                }
                            }
                            if (topic.SubTopics != null && topic.SubTopics.Count() != 0)
                            {



                                foreach (var subtopic in topic.SubTopics)
                                {
                                    if (subtopic.Tasks != null && subtopic.Tasks.Count() != 0)
                                    {
                                        foreach (var subTask in subtopic.Tasks)
                                        {
                                            if (subTask.Title == searchResultItem.Name)
                                            {
                                                MessagingCenter.Send(this, "LoadSelectedTopic", subtopic);
                                                MessagingCenter.Send(this, "LoadSelectedTask", subTask);
                                                SelectedTopic = subtopic;
                                                break;
                                            }
                                        }
                                    }


                                }

                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                    break;
                case EntityType.Decision:
                    if (SelectedMeeting != null && SelectedMeeting.Topics != null && SelectedMeeting.Topics.Count != 0)
                    {
                        foreach (var topic in SelectedMeeting.Topics)
                        {
                            if (topic.Decisions != null && topic.Decisions.Count() != 0)
                            {
                                foreach (var decision in topic.Decisions)
                                {
                                    if (decision.Title == searchResultItem.Name)
                                    {
                                        MessagingCenter.Send(this, "LoadSelectedTopic", topic);
                                        MessagingCenter.Send(this, "LoadSelectedDecision", decision);
                                        SelectedTopic = topic;
                                        break;
                                    }
                                }
                            }
                            if (topic.SubTopics != null && topic.SubTopics.Count() != 0)
                            {
                                foreach (var subtopic in topic.SubTopics)
                                {
                                    if (subtopic.Decisions != null && subtopic.Decisions.Count() != 0)
                                    {
                                        foreach (var Decision in subtopic.Decisions)
                                        {
                                            if (Decision.Title == searchResultItem.Name)
                                            {
                                                MessagingCenter.Send(this, "LoadSelectedTopic", subtopic);
                                                MessagingCenter.Send(this, "LoadSelectedDecision", Decision);
                                                SelectedTopic = subtopic;
                                                break;
                                            }
                                        }
                                    }
                                }

                            }

                        }
                    }
                    else
                    {
                        return;
                    }
                    break;
            }
        }
        #endregion

        #region Main SetAllValuesOnSelectedMeeting Functions

        /// <summary>
        /// Loads a meeting from the service or the cache. It records its render type, checks
        /// organizer permission and announces the type title. If topics exist, it flattens them,
        /// publishes the meeting and checks the local minutes, then fills attachments, tasks,
        /// decisions and comments in that order. The fills run one after another on the same flat
        /// list, not in parallel.
        /// </summary>
        public async Task SetAllValuesOnSelectedMeeting(Guid meetingId)
        {
            MeetingWithDetailsNotAvailable = false;
            // The loading flag goes up before any await. When no details are found, it is cleared
            // in the else branch at the end.
            IsMeetingLoading = true;
            Meeting meetingWithDetails;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                meetingWithDetails = await GetDetailsOfMeeting(meetingId);
            }
            else
            {
                meetingWithDetails = GetDetailsOfMeetingCachedData(meetingId);
            }

            if (meetingWithDetails != null)
            {
                // Stored on the context before anything else, so it is set before any message
                // below is sent.
                MinoVanContext.Instance.CurrentMeeting_NumberedListRenderType = meetingWithDetails.NumberedListRenderType;
                // Permission is checked only when connected, signed in through Microsoft and a
                // host URL is present. This test does not consider offline mode. Tenant and
                // MeetingType are both dereferenced, so the details must carry them.
                if (MinoVanContext.Instance.CheckConnection &&
                    MinoVanContext.Instance.CheckLoginBy == LoginType.Microsoft
                    && !string.IsNullOrEmpty(meetingWithDetails.Tenant.SpHostUrl))
                {
                    meetingWithDetails.HaveOrganizerPermission = await CheckMeetingOrganizerPermission(meetingWithDetails.Tenant.SpHostUrl);
                }
                MessagingCenter.Send(this, "CurrentMeetingTypeTitle", meetingWithDetails.MeetingType.Title);
                if (meetingWithDetails.Topics != null)
                {
                    FlattenTopicsList(meetingWithDetails);
                    // Setting SelectedMeeting also stores the meeting in
                    // MinoVanContext.Instance.CurrentMeeting. SetMinuteFileDetails and
                    // SetFileDetail read from that, so this assignment must come before
                    // CheckIsMinutesDownloaded and the attachment loading.
                    SelectedMeeting = meetingWithDetails;

                    await CheckIsMinutesDownloaded();
                    // Loading ends once topics and the minutes state are ready. Attachments,
                    // tasks, decisions and comments are attached to the visible topics afterwards.
                    IsMeetingLoading = false;

                    // Each fill walks TopicsOnSelectedMeeting, which FlattenTopicsList has just
                    // rebuilt with empty per-topic collections.
                    await GetAllAttachmentsOnMeeting(SelectedMeeting);
                    await GetAllTasksOnMeeting(SelectedMeeting);
                    await GetAllDecisionsOnMeeting(SelectedMeeting);
                    await GetAllTopicsCommentsOnMeeting(SelectedMeeting);


                }
            }
            else
            {
                IsMeetingLoading = false;
            }

        }

        /// <summary>
        /// Same load as SetAllValuesOnSelectedMeeting, with two additions: the view stack is
        /// arranged first from SearchResult, and the hit is located last.
        /// </summary>
        public async Task SetAllValuesOnSelectedMeetingSearch(Guid meetingId)
        {
            MeetingWithDetailsNotAvailable = false;
            IsMeetingLoading = true;

            // Reads the SearchResult property, which the OpenSelectedSearchItem handler assigns
            // just before calling this method.
            await OpenCorrectViewSearchItemData(SearchResult);
            Meeting meetingWithDetails;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                meetingWithDetails = await GetDetailsOfMeeting(meetingId);
            }
            else
            {
                meetingWithDetails = GetDetailsOfMeetingCachedData(meetingId);
            }
            if (meetingWithDetails != null)
            {
                MinoVanContext.Instance.CurrentMeeting_NumberedListRenderType = meetingWithDetails.NumberedListRenderType;
                if (MinoVanContext.Instance.CheckConnection &&
                    MinoVanContext.Instance.CheckLoginBy == LoginType.Microsoft
                    && !string.IsNullOrEmpty(meetingWithDetails.Tenant.SpHostUrl))
                {
                    meetingWithDetails.HaveOrganizerPermission = await CheckMeetingOrganizerPermission(meetingWithDetails.Tenant.SpHostUrl);
                }
                MessagingCenter.Send(this, "CurrentMeetingTypeTitle", meetingWithDetails.MeetingType.Title);
                if (meetingWithDetails.Topics != null)
                {
                    FlattenTopicsList(meetingWithDetails);
                    // This assignment must come before CheckIsMinutesDownloaded and the fills, for
                    // the same context reason as in the non-search load.
                    SelectedMeeting = meetingWithDetails;
                    await CheckIsMinutesDownloaded();
                    IsMeetingLoading = false;
                    await GetAllAttachmentsOnMeeting(SelectedMeeting);
                    await GetAllTasksOnMeeting(SelectedMeeting);
                    await GetAllDecisionsOnMeeting(SelectedMeeting);
                    await GetAllTopicsCommentsOnMeeting(SelectedMeeting);
                    // Runs after every fill because attachment, task and decision hits are located
                    // in the collections those fills populate.
                    LoadSearchItemData(SearchResult);
                }
            }
            else
            {
                IsMeetingLoading = false;
            }


        }

        public async Task CheckIsMinutesDownloaded()
        {
            // A meeting without a minutes file name keeps its previous IsMinutesDownloaded value.
            // Both SelectedMeeting and the context's CurrentMeeting must be set.
            if (!string.IsNullOrEmpty(SelectedMeeting.MinutesFileName))
            {
                var fileDetail = SetMinuteFileDetails();
                SelectedMeeting.IsMinutesDownloaded = await _fileStorageService.CheckFileExists(fileDetail);
            }
        }

        #endregion

        #region MessagCenterFunctions

        private void SubscribeMessagCenter()
        {
            // The same message name is subscribed for two sender types. Each subscription is keyed
            // by its sender type, so both must be unsubscribed separately.
            MessagingCenter.Subscribe<MeetingHistoryViewModel>(this, "CheckIsMinutesDownloaded", async (sender) =>
            {
                await CheckIsMinutesDownloaded();
            });

            MessagingCenter.Subscribe<PdfViewerPage>(this, "CheckIsMinutesDownloaded", async (sender) =>
            {
                await CheckIsMinutesDownloaded();
            });

            // Walks SelectedMeeting's tree, not the flat list, to clear the comment marker. A
            // top-level match ends the walk, and a subtopic match exits only the subtopic loop.
            // Sub-subtopic matches have no break, so every sub-subtopic with that Id is updated.
            MessagingCenter.Subscribe<TopicDetailViewModel, Guid>(this, "DisableTopicItemComment", (sender, TopicIdToUpdate) =>
            {
                foreach (var topic in SelectedMeeting.Topics)
                {
                    if (topic.Id == TopicIdToUpdate)
                    {
                        topic.HaveComment = false;
                        break;
                    }
                    foreach (var subTopic in topic.SubTopics)
                    {
                        if (subTopic.Id == TopicIdToUpdate)
                        {
                            subTopic.HaveComment = false;
                            break;
                        }

                        foreach (var subsubTopic in subTopic.SubTopics)
                        {
                            if (subsubTopic.Id == TopicIdToUpdate)
                            {
                                subsubTopic.HaveComment = false;
                            }
                        }
                    }
                }


            });

            // Mirror of the disable handler with the same loop exits, setting the marker to true.
            // It needs SelectedMeeting and its Topics to be set.
            MessagingCenter.Subscribe<TopicDetailViewModel, Guid>(this, "EnableTopicItemComment", (sender, TopicIdToUpdate) =>
            {

                foreach (var topic in SelectedMeeting.Topics)
                {
                    if (topic.Id == TopicIdToUpdate)
                    {
                        topic.HaveComment = true;
                        break;
                    }
                    foreach (var subTopic in topic.SubTopics)
                    {
                        if (subTopic.Id == TopicIdToUpdate)
                        {
                            subTopic.HaveComment = true;
                            break;
                        }

                        foreach (var subsubTopic in subTopic.SubTopics)
                        {
                            if (subsubTopic.Id == TopicIdToUpdate)
                            {
                                subsubTopic.HaveComment = true;
                            }
                        }
                    }
                }


            });

            MessagingCenter.Subscribe<SearchListViewModel, SearchResult>(this, "OpenSelectedSearchItem", async (sender, searchResult) =>
            {
                // Stored first, because SetAllValuesOnSelectedMeetingSearch reads the property
                // rather than taking the result as a parameter.
                SearchResult = searchResult;

                // MeetingId arrives as a string. Guid.Parse throws a FormatException on a
                // malformed value, and the load is then not started.
                var meetingId = Guid.Parse(searchResult.MeetingId);
                await SetAllValuesOnSelectedMeetingSearch(meetingId);

            });

            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "IsLandscapMode", (sender, isLandScapeMode) =>
             {
                 IsLandScapeMode = isLandScapeMode;
                 // Only phones change heights here; other idioms record the orientation but keep
                 // the heights from SetDefaultValues. In landscape, 1 and 9 stars give the header
                 // 10% of the height and the body 90%.
                 if (IsLandScapeMode)
                 {
                     if (Device.Idiom == TargetIdiom.Phone)
                     {
                         ViewHeaderHeight = new GridLength(1.0, GridUnitType.Star);
                         ViewBodyHeight = new GridLength(9.0, GridUnitType.Star);
                     }
                 }
                 else
                 {
                     if (Device.Idiom == TargetIdiom.Phone)
                     {
                         // In portrait on a phone the header gets a fixed 50 units and the body
                         // takes all remaining height.
                         ViewHeaderHeight = new GridLength(50, GridUnitType.Absolute);
                         ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                     }
                 }
             });


            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                // Keeps the flag in step with connectivity changes announced by the application.
                HaveInternet = _isAppHaveInternet;
            });

            MessagingCenter.Subscribe<TopicDetailViewModel>(this, "UnSelectedTopic", (sender) =>
             {
                 // Clears both SelectedTopic and every highlight in the flat list.
                 UnSelectTopic();
             });
        }




        /// <summary>
        /// Each subscription in SubscribeMessagCenter has a matching call here with the same sender
        /// type, argument type and message name. MessagingCenter needs all three to find a
        /// subscription, and a mismatch would leave the handler in place.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<PdfViewerPage>(this, "CheckIsMinutesDownloaded");
            MessagingCenter.Unsubscribe<MeetingHistoryViewModel>(this, "CheckIsMinutesDownloaded");
            MessagingCenter.Unsubscribe<TopicDetailViewModel, Guid>(this, "EnableTopicItemComment");

            MessagingCenter.Unsubscribe<TopicDetailViewModel, Guid>(this, "DisableTopicItemComment");

            MessagingCenter.Unsubscribe<SearchListViewModel, SearchResult>(this, "OpenSelectedSearchItem");


            MessagingCenter.Unsubscribe<TopicDetailViewModel>(this, "UnSelectedTopic");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");

            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes the resources used by the current instance of the <see cref="MeetingDetailsViewModel"/> class.
        /// </summary>
        public void Dispose()
        {
            // After this, none of the eight handlers can call into this instance. Commands and
            // loaded data are left as they are.
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
        #endregion
    }

}
