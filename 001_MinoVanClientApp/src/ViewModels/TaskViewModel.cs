/*
 * Loads a task list and lets the user narrow and order it with a filter panel whose choices are
 * saved per signed-in user. Tasks come from TasksService when there is a connection and offline
 * mode is off, and from the "AllTasks" cache otherwise. Filter taps only flip
 * FilterItem.IsSelected flags and recompute the filter booleans through SetFilterHaveValue.
 * ApplyAllTaskFilterClicked then filters the cached tasks, sorts them, replaces AllTasks and saves
 * every choice to preferences. Tapping a task opens the details view, loads its comments and hands
 * the task to the shared TaskDetailsViewModel, while MessagingCenter messages keep the layout and
 * connectivity properties current until Dispose.
 */
using Autofac;
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared.Enums;
using MonkeyCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using MinoVan.Client.App.Models.Comment;
using System.Collections.ObjectModel;

namespace MinoVan.Client.App.ViewModels
{

    /// <summary>
    /// Raises change notifications through OnPropertyChanged from BasePropertyChanged. The
    /// constructor adds four MessagingCenter subscriptions for this instance, and Dispose removes
    /// them.
    /// </summary>
    public class TaskViewModel : BasePropertyChanged, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Every Get, Set, ContainsKey and RemoveKey call on this service passes the signed-in
        /// user's email as its last argument, so each user keeps separate filter choices.
        /// </summary>
        private IPreferencesService _preferencesService;
        private readonly ViewNavigationService _viewNavigationService;
        /// <summary>
        /// Resolved once in the constructor. AllTaskSelectedTaskClicked reads its SelectedTask to
        /// detect a repeat tap and sets it to pass the tapped task on.
        /// </summary>
        private readonly TaskDetailsViewModel _taskDetailsViewModel;
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private MinoVanTask _selectedTask;
        /// <summary>
        /// Replaced as a whole on every load and every filter apply. Filtering starts from the
        /// "AllTasks" cache rather than from this list, so widening a filter brings hidden tasks
        /// back.
        /// </summary>
        private List<MinoVanTask> _allTasks;
        /// <summary>
        /// Unlike the other filter lists, this one is rebuilt from the loaded tasks by
        /// addMeetingTypes and is not read back from preferences, so it stays null until tasks are
        /// loaded.
        /// </summary>
        private ObservableCollection<FilterItem> _filterTasksViewByMeetingsType;
        private List<FilterItem> _filterAllTaskSortBy;
        private List<FilterItem> _filterAllTaskStatusBy;
        private List<FilterItem> _filterAllTaskPriotity;
        /// <summary>
        /// False means descending, so by default the newest created task comes first.
        /// </summary>
        private bool _isFilterSortByAscending;
        private bool _isFilterBySortBy;
        private bool _isFilterByMeetingType;
        private bool _isFilterByStatus;
        private bool _isFilterByPriority;
        private bool _isFilterHaveValue;
        private bool _isAllTasksHaveValue;
        private bool _isAllTaskLoading;
        /// <summary>
        /// True when any filter choice differs from its default. GetAllTasks re-applies the filter
        /// only when this is set.
        /// </summary>
        private bool _isAllTaskFilterSet;
        private bool _isFilterAllTaksVisible;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        private bool _isOfflineModeOrNoInternet;
        private bool _isOfflineMode;
        private bool _isFilterByMe;
        /// <summary>
        /// The front view is the filter summary, and each of the four back views shows one list of
        /// choices. Show* commands swap the front view for a back view, and
        /// BackToFilterFrontViewClicked hides all of them again.
        /// </summary>
        private bool _isFilterFrontViewVisible;
        private bool _isBackSortByViewVisible;
        private bool _isBackViewMeetingTypeViewVisible;
        private bool _isBackViewTaskPriotityViewVisible;
        private bool _isBackViewTaskStatusByViewVisible;
        #endregion

        #region Public Properties
        public bool IsFilterFrontViewVisible
        {
            get => _isFilterFrontViewVisible;
            set
            {
                _isFilterFrontViewVisible = value;
                OnPropertyChanged(nameof(IsFilterFrontViewVisible));
            }
        }

        public bool IsBackSortByViewVisible
        {
            get => _isBackSortByViewVisible;
            set
            {
                _isBackSortByViewVisible = value;
                OnPropertyChanged(nameof(IsBackSortByViewVisible));
            }
        }

        public bool IsBackViewMeetingTypeViewVisible
        {
            get => _isBackViewMeetingTypeViewVisible;
            set
            {
                _isBackViewMeetingTypeViewVisible = value;
                OnPropertyChanged(nameof(IsBackViewMeetingTypeViewVisible));
            }
        }

        public bool IsBackViewTaskStatusByViewVisible
        {
            get => _isBackViewTaskStatusByViewVisible;
            set
            {
                _isBackViewTaskStatusByViewVisible = value;
                OnPropertyChanged(nameof(IsBackViewTaskStatusByViewVisible));
            }
        }

        public bool IsBackViewTaskPriotityViewVisible
        {
            get => _isBackViewTaskPriotityViewVisible;
            set
            {
                _isBackViewTaskPriotityViewVisible = value;
                OnPropertyChanged(nameof(IsBackViewTaskPriotityViewVisible));
            }
        }

