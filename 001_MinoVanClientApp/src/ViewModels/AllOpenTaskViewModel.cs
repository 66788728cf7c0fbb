/*
 * Backs the list of all open tasks for the current meeting type, with status, priority and
 * assigned-to-me filters that are stored per logged-in user in preferences. Tasks come from
 * AllOpenTasksService when the connection is up and offline mode is off, and otherwise from a
 * cache keyed by the meeting type id. Applying a filter always reads that cached list and replaces
 * AllOpenTasks with the matches. Tapping a task opens the task detail view, loads the task's
 * comments and hands the task to the shared MeetingTaskDetailsViewModel. The meeting type id, its
 * title, orientation and connectivity arrive through MessagingCenter, so CurrentMeetingTypeId must
 * be set before a load or filter uses it.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Comment;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// Implements IDisposable so that Dispose can remove the meeting, orientation and connectivity
    /// subscriptions added in the constructor.
    /// </summary>
    public class AllOpenTaskViewModel : BasePropertyChanged, IDisposable
    {
        #region _privatefields

        IPreferencesService _preferencesService;

        readonly ViewNavigationService _viewNavigationService;

        /// <summary>
        /// Shared with the task detail view, which reads SelectedTask from it; a tap compares
        /// against and writes to this instance.
        /// </summary>
        readonly MeetingTaskDetailsViewModel _meetingTaskDetailsViewModel;

        /// <summary>
        /// Builds the cache key "AllOpenTasks_By_MeetingTypeId_{id}" and is the argument of the
        /// service fetch, so loads and filters follow whatever id the last message supplied.
        /// </summary>
        Guid _currentMeetingTypeId;
        string _currentMeetingTypeTitle;
        /// <summary>
        /// Star values split the height by ratio. For example, 0.6 and 9.4 on a tablet give the
        /// header 6% and the body 94%.
        /// </summary>
        GridLength _viewHeaderHeight;
        GridLength _viewBodyHeight;
        private MinoVanTask _selectedTask;
        /// <summary>
        /// Loads and filters replace this list rather than editing it, so bindings are notified
        /// through the property setter.
        /// </summary>
        private List<MinoVanTask> _allOpenTasks;

        List<FilterItem> _filterAllOpenTaskAssingedTo;

        List<FilterItem> _filterAllOpenTaskStatusBy;

        List<FilterItem> _filterAllOpenTaskPriotity;

        /// <summary>
        /// True when at least one status item is unselected. It is computed in SetFilterHaveValue
        /// and not persisted.
        /// </summary>
        bool _isFilterByStatus;

        bool _isFilterByPriority;

        bool _isFilterHaveValue;
        bool _isAllOpenTasksHaveValue;
        bool _isAllOpenTaskLoading;
        /// <summary>
        /// True when any of the three filters narrows the list. GetAllOpenTasksOnMeeting checks it
        /// after a reload to reapply the filter.
        /// </summary>
        bool _isAllOpenTaskFilterSet;
        bool _isFilterAllOpenTaksVisible;
        bool _isLandScapeMode;
        private bool _haveInternet;

        /// <summary>
        /// Restored from and saved to the "FilterAllOpenTasksAssingedTo" preference for the
        /// logged-in user.
        /// </summary>
        bool _isFilterByMe;

        public bool HaveInternet
        {
            get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            }
        }
        #endregion _privatefields

        #region _publicproperties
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
                if (_isFilterHaveValue != value)
                {
                    _isFilterHaveValue = value;
                    OnPropertyChanged(nameof(IsFilterHaveValue));
                }
            }
        }
        public bool IsAllOpenTasksHaveValue
        {
            get => _isAllOpenTasksHaveValue;
            set
            {
                if (_isAllOpenTasksHaveValue != value)
                {
                    _isAllOpenTasksHaveValue = value;
                    OnPropertyChanged(nameof(IsAllOpenTasksHaveValue));
                }
            }
        }
        public bool IsAllOpenTaskLoading
        {
            get => _isAllOpenTaskLoading; set
            {
                if (!_isAllOpenTaskLoading.Equals(value))
                {
                    _isAllOpenTaskLoading = value;
                    OnPropertyChanged(nameof(IsAllOpenTaskLoading));
                }
            }
        }
        public bool IsAllOpenTaskFilterSet
        {
            get => _isAllOpenTaskFilterSet; set
            {
                if (!_isAllOpenTaskFilterSet.Equals(value))
                {
                    _isAllOpenTaskFilterSet = value;
                    OnPropertyChanged(nameof(IsAllOpenTaskFilterSet));
                }
            }
        }
        public bool IsFilterAllOpenTaksVisible
        {
            get => _isFilterAllOpenTaksVisible;
            set
            {
                if (_isFilterAllOpenTaksVisible != value)
                {
                    _isFilterAllOpenTaksVisible = value;
                    OnPropertyChanged(nameof(IsFilterAllOpenTaksVisible));
                }
            }
        }
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode; set
            {
                if (_isLandScapeMode != value)
                {
                    _isLandScapeMode = value;
                    OnPropertyChanged(nameof(IsLandScapeMode));
                }
            }
        }
        public Guid CurrentMeetingTypeId
        {
            get => _currentMeetingTypeId;
            set
            {
                if (!_currentMeetingTypeId.Equals(value))
                {
                    _currentMeetingTypeId = value;
                    OnPropertyChanged(nameof(CurrentMeetingTypeId));
                }
            }
        }
        public string CurrentMeetingTypeTitle
        {
            get => _currentMeetingTypeTitle;
            set { _currentMeetingTypeTitle = value; OnPropertyChanged(nameof(CurrentMeetingTypeTitle)); }
        }
        public MinoVanTask SelectedTask
        {
            get { return _selectedTask; }
            set
            {
                _selectedTask = value;

                OnPropertyChanged(nameof(SelectedTask));
            }
        }
        public List<MinoVanTask> AllOpenTasks
        {
            get { return _allOpenTasks; }
            set
            {
                _allOpenTasks = value;

                OnPropertyChanged(nameof(AllOpenTasks));
            }
        }
        public List<FilterItem> FilterAllOpenTaskAssingedTo
        {
            get
            {
                return _filterAllOpenTaskAssingedTo;
            }
            set
            {
                _filterAllOpenTaskAssingedTo = value;
                OnPropertyChanged(nameof(FilterAllOpenTaskAssingedTo));
            }
        }

        public List<FilterItem> FilterAllOpenTaskStatusBy
        {
            get
            {
                return _filterAllOpenTaskStatusBy;
            }
            set
            {
                _filterAllOpenTaskStatusBy = value;
                OnPropertyChanged(nameof(FilterAllOpenTaskStatusBy));
            }
        }

        public List<FilterItem> FilterAllOpenTaskPriotity
        {
            get
            {
                return _filterAllOpenTaskPriotity;
            }
            set
            {
                _filterAllOpenTaskPriotity = value;
                OnPropertyChanged(nameof(FilterAllOpenTaskPriotity));
            }
        }

        /// <summary>
        /// A change recomputes every filter flag. Both filter lists must therefore already be
        /// filled, or the Any calls in SetFilterHaveValue would run on null.
        /// </summary>
        public bool IsFilterByMe
        {
            get
            {
                return _isFilterByMe;
            }
            set
            {
                if (_isFilterByMe != value)
                {
                    _isFilterByMe = value;
                    OnPropertyChanged(nameof(IsFilterByMe));
                    SetFilterHaveValue();
                }
            }
        }
        /// <summary>
        /// Only SetFilterHaveValue assigns this here, from the status list.
        /// </summary>
        public bool IsFilterByStatus
        {
            get => _isFilterByStatus;
            set
            {
                if (_isFilterByStatus.Equals(value))
                    return;

                _isFilterByStatus = value;

                OnPropertyChanged(nameof(IsFilterByStatus));
            }
        }

        public bool IsFilterByPriority
        {
            get => _isFilterByPriority;
            set
            {
                if (_isFilterByPriority.Equals(value))
                    return;

                _isFilterByPriority = value;

                OnPropertyChanged(nameof(IsFilterByPriority));
            }
        }

        #endregion _publicproperties

        #region _publiccommands

        public Command<ItemTappedEventArgs> FilterByTaskStatusSelectionCommand { get; set; }

        public Command<ItemTappedEventArgs> FilterByTaskPriotitySelectionCommand { get; set; }

        public Command FilterAllOpenTaskCommand { get; set; }

        public Command ApplyAllOpenTaskFilterCommand { get; set; }

        public IAsyncCommand ClearAllOpenTaskFilterCommand { get; set; }
        public IAsyncCommand AllOpenTasksBackButtonCommand { get; set; }

        public Command CloseAllOpenTasksCommand { get; set; }

        public IAsyncCommand RefreshAllOpenTasksCommand { get; set; }

        public IAsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs> AllOpenTaskSelectedTaskCommand { get; set; }

        #endregion _publiccommands
        /// <summary>
        /// The order matters. Commands exist before any binding fires, and AllOpenTasks is non-null
        /// before anything counts or iterates it. The filter lists are filled before the first
        /// SetFilterHaveValue runs.
        /// </summary>
        public AllOpenTaskViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();

            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            _meetingTaskDetailsViewModel = DependencyService.Resolve<MeetingTaskDetailsViewModel>();

            InitialCommands();

            AllOpenTasks = new List<MinoVanTask>();

            FillFilter();

            // Removes this instance's subscriptions for the listed keys before adding them, so
            // each of those handlers is registered once.
            UnSubscribeMessagCenter();

            SubscribeMessagCenter();

            SetDefaultValues();
        }

        void SetDefaultValues()
        {
            // Phones are not handled here. Their header and body heights come only from the
            // "IsLandscapMode" message, so they stay at default GridLength values until that
            // message arrives.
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
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        /// <summary>
        /// Status and priority come first because filling the assigned-to filter may set
        /// IsFilterByMe, and that setter reads both lists.
        /// </summary>
        void FillFilter()
        {
            FillFilterAllOpenTaskStatusBy();

            FillFilterAllOpenTaskPriotity();

            FillFilterAllOpenTaskAssingedTo();

            // Runs again so the flags are correct even when IsFilterByMe stayed false and its
            // setter did nothing.
            SetFilterHaveValue();
        }

        void InitialCommands()
        {
            #region _commands

            FilterAllOpenTaskCommand = new Command(FilterAllOpenTaskClicked);
            ApplyAllOpenTaskFilterCommand = new Command(ApplyAllOpenTaskFilterClicked);
            ClearAllOpenTaskFilterCommand = new AsyncCommand(() => ClearAllOpenTaskFilterClicked());
            AllOpenTasksBackButtonCommand = new AsyncCommand(() => AllOpenTasksBackButtonClicked());
            CloseAllOpenTasksCommand = new Command(CloseAllOpenTasksClicked);
            RefreshAllOpenTasksCommand = new AsyncCommand(() => RefreshAllOpenTasksClicked());

            FilterByTaskStatusSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterAllOpenTaskStatusByTappedClicked(ItemTappedEventArgs));
            FilterByTaskPriotitySelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterAllOpenTaskPriotityByTappedClicked(ItemTappedEventArgs));

            AllOpenTaskSelectedTaskCommand = new AsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs>((itemTappedEventArgs) => AllOpenTaskSelectedTaskClicked(itemTappedEventArgs));
            #endregion _commands
        }

        /// <summary>
        /// Scrolls back to the meeting detail before closing, so the close happens after the scroll
        /// has finished.
        /// </summary>
        async Task AllOpenTasksBackButtonClicked()
        {
            await _viewNavigationService.ScrollToMeetingDetailAsync();

            CloseAllOpenTasksClicked();
        }

        async Task RefreshAllOpenTasksClicked()
        {
            await GetAllOpenTasksOnMeeting();
        }

        /// <summary>
        /// Closing the list also closes the task detail view when it is open, since that view was
        /// opened from this list.
        /// </summary>
        void CloseAllOpenTasksClicked()
        {
            _viewNavigationService.CloseView(Services.MinoVanViews.LazyMeetingAllOpenTasksView);

            if (_viewNavigationService.CheckViewIsOpen(Services.MinoVanViews.LazyMeetingTaskDetailView))
            {
                _viewNavigationService.CloseView(Services.MinoVanViews.LazyMeetingTaskDetailView);
            }
        }

        /// <summary>
        /// Taps whose item is not a MinoVanTask are ignored.
        /// </summary>
        async Task AllOpenTaskSelectedTaskClicked(Syncfusion.ListView.XForms.ItemTappedEventArgs tappedEventArgs)
        {
            if (tappedEventArgs.ItemData is MinoVanTask selectedTask)
            {
                // Re-tapping the task already shown in an open detail view only scrolls to it, and
                // skips reopening the view and reloading comments.
                if (_viewNavigationService.CheckViewIsOpen(Services.MinoVanViews.LazyMeetingTaskDetailView)
                    && selectedTask == _meetingTaskDetailsViewModel.SelectedTask)
                {
                    _viewNavigationService.ScrollToLastViewMeeting();
                }
                else
                {
                    
                    // Opens the detail view before the comments load. It then fills the shared
                    // view model only after the comments are attached, so the view receives the
                    // task with its Comments set.
                    await _viewNavigationService.OpenViewAsync(Services.MinoVanViews.LazyMeetingTaskDetailView);

                    MakeTaskSelected(selectedTask);

                    var commentOnTask = await GetAllCommentsOnTaskByTaskId(selectedTask.Id);

                    selectedTask.Comments = commentOnTask.ToObservableCollection();

                    _meetingTaskDetailsViewModel.SelectedTask = selectedTask;

                    _viewNavigationService.ScrollToLastViewMeeting();

                    SelectedTask = selectedTask;
                }
            }
        }

        /// <summary>
        /// Sets IsSelected on every task whose Id equals the tapped one and clears it on all
        /// others, so the list highlights only that task's row.
        /// </summary>
        void MakeTaskSelected(MinoVanTask selectedTask)
        {
            if (!selectedTask.IsSelected && AllOpenTasks is null)
                return;

            foreach (var task in AllOpenTasks)
                task.IsSelected = task.Id == selectedTask.Id;
        }

        /// <summary>
        /// Online and not in offline mode, it syncs comments first and then fetches them from
        /// CommentService. Otherwise it reads the per-task cache, turns a missing entry into an
        /// empty list, and keeps only comments whose Deleted has no value.
        /// </summary>
        async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnTaskByTaskId(Guid selectedTaskId)
        {
            IEnumerable<MinoVanComment> allCommentsOnTask;

            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();

                var commentHelper = new CommentHelper();

                // The sync is awaited before the fetch, so the fetched list comes after the sync
                // has run.
                await commentHelper.SyncComments();

                allCommentsOnTask = await commentService.GetAllCommentsOnTaskByTaskId(selectedTaskId);
            }
            else
            {
                allCommentsOnTask = GetAllCommentOnTaskCachedData(selectedTaskId) ?? new List<MinoVanComment>();

                allCommentsOnTask = allCommentsOnTask.Where(comment => !comment.Deleted.HasValue);
            }

            return allCommentsOnTask;
        }

        IEnumerable<MinoVanComment> GetAllCommentOnTaskCachedData(Guid selectedTaskId)
        {
            // Each task has its own cache entry, named with its id.
            return CacheHelper.Get<IEnumerable<MinoVanComment>>($"All_Comments_OnTask_ByTaskId_{selectedTaskId}");
        }

        #region _taskfilteritemsfill

        void FillFilterAllOpenTaskAssingedTo()
        {
            // Falls back to false when the logged-in user has no stored value for this filter.
            IsFilterByMe = _preferencesService.Get("FilterAllOpenTasksAssingedTo", false, MinoVanContext.Instance.GetLoginUserEmail);
        }

        void FillFilterAllOpenTaskStatusBy()
        {
            // Each Title is matched against a task's StatusString in
            // ApplyAllOpenTaskFilterClicked. "ALL" also drives select-all and deselect-all in the
            // tap handler. All items start selected, so a new user sees no narrowing.
            var tmpList = new List<FilterItem>
            {
                new FilterItem { Title = "ALL", IsSelected = true, IsTranslate = true },
                new FilterItem { Title = "STATUS_NOTSTARTED", IsSelected = true, IsTranslate = true },
                new FilterItem { Title = "STATUS_INPROGRESS", IsSelected = true, IsTranslate = true },
                new FilterItem { Title = "STATUS_DEFERRED", IsSelected = true, IsTranslate = true },
                new FilterItem { Title = "STATUS_WAITING", IsSelected = true, IsTranslate = true },
       };

            var filterName = "FilterAllOpenTasksStatusBy";

            FilterAllOpenTaskStatusBy = SetDefaultValuesOnFilterList(tmpList, filterName);
        }

        void FillFilterAllOpenTaskPriotity()
        {
            // Each Title is matched against a task's PriorityString when the filter is applied.
            // All three start selected.
            var tmpList = new List<FilterItem>
            {
                new FilterItem { Title = "PRIORITY_HIGH", IsSelected = true, IsTranslate = true  },
                new FilterItem { Title = "PRIORITY_NORMAL",IsSelected = true, IsTranslate = true  },
                new FilterItem { Title = "PRIORITY_LOW",IsSelected = true, IsTranslate = true  }
        };

            var filterName = "FilterAllOpenTasksPriotity";

            FilterAllOpenTaskPriotity = SetDefaultValuesOnFilterList(tmpList, filterName);
        }
        #endregion _taskfilteritemsfill

        /// <summary>
        /// Returns the stored list for this user when the key exists. Otherwise it first stores the
        /// defaults and then reads them back, so both paths return what the preferences service
        /// gives for the key.
        /// </summary>
        List<FilterItem> SetDefaultValuesOnFilterList(List<FilterItem> defaultFilterList, string filterListName

            )

        {
            bool value = _preferencesService.ContainsKey(filterListName, MinoVanContext.Instance.GetLoginUserEmail);

            if (value)
            {
                return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
            }
            _preferencesService.Set(filterListName, defaultFilterList, MinoVanContext.Instance.GetLoginUserEmail);

            return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
        }

        /// <summary>
        /// Resets both lists to fully selected, turns off the assigned-to-me filter, removes the
        /// three stored keys and reloads. Because the flags come out false, the reload does not
        /// reapply a filter.
        /// </summary>
        async Task ClearAllOpenTaskFilterClicked()
        {
            MakeListItemSelected(FilterAllOpenTaskPriotity);

            MakeListItemSelected(FilterAllOpenTaskStatusBy);

            IsAllOpenTaskFilterSet = false;

            // Before the reload finishes, this reflects the list still on screen.
            IsAllOpenTasksHaveValue = AllOpenTasks.Count > 0;

            IsFilterAllOpenTaksVisible = false;

            IsFilterByMe = false;

            SetFilterHaveValue();

            // With the keys removed, the next constructor stores the defaults again through
            // SetDefaultValuesOnFilterList.
            _preferencesService.RemoveKey("FilterAllOpenTasksAssingedTo", MinoVanContext.Instance.GetLoginUserEmail);

            _preferencesService.RemoveKey("FilterAllOpenTasksStatusBy", MinoVanContext.Instance.GetLoginUserEmail);

            _preferencesService.RemoveKey("FilterAllOpenTasksPriotity", MinoVanContext.Instance.GetLoginUserEmail);

            await GetAllOpenTasksOnMeeting();
        }
        void MakeListItemSelected(List<FilterItem> filterList)
        {
            foreach (var item in filterList)
            {
                item.IsSelected = true;
            }
        }
        /// <summary>
        /// Shows or hides the filter panel.
        /// </summary>
        void FilterAllOpenTaskClicked()
        {
            IsFilterAllOpenTaksVisible = !IsFilterAllOpenTaksVisible;
        }

        /// <summary>
        /// For example, deselecting only PRIORITY_LOW makes IsFilterByPriority true and so
        /// IsAllOpenTaskFilterSet true, even with every status and the assigned-to-me filter off.
        /// </summary>
        void SetFilterHaveValue()
        {
            IsFilterByStatus = FilterAllOpenTaskStatusBy.Any(f => !f.IsSelected);

            IsFilterByPriority = FilterAllOpenTaskPriotity.Any(f => !f.IsSelected);

            IsAllOpenTaskFilterSet = IsFilterByMe || IsFilterByStatus || IsFilterByPriority;
        }

        /// <summary>
        /// Tapping "ALL" while it is selected clears every item, including ALL. Tapping it while
        /// unselected selects every item. Any other item is toggled alone.
        /// </summary>
        void FilterAllOpenTaskStatusByTappedClicked(ItemTappedEventArgs taskStatusBy)
        {
            FilterItem selectedFilterItem = taskStatusBy.Item as FilterItem;

            if (selectedFilterItem != null)
            {
                if (selectedFilterItem.Title == "ALL")
                {
                    if (selectedFilterItem.IsSelected)
                        MakeAllFilterItemUnSelected(FilterAllOpenTaskStatusBy);
                    else MakeAllFilterItemSelected(FilterAllOpenTaskStatusBy);
                }
                else
                    TaskStatusChangeSelected(selectedFilterItem);

                SetFilterHaveValue();
            }
        }
        /// <summary>
        /// Keeps "ALL" consistent with the other items. For example, with all selected, tapping
        /// STATUS_WAITING unselects it and ALL. Tapping it again selects it, finds no other non-ALL
        /// item unselected, and selects ALL again.
        /// </summary>
        void TaskStatusChangeSelected(FilterItem selectedFilterItem)
        {
            selectedFilterItem.IsSelected = !selectedFilterItem.IsSelected;

            if (!selectedFilterItem.IsSelected)
            {
                foreach (var item in FilterAllOpenTaskStatusBy)
                {
                    if (item.Title == "ALL")
                    {
                        item.IsSelected = false;
                    }
                }
            }
            else
            {
                // Holds the non-ALL items that are still unselected. An empty result means every
                // status is selected.
                var selectedFilterItemCount = FilterAllOpenTaskStatusBy.Where(filterTaskStatusBy => !filterTaskStatusBy.IsSelected && filterTaskStatusBy.Title != "ALL");

                if(selectedFilterItemCount.Count() == 0)
                {
                    foreach (var item in FilterAllOpenTaskStatusBy)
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
        /// Priority items toggle on their own, because this list has no "ALL" entry to keep in
        /// step.
        /// </summary>
        void FilterAllOpenTaskPriotityByTappedClicked(ItemTappedEventArgs taskPriotity)
        {
            FilterItem selectedFilterItem = taskPriotity.Item as FilterItem;

            if (selectedFilterItem != null)
            {
                // A true result means only a null item, which the caller has already excluded, so
                // SetFilterHaveValue runs after each toggle.
                if (MakeFilterItemSelectedMultiChoose(selectedFilterItem))
                    return;

                SetFilterHaveValue();
            }
        }
        void MakeAllFilterItemSelected(List<FilterItem> filterList)
        {
            foreach (var item in filterList)
            {
                item.IsSelected = true;
            }
        }
        void MakeAllFilterItemUnSelected(List<FilterItem> filterList)
        {
            foreach (var item in filterList)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Flips IsSelected and returns false. It returns true only for null, which tells the
        /// caller to stop.
        /// </summary>
        bool MakeFilterItemSelectedMultiChoose(FilterItem selectedFilterItem)
        {
            if (selectedFilterItem == null)
                return true;

            if (selectedFilterItem.IsSelected)
                selectedFilterItem.IsSelected = false;

            else
                selectedFilterItem.IsSelected = true;

            return false;
        }

        /// <summary>
        /// Filters the full cached list for the current meeting type, not the list on screen, so
        /// narrowing a second time starts again from all tasks.
        /// </summary>
        void ApplyAllOpenTaskFilterClicked()
        {
            IsFilterAllOpenTaksVisible = false;

            // These queries are lazy and read IsSelected when the filter below runs.
            var selectedFilterStatus = FilterAllOpenTaskStatusBy.Where(filterItem => filterItem.IsSelected);

            var selectedFilterPriotity = FilterAllOpenTaskPriotity.Where(filterItem => filterItem.IsSelected);

            var cachedAllOpenTasks = CacheHelper.Get<IEnumerable<MinoVanTask>>
                ($"AllOpenTasks_By_MeetingTypeId_{CurrentMeetingTypeId}");

            // When there is no cache entry, AllOpenTasks is left as it was and no filter setting
            // is saved.
            var tmpAllOpenTasks = cachedAllOpenTasks != null ? new List<MinoVanTask>(cachedAllOpenTasks) : null;

            if (tmpAllOpenTasks != null)
            {
                // A task is kept only if its status title and priority title are both selected,
                // and, when the assigned-to-me filter is on, it is assigned to the user. For
                // example, with that filter on, a task whose IsAssignToMe is false is dropped
                // whatever its status.
                var filterList = tmpAllOpenTasks.Where(alltask =>
                       selectedFilterStatus.Any(taskStatus => taskStatus.Title == alltask.StatusString)
                       && selectedFilterPriotity.Any(taskPriotity => taskPriotity.Title == alltask.PriorityString)
                       && (!IsFilterByMe || IsFilterByMe == alltask.IsAssignToMe)).ToList();

                AllOpenTasks = filterList;

                IsAllOpenTasksHaveValue = AllOpenTasks.Count() > 0;

                // Settings are saved per user email only after a successful filter, so reopening
                // restores them through the fill methods.
                _preferencesService.Set("FilterAllOpenTasksAssingedTo", IsFilterByMe, MinoVanContext.Instance.GetLoginUserEmail);

                _preferencesService.Set("FilterAllOpenTasksStatusBy", FilterAllOpenTaskStatusBy, MinoVanContext.Instance.GetLoginUserEmail);

                _preferencesService.Set("FilterAllOpenTasksPriotity", FilterAllOpenTaskPriotity, MinoVanContext.Instance.GetLoginUserEmail);
            }
        }

        /// <summary>
        /// Online and not in offline mode, it shows the loading flag and fetches from the service.
        /// Otherwise it loads the cached list. In both cases, when a filter is set it then
        /// reapplies it from the cache.
        /// </summary>
        public async Task GetAllOpenTasksOnMeeting()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                IsAllOpenTaskLoading = true;

                var allOpenTasksService = new AllOpenTasksService();

                if (MinoVanContext.Instance.CheckConnection)
                {
                    IEnumerable<MinoVanTask> returnAllOpenTasks = await allOpenTasksService.GetMeetingAllOpenTasksByMeetingTypeId(CurrentMeetingTypeId);

                    // The list and flags are updated on the main thread because bound properties
                    // change there. A null result only clears the loading flag and keeps the
                    // current list.
                    if (returnAllOpenTasks != null)
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (AllOpenTasks.Count != 0)
                            {
                                AllOpenTasks.Clear();
                            }

                            AllOpenTasks = returnAllOpenTasks.ToList();

                            IsAllOpenTaskLoading = false;

                            IsAllOpenTasksHaveValue = AllOpenTasks.Count() == 0 ? false : true;
                        });
                    else
                        IsAllOpenTaskLoading = false;
                }
            }
            else
            {
                GetAllOpenTasksCachedData();
            }

            // ApplyAllOpenTaskFilterClicked reads the cache under the meeting-type key, not
            // returnAllOpenTasks, and the main-thread update above is queued rather than awaited.
            if (IsAllOpenTaskFilterSet)
            {
                ApplyAllOpenTaskFilterClicked();
            }
        }

        void GetAllOpenTasksCachedData()
        {
            // An expired or missing entry leaves AllOpenTasks and IsAllOpenTasksHaveValue
            // unchanged.
            if (!CacheHelper.IsExpired($"AllOpenTasks_By_MeetingTypeId_{CurrentMeetingTypeId}"))
            {
                AllOpenTasks = new List<MinoVanTask>(CacheHelper.Get<IEnumerable<MinoVanTask>>
                    ($"AllOpenTasks_By_MeetingTypeId_{CurrentMeetingTypeId}"));

                IsAllOpenTasksHaveValue = AllOpenTasks.Count() == 0 ? false : true;
            }
        }

        /// <summary>
        /// Clears every row highlight and SelectedTask. It runs when the detail view model sends
        /// "UnSelectTaskAllOpenTask".
        /// </summary>
        void UnSelectedListItems()
        {
            foreach (var item in AllOpenTasks)
            {
                item.IsSelected = false;
            }
            SelectedTask = null;
        }

        void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<MeetingTaskDetailsViewModel>(this, "UnSelectTaskAllOpenTask", (sender) =>
            {
                UnSelectedListItems();
            });

            // Supplies the id used by every load, filter and cache key in this class.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Guid>(this, "CurrentMeetingTypeId", (sender, currentMeetingTypeId) =>
            {
                CurrentMeetingTypeId = currentMeetingTypeId;
            });

            MessagingCenter.Subscribe<MeetingDetailsViewModel, string>(this, "CurrentMeetingTypeTitle", (sender, currentMeetingTypeTitle) =>
            {
                CurrentMeetingTypeTitle = currentMeetingTypeTitle;
            });

            // Orientation changes only alter phone heights. In landscape, 1 and 9 star give the
            // header 10%. In portrait, the header is a fixed 50 units and the body takes the rest.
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
            // Keeps HaveInternet current after the value read in SetDefaultValues. Loads check
            // MinoVanContext directly rather than this property.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });

        }

        /// <summary>
        /// Removes the meeting, orientation and connectivity subscriptions.
        /// "UnSelectTaskAllOpenTask" is not in this list.
        /// </summary>
        void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, Guid>(this, "CurrentMeetingTypeId");

            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, string>(this, "CurrentMeetingTypeTitle");

            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }
        private bool IsDisposed = false;

        /// <summary>
        /// Removes the listed subscriptions and marks the instance disposed.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
