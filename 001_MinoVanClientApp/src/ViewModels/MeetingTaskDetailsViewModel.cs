/*
 * Backs the detail view of one meeting task: it shows the task's comments, lets the user add, edit
 * or delete one, and closes or navigates back from the view. The selected task arrives through a
 * MessagingCenter message from MeetingDetailsViewModel, and the comment methods both read
 * SelectedTask.Id and replace SelectedTask.Comments, so the task must be set before any comment
 * command runs. Comment changes go through CommentHelper, after which the list is rebuilt from the
 * cache entry keyed by the task Id, and a sync may follow. Layout heights are star or absolute
 * GridLength values chosen by device idiom at construction and, on phones, by orientation messages
 * from ContainerViewModel. Dispose removes the message subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared.Enums;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class MeetingTaskDetailsViewModel : BasePropertyChanged, IDisposable
    {
        #region fields

        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private IPreferencesService _preferencesService;
        private readonly ViewNavigationService _viewNavigationService;
        private string _taskDetailCommentText;
        private int _commentsOnTaskListHeight;
        /// <summary>
        /// Task whose comments are shown; set by the LoadSelectedTask message, and dereferenced by
        /// every comment method without a null check.
        /// </summary>
        private MinoVanTask _selectedTask;
        private MinoVanComment _selectedComment;
        public ShareType _shareType;
        private bool _isCommentShared;
        private bool _showCommentTaskDetail;
        private bool _isLandScapeMode;
        private bool _isMeetingLoading;

        #endregion fields

        #region properties

        /// <summary>
        /// Comment being edited: null means the next save adds a new comment, non-null means it
        /// updates this one. It is reset to null after each save.
        /// </summary>
        public MinoVanComment SelectedComment
        {
            get => _selectedComment;
            set
            {
                _selectedComment = value;
                OnPropertyChanged();
            }
        }

        public bool IsCommentShared
        {
            get => _isCommentShared;
            set
            {
                // Changing this flag also sets ShareType: true gives Shared and false gives
                // Private. Setting ShareType directly does not update this flag.
                if (_isCommentShared.Equals(value))
                    return;

                _isCommentShared = value;
                if (_isCommentShared)
                {
                    ShareType = ShareType.Shared;
                }
                else
                {
                    ShareType = ShareType.Private;
                }

                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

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
                    OnPropertyChanged();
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

                    OnPropertyChanged();
                }
            }
        }
        public bool IsMeetingLoading
        {
            get => _isMeetingLoading;
            set
            {
                if (_isMeetingLoading == value)
                    return;

                _isMeetingLoading = value;
                OnPropertyChanged();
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

        /// <summary>
        /// Setting non-whitespace text also sets ShowCommentTaskDetail true, and empty or
        /// whitespace text sets it false, so clearing the text after a save also clears that flag.
        /// </summary>
        public string TaskDetailCommentText
        {
            get => _taskDetailCommentText;
            set
            {
                _taskDetailCommentText = value;
                ShowCommentTaskDetail = !string.IsNullOrWhiteSpace(_taskDetailCommentText);
                OnPropertyChanged();
            }
        }

        public MinoVanTask SelectedTask
        {
            get => _selectedTask;
            set
            {
                if (Equals(_selectedTask, value))
                    return;

                _selectedTask = value;
                OnPropertyChanged();
            }
        }

        public Command AddOrUpdateCommentTaskCommand { get; set; }

        public Command<object> DeleteCommentCommand { get; set; }

        public Command CloseCommentTaskDetailCommand { get; set; }

        public IAsyncCommand TaskBackButtonCommand { get; set; }

        public Command CloseTaskDetailsViewCommand { get; set; }

        #endregion properties

        bool IsDisposed = false;

        #region ctor

        public MeetingTaskDetailsViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            // Starts as Private so a new comment is private unless IsCommentShared is set.
            ShareType = ShareType.Private;

            InitailCommands();

            // Clears any handlers this instance holds for the three messages before registering
            // them, so each message reaches it once.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();

            SetDefaultValues();
        }

        #endregion ctor

        #region methods

        /// <summary>
        /// Desktop gives the header 0.6 of 10 star parts (6%), tablet 0.5 of 10 (5%), and the body
        /// takes the rest. Phones match no case, so their heights keep the GridLength default until
        /// an IsLandscapMode message sets them.
        /// </summary>
        private void SetDefaultValues()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    ViewHeaderHeight = new GridLength(0.6, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.4, GridUnitType.Star);
                    break;

                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
            }
        }

        private void InitailCommands()
        {
            AddOrUpdateCommentTaskCommand = new Command(async () => await AddOrUpdateCommentTaskClicked());
            DeleteCommentCommand = new Command<object>(async (comment) => await DeleteCommentClicked(comment));
            CloseCommentTaskDetailCommand = new Command(CloseCommentTaskDetailClicked);

            TaskBackButtonCommand = new AsyncCommand(TaskBackButtonClicked);

            CloseTaskDetailsViewCommand = new Command(CloseTaskDetailsViewClicked);
        }

        /// <summary>
        /// Closes this view, then tells whichever list views are still open to drop their task
        /// selection; both messages go out if both views are open. SelectedTask is cleared only
        /// when the topic detail view is open.
        /// </summary>
        private void CloseTaskDetailsViewClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);

            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingAllOpenTasksView))
            {
                MessagingCenter.Send(this, "UnSelectTaskAllOpenTask");
            }
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingTopicDetailView))
            {
                MessagingCenter.Send(this, "UnSelectTaskMeetingTopic");
                this.SelectedTask = null;
            }
        }

        /// <summary>
        /// Scrolls back to the all-open-tasks view when it is open, otherwise to the topic detail
        /// view, and only after that scroll completes closes this view.
        /// </summary>
        private async Task TaskBackButtonClicked()
        {
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingAllOpenTasksView))
            {
                await _viewNavigationService.ScrollToAllOpenTasksAsync();
                CloseTaskDetailsViewClicked();
            }
            else
            {
                await _viewNavigationService.ScrollToTopicDetailAsync();
                CloseTaskDetailsViewClicked();
            }
        }

        /// <summary>
        /// Add new or Update Comment
        /// </summary>
        public async Task AddOrUpdateCommentTaskClicked()
        {
            // Null or empty text does nothing; whitespace-only text passes this check even though
            // it leaves ShowCommentTaskDetail false.
            if (!string.IsNullOrEmpty(TaskDetailCommentText))
            {
                CommentHelper commentHelper = new CommentHelper();

                if (SelectedComment == null)
                {
                    // SelectedTask must be non-null here, because its Id links the new comment to
                    // the task.
                    commentHelper.AddComment(TaskDetailCommentText, ShareType, CommentType.Task, taskId: SelectedTask.Id);
                }
                else
                {
                    commentHelper.UpdateComment(TaskDetailCommentText, ShareType, SelectedComment);
                }

                //Update Comment list
                UpdateCommentList();

                // Clearing the text clears ShowCommentTaskDetail, and resetting SelectedComment
                // returns the form to add mode, both before the sync is awaited.
                TaskDetailCommentText = "";
                SelectedComment = null;

                await commentHelper.SyncComments();
                // The list is rebuilt a second time after the sync, so it shows the local change
                // at once and then whatever the cache holds once syncing is done.
                UpdateCommentList();
            }
        }

        /// <summary>
        /// Replaces the task's Comments with a fresh collection from the cache rather than editing
        /// the existing one.
        /// </summary>
        private void UpdateCommentList()
        {
            var commentList = GetAllCommentsByTaskId();

            SelectedTask.Comments = commentList;
        }

        private void CloseCommentTaskDetailClicked()
        {
            TaskDetailCommentText = "";
            ShowCommentTaskDetail = false;
        }

        public async Task DeleteCommentClicked(object comment)
        {
            // The command parameter must be a MinoVanComment, or the cast throws.
            MinoVanComment currentComment = (MinoVanComment)comment;
            CommentHelper commentHelper = new CommentHelper();
            // The list refresh and sync happen only when DeleteComment returns true; otherwise
            // nothing changes here.
            var canDelete = await commentHelper.DeleteComment(currentComment);
            if (canDelete)
            {
                var allComments = GetAllCommentsByTaskId();
                SelectedTask.Comments = allComments;

                //Sync
                if (currentComment.Id.HasValue)
                {
                    // Syncing runs only for a comment with an Id value, and only when the
                    // connection check is true and offline mode is off; otherwise only the list
                    // refresh happens.
                    if (MinoVanContext.Instance.CheckConnection == true && MinoVanContext.Instance.OfflineModeStatus == false)
                    {
                        await commentHelper.SyncComments();
                    }
                }
            }
        }

        public ObservableCollection<MinoVanComment> GetAllCommentsByTaskId()
        {
            // Reads the task's comments from the cache under a key built from its Id (Id 7 gives
            // All_Comments_OnTask_ByTaskId_7), passing an empty list as the fallback, drops those
            // with a Deleted value, and puts the newest Created first.
            var allComments = CacheHelper.Get($"All_Comments_OnTask_ByTaskId_{SelectedTask.Id}", new List<MinoVanComment>())
                                         .Where(comment => comment.Deleted == null)
                                         .OrderByDescending(comment => comment.Created);

            return ConvertEnumerableListToObservableCollection.ToObservableCollection(allComments);
        }

        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading", (sender, isMeetingLoading) =>
            {
                IsMeetingLoading = isMeetingLoading;
            });

            // This handler is what sets SelectedTask; the comment commands depend on it having
            // run.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, MinoVanTask>(this, "LoadSelectedTask", (sender, selectedTask) =>
            {
                SelectedTask = selectedTask;
            });

            // IsLandScapeMode updates on every device, but heights change only on phones:
            // landscape gives the header 1 of 10 star parts (10%), portrait a fixed 50 units with
            // the body filling the rest. Tablet and desktop keep their SetDefaultValues heights.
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
                        ViewHeaderHeight = new GridLength(50);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }
            });
        }

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, bool>(this, "IsMeetingLoading");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, MinoVanTask>(this, "LoadSelectedTask");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
        }

        /// <summary>
        /// Removes all three message handlers so MessagingCenter no longer calls into this instance
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }

        #endregion methods
    }
}
