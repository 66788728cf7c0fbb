/*
 * Backs the topic detail panel of a meeting: it holds the selected topic, the comment editor state
 * and the layout row heights, and handles task, decision, attachment and comment actions. The
 * constructor resolves shared services and view models, builds commands that route to private
 * handlers, and subscribes to messages from other pages and view models. Selecting a task or
 * decision loads its comments, from the server after a sync when online or from the cache
 * otherwise, and hands the item to the shared task or decision detail view model. It then marks
 * the item selected and opens or scrolls to the matching detail view while closing unrelated
 * views. Comment edits go through CommentHelper, and the topic's comment list is rebuilt from the
 * meeting's cached comments. Subscriptions are cleared before subscribing and again on Dispose.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.Views;
using MinoVan.Client.App.WebCallbackServices;
using MinoVan.Models.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class TopicDetailViewModel : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// Resolved once in the constructor from DependencyService; used to open downloaded
        /// attachments in the PDF viewer.
        /// </summary>
        readonly INavigationService _navigationService = null;
        ISecureStorageService _secureStorage = null;
        GridLength _viewHeaderHeight;
        GridLength _viewBodyHeight;
        private readonly ViewNavigationService _viewNavigationService;
        private AttachmentRelativePathHelper _attachmentRelativePath;
        private FileStorageService _fileStorageService;
        private DownloadInfo _downloadFileInfo;
        /// <summary>
        /// Shared detail view models: this class writes SelectedTask or SelectedDecision into them
        /// and clears the other one, so at most one of task or decision stays selected across both
        /// views.
        /// </summary>
        private readonly MeetingTaskDetailsViewModel _meetingTaskDetailsViewModel;
        private readonly MeetingDecisionDetailViewModel _meetingDecisionDetailViewModel;
        private string _topicDetailCommentText;
        private bool _showCommentTopicDetail;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        private bool _isMeetingLoading;
        private int _topicDetailCommentListHeight;
        private MinoVanComment _selectedComment;
        private Topic _selectedTopic;
        public ShareType _shareType;
        bool _isCommentShared;

        /// <summary>
        /// Unlike the other properties, this setter raises the change on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool HaveInternet
        {
            get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            }
        }
        /// <summary>
        /// Star heights are read as a ratio with ViewBodyHeight; for example, the tablet values 0.6
        /// and 9.4 give the header 6% and the body 94% of the height.
        /// </summary>
        public GridLength ViewHeaderHeight
        {
            get
            {
                return _viewHeaderHeight;
            }
            set
            {
                if (!_viewHeaderHeight.Equals(value))
                {
                    _viewHeaderHeight = value;
                    OnPropertyChanged(nameof(ViewHeaderHeight));
                }
            }
        }
        public GridLength ViewBodyHeight
        {
            get
            {
                return _viewBodyHeight;
            }
            set
            {
                if (!_viewBodyHeight.Equals(value))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged(nameof(ViewBodyHeight));
                }
            }
        }
        public bool IsMeetingLoading
        {
            get => _isMeetingLoading;
            set
            {
                if (_isMeetingLoading == value) return;
                _isMeetingLoading = value;
                OnPropertyChanged(nameof(IsMeetingLoading));
            }
        }
        /// <summary>
        /// Set only from the "IsLandscapMode" message; that handler also recomputes the row heights
        /// on phones.
        /// </summary>
        public bool IsLandScapeMode { 
            get => _isLandScapeMode; 
            set 
            { 
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            } 
        }

        /// <summary>
        /// Driven by TopicDetailCommentText, so it turns on as soon as the editor holds non-blank
        /// text.
        /// </summary>
        public bool ShowCommentTopicDetail
        {
            get => _showCommentTopicDetail;
            set
            {
                if (_showCommentTopicDetail.Equals(value)) return;
                _showCommentTopicDetail = value;
                OnPropertyChanged(nameof(ShowCommentTopicDetail));
            }
        }
        /// <summary>
        /// Sharing maps to ShareType: true gives Shared and false gives Private. ShareType's change
        /// is raised before IsCommentShared's.
        /// </summary>
        public bool IsCommentShared
        {
            get => _isCommentShared;
            set
            {
                if (_isCommentShared.Equals(value)) return;
                _isCommentShared = value;
                if (_isCommentShared)
                {
                    ShareType = ShareType.Shared;
                }
                else
                {
                    ShareType = ShareType.Private;
                }
                OnPropertyChanged(nameof(IsCommentShared));
            }
        }

        /// <summary>
        /// Each set recomputes ShowCommentTopicDetail, whose change is raised before this
        /// property's; for example, "  " gives false and "ok" gives true.
        /// </summary>
        public string TopicDetailCommentText
        {
            get => _topicDetailCommentText;
            set
            {
                _topicDetailCommentText = value;
                ShowCommentTopicDetail = !string.IsNullOrWhiteSpace(_topicDetailCommentText);
                OnPropertyChanged(nameof(TopicDetailCommentText));
			}
        }

        /// <summary>
        /// When null, the next save adds a new comment to the topic; when set, the save updates
        /// this comment instead. It is reset to null after each save.
        /// </summary>
        public MinoVanComment SelectedComment
        {
            get => _selectedComment;
            set 
            {
                _selectedComment = value;
                OnPropertyChanged(nameof(SelectedComment));
            }
        }

        public int TopicDetailCommentListHeight
        {
            get => _topicDetailCommentListHeight;
            set
            {
                if (_topicDetailCommentListHeight.Equals(value)) return;
                _topicDetailCommentListHeight = value;
                OnPropertyChanged(nameof(TopicDetailCommentListHeight));
            }
        }

		/// <summary>
		/// Starts as Private from the constructor and is passed along with each added or updated
		/// comment. Setting it directly does not change IsCommentShared.
		/// </summary>
		public ShareType ShareType
        {
            get => _shareType;
            set
            {
                if (Equals(_shareType, value)) return;
                _shareType = value;
                OnPropertyChanged(nameof(ShareType));
            }
        }
        /// <summary>
        /// The topic is also published to MinoVanContext, so other view models read the same
        /// selection. Setting the same instance does nothing.
        /// </summary>
        public Topic SelectedTopic
        {
            get => _selectedTopic;
            set
            {
                if (Equals(_selectedTopic, value)) return;
                _selectedTopic = value;
                MinoVanContext.Instance.SelectedTopicItem = _selectedTopic;
                OnPropertyChanged(nameof(SelectedTopic));
            }
        }
      
        /// <summary>
        /// All commands are created in InitialCommands, which the constructor calls before any
        /// subscription is made.
        /// </summary>
        public IAsyncCommand TopicBackButtonCommand { get; set; }
        public Command CloseCommentTopicDetailCommand { get; set; }
        public AsyncCommand AddOrUpdateCommentTopicCommand { get; set; }
        public Command CloseTopicDetailViewCommand { get; set; }
        public IAsyncCommand<MinoVanTask> SelectTaskCommand { get; set; }
        public IAsyncCommand<Decision> SelectDecisionCommand { get; set; }
        public IAsyncCommand<Attachment> OpenAttachmentSelectedCommand { get; set; }
        public Command<Attachment> DeleteAttachmentSelectedCommand { get; set; }
        public IAsyncCommand<object> DeleteCommentCommand { get; set; }

        private bool IsDisposed = false;
        /// <summary>
        /// The order matters: services are resolved before anything uses them, and commands exist
        /// before the view binds. Unsubscribing first means this instance never holds two handlers
        /// for the same message. Defaults come last and may overwrite the heights.
        /// </summary>
        public TopicDetailViewModel()
        {
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _meetingTaskDetailsViewModel = DependencyService.Resolve<MeetingTaskDetailsViewModel>();
            _meetingDecisionDetailViewModel = DependencyService.Resolve<MeetingDecisionDetailViewModel>();
            ShareType = ShareType.Private;
            _attachmentRelativePath = new AttachmentRelativePathHelper();
            _fileStorageService = new FileStorageService();
            InitialCommands();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }
        /// <summary>
        /// Only tablet and desktop get fixed ratios here; phones keep the default heights until the
        /// orientation message sets them. HaveInternet is a snapshot of the current connection
        /// state, and later changes arrive by message.
        /// </summary>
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
        /// <summary>
        /// Each parameterised command forwards its argument to a private handler; the attachment
        /// delete runs synchronously, and the others are async.
        /// </summary>
        private void InitialCommands()
        {
            AddOrUpdateCommentTopicCommand = new AsyncCommand(AddOrUpdateCommentTopicClicked);
            CloseCommentTopicDetailCommand = new Command(CloseCommentTopicDetailClicked);
            CloseTopicDetailViewCommand = new Command(CloseTopicDetailViewClicked);
            SelectTaskCommand = new AsyncCommand<MinoVanTask>(
                (minoVanTask) => SelectedTaskOnTopicClickedAsync(minoVanTask)
            );
            SelectDecisionCommand = new AsyncCommand<Decision>(
                (decision) => SelectedDecisionClicked(decision)
            );
            TopicBackButtonCommand = new AsyncCommand(TopicBackButtonClicked);
            OpenAttachmentSelectedCommand = new AsyncCommand<Attachment>(
                (attachment) => OpenAttachmentSelected(attachment)
            );
            DeleteAttachmentSelectedCommand = new Command<Attachment>((attachment) =>
            {
                DeleteAttachmentSelected(attachment);
            });
            DeleteCommentCommand = new AsyncCommand<object>(
                (comment) => DeleteCommentClicked(comment)
            );
        }
        /// <summary>
        /// The local file is removed only when LoadingAttachment exists and does not list this file
        /// name, so a file being downloaded is left alone. When LoadingAttachment is null, nothing
        /// happens. The path is built as "relativePath/fileName", and flags are reset only if
        /// RemoveFile reports success.
        /// </summary>
        void DeleteAttachmentSelected(Attachment attachment)
        {
            var fileDetail = SetFileDetail(attachment);
            if (MinoVanContext.Instance.LoadingAttachment != null &&
                !MinoVanContext.Instance.LoadingAttachment.Any(attachments => attachments == fileDetail.FileName))
            {
                var relativePath = _fileStorageService.GetCorrectRelativePath(fileDetail);
                var fullFilePath = $"{relativePath}/{fileDetail.FileName}";
                var isRemovedSuccesfully = _fileStorageService.RemoveFile(fullFilePath);
                if (isRemovedSuccesfully)
                { 
                // Resets the downloaded flag on every topic attachment with the same file name,
                // then resets the progress of this one.
                SetAttacmentIsNotDownloaded(attachment.FileName); 
                    attachment.DownloadProgress = 0; 
                }
            }
        }
        /// <summary>
        /// Matches by file name, so attachments that share a name are all marked as not downloaded.
        /// Requires SelectedTopic and its Attachments to be non-null.
        /// </summary>
        void SetAttacmentIsNotDownloaded(string fileName)
        {
            foreach (var item in SelectedTopic.Attachments)
            {
                if (item.FileName == fileName)
                {
                    item.IsFileDownLoaded = false;
                }
            }
        }
        /// <summary>
        /// A null decision is ignored. Comments are replaced only when the lookup returns non-null,
        /// and the decision is handed to the decision detail view model only in that case. Any
        /// selected task is cleared first, so the topic shows one highlighted item.
        /// </summary>
        private async Task SelectedDecisionClicked(Decision selectedDecision)
        {

            if (selectedDecision != null)
            {
                var commentOnDecsion = await GetAllCommentsOnDecsionByDecsionId(selectedDecision.Id);
                if (commentOnDecsion != null)
                {
                    selectedDecision.Comments = commentOnDecsion.ToObservableCollection();
                    _meetingDecisionDetailViewModel.SelectedDecision = selectedDecision;
                }
                if (_meetingTaskDetailsViewModel.SelectedTask != null)
                {
                    _meetingTaskDetailsViewModel.SelectedTask = null;
                    MakeTaskItemUnSelected();
                }
                MakeDecisionItemSelected(selectedDecision, SelectedTopic.Decisions);
                // With the history view open, the history stays and the task detail, open tasks,
                // users and topic detail views close. Otherwise the attachments, open tasks,
                // users, task detail and history views close. In both cases an already open
                // decision detail view is scrolled to instead of being opened again.
                if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingHistoryView))
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDecisionDetailView))
                    {
                        _viewNavigationService.ScrollToLastViewMeeting();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDecisionDetailView);
                    }
                }
                else
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDecisionDetailView))
                    {
                        _viewNavigationService.ScrollToLastViewMeeting();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDecisionDetailView);
                    }
                }
            }
        }
        /// <summary>
        /// Online and not in offline mode, it awaits CommentHelper.SyncComments before asking
        /// CommentService, and returns the service result as given. Otherwise it reads the
        /// per-decision cache and never returns null.
        /// </summary>
        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnDecsionByDecsionId(Guid decsionId)
        {
            IEnumerable<MinoVanComment> allCommentsOnDecsion;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                await commentHelper.SyncComments();
                allCommentsOnDecsion = await commentService
               .GetAllCommentsOnDecsionByDecsionId(decsionId);
            }
            else
            {
                // A missing cache entry becomes an empty list. A non-empty one is filtered and
                // sorted; for example, three cached comments with one carrying a Deleted value
                // give two comments, newest Created first.
                allCommentsOnDecsion = GetAllCommentOnDecsionCachedData(decsionId) ?? new List<MinoVanComment>();
                if (allCommentsOnDecsion.Count() != 0)
                    allCommentsOnDecsion = GetAllCommentOnDecsionCachedData(decsionId)
                        .Where(comment => !comment.Deleted.HasValue)
                        .OrderByDescending(comment => comment.Created);
            }
            return allCommentsOnDecsion;
        }
        /// <summary>
        /// The cache entry is keyed per decision id, so each decision's comments are stored
        /// separately.
        /// </summary>
        private IEnumerable<MinoVanComment> GetAllCommentOnDecsionCachedData(Guid decsionId)
            => CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnDecsion_ByDecsionId_{decsionId}");

        /// <summary>
        /// Mirrors the decision handler, but assigns comments without a null check. Views are
        /// chosen by the first of history, all open tasks or topic detail that is open. When none
        /// of them is open, the selection state still changes but no view opens.
        /// </summary>
        private async Task SelectedTaskOnTopicClickedAsync(MinoVanTask selectedTask)
        {

            if (selectedTask != null)
            {
                var commentOnTask = await GetAllCommentsOnTaskByTaskId(selectedTask.Id);
                selectedTask.Comments = commentOnTask.ToObservableCollection();
                _meetingTaskDetailsViewModel.SelectedTask = selectedTask;
                if (_meetingDecisionDetailViewModel.SelectedDecision != null)
                {
                    _meetingDecisionDetailViewModel.SelectedDecision = null;
                    MakeDecisionItemUnSelected();
                }
                MakeTaskItemSelected(selectedTask, SelectedTopic.Tasks);
                // History open: the history stays, and the decision detail, open tasks, users and
                // topic detail views close before the task detail is shown.
                if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingHistoryView))
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTaskDetailView))
                    {
                        _viewNavigationService.ScrollToLastViewMeeting();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTaskDetailView);
                    }
                }
                else if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingAllOpenTasksView))
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTaskDetailView))
                    {
                        _viewNavigationService.ScrollToLastViewMeeting();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTaskDetailView);
                    }
                }
                else if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTopicDetailView))
                {
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingUsersOnGroupView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
                    _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTaskDetailView))
                    {
                        _viewNavigationService.ScrollToLastViewMeeting();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingTaskDetailView);
                    }
                }
            }
        }
        /// <summary>
        /// Same online and offline split as the decision lookup, keyed per task id; the offline
        /// path drops deleted comments and orders them newest first.
        /// </summary>
        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnTaskByTaskId(Guid selectedTaskId)
        {
            IEnumerable<MinoVanComment> allCommentsOnTask;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                await commentHelper.SyncComments();
                allCommentsOnTask = await commentService
               .GetAllCommentsOnTaskByTaskId(selectedTaskId);
            }
            else
            {
                // A missing cache entry becomes an empty list, so the caller's
                // ToObservableCollection always gets a sequence on this path.
                allCommentsOnTask = GetAllCommentOnTaskCachedData(selectedTaskId) ?? new List<MinoVanComment>();
                if (allCommentsOnTask.Count() != 0)
                    allCommentsOnTask = GetAllCommentOnTaskCachedData(selectedTaskId)
                        .Where(comment => !comment.Deleted.HasValue)
                        .OrderByDescending(comment => comment.Created); ;
            }
            return allCommentsOnTask;
        }
        private IEnumerable<MinoVanComment> GetAllCommentOnTaskCachedData(Guid selectedTaskId)
            => CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnTask_ByTaskId_{selectedTaskId}");
        /// <summary>
        /// Returns early when the task is already selected, so clicking it again leaves the list
        /// unchanged. Otherwise it clears every task in the list and then marks the given instance.
        /// If that instance is not in the list, no list item ends up highlighted.
        /// </summary>
        private void MakeTaskItemSelected(MinoVanTask selectedTask, List<MinoVanTask> minoVanTasks)
        {
            var isSelected = selectedTask.IsSelected;
            if (isSelected) return;
            foreach (var item in minoVanTasks)
            {
                item.IsSelected = false;
            }
            selectedTask.IsSelected = true;
        }
        /// <summary>
        /// Public and null-safe: does nothing when there is no topic or it has no tasks. Called
        /// when the topic view closes and when the task detail view sends its unselect message.
        /// </summary>
        public void MakeTaskItemUnSelected()
        {
            if (SelectedTopic?.Tasks != null)
            {
                foreach (var item in SelectedTopic.Tasks)
                {
                    item.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Same rule as for tasks: a repeated click is a no-op, and otherwise only the given
        /// decision stays marked.
        /// </summary>
        private void MakeDecisionItemSelected(Decision selectedDecision, List<Decision> decisions)
        {
            var isSelected = selectedDecision.IsSelected;
            if (isSelected) return;
            foreach (var item in decisions)
            {
                item.IsSelected = false;
            }
            selectedDecision.IsSelected = true;
        }
        /// <summary>
        /// Null-safe counterpart for decisions, used on close and on the decision detail view's
        /// unselect message.
        /// </summary>
        public void MakeDecisionItemUnSelected()
        {
            if (SelectedTopic?.Decisions != null)
            {
                foreach (var item in SelectedTopic.Decisions)
                {
                    item.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Scrolls back to the meeting detail first and only then closes the topic views and clears
        /// the selections.
        /// </summary>
        private async Task TopicBackButtonClicked()
        {
            await _viewNavigationService.ScrollToMeetingDetailAsync();
            CloseTopicDetailViewClicked();
        }
        /// <summary>
        /// Closes the task detail, decision detail and topic detail views, clears both selections,
        /// and then sends "UnSelectedTopic" with this view model as sender so listeners can drop
        /// their topic highlight.
        /// </summary>
        private void CloseTopicDetailViewClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            MakeTaskItemUnSelected();
            MakeDecisionItemUnSelected();
            
            MessagingCenter.Send(this, "UnSelectedTopic");
        }
        /// <summary>
        /// Setting the text to "" already sets ShowCommentTopicDetail to false, so the second
        /// assignment is stopped by that property's equality guard.
        /// </summary>
        void CloseCommentTopicDetailClicked()
        {
            TopicDetailCommentText = "";
            ShowCommentTopicDetail = false;
        }
        /// <summary>
        /// A downloaded file opens in the PDF viewer unless the viewer is already the current page.
        /// A file that is not downloaded is fetched first, and DownloadAttachment opens it when the
        /// download completes.
        /// </summary>
        private async Task OpenAttachmentSelected(Attachment attachment)
        {
            var fileDetail = SetFileDetail(attachment);
            if (attachment.IsFileDownLoaded)
            {
                if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                    await _navigationService.OpenFileOnPdfViewer(fileDetail);
            }
            else
            {
                await DownloadAttachment(attachment, fileDetail);
            }
        }
        /// <summary>
        /// Built from the current meeting's id, title and users plus the attachment's id and
        /// tenant, so CurrentMeeting must be set before any attachment action.
        /// </summary>
        private FileDetail SetFileDetail(Attachment attachment)
        {
            return new FileDetail(
                MinoVanContext.Instance.CurrentMeeting.Id,
                MinoVanContext.Instance.CurrentMeeting.Title,
                attachment.Id,
                false,
                attachment.TenantId,
                MinoVanContext.Instance.CurrentMeeting.AllUsers);
        }
        /// <summary>
        /// Returns at once when the file name is already in LoadingAttachment, so one file is not
        /// downloaded twice. Callbacks are wired before the download starts, the token is refreshed
        /// if expired before it is read, and StartDownload is not awaited, so completion is handled
        /// only in OnCompleted.
        /// </summary>
        private async Task DownloadAttachment(Attachment attachment, FileDetail fileDetail)
        {
            if (MinoVanContext.Instance.LoadingAttachment.Contains(fileDetail.FileName))
                return;

            var downloadManager = new DownloadManager();
            downloadManager.OnProgressUpdate = (DownloadProgressUpdate progress) =>
            {
                // Converts the reported percentage to a fraction; for example, 45 becomes 0.45.
                attachment.DownloadProgress = progress.Percentage / 100d;
            };
            // Runs only when the file was saved; in that case it hides the progress, marks the
            // file as downloaded and opens it, unless the PDF viewer is already showing.
            downloadManager.OnCompleted = async (DownloadResult result) =>
            {
                if (result.FileSaved)
                {
                    attachment.IsProgressVisible = false;
                    attachment.IsFileDownLoaded = true;
                    attachment.DownloadProgress = 100;
                    if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                        await _navigationService.OpenFileOnPdfViewer(fileDetail);
                }
            };

            // The token is refreshed before GetAccessToken so the download request carries a
            // current token.
            var checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();
            if (checkTokenIsExpired)
            {
                var minovanService = new MinoVanService();
                await minovanService.RefreshToken();
            }

            var accessToken = await MinoVanContext.Instance.GetAccessToken();

            // Passed as the id parameter name when the download request is built for this
            // attachment.
            var idProperty = "attachmentId";
            var downloadInfo = downloadManager.SetAttachmentDownloadInfo(attachment, fileDetail, accessToken, idProperty);

            downloadManager.StartDownload(downloadInfo);
        }
        /// <summary>
        /// Deletes a comment through CommentHelper, then rebuilds the topic's list from the cache.
        /// When the list becomes empty, the meeting list is told to disable the topic's comment
        /// marker. The parameter is cast directly, so any argument that is not a MinoVanComment
        /// throws.
        /// </summary>
        async Task DeleteCommentClicked(object comment)
        {
            // After a successful delete, the list is rebuilt from the meeting's cached topic
            // comments rather than edited in place, and is ordered newest first.
            var currentComment = (MinoVanComment)comment;
            var commentHelper = new CommentHelper();
            var canDelete = await commentHelper.DeleteComment(currentComment);
            if (canDelete)
            {
                var allComments = GetAllTopicCommentsOnMeeting();
                SelectedTopic.Comments = new ObservableCollection<MinoVanComment>(allComments.OrderByDescending(a => a.Created));
                // When no comment remains, the topic id is sent with "DisableTopicItemComment" so
                // the meeting list can update that topic's comment marker.
                if (SelectedTopic.Comments.Count() == 0)
                {
                    MessagingCenter.Send(this, "DisableTopicItemComment", SelectedTopic.Id);
                }
                // The sync runs only when connected and not in offline mode; otherwise the change
                // stays local.
                if (currentComment.Id != null && MinoVanContext.Instance.CheckConnection &&
                    !MinoVanContext.Instance.OfflineModeStatus)
                {
                    await commentHelper.SyncComments();
                }
            }
        }
        /// <summary>
        /// Runs when the PDF viewer sends "UpdateAttachmentsDownloadStatus". Each attachment's flag
        /// is refreshed from file storage. Downloaded ones get their progress reset and hidden, and
        /// the others keep their current progress values.
        /// </summary>
        async Task CheckIfAllFileDownloaded()
        {
            if (SelectedTopic != null)
            {
                foreach (var attachment in SelectedTopic.Attachments)
                {
                    var fileDetail = SetFileDetail(attachment);
                    attachment.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);
                    if (attachment.IsFileDownLoaded)
                    {
                        attachment.DownloadProgress = 0;
                        attachment.IsProgressVisible = false;
                    }
                }
            }
        }
        #region Comment

        /// <summary>
        /// Empty text does nothing. The comment is added, or SelectedComment is updated, and the
        /// list is refreshed from the cache so the change shows before the sync. The editor and
        /// selection are cleared, then the sync runs and the list is rebuilt again. A resulting
        /// count of one sends "EnableTopicItemComment" with the topic id.
        /// </summary>
        public async Task AddOrUpdateCommentTopicClicked()
        {
            
            if (!string.IsNullOrEmpty(TopicDetailCommentText))
            {
                var commentHelper = new CommentHelper();
                if (SelectedComment == null)
                {
                    commentHelper.AddComment(
                        TopicDetailCommentText,
                        ShareType,
                        CommentType.Topic,
                        SelectedTopic.Id);
                }
                else
                {
                    commentHelper.UpdateComment(
                        TopicDetailCommentText,
                        ShareType,
                        SelectedComment);
                }
                UpdateCommentList();
                TopicDetailCommentText = "";
                SelectedComment = null;
                await commentHelper.SyncComments();
                UpdateCommentList();
                // The count is checked after the second rebuild, so it reflects the cache after
                // the sync; it is also exactly one after editing the only comment.
                if (SelectedTopic.Comments.Count() == 1)
                {
                    MessagingCenter.Send(this, "EnableTopicItemComment", SelectedTopic.Id);
                }
            }
        }
        /// <summary>
        /// Replaces SelectedTopic.Comments with a new collection instead of changing the old one,
        /// so bindings see a property change.
        /// </summary>
        void UpdateCommentList()
        {
            var allComments = GetAllTopicCommentsOnMeeting();
            SelectedTopic.Comments = new ObservableCollection<MinoVanComment>(allComments.OrderByDescending(comment => comment.Created));
        }
        /// <summary>
        /// Reads the meeting-wide cache, which defaults to an empty list, and keeps only comments
        /// of the selected topic that have no Deleted value. For example, five cached comments with
        /// two on this topic, one of them deleted, give one. Ordering is left to callers.
        /// </summary>
        public ObservableCollection<MinoVanComment> GetAllTopicCommentsOnMeeting()
        {
            var allComments = CacheHelper.Get(
                $"All_Topic_Comments_OnMeeting_By_MeetingId_{MinoVanContext.Instance.CurrentMeeting.Id}",
                new List<MinoVanComment>())
                .Where(comment => comment.TopicId == SelectedTopic.Id && !comment.Deleted.HasValue);
            var allTopicCommentsOnMeeting = allComments.ToObservableCollection();
            return allTopicCommentsOnMeeting;
        }
        #endregion

        /// <summary>
        /// Handlers assume SelectedTopic is already set, as done by "LoadSelectedTopic", before the
        /// attachment, task or decision messages arrive.
        /// </summary>
        void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<PdfViewerPage>(this, "UpdateAttachmentsDownloadStatus", async (sender) =>
            {
                await CheckIfAllFileDownloaded();
            });
            MessagingCenter.Subscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading", (sender, isMeetingLoading) =>
            {
                IsMeetingLoading = isMeetingLoading;
            });

            // Marks the first topic attachment with the same file name; other attachments keep
            // their selection state.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Attachment>
               (this, "SelectAttachment", (sender, selectedAttachement) =>
               {
                   foreach (var item in SelectedTopic.Attachments)
                   {
                       if (item.FileName == selectedAttachement.FileName)
                       {
                           item.IsSelected = true;
                           break;
                       }
                   }

               });
            // Matches the topic's tasks by title and marks the first match. Comments are then
            // loaded onto the task object from the message, not onto the matched list item.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, MinoVanTask>
               (this, "LoadSelectedTask", async (sender, selectedTask) =>
               {
                   foreach (var item in SelectedTopic.Tasks)
                   {
                       if (item.Title == selectedTask.Title)
                       {
                           item.IsSelected = true;
                           break;
                       }
                   }
                   selectedTask.Comments = (await GetAllCommentsOnTaskByTaskId(selectedTask.Id)).ToObservableCollection();

               });
            // Same title match for decisions; comments are assigned only when the lookup returns
            // non-null.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Decision>
                (this, "LoadSelectedDecision", async (sender, selectedDecision) =>
                {
                    foreach (var item in SelectedTopic.Decisions)
                    {
                        if (item.Title == selectedDecision.Title)
                        {
                            item.IsSelected = true;
                            break;
                        }
                    }
                    var commentOnDecsion = await GetAllCommentsOnDecsionByDecsionId(selectedDecision.Id);
                    if (commentOnDecsion != null)
                        selectedDecision.Comments = commentOnDecsion.ToObservableCollection();
                });
            // Goes through the SelectedTopic setter, so MinoVanContext's selected topic also
            // changes and an identical instance is ignored.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Topic>
               (this, "LoadSelectedTopic", (sender, selectedTopic) =>
               {
                   SelectedTopic = selectedTopic;
               });
            // Only phones change layout: landscape uses a 1:9 star split (10% header), and
            // portrait uses a fixed 50-unit header with the body taking the rest. Tablet and
            // desktop keep the ratios from SetDefaultValues.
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

            // Keeps HaveInternet in step with the app-level connectivity message after the
            // constructor's initial snapshot.
            MessagingCenter.Subscribe<App, bool>
                (this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
                {
                    HaveInternet = _isAppHaveInternet;
                });
            // Sent from the task detail view model; it clears the task highlight in this topic
            // without touching decisions.
            MessagingCenter.Subscribe<MeetingTaskDetailsViewModel>
                (this, "UnSelectTaskMeetingTopic", (sender) =>
                {
                    MakeTaskItemUnSelected();                    
                });
            MessagingCenter.Subscribe<MeetingDecisionDetailViewModel>
                (this, "UnSelectDecisionkMeetingTopic", (sender) =>
                {
                    MakeDecisionItemUnSelected();
                });
        }

        /// <summary>
        /// Called from the constructor and from Dispose; it removes the listed subscriptions for
        /// this instance.
        /// </summary>
        void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<PdfViewerPage>(this, "UpdateAttachmentsDownloadStatus");
            MessagingCenter.Unsubscribe<Topic, int>(this, "TopicCommentCount");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, Attachment>(this, "SelectAttachment");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, Topic>(this, "LoadSelectedTopic");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MeetingTaskDetailsViewModel>(this, "UnSelectTaskMeetingTopic");
            MessagingCenter.Unsubscribe<MeetingDecisionDetailViewModel>(this, "UnSelectDecisionkMeetingTopic");
        }
        /// <summary>
        /// Removes this instance's message subscriptions and sets IsDisposed.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
