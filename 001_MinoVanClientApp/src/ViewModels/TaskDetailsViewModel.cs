/*
 * Backs the task detail view. It holds the selected task, its comments and the draft comment text,
 * and sizes the header and body grid rows by device idiom and orientation. Commands route taps to
 * methods that add, update or delete a comment through CommentHelper. Those methods then reload
 * the task's comments and assign them to SelectedTask.Comments: from the comment service after a
 * sync when connected and not in offline mode, or from the cache otherwise. Orientation and
 * connectivity arrive through MessagingCenter subscriptions made in the constructor and removed in
 * Dispose.
 */
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared;
using MinoVan.Models.Shared.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using MinoVan.Client.App.Converters;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace MinoVan.Client.App.ViewModels
{
    public class TaskDetailsViewModel : BasePropertyChanged, IDisposable
    {
        private IPreferencesService _preferencesService;
        private readonly ViewNavigationService _viewNavigationService;
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private string _taskDetailCommentText;
        private int _commentsOnTaskListHeight;
        private List<MinoVanComment> _commentsOnTask;
        private MinoVanTask _selectedTask;
        private bool _isCommentShared;
        private MinoVanComment _selectedComment;
        public ShareType _shareType;
        private bool _showCommentTaskDetail;
        private bool _isLandScapeMode;
        private bool _haveInternet;

        /// <summary>
        /// The comment being edited. When it is null, AddOrUpdateCommentTaskClicked adds a new
        /// comment; otherwise it updates this one. Unlike most setters here, it raises a
        /// notification even when the value is unchanged.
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
        public bool IsCommentShared
        {
            get => _isCommentShared;
            set
            {
                if (_isCommentShared.Equals(value))
                    return;

                _isCommentShared = value;
                // True maps to Shared and false to Private; ShareType has no way back to this
                // flag, so setting ShareType directly leaves IsCommentShared as it was.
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
        public ShareType ShareType
        {
            get => _shareType;
            set
            {
                if (Equals(_shareType, value))
                    return;

                _shareType = value;
                OnPropertyChanged(nameof(ShareType));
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
        /// <summary>
        /// Header and body row heights are GridLength values compared with Equals, so assigning the
        /// same size again raises no notification.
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
        public bool ShowCommentTaskDetail
        {
            get => _showCommentTaskDetail;
            set
            {
                if (_showCommentTaskDetail.Equals(value))
                    return;

                _showCommentTaskDetail = value;
                OnPropertyChanged(nameof(ShowCommentTaskDetail));
            }
        }

        /// <summary>
        /// Only phones change size here. Landscape splits the rows 1:9 star, so the header gets 10%
        /// of the height and the body 90%. Portrait gives a fixed 50-unit header and the rest to
        /// the body. Tablets and desktops keep the sizes set in SetDefaultValues.
        /// </summary>
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value)
                    return;

                _isLandScapeMode = value;
                if (_isLandScapeMode)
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
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }

        /// <summary>
        /// Every assignment also drives ShowCommentTaskDetail: text with any non-whitespace
        /// character shows the comment panel, while "" or "   " hides it. This is how clearing the
        /// text after a save closes the panel.
        /// </summary>
        public string TaskDetailCommentText
        {
            get => _taskDetailCommentText;
            set
            {
                _taskDetailCommentText = value;
                ShowCommentTaskDetail = !string.IsNullOrWhiteSpace(_taskDetailCommentText);
                OnPropertyChanged(nameof(TaskDetailCommentText));
            }
        }
        public MinoVanTask SelectedTask
        {
            get => _selectedTask;
            set
            {
                // Null is rejected along with an equal task, so once a task is set it can only be
                // replaced by another non-null task.
                if (Equals(_selectedTask, value) || value == default)
                    return;

                _selectedTask = value;
                OnPropertyChanged(nameof(SelectedTask));
            }
        }
        public List<MinoVanComment> CommentsOnTask
        {
            get => _commentsOnTask;
            set
            {
                // List equality here is by reference, so assigning a new list with the same items
                // still notifies.
                if (Equals(_commentsOnTask, value))
                    return;

                _commentsOnTask = value;
                OnPropertyChanged(nameof(CommentsOnTask));
            }
        }
        #region Commands
        public Command AddOrUpdateCommentTaskCommand { get; set; }
        public Command CloseCommentTaskDetailCommand { get; set; }
        public IAsyncCommand TaskBackButtonCommand { get; set; }
        public IAsyncCommand CloseTaskDetailsViewCommand { get; set; }
        public Command<object> DeleteCommentCommand { get; set; }


        #endregion
        private bool IsDisposed = false;
        /// <summary>
        /// The order matters: the services are resolved before the commands that use them are
        /// built. ShareType starts as Private, matching IsCommentShared's default of false.
        /// Unsubscribing before subscribing keeps a single handler per message for this instance.
        /// </summary>
        public TaskDetailsViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            InitailCommands();
            ShareType = ShareType.Private;
            CommentsOnTask = new List<MinoVanComment>();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }
        private void SetDefaultValues()
        {
            // The row split is out of 10 stars. A tablet header gets 0.6 of 10 (6%) and a desktop
            // header 0.5 of 10 (5%). Phones and other idioms get no size here; their sizes come
            // from the orientation message or IsLandScapeMode.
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
            }
            // Seeds the connectivity flag once. Later changes come through the "IsAppHaveInternet"
            // message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }
        private void InitailCommands()
        {
            // Plain Commands wrap the async handlers in lambdas, so Execute returns before the
            // work finishes. The AsyncCommand ones take the Task-returning methods directly.
            AddOrUpdateCommentTaskCommand = new Command(async () => await AddOrUpdateCommentTaskClicked());
            DeleteCommentCommand = new Command<object>(async (comment) => await DeleteCommentClicked(comment));
            CloseCommentTaskDetailCommand = new Command(CloseCommentTaskDetailClicked);
            TaskBackButtonCommand = new AsyncCommand(TaskBackButtonClicked);
            CloseTaskDetailsViewCommand = new AsyncCommand(CloseTaskDetailsViewClicked);
        }

        private async Task CloseTaskDetailsViewClicked()
        {
            // The scroll back to the task view is awaited before the detail view is closed and the
            // "UnSelectTaskView" message is sent.
            await _viewNavigationService.ScrollToTaskView();
            _viewNavigationService.CloseView(MinoVanViews.LazyTaskDetailView);
            SelectedTask = null;
            MessagingCenter.Send(this, "UnSelectTaskView");
        }

        /// <summary>
        /// Scrolls to the task view and then runs the full close path, which scrolls again before
        /// closing.
        /// </summary>
        private async Task TaskBackButtonClicked()
        {
            await _viewNavigationService.ScrollToTaskView();
            await CloseTaskDetailsViewClicked();
        }

        /// <summary>
        /// Whitespace-only text passes this check and is saved. SelectedTask must be set, because
        /// its Id is used for both the save and the reload.
        /// </summary>
        public async Task AddOrUpdateCommentTaskClicked()
        {
            if (string.IsNullOrEmpty(TaskDetailCommentText) == false)
            {
                var commentHelper = new CommentHelper();
                if (SelectedComment == null)
                    commentHelper.AddComment(TaskDetailCommentText, ShareType, CommentType.Task, taskId: SelectedTask.Id);
                else
                    commentHelper.UpdateComment(TaskDetailCommentText, ShareType, SelectedComment);

                // The comments are reloaded from the service or the cache rather than patched
                // locally, so the view shows what storage holds after the add or update.
                var allComments = await GetAllCommentsOnTaskByTaskId(SelectedTask.Id);
                SelectedTask.Comments = allComments.ToObservableCollection();

                // Clearing the text hides the panel through the TaskDetailCommentText setter.
                // Resetting SelectedComment makes the next save add a new comment.
                TaskDetailCommentText = "";
                SelectedComment = null;
            }
        }
        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnTaskByTaskId(Guid selectedTaskId)
        {
            IEnumerable<MinoVanComment> allCommentsOnTask;
            // Online and not in offline mode, comments are synced first so the service query
            // includes local changes. That result is returned without the Deleted filter applied
            // in the cached branch.
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                await commentHelper.SyncComments();
                allCommentsOnTask = await commentService.GetAllCommentsOnTaskByTaskId(selectedTaskId);
            }
            else
            {
                // A cache miss (null) becomes an empty list. Comments with any Deleted value are
                // dropped, so soft-deleted entries never reach the view.
                allCommentsOnTask = GetAllCommentOnTaskCachedData(selectedTaskId) ?? new List<MinoVanComment>();
                allCommentsOnTask = allCommentsOnTask.Where(comment => comment.Deleted.HasValue == false);
            }
            return allCommentsOnTask;
        }
        private IEnumerable<MinoVanComment> GetAllCommentOnTaskCachedData(Guid selectedTaskId)
        {
            // Per-task cache key. GetAllCommentsByTaskId reads the same key, so both see the same
            // cached list.
            return CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnTask_ByTaskId_{selectedTaskId}");
        }
        /// <summary>
        /// Discards the draft and hides the panel. SelectedComment is left as it is, so a later
        /// save still updates that comment.
        /// </summary>
        private void CloseCommentTaskDetailClicked()
        {
            TaskDetailCommentText = "";
            ShowCommentTaskDetail = false;
        }
        /// <summary>
        /// The argument must be an MinoVanComment, or the cast throws. The list is refreshed from
        /// local data first, and the server is synced only for a comment that has an Id while
        /// connected and not in offline mode.
        /// </summary>
        public async Task DeleteCommentClicked(object comment)
        {
            MinoVanComment currentComment = (MinoVanComment)comment;
            var commentHelper = new CommentHelper();
            //delete comment from db and cache
            var canDelete = await commentHelper.DeleteComment(currentComment);
            // The list is reloaded and synced only when DeleteComment reports success. Otherwise
            // SelectedTask.Comments stays as it was.
            if (canDelete)
            {
                var allComments = await GetAllCommentsOnTaskByTaskId(SelectedTask.Id);
                SelectedTask.Comments = allComments.ToObservableCollection();
                //delete commnet from webapi and syn its with db
                if (currentComment.Id != null && MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
                {
                    await commentHelper.SyncComments();
                }
            }
        }
        public ObservableCollection<MinoVanComment> GetAllCommentsByTaskId()
        {
            // Reads only the cache and supplies an empty list when the key is missing. Deleted
            // comments are excluded and the rest are sorted newest first by Created. This sorting
            // is not done by the reload path, which keeps the order in which storage returns the
            // comments. SelectedTask must be set.
            var allComments = CacheHelper.Get($"All_Comments_OnTask_ByTaskId_{SelectedTask.Id}", new List<MinoVanComment>()).Where(comment => comment.Deleted.HasValue == false).OrderByDescending(comment => comment.Created);
            return allComments.ToObservableCollection();
        }
        public void RemoveCommentOnTaskClicked(MinoVanComment comment)
        {
        }
        public void EditCommentOnTaskClicked(MinoVanComment comment)
        {
        }
        #region MessageCenter Subscribe
        private void SubscribeMessagCenter()
        {
            // Setting IsLandScapeMode already applies the phone sizes when the flag changes. This
            // handler applies them again regardless, so the rows are resized even when the message
            // repeats the current orientation.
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
            // HaveInternet notifies on every message, even when the value is unchanged.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });
        }

        #endregion

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }

        /// <summary>
        /// Removes both subscriptions so MessagingCenter no longer calls into this instance after
        /// disposal.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