        public ObservableCollection<FilterItem> FilterTasksViewByMeetingsType
        {
            get => _filterTasksViewByMeetingsType;
            set
            {
                _filterTasksViewByMeetingsType = value;
                OnPropertyChanged(nameof(FilterTasksViewByMeetingsType));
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
        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                _isOfflineMode = value;
                OnPropertyChanged(nameof(IsOfflineMode));
            }
        }
        /// <summary>
        /// The message is sent on every set to false, including a repeat of false, and never on
        /// true. The property change is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool IsOfflineModeOrNoInternet
        {
            get => _isOfflineModeOrNoInternet;
            set
            {
                _isOfflineModeOrNoInternet = value;
                if (!_isOfflineModeOrNoInternet)
                {
                    MessagingCenter.Send(this,"IsOfflineModeOrNoInternet", _isOfflineModeOrNoInternet);
                }
                OnPropertyChanged(nameof(IsOfflineModeOrNoInternet));
            }
        }
        /// <summary>
        /// Star values form a ratio with ViewBodyHeight. For example, a tablet's 0.6 and 9.4 give
        /// the header 0.6 / 10 = 6% of the grid height. Equal values raise no change event.
        /// </summary>
        public GridLength ViewHeaderHeight
        {
            get => _viewHeaderHeight;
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
            get => _viewBodyHeight;
            set
            {
                if (!_viewBodyHeight.Equals(value))
                {
                    _viewBodyHeight = value;
                    OnPropertyChanged(nameof(ViewBodyHeight));
                }
            }
        }
        public bool IsFilterHaveValue
        {
            get => _isFilterHaveValue;
            set
            {
                if (_isFilterHaveValue == value) return;

                _isFilterHaveValue = value;
                OnPropertyChanged(nameof(IsFilterHaveValue));
            }
        }
        public bool IsAllTasksHaveValue
        {
            get => _isAllTasksHaveValue;
            set
            {
                if (_isAllTasksHaveValue == value) return;

                _isAllTasksHaveValue = value;
                OnPropertyChanged(nameof(IsAllTasksHaveValue));
            }
        }
        public bool IsAllTaskLoading
        {
            get => _isAllTaskLoading;
            set
            {
                if (_isAllTaskLoading.Equals(value)) return;

                _isAllTaskLoading = value;
                OnPropertyChanged(nameof(IsAllTaskLoading));
            }
        }
        /// <summary>
        /// Setting this recomputes all filter flags, so choosing ascending order alone counts as a
        /// set filter.
        /// </summary>
        public bool IsFilterSortByAscending
        {
            get => _isFilterSortByAscending;
            set
            {
                if (_isFilterSortByAscending.Equals(value)) return;

                _isFilterSortByAscending = value;
                OnPropertyChanged(nameof(IsFilterSortByAscending));
                SetFilterHaveValue();
            }
        }
        /// <summary>
        /// When true, ApplyAllTaskFilterClicked keeps only tasks whose IsAssignToMe is true. The
        /// setter recomputes the filter flags like the ascending flag does.
        /// </summary>
        public bool IsFilterByMe {
            get => _isFilterByMe;
            set {
                if (_isFilterByMe == value) return;

                _isFilterByMe = value;
                OnPropertyChanged(nameof(IsFilterByMe));
                SetFilterHaveValue();
            }
        }
        /// <summary>
        /// Writes its own value into IsAllTaskFilterSet. SetFilterHaveValue sets this flag before
        /// it computes IsAllTaskFilterSet from all the flags, so the later combined value is the
        /// one that stays.
        /// </summary>
        public bool IsFilterBySortBy
        {
            get => _isFilterBySortBy;
            set
            {
                if (_isFilterBySortBy.Equals(value)) return;

                _isFilterBySortBy = value;
                IsAllTaskFilterSet = _isFilterBySortBy;
                OnPropertyChanged(nameof(IsFilterBySortBy));
            }
        }
        /// <summary>
        /// Also writes into IsAllTaskFilterSet, which SetFilterHaveValue overwrites afterwards, the
        /// same way as for IsFilterBySortBy.
        /// </summary>
        public bool IsFilterByMeetingType
        {
            get => _isFilterByMeetingType;
            set
            {
                if (_isFilterByMeetingType.Equals(value)) return;
                _isFilterByMeetingType = value;
                IsAllTaskFilterSet = _isFilterByMeetingType;
                OnPropertyChanged(nameof(IsFilterByMeetingType));
            }
        }
        public bool IsFilterByStatus
        {
            get => _isFilterByStatus;
            set
            {
                if (_isFilterByStatus.Equals(value)) return;
                _isFilterByStatus = value;
                OnPropertyChanged(nameof(IsFilterByStatus));
            }
        }
        public bool IsFilterByPriority
        {
            get => _isFilterByPriority;
            set
            {
                if (_isFilterByPriority.Equals(value)) return;
                _isFilterByPriority = value;
                OnPropertyChanged(nameof(IsFilterByPriority));
            }
        }
        public bool IsAllTaskFilterSet
        {
            get => _isAllTaskFilterSet;
            set
            {
                if (_isAllTaskFilterSet.Equals(value)) return;
                _isAllTaskFilterSet = value;
                OnPropertyChanged(nameof(IsAllTaskFilterSet));
            }

        }
        public bool IsFilterAllTaksVisible
        {
            get => _isFilterAllTaksVisible;
            set
            {
                if (_isFilterAllTaksVisible == value) return;
                _isFilterAllTaksVisible = value;
                OnPropertyChanged(nameof(IsFilterAllTaksVisible));
            }
        }
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }
        /// <summary>
        /// Raises the change event on every set, including null from UnSelectedListItems.
        /// </summary>
        public MinoVanTask SelectedTask
        {
            get => _selectedTask;
            set
            {
                _selectedTask = value;
                OnPropertyChanged(nameof(SelectedTask));
            }

        }
        /// <summary>
        /// List&lt;T&gt; raises no collection events, so bound views refresh only through this
        /// property's change event. For that reason AllTasks is always given a new list instead of
        /// being edited in place.
        /// </summary>
        public List<MinoVanTask> AllTasks
        {
            get => _allTasks;
            set
            {
                _allTasks = value;
                OnPropertyChanged(nameof(AllTasks));
            }
        }
        public List<FilterItem> FilterAllTaskSortBy
        {
            get => _filterAllTaskSortBy;
            set
            {
                _filterAllTaskSortBy = value;
                OnPropertyChanged(nameof(FilterAllTaskSortBy));
            }
        }
        public List<FilterItem> FilterAllTaskStatusBy
        {
            get => _filterAllTaskStatusBy;
            set
            {
                _filterAllTaskStatusBy = value;
                OnPropertyChanged(nameof(FilterAllTaskStatusBy));
            }
        }
        public List<FilterItem> FilterAllTaskPriotity
        {
            get => _filterAllTaskPriotity;
            set
            {
                _filterAllTaskPriotity = value;
                OnPropertyChanged(nameof(FilterAllTaskPriotity));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// All commands are created by InitialCommands during construction. The item-tap commands
        /// take Xamarin.Forms ItemTappedEventArgs, and AllTaskSelectedTaskCommand takes Syncfusion
        /// list view tap args, whose item is in ItemData rather than Item.
        /// </summary>
        public IAsyncCommand InternetChangeStatusCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterByTaskStatusSelectionCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterByTaskPriotitySelectionCommand { get; set; }
        public Command FilterAllTaskCommand { get; set; }
        public Command ApplyAllTaskFilterCommand { get; set; }
        public Command ClearAllTaskFilterCommand { get; set; }
        public IAsyncCommand RefreshAllTasksCommand { get; set; }
        public IAsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs> AllTaskSelectedTaskCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterByMeetingTypeSelectionCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterSortBySelectionCommand { get; set; }
        public Command ShowSortByViewCommand { get; set; }
        public Command ShowMeetingTypeViewCommand { get; set; }
        public Command ShowTaskStatusViewCommand { get; set; }
        public Command ShowTaskPriotityViewCommand { get; set; }
        public Command BackToFilterFrontViewCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The order here matters. AllTasks is non-null before anything reads it. FillFilter needs
        /// the preferences service. Unsubscribing before subscribing keeps at most one handler per
        /// message for this instance.
        /// </summary>
        public TaskViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _taskDetailsViewModel = DependencyService.Resolve<TaskDetailsViewModel>();
            InitialCommands();
            AllTasks = new List<MinoVanTask>();
            FillFilter();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }

        #endregion

        #region Set default value
        /// <summary>
        /// Only tablet and desktop get heights here. Phone heights come from the "IsLandscapMode"
        /// message handler. The combined flag is true when there is no connection or offline mode
        /// is on; with a connection and offline mode off it is false, and that also sends its
        /// message.
        /// </summary>
        void SetDefaultValues()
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
            }
            IsOfflineModeOrNoInternet = !MinoVanContext.Instance.CheckConnection || MinoVanContext.Instance.OfflineModeStatus;
            IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
            HaveInternet = MinoVanContext.Instance.CheckConnection;

        }
        #endregion

        #region Task Filter Methods
        /// <summary>
        /// The three list fillers must run before the two boolean fillers. Setting IsFilterByMe or
        /// IsFilterSortByAscending to a new value calls SetFilterHaveValue, which reads the status,
        /// priority and sort-by lists.
        /// </summary>
        private void FillFilter()
        {

            FillFilterAllTaskStatusBy();
            FillFilterAllTaskPriotity();
            FillFilterSortBy();
            FillFilterAllTaskAssingedTo();
            FillFilterAllTaskSortByAscending();
            // Needed even after the two boolean fillers. When a saved boolean is false, their
            // setters return early without recomputing the flags.
            SetFilterHaveValue();
        }
        private void InitialCommands()
        {
            FilterAllTaskCommand = new Command(FilterAllTaskClicked);
            ApplyAllTaskFilterCommand = new Command(ApplyAllTaskFilterClicked);
            ClearAllTaskFilterCommand = new Command(ClearAllTaskFilterClicked);
            RefreshAllTasksCommand = new AsyncCommand(RefreshAllTasksClicked);
            FilterByTaskStatusSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterAllTaskStatusByTappedClicked(ItemTappedEventArgs));
            FilterByTaskPriotitySelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterAllTaskPriotityByTappedClicked(ItemTappedEventArgs));
            FilterByMeetingTypeSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterTasksViewByMeetingsTypeTappedClicked(ItemTappedEventArgs));
            FilterSortBySelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterSortByClicked(ItemTappedEventArgs));
            AllTaskSelectedTaskCommand = new AsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs>((itemTappedEventArgs) => AllTaskSelectedTaskClicked(itemTappedEventArgs));
            InternetChangeStatusCommand = new AsyncCommand((InternetChangeStatusClicked));
            ShowSortByViewCommand = new Command(ShowSortByViewClicked);
            ShowMeetingTypeViewCommand = new Command(ShowMeetingTypeViewClicked);
            ShowTaskStatusViewCommand = new Command(ShowTaskStatusViewClicked);
            ShowTaskPriotityViewCommand = new Command(ShowTaskPriotityViewClicked);
            BackToFilterFrontViewCommand = new Command(BackToFilterFrontViewClicked);

        }
        /// <summary>
        /// Each Show* handler hides the front view and shows one back view. None of them hides the
        /// other back views; they rely on BackToFilterFrontViewClicked having reset those.
        /// </summary>
        private void ShowTaskPriotityViewClicked()
        {
            IsFilterFrontViewVisible = false;
            IsBackViewTaskPriotityViewVisible = true;

        }
        /// <summary>
        /// Every filter tap handler ends here, so each choice returns the panel to the summary
        /// view.
        /// </summary>
        private void BackToFilterFrontViewClicked()
        {
            IsBackSortByViewVisible = false;
            IsBackViewTaskStatusByViewVisible = false;
            IsBackViewMeetingTypeViewVisible = false;
            IsBackViewTaskPriotityViewVisible = false;
            IsFilterFrontViewVisible = true;

        }
        private void ShowTaskStatusViewClicked()
        {
            IsBackViewTaskStatusByViewVisible = true;
            IsFilterFrontViewVisible = false;        
        }
        private void ShowMeetingTypeViewClicked()
        {
            IsBackViewMeetingTypeViewVisible = true;
            IsFilterFrontViewVisible = false;
        }
        private void ShowSortByViewClicked()
        {
            IsBackSortByViewVisible = true;
            IsFilterFrontViewVisible = false;
        }
        private void FilterSortByClicked(ItemTappedEventArgs itemTappedEventArgs)
        {
            // Sort-by is single choice, so every item is cleared before the tapped one is toggled.
            // Tapping the item that is already selected keeps it selected.
            if (itemTappedEventArgs.Item is FilterItem selectedItem)
            {
                foreach (var item in FilterAllTaskSortBy)
                {
                    item.IsSelected = false;
                }
                selectedItem.IsSelected = !selectedItem.IsSelected;
                SetFilterHaveValue();
            }
            // Runs even when the tapped item is not a FilterItem, so the panel always goes back to
            // the summary.
            BackToFilterFrontViewClicked();

        }
        /// <summary>
        /// Keeps the "ALLMEETINGTYPES" entry consistent. Unselecting any type unselects it, and
        /// selecting the last unselected type selects it. For example, with types A and B and only
        /// A off, tapping A turns A on, no other entry remains off, so "ALLMEETINGTYPES" turns on.
        /// </summary>
        private void MeetingTypeChangeSelected(FilterItem selectedFilterItem)
        {
            selectedFilterItem.IsSelected = !selectedFilterItem.IsSelected;
            if (!selectedFilterItem.IsSelected)
            {
                foreach (var item in FilterTasksViewByMeetingsType)
                {
                    if (item.Title == "ALLMEETINGTYPES")
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else
            {
                var notSelectedItems = FilterTasksViewByMeetingsType.Where(filterMeetingType => filterMeetingType.IsSelected == false && filterMeetingType.Title != "ALLMEETINGTYPES");
                if (notSelectedItems.Count() == 0)
                {
                    foreach (var item in FilterTasksViewByMeetingsType)
                    {
                        if (item.Title == "ALLMEETINGTYPES")
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads from the service only when there is a connection and offline mode is off.
        /// Otherwise it only shows a localized alert and, unlike GetAllTasks, does not read the
        /// cache.
        /// </summary>
        private async Task RefreshAllTasksClicked()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                await GetAllTasks();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERT_HEADER_ATTENTION"), Localization.Localize("MESSAGES_OFFLINE"), Localization.Localize("BUTTON_OK"));
            }
        }
        /// <summary>
        /// If the details view is already open on this same task, the handler only scrolls to it.
        /// Otherwise it opens the view first, marks the row, awaits the comments (which may hit the
        /// network), and only then passes the task to the details view model and to SelectedTask.
        /// </summary>
        private async Task AllTaskSelectedTaskClicked(Syncfusion.ListView.XForms.ItemTappedEventArgs tappedEventArgs)
        {
            if (tappedEventArgs.ItemData is MinoVanTask selectedTask)
            {
                if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyTaskDetailView) && selectedTask == _taskDetailsViewModel.SelectedTask)
                {
                        _viewNavigationService.ScrollToLastViewTask();

                }
                else
                {
                    await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyTaskDetailView);
                    MakeTaskSelected(selectedTask);
                    var commentOnTask = await GetAllCommentsOnTaskByTaskId(selectedTask.Id);
                    // The comments are attached to the task object before it reaches the details
                    // view model, so the details screen receives the task with its comments.
                    selectedTask.Comments = commentOnTask.ToObservableCollection();

                    _taskDetailsViewModel.SelectedTask = selectedTask;
                    _viewNavigationService.ScrollToLastViewTask();
                    SelectedTask = selectedTask;
                }
            }
        }
        private void MakeTaskSelected(MinoVanTask selectedTask)
        {
            if (!selectedTask.IsSelected)
                if (AllTasks is null) return;
            // Every row is written, so only rows with the tapped task's Id end up selected and any
            // earlier selection is cleared.
            foreach (var task in AllTasks)
                task.IsSelected = task.Id == selectedTask.Id;
        }
        /// <summary>
        /// Online, it awaits CommentHelper.SyncComments before asking CommentService for the task's
        /// comments, and returns that result unchanged. Offline, it reads the per-task cache,
        /// treats a missing entry as an empty list, and keeps only comments whose Deleted is null.
        /// </summary>
        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnTaskByTaskId(Guid selectedTaskId)
        {
            IEnumerable<MinoVanComment> allCommentsOnTask;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();
                await commentHelper.SyncComments();
                allCommentsOnTask = await commentService.GetAllCommentsOnTaskByTaskId(selectedTaskId);
            }
            else 
            {
                allCommentsOnTask = GetAllCommentOnTaskCachedData(selectedTaskId) ?? new List<MinoVanComment>();
                allCommentsOnTask = allCommentsOnTask.Where(comment => comment.Deleted == null);
            }
            return allCommentsOnTask;
        }
        private IEnumerable<MinoVanComment> GetAllCommentOnTaskCachedData(Guid selectedTaskId) 
        {
            // The key embeds the task Guid, so each task has its own cache entry.
            return CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnTask_ByTaskId_{selectedTaskId}");
        }
        private void FillFilterAllTaskAssingedTo(){
            // Reads the saved value for this user, with false as the fallback when none is stored.
            IsFilterByMe = _preferencesService.Get("FilterAllTasksAssingedToMe", false, MinoVanContext.Instance.GetLoginUserEmail);
        }
        private void FillFilterAllTaskSortByAscending()
        {
            // Same pattern as the assigned-to flag: the saved value for this user, or false.
            IsFilterSortByAscending = _preferencesService.Get("FilterAllTaskSortByAscending", false, MinoVanContext.Instance.GetLoginUserEmail);
        }
        private void FillFilterAllTaskStatusBy()
        {
            // Every entry starts selected. "ALL" is a summary entry kept in step by
            // TaskStatusChangeSelected. The other titles are compared with each task's
            // StatusString in ApplyAllTaskFilterClicked, so they must match those strings exactly.
            var defaultFilterList = new List<FilterItem>
            {
                new FilterItem
                {
                    Title = "ALL",
                    IsSelected = true,
                    IsTranslate = true,
                },
                new FilterItem
                {
                    Title = "STATUS_NOTSTARTED",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem
                {
                    Title = "STATUS_INPROGRESS",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem
                {
                    Title = "STATUS_DEFERRED",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem
                {
                    Title = "STATUS_WAITING",
                    IsSelected = true,
                    IsTranslate = true
                }
            };
            // This key must match the one used in ApplyAllTaskFilterClicked and
            // RemoveAllFilterCacheKeys.
            var filterListName = "FilterAllTasksStatusBy";
            FilterAllTaskStatusBy = SetDefaultValuesOnFilterList(defaultFilterList, filterListName);
        }

        private void FillFilterAllTaskPriotity()
        {
            // All three priorities start selected, and their titles are compared with each task's
            // PriorityString.
            var defaultFilterList = new List<FilterItem>
            {
                new FilterItem
                {
                    Title = "PRIORITY_HIGH",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "PRIORITY_NORMAL",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "PRIORITY_LOW",
                    IsSelected = true,
                    IsTranslate = true
                }
            };
            var filterListName = "FilterAllTasksPriotity";
            FilterAllTaskPriotity = SetDefaultValuesOnFilterList(defaultFilterList, filterListName);
        }
        private void FillFilterSortBy()
        {
            // Exactly one entry is selected, and CREATED_DATE is the default. SetFilterHaveValue
            // treats CREATED_DATE being unselected as a set filter.
            var defaultFilterList = new List<FilterItem>
            {
                new FilterItem
                {
                    Title = "CREATED_DATE",
                    IsSelected = true,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "TASK_NUMBER",
                    IsSelected = false,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "TITLE",
                    IsSelected = false,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "DUEDATE",
                    IsSelected = false,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "STATUS",
                    IsSelected = false,
                    IsTranslate = true
                },
                new FilterItem()
                {
                    Title = "PRIORITY",
                    IsSelected = false,
                    IsTranslate = true
                }
            };
            var filterListName = "FilterAllTasksSortBy";
            FilterAllTaskSortBy = SetDefaultValuesOnFilterList(defaultFilterList, filterListName);
        }
        /// <summary>
        /// A saved list takes priority over the default. Otherwise the default is saved first and
        /// then read back, so both branches return what the store holds for this user. Changes to
        /// the default lists in this file therefore reach only users who have no saved list.
        /// </summary>
        private List<FilterItem> SetDefaultValuesOnFilterList(List<FilterItem> defaultFilterList, string filterListName)
        {
            var containKey = _preferencesService.ContainsKey(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
            if (containKey)
            {
                return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
            }

            _preferencesService.Set(filterListName, defaultFilterList, MinoVanContext.Instance.GetLoginUserEmail);
            return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
        }
        /// <summary>
        /// Acts only when there is a connection but offline mode is on. It asks whether to go
        /// online; Yes clears the context's offline status and sets the combined flag to false,
        /// which sends its message. No keeps offline mode on and the flag true.
        /// </summary>
        private async Task InternetChangeStatusClicked()
        {
            if (HaveInternet && IsOfflineMode)
            {
                var wantToGoOnline = await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("MESSAGES_OFFLINEMODE_OFF"), Localization.Localize("YES"), Localization.Localize("NO"));
                MinoVanContext.Instance.OfflineModeStatus = !wantToGoOnline;
                IsOfflineModeOrNoInternet = (!wantToGoOnline || !HaveInternet);
            }
        }
        /// <summary>
        /// Resets status, priority and meeting types to all selected, sort-by to CREATED_DATE and
        /// order to descending, and clears the assigned-to flag. Then it removes the saved keys and
        /// applies the filter.
        /// </summary>
        private void ClearAllTaskFilterClicked()
        {
            IsFilterAllTaksVisible = false;
            MakeListItemSelected(FilterAllTaskPriotity);
            MakeListItemSelected(FilterAllTaskStatusBy);
            MakeListItemSelected(FilterTasksViewByMeetingsType);
            SetDefaultSortByValue();
            IsFilterByMe = false;
            IsFilterSortByAscending = false;
            SetFilterHaveValue();
            // Computed from the current list. ApplyAllTaskFilterClicked computes it again from the
            // filtered list when the cache has tasks.
            IsAllTasksHaveValue = AllTasks.Count > 0;
            // Apply runs afterwards and saves all six keys again, but only when the "AllTasks"
            // cache returns tasks. After a clear with an empty cache, the keys stay removed, and
            // the defaults are rebuilt at the next construction.
            RemoveAllFilterCacheKeys();
            ApplyAllTaskFilterClicked();
        }
        private void RemoveAllFilterCacheKeys()
        {
            _preferencesService.RemoveKey("FilterAllTasksAssingedToMe", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllTasksStatusBy", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllTasksPriotity", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterTasksViewByMeetingsType", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllTaskSortByAscending", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllTasksSortBy", MinoVanContext.Instance.GetLoginUserEmail);
        }
        private void SetDefaultSortByValue()
        {
            foreach (var item in FilterAllTaskSortBy)
            {
                item.IsSelected = false;
                if (item.Title == "CREATED_DATE")
                {
                    item.IsSelected = true;
                }
            }
        }
        /// <summary>
        /// The null check matters for the meeting-type list, which is null until tasks are loaded.
        /// </summary>
        private void MakeListItemSelected(IList<FilterItem> filterList)
        {
            if (filterList == null) return;
            foreach (var item in filterList)
                item.IsSelected = true;
        }
        /// <summary>
        /// Toggles the panel open or closed, and always leaves the summary view showing, so the
        /// panel opens on the summary.
        /// </summary>
        private void FilterAllTaskClicked()
        {
            IsFilterFrontViewVisible = true;
            IsFilterAllTaksVisible = !IsFilterAllTaksVisible;
        }
        /// <summary>
        /// Worked example: if only STATUS_DEFERRED is unselected, the status Any finds it,
        /// IsFilterByStatus becomes true, and so IsAllTaskFilterSet becomes true. With every list
        /// at its default and both booleans false, all flags end up false.
        /// </summary>
        private void SetFilterHaveValue()
        {
            // An unselected "ALL" also counts, since it is one of the items checked.
            IsFilterByStatus = FilterAllTaskStatusBy.Any(f => f.IsSelected == false);
            IsFilterByPriority = FilterAllTaskPriotity.Any(f => f.IsSelected == false);
            // Comparing with true turns a null meeting-type list into false.
            IsFilterByMeetingType = FilterTasksViewByMeetingsType?.Any(f => f.IsSelected == false) == true;
            // Choosing any other sort key leaves CREATED_DATE unselected, so sorting by anything
            // but creation date counts as a set filter.
            IsFilterBySortBy = FilterAllTaskSortBy.Any(f => f.Title == "CREATED_DATE" && f.IsSelected == false);
            IsAllTaskFilterSet = IsFilterByMe || IsFilterByStatus || IsFilterByPriority || IsFilterByMeetingType || IsFilterBySortBy || IsFilterSortByAscending;
        }
        /// <summary>
        /// Same rule as MeetingTypeChangeSelected, with "ALL" as the summary entry that follows the
        /// four status entries.
        /// </summary>
        private void TaskStatusChangeSelected(FilterItem selectedFilterItem)
        {
            selectedFilterItem.IsSelected = !selectedFilterItem.IsSelected;
            if (!selectedFilterItem.IsSelected)
            {
                foreach (var item in FilterAllTaskStatusBy)
                {
                    if (item.Title == "ALL")
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else
            {
                var notSelectedItems = FilterAllTaskStatusBy.Where(filterTaskStatusBy => filterTaskStatusBy.IsSelected == false && filterTaskStatusBy.Title != "ALL");
                if (notSelectedItems.Count() == 0)
                {
                    foreach (var item in FilterAllTaskStatusBy)
                    {
                        if (item.Title == "ALL")
                        {
                            item.IsSelected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tapping "ALL" sets every status to the opposite of its current state: if it was
        /// selected, all turn off; if it was not, all turn on.
        /// </summary>
        private void FilterAllTaskStatusByTappedClicked(ItemTappedEventArgs taskStatusBy)
        {
            if (taskStatusBy.Item is FilterItem selectedFilterItem)
            {
                if (selectedFilterItem.Title == "ALL")
                {
                    if (selectedFilterItem.IsSelected)
                        MakeAllFilterItemUnSelected(FilterAllTaskStatusBy);
                    else
                        MakeAllFilterItemSelected(FilterAllTaskStatusBy);
                }
                else
                    TaskStatusChangeSelected(selectedFilterItem);
                SetFilterHaveValue();
            }
            BackToFilterFrontViewClicked();

        }
        /// <summary>
        /// Priorities toggle independently and have no summary entry. If all three are turned off,
        /// no task can match a selected priority, so ApplyAllTaskFilterClicked keeps no tasks.
        /// </summary>
        private void FilterAllTaskPriotityByTappedClicked(ItemTappedEventArgs taskPriotity)
        {
            if (taskPriotity.Item is FilterItem selectedFilterItem)
            {
                MakeFilterItemSelectedMultiChoose(selectedFilterItem);
                SetFilterHaveValue();
            }
            BackToFilterFrontViewClicked();
        }
        /// <summary>
        /// Tapping "ALLMEETINGTYPES" switches every meeting type on or off together based on its
        /// current state. Tapping any other type goes through MeetingTypeChangeSelected.
        /// </summary>
        public void FilterTasksViewByMeetingsTypeTappedClicked(ItemTappedEventArgs meetingType)
        {
            if (meetingType.Item is FilterItem selectedFilterItem)
            {
                if (selectedFilterItem.Title == "ALLMEETINGTYPES")
                {
                    if (selectedFilterItem.IsSelected)
                        MakeAllFilterItemUnSelected(FilterTasksViewByMeetingsType);
                    else
                        MakeAllFilterItemSelected(FilterTasksViewByMeetingsType);
                }
                else
                    MeetingTypeChangeSelected(selectedFilterItem);
                SetFilterHaveValue();
            }
            BackToFilterFrontViewClicked();
        }
        private void MakeAllFilterItemSelected(IList<FilterItem> filterList)
        {
            foreach (var item in filterList)
            {
                item.IsSelected = true;
            }
        }
        private void MakeAllFilterItemUnSelected(IList<FilterItem> filterList)
        {
            foreach (var item in filterList)
            {
                item.IsSelected = false;
            }
        }
        /// <summary>
        /// Flips IsSelected on the given item. It returns true only for a null item, which is left
        /// untouched.
        /// </summary>
        private bool MakeFilterItemSelectedMultiChoose(FilterItem selectedFilterItem)
        {
            if (selectedFilterItem == null) return true;
            var wasSelected = selectedFilterItem.IsSelected;
            selectedFilterItem.IsSelected = !wasSelected;
            return false;
        }
        /// <summary>
        /// Filters the cached "AllTasks" list, not the current AllTasks. When the cache returns
        /// null, only the panel closes, and AllTasks and the saved filters stay as they were.
        /// </summary>
        private void ApplyAllTaskFilterClicked()
        {
            IsFilterAllTaksVisible = false;
            var selectedFilterStatus = FilterAllTaskStatusBy.Where(filterItem => filterItem.IsSelected == true);
            var selectedFilterPriotity = FilterAllTaskPriotity.Where(filterItem => filterItem.IsSelected == true);
            var selectedFilterMeetingType = FilterTasksViewByMeetingsType?.Where(filterItem => filterItem.IsSelected == true);
            // Sort-by is single choice, so FirstOrDefault takes the selected entry, whose Title
            // GetOrderAndSortedFilterdItems reads.
            var selectedFilterSortBy = FilterAllTaskSortBy.Where(filterItem => filterItem.IsSelected == true).FirstOrDefault();
            var allItems = CacheHelper.Get<IEnumerable<MinoVanTask>>("AllTasks")?.ToList();
            if (allItems != null)
            {
                // A task is kept only when all of these hold: its StatusString and PriorityString
                // each equal a selected title; its meeting type title matches a selected type, or
                // the meeting-type list is null; and, when IsFilterByMe is on, it is assigned to
                // the user. For example, a task with STATUS_INPROGRESS and PRIORITY_LOW stays only
                // while both are selected.
                var filteredTasks = allItems
                    .Where(at => selectedFilterStatus.Any(s => s.Title == at.StatusString) &&
                                 selectedFilterPriotity.Any(p => p.Title == at.PriorityString) &&
                                 (selectedFilterMeetingType == null || selectedFilterMeetingType.Any(mt => mt.Title == at.MeetingType.Title)) &&
                                 (!IsFilterByMe || IsFilterByMe == at.IsAssignToMe)).ToList();


                AllTasks = GetOrderAndSortedFilterdItems(selectedFilterSortBy, filteredTasks).ToList();
                if (AllTasks != null)
                {
                    IsAllTasksHaveValue = AllTasks.Count() > 0;
                }
                // The choices are saved only after a filtered list was produced. FillFilter reads
                // back the sort-by, status, priority and the two boolean choices on the next
                // construction.
                _preferencesService.Set("FilterAllTasksAssingedToMe",IsFilterByMe, MinoVanContext.Instance.GetLoginUserEmail);
                _preferencesService.Set("FilterAllTaskSortByAscending", IsFilterSortByAscending, MinoVanContext.Instance.GetLoginUserEmail);
                _preferencesService.Set("FilterAllTasksSortBy", FilterAllTaskSortBy, MinoVanContext.Instance.GetLoginUserEmail);
                _preferencesService.Set("FilterAllTasksStatusBy", FilterAllTaskStatusBy, MinoVanContext.Instance.GetLoginUserEmail);
                _preferencesService.Set("FilterAllTasksPriotity", FilterAllTaskPriotity, MinoVanContext.Instance.GetLoginUserEmail);
                _preferencesService.Set("FilterTasksViewByMeetingsType", FilterTasksViewByMeetingsType, MinoVanContext.Instance.GetLoginUserEmail);
            }
        }
        /// <summary>
        /// Starts from Created order and replaces it for the other known titles. CREATED_DATE and
        /// any unknown title keep the Created order. Every key uses the direction from
        /// IsFilterSortByAscending, so for example TITLE with descending gives Z before A.
        /// </summary>
        private IOrderedEnumerable<MinoVanTask> GetOrderAndSortedFilterdItems(FilterItem selectedSortBy, List<MinoVanTask> filteredList)
        {
            IOrderedEnumerable<MinoVanTask> returnValue = IsFilterSortByAscending ?
                (filteredList.OrderBy(f => f.Created)) :
                filteredList.OrderByDescending(f => f.Created);

            switch (selectedSortBy.Title)
            {
                case "TASK_NUMBER":
                    returnValue = IsFilterSortByAscending ?
                        (filteredList.OrderBy(f => f.ReferenceNumber)) :
                        filteredList.OrderByDescending(f => f.ReferenceNumber);
                    break;
                case "TITLE":
                    returnValue = IsFilterSortByAscending ?
                       (filteredList.OrderBy(f => f.Title)) :
                       filteredList.OrderByDescending(f => f.Title);
                    break;
                case "DUEDATE":
                    returnValue = IsFilterSortByAscending ?
                       (filteredList.OrderBy(f => f.DueDate)) :
                       filteredList.OrderByDescending(f => f.DueDate);
                    break;
                case "STATUS":
                    returnValue = IsFilterSortByAscending ?
                       (filteredList.OrderBy(f => f.Status)) :
                       filteredList.OrderByDescending(f => f.Status);
                    break;
                case "PRIORITY":
                    returnValue = IsFilterSortByAscending ?
                       (filteredList.OrderBy(f => f.Priority)) :
                       filteredList.OrderByDescending(f => f.Priority);
                    break;
            }
            return returnValue;
        }
        /// <summary>
        /// Groups the loaded tasks by meeting type title and collects each distinct MeetingTypeId
        /// under it. For example, two types both titled X with different ids become one entry
        /// holding two Ids. The filter list is then rebuilt, so earlier meeting-type selections go
        /// back to all selected on each load.
        /// </summary>
        private void addMeetingTypes()
        {
            var listMeetingTypes = new List<MeetingType>();
            foreach (var decision in AllTasks)
            {
                var existingItem = listMeetingTypes.FirstOrDefault(m => m.Title == decision.MeetingType.Title);
                if (existingItem != null)
                {
                    if (!existingItem.Ids.Any(id => id == decision.MeetingTypeId))
                        existingItem.Ids.Add(decision.MeetingTypeId);
                }
                else
                    listMeetingTypes.Add(new MeetingType
                    {
                        Title = decision.MeetingType.Title,
                        Ids = new List<Guid> { decision.MeetingTypeId }
                    });
            }
            FillFilterTaskViewByMeetingsType(listMeetingTypes);
        }

        /// <summary>
        /// "ALLMEETINGTYPES" always comes first, followed by one selected item per grouped title,
        /// each carrying its Ids. A null argument leaves just the summary entry.
        /// </summary>
        private void FillFilterTaskViewByMeetingsType(IEnumerable<MeetingType> meetingTypes)
        {
            // A new collection is assigned before any items are added. Bound views get one
            // property change and then an add event for each item.
            FilterTasksViewByMeetingsType = new ObservableCollection<FilterItem>();
            var allFilterItems = new List<FilterItem>();
            allFilterItems.Add(new FilterItem() { Title = "ALLMEETINGTYPES", IsSelected = true, IsTranslate = true });
            if (meetingTypes != null)
            {
                for (int i = 0; i < meetingTypes.Count(); i++)
                    allFilterItems.Add(new FilterItem
                    {
                        Title = meetingTypes.ElementAt(i).Title,
                        Ids = meetingTypes.ElementAt(i).Ids,
                        IsSelected = true
                    });
            }
            foreach (var item in allFilterItems)
                FilterTasksViewByMeetingsType.Add(item);
        }
      
        #endregion

        #region Private Methods
        /// <summary>
        /// Handles four messages. "UnSelectTaskView" clears row selection. "IsLandscapMode" sets
        /// the phone layout. "IsAppHaveInternet" and "IsOfflineMode" update their own flag and
        /// recompute the combined offline flag.
        /// </summary>
        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<TaskDetailsViewModel>(this, "UnSelectTaskView", (sender) =>
            {
                UnSelectedListItems();
            });

            MessagingCenter.Subscribe<ContainerViewModel, bool>(this,"IsLandscapMode" , (sender,isLandScapeMode) =>
            {
                IsLandScapeMode = isLandScapeMode;

                if (IsLandScapeMode)
                {
                    // Only phones react to the orientation message. Tablet and desktop keep the
                    // heights from SetDefaultValues.
                    if (Device.Idiom == TargetIdiom.Phone)     
                    {
                        // In landscape the header gets 1 of 10 star parts. In portrait it gets a
                        // fixed 50 units and the body takes the rest.
                        ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                        ViewBodyHeight = new GridLength(9, GridUnitType.Star);
                    }
                }
                else
                {
                    if(Device.Idiom == TargetIdiom.Phone)
                    {
                        ViewHeaderHeight = new GridLength(50, GridUnitType.Absolute);
                        ViewBodyHeight = new GridLength(1, GridUnitType.Star);
                    }
                }

            });


          
            MessagingCenter.Subscribe<App,bool>(this,"IsAppHaveInternet", (sender,_isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
                // Both flags are read at their current values. For example, if the connection
                // comes back while offline mode is on, the combined flag stays true and no message
                // is sent.
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;

            });

          
            MessagingCenter.Subscribe<MinoVanContext,bool>(this,"IsOfflineMode", (sender,_isOfflineMode) =>
            {
                IsOfflineMode = _isOfflineMode;
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;
            });


        }
        /// <summary>
        /// Each call must match its Subscribe call in sender type, argument type and message name,
        /// or that subscription is not removed.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<TaskDetailsViewModel>(this,"UnSelectTaskView");
            MessagingCenter.Unsubscribe<ContainerViewModel,bool>(this,"IsLandscapMode");
            MessagingCenter.Unsubscribe<App,bool>(this,"IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext,bool>(this,"IsOfflineMode");

        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Online, the service result is applied in a BeginInvokeOnMainThread callback, which
        /// queues it to the main thread; a null result only clears the loading flag. Offline, tasks
        /// come from the cache synchronously.
        /// </summary>
        public async Task GetAllTasks()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                IsAllTaskLoading = true;
                var allTasksService = new TasksService();
                if (MinoVanContext.Instance.CheckConnection)
                {
                    var returnAllTasks = await allTasksService.GetAllTasks();
                    if (returnAllTasks != null)
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // The old list instance is emptied before a new list replaces it, so
                            // any holder of the previous reference also sees it empty.
                            if (AllTasks != null && AllTasks.Count != 0)
                            {
                                AllTasks.Clear();
                            }
                            AllTasks = returnAllTasks.ToList();
                            IsAllTaskLoading = false;
                            IsAllTasksHaveValue = AllTasks.Count() == 0 ? false : true;
                            // Rebuilding the meeting types resets that filter to all selected
                            // after each load.
                            addMeetingTypes();
                        });
                    else
                        IsAllTaskLoading = false;
                }
            }
            else
            {
                GetAllTasksCachedData();
            }
            // ApplyAllTaskFilterClicked reads the "AllTasks" cache rather than returnAllTasks. On
            // the online path it is called as soon as the main-thread update is queued, not from
            // inside that update.
            if (IsAllTaskFilterSet)
            {
                ApplyAllTaskFilterClicked();
            }
        }

        /// <summary>
        /// When the cache entry is expired, nothing changes: AllTasks, its flags and the
        /// meeting-type list keep their values.
        /// </summary>
        private void GetAllTasksCachedData()
        {
            if (CacheHelper.IsExpired("AllTasks") == false)
            {
                AllTasks = new List<MinoVanTask>(CacheHelper.Get<IEnumerable<MinoVanTask>>("AllTasks"));
                IsAllTasksHaveValue = AllTasks.Count() == 0 ? false : true;
                addMeetingTypes();
            }
        }


        /// <summary>
        /// Runs when TaskDetailsViewModel sends "UnSelectTaskView". It clears every row's selection
        /// flag and then SelectedTask.
        /// </summary>
        private void UnSelectedListItems()
        {
            foreach (var task in AllTasks)
            {
                task.IsSelected = false;
            }
            SelectedTask = null;
        }
        #endregion
        #region Dispose
        private bool IsDisposed = false;
        /// <summary>
        /// Removes the four message subscriptions, so this instance stops reacting to orientation
        /// and connectivity messages.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;

        }
        #endregion
    }
}
