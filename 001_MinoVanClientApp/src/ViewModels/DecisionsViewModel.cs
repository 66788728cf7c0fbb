/*
 * Backs a screen that lists decisions. It loads them from DecisionsService when there is a
 * connection and offline mode is off, and from the "AllDecisions" cache otherwise, then builds
 * meeting-type and sort-by filter lists from them. Filter choices are kept as IsSelected flags on
 * FilterItem objects. ApplyAllDecisionFilterClicked rebuilds AllDecisions from the cached full
 * set, sorts it, and saves the choices for the logged-in user through the preferences service.
 * Tapping a decision opens the detail view, loads its comments and hands the decision to the
 * shared DecisionDetailViewModel. MessagingCenter subscriptions keep the connectivity, offline and
 * orientation flags current until Dispose removes them.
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
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class DecisionsViewModel : BasePropertyChanged, IDisposable
    {
        #region Propertys region 
        IPreferencesService _preferencesService;
        readonly ViewNavigationService _viewNavigationService;
        readonly DecisionDetailViewModel _DecisionDetailsViewModel;
        GridLength _viewHeaderHeight;
        GridLength _viewBodyHeight;
        Decision _selectedDecision;
        /// <summary>
        /// Holds the list the view shows after filtering and sorting. The full unfiltered set is
        /// read from the "AllDecisions" cache entry each time a filter is applied.
        /// </summary>
        List<Decision> _allDecisions;
        /// <summary>
        /// The first entry is always the "ALLMEETINGTYPES" item, which acts as a select-all switch
        /// for the entries after it.
        /// </summary>
        ObservableCollection<FilterItem> _filterDecisionsViewByMeetingsType;
        List<FilterItem> _filterAllDecisionsSortBy;
        bool _isFilterSortByAscending;
        bool _isFilterHaveValue;
        bool _isFilterByMeetingType;
        bool _isFilterBySortBy;
        bool _isAllDecisionsHaveValue;
        bool _isAllDecisionLoading;
        bool _isAllDecisionFilterSet;
        bool _isFilterDecisionVisible;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        private bool _isOfflineModeOrNoInternet;
        private bool _isOfflineMode;
        /// <summary>
        /// These three flags pick which filter panel is shown: the front panel, the sort-by list or
        /// the meeting-type list. The Show and Back commands switch between them.
        /// </summary>
        private bool _isFilterFrontViewVisible;
        private bool _isBackSortByViewVisible;
        private bool _isBackViewMeetingTypeViewVisible;
        #endregion Propertys region 

        #region Binding 
        public bool IsFilterFrontViewVisible { get => _isFilterFrontViewVisible; set {
                _isFilterFrontViewVisible=value;
                OnPropertyChanged("IsFilterFrontViewVisible");
            }
        }
        public bool IsBackSortByViewVisible { get => _isBackSortByViewVisible; set {
                _isBackSortByViewVisible=value;
                OnPropertyChanged("IsBackSortByViewVisible");
            }
        }
        public bool IsBackViewMeetingTypeViewVisible { get => _isBackViewMeetingTypeViewVisible; set {
                _isBackViewMeetingTypeViewVisible=value;
                OnPropertyChanged("IsBackViewMeetingTypeViewVisible");
            } 
        }
        public bool HaveInternet { get => _haveInternet;
            set
            {
                _haveInternet = value;
                OnPropertyChanged("HaveInternet");
            }
        }
        public bool IsOfflineMode { get => _isOfflineMode;
            set
            {
                _isOfflineMode = value;
                OnPropertyChanged("IsOfflineMode");
            }
        }

        /// <summary>
        /// Combined flag: true when there is no connection or offline mode is on.
        /// </summary>
        public bool IsOfflineModeOrNoInternet { get => _isOfflineModeOrNoInternet;
            set
            {
                _isOfflineModeOrNoInternet = value;
                //give a signal to container viewmodel to check if user dont want to go offline mode
                if (!_isOfflineModeOrNoInternet)
                {
                    // The message is sent on every assignment of false, even when the value was
                    // already false, because this setter has no equality check.
                    MessagingCenter.Send(this, "IsOfflineModeOrNoInternet", _isOfflineModeOrNoInternet);
                }
                OnPropertyChanged("IsOfflineModeOrNoInternet");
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
                    OnPropertyChanged("ViewHeaderHeight");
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
                    OnPropertyChanged("ViewBodyHeight");
                }
            }
        }
        public bool IsFilterByMeetingType
        {
            get => _isFilterByMeetingType;
            set
            {
                if (_isFilterByMeetingType.Equals(value)) return;
                _isFilterByMeetingType = value;
                // This sets IsAllDecisionFilterSet from this flag alone. SetFilterHaveValue
                // recomputes it from all three filter flags straight afterwards, so the value
                // written here does not last.
                IsAllDecisionFilterSet =  _isFilterByMeetingType ? true : false;
                OnPropertyChanged("IsFilterByMeetingType");
            }
        }
        public bool IsFilterBySortBy
        {
            get => _isFilterBySortBy;
            set
            {
                if (_isFilterBySortBy.Equals(value)) return;

                _isFilterBySortBy = value;
                IsAllDecisionFilterSet =  _isFilterBySortBy ? true : false;
                OnPropertyChanged("IsFilterBySortBy");
            }
        }
        public bool IsFilterHaveValue
        {
            get => _isFilterHaveValue;
            set
            {
                if (_isFilterHaveValue == value) return;
                _isFilterHaveValue = value;
                OnPropertyChanged("IsFilterHaveValue");
            }
        }
        public bool IsFilterSortByAscending
        {
            get => _isFilterSortByAscending;
            set
            {
                if (_isFilterSortByAscending.Equals(value)) return;
                // Notifies first and then recomputes the filter flags. Because SetFilterHaveValue
                // reads FilterAllDecisionsSortBy without a null check, this setter needs that list
                // to be filled before it is assigned.
                _isFilterSortByAscending = value;
                OnPropertyChanged("IsFilterSortByAscending");
                SetFilterHaveValue();
            }
        }
        public bool IsAllDecisionsHaveValue
        {
            get => _isAllDecisionsHaveValue;
            set
            {
                if (_isAllDecisionsHaveValue == value) return;

                _isAllDecisionsHaveValue = value;
                OnPropertyChanged("IsAllDecisionsHaveValue");
            }
        }

        public bool IsAllDecisionLoading
        {
            get => _isAllDecisionLoading; set
            {
                if (_isAllDecisionLoading.Equals(value)) return;

                _isAllDecisionLoading = value;
                OnPropertyChanged("IsAllDecisionLoading");
            }
        }

        public bool IsAllDecisionFilterSet
        {
            get => _isAllDecisionFilterSet;
            set
            {
                if (_isAllDecisionFilterSet.Equals(value)) return;
                _isAllDecisionFilterSet = value;
                OnPropertyChanged("IsAllDecisionFilterSet");
            }
        }

        public bool IsFilterDecisionVisible
        {
            get => _isFilterDecisionVisible;
            set
            {
                if (_isFilterDecisionVisible == value) return;
                _isFilterDecisionVisible = value;
                OnPropertyChanged("IsFilterDecisionVisible");
            }
        }

        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged("IsLandScapeMode");
            }
        }

        public Decision SelectedDecision { get => _selectedDecision; set { _selectedDecision = value; OnPropertyChanged("SelectedDecision"); } }
        public List<Decision> AllDecisions
        {
            get => _allDecisions; set
            {
                _allDecisions = value;
                OnPropertyChanged("AllDecisions");
            }
        }
        public ObservableCollection<FilterItem> FilterDecisionsViewByMeetingsType
        {
            get => _filterDecisionsViewByMeetingsType; set
            {
                _filterDecisionsViewByMeetingsType = value;
                OnPropertyChanged("FilterDecisionsViewByMeetingsType");
            }
        }
        public List<FilterItem> FilterAllDecisionsSortBy { get => _filterAllDecisionsSortBy;
            set
            {
                _filterAllDecisionsSortBy = value;
                OnPropertyChanged("FilterAllDecisionsSortBy");
            }
        }

        #endregion Binding region

        #region Commands region
        public IAsyncCommand InternetChangeStatusCommand { get; set; }
        public Command FilterAllDecisionCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterSortBySelectionCommand { get; set; }
        public Command ApplyAllDecisionFilterCommand { get; set; }
        public Command ClearAllDecisionFilterCommand { get; set; }
        public Command RefreshAllDecisionsCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterByMeetingTypeSelectionCommand { get; set; }
        /// <summary>
        /// Uses the Syncfusion list view's tap arguments, whose tapped object is in ItemData,
        /// unlike the Xamarin.Forms ItemTappedEventArgs used by the two filter commands.
        /// </summary>
        public IAsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs> AllDecisionSelectedDecisionCommand { get; set; }
        public Command ShowSortByViewCommand { get; set; }
        public Command ShowMeetingTypeViewCommand { get; set; }
        public Command BackToFilterFrontViewCommand { get; set; }

        #endregion Commands region 
        #region Constructur and some init functions to set default values
        bool IsDisposed = false;
        /// <summary>
        /// Resolves the shared navigation service and detail view model from DependencyService, so
        /// every instance talks to the same detail view model.
        /// </summary>
        public DecisionsViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _DecisionDetailsViewModel = DependencyService.Resolve<DecisionDetailViewModel>();
            InitialCommands();
            // Starts with an empty list so that UnSelectedListItems and MakeDecisionSelected have
            // a list to walk before the first load.
            AllDecisions = new List<Decision>();
            // Unsubscribing first removes any subscriptions this instance already holds under the
            // same messages before they are added again.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();

        }
        private void SetDefaultValues()
        {
            // Only tablet and desktop get fixed star ratios here. For example, 0.6 to 9.4 gives
            // the header 6% of the height. Phone layout is set later by the "IsLandscapMode"
            // message.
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
            // Seeds the three connectivity flags from MinoVanContext. After this they change only
            // through messages or InternetChangeStatusClicked.
            IsOfflineModeOrNoInternet = !MinoVanContext.Instance.CheckConnection || MinoVanContext.Instance.OfflineModeStatus;
            IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }
        #endregion Constructur and some init functions to set default values

        #region Commands region
        private void InitialCommands()
        {
            FilterAllDecisionCommand = new Command(FilterAllDecisionClicked);
            ApplyAllDecisionFilterCommand = new Command(ApplyAllDecisionFilterClicked);
            ClearAllDecisionFilterCommand = new Command(ClearAllDecisionFilterClicked);
            // Wraps the async refresh in a plain Command by awaiting it inside an async lambda.
            RefreshAllDecisionsCommand = new Command(async () => { await RefreshAllDecisionsClicked(); });
            AllDecisionSelectedDecisionCommand = new AsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs>(AllDecisionSelectedDecisionClicked);
            FilterByMeetingTypeSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterDecisionViewByMeetingsTypeTappedClicked(ItemTappedEventArgs));
            InternetChangeStatusCommand = new AsyncCommand(InternetChangeStatusClicked);
            FilterSortBySelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterSortByClicked(ItemTappedEventArgs));
            ShowSortByViewCommand = new Command(ShowSortByViewClicked);
            ShowMeetingTypeViewCommand = new Command(ShowMeetingTypeViewClicked);
            BackToFilterFrontViewCommand = new Command(BackToFilterFrontViewClicked);
        }

        private void BackToFilterFrontViewClicked()
        {
            IsBackSortByViewVisible = false;
            IsBackViewMeetingTypeViewVisible = false;
            IsFilterFrontViewVisible = true;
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
            // A tap on anything other than a FilterItem changes no selection but still returns to
            // the front panel.
            var selectedFilterItem = itemTappedEventArgs.Item as FilterItem;
            if (selectedFilterItem != null)
            {
                // Sort-by is single choice. Every option is cleared and then the tapped one is
                // toggled, so the tapped option always ends up selected.
                foreach (var filterItem in this.FilterAllDecisionsSortBy)
                {
                    filterItem.IsSelected = false;
                }
                selectedFilterItem.IsSelected = !selectedFilterItem.IsSelected;
                SetFilterHaveValue();
            }
            BackToFilterFrontViewClicked();
        }



        public void FilterDecisionViewByMeetingsTypeTappedClicked(ItemTappedEventArgs DecisionMeetingType)
        {
            var selectedFilterItem = DecisionMeetingType.Item as FilterItem;
            if (selectedFilterItem != null)
            {
                // The "ALLMEETINGTYPES" entry toggles the whole list, itself included. If it was
                // selected, every entry is cleared; otherwise every entry is selected.
                if (selectedFilterItem.Title == "ALLMEETINGTYPES")
                {
                    if (selectedFilterItem.IsSelected) MakeAllFilterItemUnSelected(FilterDecisionsViewByMeetingsType.ToList());
                    else MakeAllFilterItemSelected(FilterDecisionsViewByMeetingsType.ToList());
                }
                else
                {
                    MeetingTypeChangeSelected(selectedFilterItem);
                }
                SetFilterHaveValue();
            }
            BackToFilterFrontViewClicked();
        }

        /// <summary>
        /// Keeps the "ALLMEETINGTYPES" entry consistent with the others. Example with types A and
        /// B, all selected: tapping A clears A and the all-entry; tapping A again selects it, no
        /// real type is left unselected, so the all-entry is selected again.
        /// </summary>
        private void MeetingTypeChangeSelected(FilterItem selectedFilterItem)
        {
            selectedFilterItem.IsSelected = !selectedFilterItem.IsSelected;
            if (!selectedFilterItem.IsSelected)
            {
                foreach (var filterMeetingType in FilterDecisionsViewByMeetingsType)
                {
                    if (filterMeetingType.Title == "ALLMEETINGTYPES")
                    {
                        filterMeetingType.IsSelected = false;
                    }
                }
            }
            else
            {
                // Counts only real meeting types that are not selected, leaving out the all-entry
                // itself.
                var isAnyMeetingTypeNotSelected = FilterDecisionsViewByMeetingsType.Where(filterMeetingType => !filterMeetingType.IsSelected && filterMeetingType.Title != "ALLMEETINGTYPES");
                if (isAnyMeetingTypeNotSelected.Count() == 0)
                {
                    foreach (var filterMeetingType in FilterDecisionsViewByMeetingsType)
                    {
                        if (filterMeetingType.Title == "ALLMEETINGTYPES")
                        {
                            filterMeetingType.IsSelected = true;
                        }
                    }

                }
            }
        }
        private void MakeAllFilterItemUnSelected(List<FilterItem> filterList)
        {
            foreach (var selectedDecisionMeetingType in filterList)
            {
                selectedDecisionMeetingType.IsSelected = false;
            }
        }
        /// <summary>
        /// Refreshes only when there is a connection and offline mode is off. Otherwise it shows
        /// the localized offline alert and keeps the current list.
        /// </summary>
        private async Task RefreshAllDecisionsClicked()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                await GetAllDecisions();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERT_HEADER_ATTENTION"), Localization.Localize("MESSAGES_OFFLINE"), Localization.Localize("BUTTON_OK"));
            }
        }

        private async Task AllDecisionSelectedDecisionClicked(Syncfusion.ListView.XForms.ItemTappedEventArgs tappedEventArgs)
        {
            if (tappedEventArgs.ItemData is Decision selectedDecision)
            {
                // Tapping the decision already shown in an open detail view only scrolls to it,
                // with no reload.
                if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyDecisionDetailView) && selectedDecision == _DecisionDetailsViewModel.SelectedDecision)
                {
                    _viewNavigationService.ScrollToLastViewDecisions();
                }
                else
                {
                    // Opens the detail view first, then marks the row, loads the comments and
                    // attaches them to the decision before the detail view model receives it.
                    await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyDecisionDetailView);
                    MakeDecisionSelected(selectedDecision);
                    var commentOnDecision = await GetAllCommentsOnDecisionByDecisionId(selectedDecision.Id);
                    selectedDecision.Comments = commentOnDecision.ToObservableCollection();
                    _DecisionDetailsViewModel.SelectedDecision = selectedDecision;

                    _viewNavigationService.ScrollToLastViewDecisions();
                    SelectedDecision = selectedDecision;
                }
            }
        }

        /// <summary>
        /// Marks only the decision whose Id matches as selected and clears the flag on all others.
        /// It returns early only when the tapped decision is not yet selected and AllDecisions is
        /// null.
        /// </summary>
        private void MakeDecisionSelected(Decision selectedDecision)
        {
            var currentItem = selectedDecision.IsSelected;
            if (!currentItem)
                if (AllDecisions == null) return;
            foreach (var item in AllDecisions)
                item.IsSelected = item.Id == selectedDecision.Id;
        }

        private async Task<IEnumerable<MinoVanComment>> GetAllCommentsOnDecisionByDecisionId(Guid selectedDecisionId)
        {
            IEnumerable<MinoVanComment> allCommentsOnDecision;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var commentService = new CommentService();
                var commentHelper = new CommentHelper();

                // Pending comments are synced before fetching, so the server list includes them.
                await commentHelper.SyncComments();
                allCommentsOnDecision = await commentService.GetAllCommentsOnDecsionByDecsionId(selectedDecisionId);
            }
            else
            {
                // Offline, comments come from the cache under a key built from the decision Guid.
                // A missing entry becomes an empty list, and comments with a Deleted value are
                // dropped.
                allCommentsOnDecision = GetAllCommentOnDecisionCachedData(selectedDecisionId) ?? new List<MinoVanComment>() ;
                allCommentsOnDecision = allCommentsOnDecision.Where(comment=> !comment.Deleted.HasValue);
            }
            return allCommentsOnDecision;

        }

        IEnumerable<MinoVanComment> GetAllCommentOnDecisionCachedData(Guid selectedDecisionId)
        {
            return CacheHelper.Get<IEnumerable<MinoVanComment>>(string.Format("All_Comments_OnDecsion_ByDecsionId_{0}", selectedDecisionId));
        }




        /// <summary>
        /// Acts only when a connection exists while offline mode is on. Because HaveInternet is
        /// true in this branch, answering Yes sets OfflineModeStatus and the combined flag to
        /// false, which sends the "IsOfflineModeOrNoInternet" message. Answering No keeps both
        /// true.
        /// </summary>
        private async Task InternetChangeStatusClicked()
        {
            if (HaveInternet && IsOfflineMode)
            {
                var wantToGoOnline = await Application.Current.MainPage.DisplayAlert(Localization.Localize("BUTTON_NOTE"), Localization.Localize("MESSAGES_OFFLINEMODE_OFF"), Localization.Localize("YES"), Localization.Localize("NO"));
                MinoVanContext.Instance.OfflineModeStatus = !wantToGoOnline;
                IsOfflineModeOrNoInternet = !wantToGoOnline || !HaveInternet;
            }
        }

        /// <summary>
        /// Resets to the defaults: every meeting type selected, descending order, sort by
        /// CREATED_DATE. Then it removes the saved keys and re-applies. The apply step runs last
        /// and writes the meeting-type, ascending and sort-by keys again with these reset values.
        /// </summary>
        private void ClearAllDecisionFilterClicked()
        {
            IsFilterDecisionVisible = false;
            MakeListItemSelected(FilterDecisionsViewByMeetingsType);
            // Provisional value; ApplyAllDecisionFilterClicked recomputes it from the rebuilt
            // list.
            IsAllDecisionsHaveValue = AllDecisions.Count == 0 ? false : true;
            IsFilterSortByAscending = false;
            SetDefaultSortByValue();
            SetFilterHaveValue();
            RemoveAllFilterCacheKeys();
            ApplyAllDecisionFilterClicked();
        }

        /// <summary>
        /// Removes the keys the apply step writes
        /// ("FilterDecisionsViewByMeetingsType", "FilterAllDecisionsSortBy"), so the apply step's
        /// saved lists are cleared too.
        /// </summary>
        private void RemoveAllFilterCacheKeys()
        {
            _preferencesService.RemoveKey("FilterAllDecisionAssingedToMe", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterDecisionsViewByMeetingsType", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllDecisionAscending", MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.RemoveKey("FilterAllDecisionsSortBy", MinoVanContext.Instance.GetLoginUserEmail);
        }

        private void SetDefaultSortByValue()
        {
            foreach (var item in FilterAllDecisionsSortBy)
            {
                item.IsSelected = false;
                if (item.Title == "CREATED_DATE") { item.IsSelected = true; }
            }
        }

        private void MakeListItemSelected(IList<FilterItem> filterList)
        {
            foreach (var item in filterList) item.IsSelected = true;
        }

        /// <summary>
        /// Toggles the filter panel and always resets it to the front panel.
        /// </summary>
        private void FilterAllDecisionClicked()
        {
            IsFilterFrontViewVisible = true;
            IsFilterDecisionVisible = !IsFilterDecisionVisible;
        }

        private void SetFilterHaveValue()
        {
            // A meeting-type filter is active when any entry, the all-entry included, is cleared.
            // A null list counts as no filter.
            IsFilterByMeetingType = FilterDecisionsViewByMeetingsType?.Any(f => !f.IsSelected) ?? false;
            // Sort-by counts as a filter only when the default CREATED_DATE option is not the
            // selected one.
            IsFilterBySortBy = FilterAllDecisionsSortBy.Any(f => f.Title == "CREATED_DATE" && !f.IsSelected);
            IsAllDecisionFilterSet = IsFilterByMeetingType || IsFilterBySortBy || IsFilterSortByAscending;
        }
        private void MakeAllFilterItemSelected(List<FilterItem> filterList)
        {
            foreach (var selectedDecisionMeetingType in filterList)
            {
                selectedDecisionMeetingType.IsSelected = true;
            }
        }

        /// <summary>
        /// Starts from the cached full set, not the current AllDecisions, so each apply filters the
        /// complete list again rather than narrowing the previous result. It needs the
        /// "AllDecisions" cache entry to hold a list.
        /// </summary>
        private void ApplyAllDecisionFilterClicked()
        {
            IsFilterDecisionVisible = false;

            var selectedFilterMeetingType = FilterDecisionsViewByMeetingsType.Where(filterItem => filterItem.IsSelected);

            var selectedSortBy = FilterAllDecisionsSortBy.Where(filterItem => filterItem.IsSelected).FirstOrDefault();

            var allDecisions = new List<Decision>(CacheHelper.Get<IEnumerable<Decision>>("AllDecisions"));

            // Decisions are matched by meeting-type title, not by Id. Meeting types that share a
            // title act as one filter entry, matching how addMeetingTypes groups them.
            var filteredList = allDecisions.Where(allDecision => selectedFilterMeetingType.Any(DecisionMeetingType => DecisionMeetingType.Title == allDecision.MeetingType.Title)).ToList();

            AllDecisions = GetOrderAndSortedFilterdItems(selectedSortBy, filteredList).ToList();
            IsAllDecisionsHaveValue = AllDecisions.Count() == 0 ? false : true;
            // Saves the choices under the logged-in user's email, so each user keeps separate
            // filter settings.
            _preferencesService.Set("FilterDecisionsViewByMeetingsType", FilterDecisionsViewByMeetingsType, MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("FilterAllDecisionAscending", IsFilterSortByAscending, MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("FilterAllDecisionsSortBy", FilterAllDecisionsSortBy, MinoVanContext.Instance.GetLoginUserEmail);
        }

        /// <summary>
        /// Orders by Created by default. TITLE, DECISION_NUMBER and DECIDED_DATE replace that
        /// ordering; CREATED_DATE and any other title keep it. The direction follows
        /// IsFilterSortByAscending. It expects a non-null selected sort item, because it reads its
        /// Title.
        /// </summary>
        IOrderedEnumerable<Decision> GetOrderAndSortedFilterdItems(FilterItem selectedSortBy, List<Decision> filteredList)
        {
            var orderedEnumerableDecision = IsFilterSortByAscending ? filteredList.OrderBy(f => f.Created) : filteredList.OrderByDescending(f => f.Created);
            switch (selectedSortBy.Title)
            {
                case "TITLE":
                    orderedEnumerableDecision = IsFilterSortByAscending ? filteredList.OrderBy(f => f.Title) : filteredList.OrderByDescending(f => f.Title);
                    break;
                case "DECISION_NUMBER":
                    orderedEnumerableDecision = IsFilterSortByAscending ? filteredList.OrderBy(f => f.ReferenceNumber) : filteredList.OrderByDescending(f => f.ReferenceNumber);
                    break;
                case "DECIDED_DATE":
                    orderedEnumerableDecision = IsFilterSortByAscending ? filteredList.OrderBy(f => f.Decided) : filteredList.OrderByDescending(f => f.Decided);
                    break;
            }

            return orderedEnumerableDecision;
        }

        /// <summary>
        /// Always rebuilt with every entry selected. The meeting-type list saved by
        /// ApplyAllDecisionFilterClicked is not read back here, unlike the sort-by list.
        /// </summary>
        private void FillFilterDecisionsViewByMeetingsType(IEnumerable<MeetingType> meetingTypes)
        {
            FilterDecisionsViewByMeetingsType = new ObservableCollection<FilterItem>();

            var filterList = new List<FilterItem>();

            filterList.Add(new FilterItem() { Title = "ALLMEETINGTYPES", IsSelected = true, IsTranslate = true });

            if (meetingTypes != null) for (int i = 0; i < meetingTypes.Count(); i++) filterList.Add(new FilterItem() { Title = meetingTypes.ElementAt(i).Title, Ids = meetingTypes.ElementAt(i).Ids, IsSelected = true});

            foreach (var item in filterList) FilterDecisionsViewByMeetingsType.Add(item);
        }
        private void SubscribeMessagCenter()
        {
            // The detail view model sends this message to clear the highlighted row and the
            // selection here.
            MessagingCenter.Subscribe<DecisionDetailViewModel>(this, "UnSelectDecisionDetail", (sender) =>
            {
                UnSelectedListItems();
            });

            // Only phones change layout on rotation: landscape gives a 1 to 9 star split, and
            // portrait gives a 50-unit fixed header with the body filling the rest.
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

            // The connectivity and offline messages each update one input and then recompute the
            // combined flag from both.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;
            });
            MessagingCenter.Subscribe<MinoVanContext, bool>(this, "IsOfflineMode", (sender, _isOfflineMode) =>
            {
                IsOfflineMode = _isOfflineMode;
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;
            });

        }


        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<DecisionDetailViewModel>(this, "UnSelectDecisionDetail");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext, bool>(this, "IsOfflineMode");
        }
        #endregion Commands region
        #region Data tansfer region

        /// <summary>
        /// The service result is applied on the main thread because the bound AllDecisions list and
        /// the filter lists are replaced there. Without a connection, or with offline mode on, the
        /// cached data is used instead.
        /// </summary>
        public async Task GetAllDecisions()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                IsAllDecisionLoading = true;
                var allDecisionsService = new DecisionsService();
                // Connection is checked again before the service call.
                if (MinoVanContext.Instance.CheckConnection)
                {
                    IEnumerable<Decision> returnAllDecisions = await allDecisionsService.GetAllDecisions();
                    if (returnAllDecisions != null) MainThread.BeginInvokeOnMainThread(() =>
                                                      {

                                                          if (AllDecisions != null && AllDecisions.Count != 0)
                                                          {
                                                              AllDecisions.Clear();
                                                          }
                                                          AllDecisions = returnAllDecisions.ToList();

                                                          IsAllDecisionLoading = false;
                                                          IsAllDecisionsHaveValue = AllDecisions.Count() == 0 ? false : true;
                                                          addMeetingTypes();
                                                      });
                }
            }
            else
            {
                GetAllDecisionsCachedData();
            }
            // Re-applies saved filters after loading so the view keeps the user's filtering.
            if (IsAllDecisionFilterSet)
            {
                ApplyAllDecisionFilterClicked();
            }
        }

        /// <summary>
        /// Groups decisions by meeting-type title and collects the distinct MeetingTypeIds for each
        /// title. Example: decisions with (Board, id1), (Board, id2) and (Board, id1) give one
        /// Board entry with Ids [id1, id2].
        /// </summary>
        private void addMeetingTypes()
        {
            var meetingtypes = new List<MeetingType>();

            foreach (var decision in AllDecisions)
            {
                var foundMeetingType = meetingtypes.FirstOrDefault(m => m.Title == decision.MeetingType.Title);
                if (foundMeetingType != null)
                {
                    if(!foundMeetingType.Ids.Any(id => id == decision.MeetingTypeId))
                        foundMeetingType.Ids.Add(decision.MeetingTypeId);
                }
                else
                    meetingtypes.Add(new MeetingType()
                    {
                        Title = decision.MeetingType.Title,
                        Ids = new List<Guid>() { decision.MeetingTypeId}
                    });
            }
            FillFilterDecisionsViewByMeetingsType(meetingtypes);
            // Order matters: the sort-by list must exist before the ascending flag is set, because
            // that setter calls SetFilterHaveValue, which reads FilterAllDecisionsSortBy.
            FillFilterSortBy();
            FillFilterAllDecisionSortByAscending();
        }

        private void FillFilterAllDecisionSortByAscending()
        {
            // Restores the saved direction for the logged-in user. It defaults to false, meaning
            // descending, when nothing is saved.
            IsFilterSortByAscending = _preferencesService.Get("FilterAllDecisionAscending", false, MinoVanContext.Instance.GetLoginUserEmail);
        }

        private void GetAllDecisionsCachedData()
        {
            // When the cache entry has expired, nothing changes, and the current list and filters
            // stay as they are.
            if (!CacheHelper.IsExpired("AllDecisions"))
            {
                AllDecisions = new List<Decision>(CacheHelper.Get<IEnumerable<Decision>>("AllDecisions"));
                IsAllDecisionsHaveValue = AllDecisions.Count() == 0 ? false : true;
                addMeetingTypes();
            }
        }
        void FillFilterSortBy()
        {
            // Four sort options, with CREATED_DATE selected by default. The Titles are the values
            // GetOrderAndSortedFilterdItems switches on.
            var filterList = new List<FilterItem> { new FilterItem() { Title = "CREATED_DATE", IsSelected = true, IsTranslate = true }, new FilterItem() { Title = "TITLE", IsSelected = false, IsTranslate = true }, new FilterItem() { Title = "DECIDED_DATE", IsSelected = false, IsTranslate = true }, new FilterItem() { Title = "DECISION_NUMBER", IsSelected = false, IsTranslate = true } };
            var filterListName = "FilterAllDecisionsSortBy";
            FilterAllDecisionsSortBy = SetDefaultValuesOnFilterList(filterList, filterListName);
        }
        /// <summary>
        /// If a list is already stored under this key for the logged-in user, it is returned and
        /// the defaults passed in are ignored. Otherwise the defaults are stored first and then
        /// read back, so both branches return the list as the preferences service gives it.
        /// </summary>
        List<FilterItem> SetDefaultValuesOnFilterList(List<FilterItem> defaultFilterList, string filterListName)
        {
            var listFilterNameExistInCache = _preferencesService.ContainsKey(filterListName, MinoVanContext.Instance.GetLoginUserEmail);

            if (listFilterNameExistInCache)
            {
                return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
            }
            else {
                _preferencesService.Set(filterListName, defaultFilterList, MinoVanContext.Instance.GetLoginUserEmail);
                return _preferencesService.Get<List<FilterItem>>(filterListName, MinoVanContext.Instance.GetLoginUserEmail);
            }
        }

        /// <summary>
        /// Clears the selected flag on every listed decision and the bound SelectedDecision.
        /// </summary>
        private void UnSelectedListItems()
        {
            foreach (var item in AllDecisions)
            {
                item.IsSelected = false;
            }
            SelectedDecision = null;
        }
        #endregion Data tansfer region
        public void Dispose()
        {
            // After Dispose the instance no longer receives the four subscribed messages.
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }

      
    }
} 
