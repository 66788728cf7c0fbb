/*
 * Drives a search page: the user picks which entity types to match (meetings, topics, attachments,
 * tasks, decisions), enters a term, and optionally narrows by meeting type, time frame and sort
 * direction. A SearchService then returns results in pages of 50. ApplySearchWithFilter turns the
 * chosen time frame into dates, fetches the first page through SetValuesOnFilterOptionsSearch, and
 * then builds the summary and empty-result texts. LoadMoreItemsSearch appends later pages. The
 * MinoVanContext singleton holds the selected filter items and the sort order of the last fetch.
 * The "FillDefaultSearchFilterValue" message must fill the filter lists and those selections
 * before a search runs.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared.Enums;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using ItemTappedEventArgs = Xamarin.Forms.ItemTappedEventArgs;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// ViewModel for SearchListPage.
    /// </summary>
    public class SearchListViewModel : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// Grid row sizes for the page header and body. SetDefaultValues sets them by device idiom,
        /// and on phones the "IsLandscapMode" handler sets them again.
        /// </summary>
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private bool _IsSearchFilterOptions;
        private bool _isLandScapeMode;
        /// <summary>
        /// The five search-by flags decide which EntityTypeFilter entries are enabled in every
        /// request. The constructor turns all five on.
        /// </summary>
        private bool _isSearchByMeetings;
        private bool _isSearchByTopics;
        private bool _isSearchByTasks;
        private bool _isSearchByAttachments;
        private bool _isSearchByDecisions;

        private bool _isSearchOptionsViewVisible;
        /// <summary>
        /// Backing field for IsSearchPosible, which is true only when at least one entity type is
        /// chosen and the term is not blank.
        /// </summary>
        private bool _isSearchPosible;

        private bool _isFilterOptionsByMeetingType;
        private bool _isFilterOptionsByMeetingTimeFrame;

        private bool _isSearchOptionsActive;

        private bool _isResultSearchMeetingListLoading;

        private bool _isFilterSearchOptionsViewVisible;
        private bool _isOfflineMode;

        /// <summary>
        /// The two connectivity inputs that IsOfflineModeOrNoInternet combines. The message
        /// handlers keep each one current.
        /// </summary>
        private bool _haveInternet;
        private bool _isOfflineModeOrNoInternet;
        private string _resultSearchMeetingListEmptyStatus;
        /// <summary>
        /// An empty or null value here makes FilterOptionsSearchByValues return the localized "no
        /// filters" text instead.
        /// </summary>
        private string _filterOptionsSearchByValues;
        private string _searchTextOnAllItems;

        private MeetingService _meetingService;
        private Meeting _selectedMeeting;

        private ObservableCollection<FilterItem> _filterOptionsSearchByMeetingsType;
        private ObservableCollection<FilterItem> _filterOptionsSearchByTimeFrames;
        private ObservableCollection<SearchResult> _ResultSearchMeetingList;

        private bool _isSearchBusy;
        /// <summary>
        /// Paging state: _canLoadSearch says whether another page may exist, and
        /// _currentSkipRowSearch holds the row offset of the last page requested.
        /// </summary>
        private bool _canLoadSearch;
        private bool _isSearchFilterSortByAscending;

        private bool _enableFilterButtons;
        private int _currentSkipRowSearch;
        private bool _showClearSearchFilter;

        /// <summary>
        /// Only ApplySearchWithFilter sets this, and only when the results are empty. It is true
        /// when a filter caused the empty list and false when no filter was active.
        /// </summary>
        public bool ShowClearSearchFilter
        {
            get
            {
                return _showClearSearchFilter;
            }
            set
            {
                if (!_showClearSearchFilter.Equals(value))
                {
                    _showClearSearchFilter = value;
                    OnPropertyChanged(nameof(ShowClearSearchFilter));
                }
            }
        }
        /// <summary>
        ///  Indicates that search filter options are set.
        /// </summary>
        public bool IsSearchFilterOptions
        {
            get => _IsSearchFilterOptions;
            set
            {
                // Set true by the three filter and sort setters when a change differs from the
                // last applied search and a term is present. It is set false after each first-page
                // fetch and each clear. SwitchFilterSearchOptionsViewVisibleClicked uses it to
                // open the panel even with no results.
                if (_IsSearchFilterOptions.Equals(value))
                    return;

                _IsSearchFilterOptions = value;

                OnPropertyChanged(nameof(IsSearchFilterOptions));
            }
        }

        /// <summary>
        /// True when a time frame other than TIMEFRAME_UNDEFINED is chosen. Both request builders
        /// use it to choose between the computed date window and the wide default range.
        /// </summary>
        public bool IsFilterOptionsByMeetingTimeFrame
        {
            get => _isFilterOptionsByMeetingTimeFrame;
            set
            {
                if (_isFilterOptionsByMeetingTimeFrame.Equals(value))
                    return;

                _isFilterOptionsByMeetingTimeFrame = value;
                // Compares the sort direction on screen with the one saved in MinoVanContext after
                // the last fetch. A flipped sort therefore counts as a pending change even when no
                // filter is set.
                bool isSortingChanged = IsSearchFilterSortByAscending != MinoVanContext.Instance.IsSearchFilterSortByAscending;
                // Example: with no type filter, this flag just set true and the term "report", the
                // result is true. With a blank or whitespace term the result is false whatever the
                // filters are.
                IsSearchFilterOptions = (IsFilterOptionsByMeetingType || _isFilterOptionsByMeetingTimeFrame || isSortingChanged) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);

                OnPropertyChanged(nameof(IsFilterOptionsByMeetingTimeFrame));
            }
        }

        /// <summary>
        /// Indicates that the search is filtered by meeting type.
        /// </summary>
        public bool IsFilterOptionsByMeetingType
        {
            get => _isFilterOptionsByMeetingType;
            set
            {
                if (_isFilterOptionsByMeetingType.Equals(value))
                    return;

                _isFilterOptionsByMeetingType = value;
                // Uses the same rule as the time-frame setter, so whichever of the three inputs
                // changes last leaves IsSearchFilterOptions consistent with all of them.
                bool isSortingChanged = IsSearchFilterSortByAscending != MinoVanContext.Instance.IsSearchFilterSortByAscending;
                IsSearchFilterOptions = (_isFilterOptionsByMeetingType || IsFilterOptionsByMeetingTimeFrame || isSortingChanged) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsFilterOptionsByMeetingType));
            }
        }

        /// <summary>
        /// Indicates that the filter options of the search list are visible.
        /// </summary>
        public bool IsFilterSearchOptionsViewVisible
        {
            get => _isFilterSearchOptionsViewVisible;
            set
            {
                // ApplySearchWithFilter and ClearFilterOptionsSearch hide this panel.
                // SwitchFilterSearchOptionsViewVisibleClicked toggles it.
                if (_isFilterSearchOptionsViewVisible == value)
                    return;

                _isFilterSearchOptionsViewVisible = value;
                OnPropertyChanged(nameof(IsFilterSearchOptionsViewVisible));
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even with an unchanged value.
        /// LoadMoreItemsSearch sets it true for the page fetch and false in its finally block.
        /// </summary>
        public bool IsSearchBusy
        {
            get
            {
                return _isSearchBusy;
            }

            set
            {
                _isSearchBusy = value;
                OnPropertyChanged(nameof(IsSearchBusy));
            }
        }
        /// <summary>
        /// Set to 0 after a first-page fetch and by ClearFilterOptionsSearch. LoadMoreItemsSearch
        /// raises it by 50 before each request.
        /// </summary>
        public int CurrentSkipRowSearch
        {
            get
            {
                return _currentSkipRowSearch;
            }

            set
            {
                if (!_currentSkipRowSearch.Equals(value))
                {
                    _currentSkipRowSearch = value;
                    OnPropertyChanged(nameof(CurrentSkipRowSearch));
                }
            }
        }

        /// <summary>
        /// Set from the size of the latest fetch by SetValuesOnFilterOptionsSearch and
        /// LoadMoreItemsSearch.
        /// </summary>
        public bool CanLoadSearch
        {
            get
            {
                return _canLoadSearch;
            }

            set
            {
                if (!_canLoadSearch.Equals(value))
                {
                    _canLoadSearch = value;
                    OnPropertyChanged(nameof(CanLoadSearch));
                }
            }
        }
        /// <summary>
        /// The equality check stops repeated orientation messages from raising layout notifications
        /// when the height has not changed.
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

        /// <summary>
        /// Access to the meeting service layer.
        /// </summary>
        public MeetingService MeetingService
        {
            // This accessor pair raises no change notification, so a binding does not see a later
            // replacement of the service.
            get => _meetingService;
            set => _meetingService = value;
        }

        /// <summary>
        /// Raises a change notification on every assignment, including an unchanged value.
        /// </summary>
        public bool EnableFilterButtons
        {
            get
            {
                return _enableFilterButtons;
            }

            set
            {
                _enableFilterButtons = value;
                OnPropertyChanged(nameof(EnableFilterButtons));
            }
        }
        /// <summary>
        /// Ascending sorting filter
        /// </summary>
        public bool IsSearchFilterSortByAscending
        {
            get => _isSearchFilterSortByAscending;
            set
            {
                if (_isSearchFilterSortByAscending.Equals(value)) { return; }

                // The notification goes out before IsSearchFilterOptions is recomputed, so a
                // listener on this property still sees the old IsSearchFilterOptions value at that
                // moment.
                _isSearchFilterSortByAscending = value;
                OnPropertyChanged(nameof(IsSearchFilterSortByAscending));
                bool isSortingChanged = IsSearchFilterSortByAscending != MinoVanContext.Instance.IsSearchFilterSortByAscending;
                // Example: after a fetch in ascending order, switching to descending with the term
                // "plan" makes IsSearchFilterOptions true. Switching back makes it false again if
                // no type or time filter is set.
                IsSearchFilterOptions = (_isFilterOptionsByMeetingType || IsFilterOptionsByMeetingTimeFrame || isSortingChanged) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
            }
        }
        /// <summary>
        /// True when at least one of the five search-by flags is on. Each search-by setter
        /// recomputes it after changing its own field.
        /// </summary>
        public bool IsSearchOptionsActive
        {
            get => _isSearchOptionsActive;
            set
            {
                if (_isSearchOptionsActive == value) { return; }

                _isSearchOptionsActive = value;
                OnPropertyChanged(nameof(IsSearchOptionsActive));
            }
        }

        /// <summary>
        /// Compared by reference. UnSelectedListItems sets it back to null when a result list
        /// exists.
        /// </summary>
        public Meeting SelectedMeeting
        {
            get => _selectedMeeting;
            set
            {
                if (_selectedMeeting == value) { return; }

                _selectedMeeting = value;
                OnPropertyChanged(nameof(SelectedMeeting));
            }
        }

        /// <summary>
        /// Active if the MeetingList is currently loading
        /// </summary>
        public bool IsResultSearchMeetingListLoading
        {
            get => _isResultSearchMeetingListLoading;
            set
            {
                if (_isResultSearchMeetingListLoading == value) { return; }

                _isResultSearchMeetingListLoading = value;
                // Only the switch to true has side effects. The status text, the filter summary
                // and the existing collection are emptied in place before a fetch, so stale
                // results vanish while the request runs.
                if (_isResultSearchMeetingListLoading)
                {
                    ResultSearchMeetingListEmptyStatus = "";
                    FilterOptionsSearchByValues = "";
                    if (ResultSearchMeetingList != null)
                    {
                        // Clear works on the instance the view is bound to, so the list empties at
                        // once without a property change for ResultSearchMeetingList.
                        ResultSearchMeetingList.Clear();
                    }
                }
                OnPropertyChanged(nameof(IsResultSearchMeetingListLoading));
            }
        }

        /// <summary>
        /// Indicates, if the searching terms should be compared with the meetings on the search page.
        /// </summary>
        public bool IsSearchByMeetings
        {
            get => _isSearchByMeetings;
            set
            {
                if (_isSearchByMeetings == value) { return; }

                _isSearchByMeetings = value;
                // The double negation reduces to "any of the five flags is on". Example: with
                // meetings being turned off but topics on, the inner test is true, its negation
                // false, yet IsSearchByTopics keeps options active.
                if (!(!_isSearchByMeetings && !IsSearchByTasks && !IsSearchByDecisions && !IsSearchByAttachments) || IsSearchByTopics)
                {
                    IsSearchOptionsActive = true;
                }
                else
                {
                    IsSearchOptionsActive = false;
                }
                // A search needs at least one entity type and a term that is not null, empty or
                // whitespace. The flag setters and the text setter both recompute this, so the
                // order in which the user sets them does not matter.
                IsSearchPosible = (_isSearchByMeetings || IsSearchByTasks || IsSearchByDecisions || IsSearchByAttachments || IsSearchByTopics) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsSearchByMeetings));
            }
        }

        /// <summary>
        /// Indicates, if the searching terms should be compared with the topics on the search page.
        /// </summary>
        public bool IsSearchByTopics
        {
            get => _isSearchByTopics;
            set
            {
                if (_isSearchByTopics == value) { return; }

                _isSearchByTopics = value;
                // Same rule as IsSearchByMeetings with this flag as the changed one. Options stay
                // active while any of the five flags remains on.
                if (!(!_isSearchByTopics && !IsSearchByTasks && !IsSearchByDecisions && !IsSearchByAttachments) || IsSearchByMeetings)
                {
                    IsSearchOptionsActive = true;
                }
                else
                {
                    IsSearchOptionsActive = false;
                }
                // Recomputed from all five flags and the stored term, matching the rule used by
                // the other search-by setters.
                IsSearchPosible = (_isSearchByTopics || IsSearchByTasks || IsSearchByDecisions || IsSearchByAttachments || IsSearchByMeetings) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsSearchByTopics));
            }
        }
        /// <summary>
        /// Indicates, if the searching terms should be compared with the tasks on the search page.
        /// </summary>
        public bool IsSearchByTasks
        {
            get => _isSearchByTasks;
            set
            {
                if (_isSearchByTasks == value) { return; }

                _isSearchByTasks = value;
                // Same reduction as the other search-by setters. Example: turning tasks off while
                // only decisions is on leaves IsSearchOptionsActive true.
                if (!(!_isSearchByTasks && !IsSearchByTopics && !IsSearchByDecisions && !IsSearchByAttachments) || IsSearchByMeetings)
                {
                    IsSearchOptionsActive = true;
                }
                else
                {
                    IsSearchOptionsActive = false;
                }
                IsSearchPosible = (_isSearchByTasks || IsSearchByTopics || IsSearchByDecisions || IsSearchByAttachments || IsSearchByMeetings) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsSearchByTasks));
            }
        }

        /// <summary>
        /// Indicates, if the searching terms should be compared with the resources on the search page.
        /// </summary>
        public bool IsSearchByAttachments
        {
            get => _isSearchByAttachments;
            set
            {
                if (_isSearchByAttachments == value) { return; }

                _isSearchByAttachments = value;
                // Same rule as the other search-by setters. Only when all five flags are off does
                // IsSearchOptionsActive become false.
                if (!(!_isSearchByAttachments && !IsSearchByTopics && !IsSearchByDecisions && !IsSearchByTasks) || IsSearchByMeetings)
                {
                    IsSearchOptionsActive = true;
                }
                else
                {
                    IsSearchOptionsActive = false;
                }
                IsSearchPosible = (_isSearchByAttachments || IsSearchByTopics || IsSearchByDecisions || IsSearchByTasks || IsSearchByMeetings) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsSearchByAttachments));
            }
        }

        /// <summary>
        /// Indicates, if the searching terms should be compared with the decisions on the search page.
        /// </summary>
        public bool IsSearchByDecisions
        {
            get => _isSearchByDecisions;
            set
            {
                if (_isSearchByDecisions == value) { return; }

                _isSearchByDecisions = value;
                // Same rule as the other search-by setters. This flag decides whether the Decision
                // entry in the request is enabled.
                if (!(!_isSearchByDecisions && !IsSearchByTopics && !IsSearchByAttachments && !IsSearchByTasks) || IsSearchByMeetings)
                {
                    IsSearchOptionsActive = true;
                }
                else
                {
                    IsSearchOptionsActive = false;
                }
                IsSearchPosible = (_isSearchByDecisions || IsSearchByTopics || IsSearchByAttachments || IsSearchByTasks || IsSearchByMeetings) && !string.IsNullOrWhiteSpace(SearchTextOnAllItems);
                OnPropertyChanged(nameof(IsSearchByDecisions));
            }
        }

        /// <summary>
        /// Indicates that the device is in landscape mode.
        /// </summary>
        public bool IsLandScapeMode
        {
            get => _isLandScapeMode;
            set
            {
                // The "IsLandscapMode" message handler sets this and also adjusts the phone row
                // heights.
                if (_isLandScapeMode == value) { return; }

                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            }
        }

        /// <summary>
        /// If this is true the Search Button will be enable, for filter on the Meeting List.
        /// </summary>
        public bool IsSearchPosible
        {
            // Besides the setters, ApplySearchWithFilter forces this flag when the results are
            // empty: true if a filter is active, false otherwise.
            get => _isSearchPosible;
            set
            {
                if (_isSearchPosible.Equals(value))
                    return;

                _isSearchPosible = value;

                OnPropertyChanged(nameof(IsSearchPosible));
            }
        }

        /// <summary>
        /// Indicates that search options are visible.
        /// </summary>
        public bool IsSearchOptionsViewVisible
        {
            get => _isSearchOptionsViewVisible;
            set
            {
                // SwitchSearchOptionsViewClicked flips this flag with each tap.
                if (_isSearchOptionsViewVisible == value)
                    return;

                _isSearchOptionsViewVisible = value;
                OnPropertyChanged(nameof(IsSearchOptionsViewVisible));
            }
        }

        /// <summary>
        /// Starts from MinoVanContext.OfflineModeStatus and then follows the "IsOfflineMode"
        /// message. It raises a change notification on every assignment.
        /// </summary>
        public bool IsOfflineMode
        {
            get => _isOfflineMode;
            set
            {
                _isOfflineMode = value;
                OnPropertyChanged(nameof(IsOfflineMode));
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
        /// SetDefaultValues sets this from context values, and the two connectivity handlers
        /// recompute it from IsOfflineMode and HaveInternet.
        /// </summary>
        public bool IsOfflineModeOrNoInternet
        {
            get => _isOfflineModeOrNoInternet;
            set
            {
                _isOfflineModeOrNoInternet = value;
                // The "IsOfflineModeOrNoInternet" message goes out only when the value is false,
                // that is when the app is online and connected. Going offline sends nothing.
                if (!_isOfflineModeOrNoInternet)
                {
                    MessagingCenter.Send(this, "IsOfflineModeOrNoInternet", _isOfflineModeOrNoInternet);
                }
                OnPropertyChanged(nameof(IsOfflineModeOrNoInternet));
            }
        }

        /// <summary>
        /// Setting the term recomputes whether a search is possible. Setting it to exactly empty
        /// while results are shown resets all filters and searches again.
        /// </summary>
        public string SearchTextOnAllItems
        {
            get => _searchTextOnAllItems;
            set
            {
                // Uses the incoming value before it is stored. A term of spaces only therefore
                // disables searching even though it is kept as typed.
                IsSearchPosible = (_isSearchByMeetings || IsSearchByTasks || IsSearchByDecisions || IsSearchByAttachments || IsSearchByTopics) && !string.IsNullOrWhiteSpace(value);

                _searchTextOnAllItems = value;
                // Only an empty string triggers the reset. Null or whitespace leaves the results
                // and filters as they are.
                if (_searchTextOnAllItems == "" && ResultSearchMeetingList != null && ResultSearchMeetingList.Count() != 0)
                {
                    // Execute starts ClearFilterOptionsSearch without waiting for it, so the
                    // change notification below is raised while the reset may still be running.
                    ClearFilterOptionsSearchCommand.Execute(null);
                }

                OnPropertyChanged(nameof(SearchTextOnAllItems));
            }
        }

        /// <summary>
        /// Short text message for the user when the search results are empty.
        /// </summary>
        public string ResultSearchMeetingListEmptyStatus
        {
            get => _resultSearchMeetingListEmptyStatus;
            set
            {
                // Raises a change notification on every assignment.
                // IsResultSearchMeetingListLoading empties it, and ApplySearchWithFilter fills it
                // for empty results.
                _resultSearchMeetingListEmptyStatus = value;
                OnPropertyChanged(nameof(ResultSearchMeetingListEmptyStatus));
            }
        }

        /// <summary>
        /// Short text message for the user when the Filter Options Search are applayed;
        /// </summary>
        public string FilterOptionsSearchByValues
        {
            get
            {
                // A bound label therefore never shows blank text. An empty stored value reads back
                // as the localized "no filters" message.
                if (string.IsNullOrEmpty(_filterOptionsSearchByValues))
                {
                    return Localization.Localize("MESSAGES_FILTERS_NONE");
                }
                return _filterOptionsSearchByValues;
            }
            set
            {
                _filterOptionsSearchByValues = value;
                if (string.IsNullOrEmpty(value))
                {
                    value = Localization.Localize("MESSAGES_FILTERS_NONE");
                }
                OnPropertyChanged(nameof(FilterOptionsSearchByValues));
            }
        }
        /// <summary>
        /// Filter Option List Search By Meeting Type.
        /// </summary>
        public ObservableCollection<FilterItem> FilterOptionsSearchByMeetingsType
        {
            get
            {
                return _filterOptionsSearchByMeetingsType;
            }

            set
            {
                // FillFilterOptionsSearchByMeetingType assigns a new collection each time it runs,
                // so bindings rebind to that instance.
                _filterOptionsSearchByMeetingsType = value;
                OnPropertyChanged(nameof(FilterOptionsSearchByMeetingsType));
            }
        }

        /// <summary>
        /// Filter Option List Search By Time Frames
        /// </summary>
        public ObservableCollection<FilterItem> FilterOptionsSearchByTimeFrames
        {
            get => _filterOptionsSearchByTimeFrames;
            set
            {
                // FillFilterOptionsSearchByTimeFrames assigns a new collection each time it runs,
                // which also resets which item is selected.
                _filterOptionsSearchByTimeFrames = value;
                OnPropertyChanged(nameof(FilterOptionsSearchByTimeFrames));

            }
        }

        /// <summary>
        /// The result of the search.
        /// </summary>
        public ObservableCollection<SearchResult> ResultSearchMeetingList
        {
            get => _ResultSearchMeetingList;
            set
            {
                // SetValuesOnFilterOptionsSearch replaces this collection after each first-page
                // fetch. LoadMoreItemsSearch adds to the current instance instead.
                _ResultSearchMeetingList = value;
                OnPropertyChanged(nameof(ResultSearchMeetingList));
            }
        }

        /// <summary>
        /// This command open the details of the selected meeting.
        /// </summary>
        public ICommand SelectedResultSearchCommand { get; set; }

        /// <summary>
        /// This command is called after selecting the filter options time frame for the display of the meeting list.
        /// </summary>
        public IAsyncCommand<ItemTappedEventArgs> FilterOptionsSearchByTimeFramesSelectionCommand { get; set; }

        /// <summary>
        /// This command is called after selecting the filter options meeting type for the display of the meeting list.
        /// </summary>
        public IAsyncCommand<ItemTappedEventArgs> FilterOptionsSearchByMeetingTypeSelectionCommand { get; set; }

        /// <summary>
        /// This command is called when the 'Clear' button of the Filter is tapped.
        /// </summary>
        public IAsyncCommand ClearFilterOptionsSearchCommand { get; set; }

        /// <summary>
        /// This command is called when the list-view to switch. Switching between HeaderInformation and a list.
        /// </summary>
        public ICommand SwitchViewCommand { get; set; }

        /// <summary>
        /// This command is called when the 'Open Search Options' button is tapped.
        /// </summary>
        public ICommand SwitchSearchOptionsViewCommand { get; set; }

        /// <summary>
        /// This command will check if there is a specific search status present for the table and load the corresponding search results.
        /// </summary>
        public IAsyncCommand ApplyFilterOptionsSearchCommand { get; set; }

        /// <summary>
        /// Command to load more meetings on the list for the pagination implementation.
        /// </summary>
        public IAsyncCommand LoadMoreSearchCommand { get; set; }

        /// <summary>
        /// This command is called after the filter option section in the search page is pressed.
        /// </summary>
        public ICommand SwitchFilterSearchOptionsViewVisibleCommand { get; set; }


        #region Search Filter options by TimeFrames

        /// <summary>
        /// Both start at today and are overwritten by ApplySearchWithFilter from the chosen time
        /// frame. LoadMoreItemsSearch reuses the last values, so extra pages cover the same window.
        /// </summary>
        private DateTime SearchStartSpecificTime = DateTime.Today;
        private DateTime SearchEndSpecificTime = DateTime.Today;

        private bool IsDisposed = false;

        #endregion

        /// <summary>
        /// Constructor of the Search list view-model.
        /// Initializes all dependencies.
        /// </summary>
        public SearchListViewModel()
        {
            // Commands are created first because the SearchTextOnAllItems setter may execute
            // ClearFilterOptionsSearchCommand. Turning all five flags on with no term yet makes
            // IsSearchOptionsActive true and leaves IsSearchPosible false.
            InitialCommands();
            SetAllSearchOptionOn();
            // Removing any earlier subscriptions for this instance before subscribing keeps at
            // most one handler per message.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            // Reads connectivity from MinoVanContext, so the context must be ready before this
            // view-model is built.
            SetDefaultValues();
        }

        /// <summary>
        /// Set a ViewHeaderHeight and ViewBodyHeight.
        /// </summary>
        private void SetDefaultValues()
        {
            // The star values are proportions of the page height: a phone gives the header 1 of 10
            // parts, a tablet 0.7 of 10 (7%), and a desktop 0.5 of 10 (5%). Other idioms leave
            // both lengths unset.
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9, GridUnitType.Star);
                    break;
                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(0.7, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.3, GridUnitType.Star);
                    break;
                case TargetIdiom.Desktop:
                    ViewHeaderHeight = new GridLength(0.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
            }

            // Example: connection present and offline mode off gives false, and the setter then
            // sends its message. No connection, or offline mode on, gives true.
            IsOfflineModeOrNoInternet = (!MinoVanContext.Instance.CheckConnection || MinoVanContext.Instance.OfflineModeStatus);
            IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        /// <summary>
        /// Initializes all commands for the search list.
        /// </summary>
        private void InitialCommands()
        {
            // Each command forwards to a private handler below. The async ones return Tasks so
            // that ClearFilterOptionsSearch and ApplySearchWithFilter can also be awaited
            // directly.
            SwitchViewCommand = new Command(SwitchViewClicked);
            SwitchSearchOptionsViewCommand = new Command(SwitchSearchOptionsViewClicked);
            ApplyFilterOptionsSearchCommand = new AsyncCommand(ApplySearchWithFilter);
            // No CanExecute: it is read once when the button binds, before any search; the button
            // shows only while CanLoadSearch is true.
            LoadMoreSearchCommand = new AsyncCommand(LoadMoreItemsSearch);
            ClearFilterOptionsSearchCommand = new AsyncCommand(ClearFilterOptionsSearch);
            // The filter lists raise Xamarin.Forms tap arguments, aliased at the top of the file,
            // whose Item holds the tapped FilterItem.
            FilterOptionsSearchByMeetingTypeSelectionCommand = new AsyncCommand<ItemTappedEventArgs>(ItemTappedEventArgs => FilterOptionsSearchByMeetingTypeSelectionClicked(ItemTappedEventArgs));
            FilterOptionsSearchByTimeFramesSelectionCommand = new AsyncCommand<ItemTappedEventArgs>(ItemTappedEventArgs => FilterOptionsSearchByTimeFramesSelectionClicked(ItemTappedEventArgs));
            // The result list is a Syncfusion list view, so its tap arguments are a different type
            // that carries the bound object in ItemData.
            SelectedResultSearchCommand = new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>(itemSelectionChangedEventArgs => { SelectedResultSearchClicked(itemSelectionChangedEventArgs); });
            SwitchFilterSearchOptionsViewVisibleCommand = new Command(SwitchFilterSearchOptionsViewVisibleClicked);

        }

        /// <summary>
        /// Check if more items can be loaded for pagination of the search-results.
        /// </summary>
        /// <returns></returns>
        private bool CanLoadMoreItems()
        {
            return CanLoadSearch;
        }

        /// <summary>
        /// Load more items, for the pagination logic.
        /// </summary>
        /// <returns></returns>
        private async Task LoadMoreItemsSearch()
        {
            try
            {
                // SingleOrDefault depends on the single selection that MakeFilterItemSelected
                // keeps. None selected yields null, and more than one throws, which the catch
                // below absorbs.
                FilterItem selectedMeetingType = FilterOptionsSearchByMeetingsType.Where(selectedFilter => selectedFilter.IsSelected).SingleOrDefault();
                // A page is requested only when a connection exists and offline mode is off.
                // Otherwise the user gets an alert and the offset stays as it was.
                if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
                {
                    IsSearchBusy = true;
                    // The skip offset grows by the page size (50) on every load-more call and starts
                    // from the value left by the last fresh fetch or clear. For example, the first
                    // call after a fresh search requests from row 50, and the second from row 100.
                    CurrentSkipRowSearch = CurrentSkipRowSearch + 50;
                    SearchService searchService = new SearchService();
                    // Built from the current flags and term, like the first-page request, but with
                    // SkipRows at the raised offset. With no time-frame filter, the dates span
                    // 2000 to 2299 so no date limit applies.
                    SearchResultFilter searchResultFilter = new SearchResultFilter
                    {
                        SearchTerm = SearchTextOnAllItems,
                        SearchVerticals = new List<EntityTypeFilter>
                    {
                        new EntityTypeFilter{Enabled = IsSearchByMeetings, SearchVertical = EntityType.Meeting},
                        new EntityTypeFilter{Enabled = IsSearchByTopics, SearchVertical = EntityType.Topic},
                        new EntityTypeFilter{Enabled = IsSearchByAttachments, SearchVertical = EntityType.Attachment},
                        new EntityTypeFilter{Enabled = IsSearchByTasks, SearchVertical = EntityType.Task},
                        new EntityTypeFilter{Enabled = IsSearchByDecisions, SearchVertical = EntityType.Decision},
                    },
                        MeetingTypeIds = IsFilterOptionsByMeetingType ? selectedMeetingType.Ids : new List<Guid>(),
                        TakeRows = 50,
                        SkipRows = CurrentSkipRowSearch,
                        SortOrder = IsSearchFilterSortByAscending ? SortOrder.Ascending : SortOrder.Descending,
                        StartDate = IsFilterOptionsByMeetingTimeFrame ? SearchStartSpecificTime : new DateTime(2000, 1, 1),
                        EndDate = IsFilterOptionsByMeetingTimeFrame ? SearchEndSpecificTime : new DateTime(2299, 12, 31),
                    };

                    // The page is appended to the list the view already shows, not swapped for a
                    // new one.
                    IEnumerable<SearchResult> getResultSearchMeetingList = await searchService.GetSearchResults(searchResultFilter);

                    // Each Add raises a collection change, so the bound list grows in place and
                    // keeps its existing rows.
                    List<SearchResult> newgetResultSearchMeetingList = getResultSearchMeetingList.ToList();
                    for (int i = 0; i < newgetResultSearchMeetingList.Count; i++)
                    {
                        SearchResult searchResult = newgetResultSearchMeetingList[i];
                        ResultSearchMeetingList.Add(searchResult);
                    }

                    // A page shorter than 50 means the server has no more rows. Example: 37
                    // results set CanLoadSearch to false, while exactly 50 allow another request
                    // even if it comes back empty.
                    if (getResultSearchMeetingList.Count() < 50)
                    {
                        CanLoadSearch = false;
                    }
                    else
                    {
                        CanLoadSearch = true;
                    }

                }
                else
                {
                    // The alert is awaited, so the busy flag stays set until the user dismisses
                    // it.
                    await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("MESSAGES_OFFLINEMODE_CANNOTSIGNIN"), Localization.Localize("BUTTON_OK"));
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the busy flag whether the fetch succeeded, threw, or the offline alert
                // was shown.
                IsSearchBusy = false;
            }
        }

        /// <summary>
        ///  Set deafult values in Filter Sections.
        /// </summary>
        /// <param name="filterList"></param>
        private void SetDeafultValue(ObservableCollection<FilterItem> filterList)
        {
            // Each list holds only one of the two titles, so this selects TIMEFRAME_UNDEFINED in
            // the time list and ALLMEETINGTYPES in the type list. It does not deselect other
            // items, so callers run ClearFilterItems first.
            foreach (FilterItem filter in filterList)
            {
                if (filter.Title == "TIMEFRAME_UNDEFINED")
                {
                    filter.IsSelected = true;
                }
                if (filter.Title == "ALLMEETINGTYPES")
                {
                    filter.IsSelected = true;
                }
            }
        }

        /// <summary>
        ///  Clear filter values in Filter Sections.
        /// </summary>
        private void ClearFilterItems(ObservableCollection<FilterItem> filterList)
        {
            // Removes every selection in the list. SetDeafultValue then selects the default item.
            foreach (FilterItem filter in filterList)
            {
                filter.IsSelected = false;
            }
        }

        /// <summary>
        /// Open and close the sarch filter section.
        /// </summary>
        private void SwitchFilterSearchOptionsViewVisibleClicked()
        {
            // The filter panel opens or closes only when results are shown or filter changes are
            // pending. With an empty list and no pending changes, the tap does nothing.
            if ((ResultSearchMeetingList != null && ResultSearchMeetingList.Count() != 0) || IsSearchFilterOptions)
            {
                IsFilterSearchOptionsViewVisible = !IsFilterSearchOptionsViewVisible;
            }
        }


        /// <summary>
        /// Make search-result selected list item.
        /// </summary>
        /// <param name="selectedResultSearch"></param>
        private bool MakeResultSearchSelected(SearchResult selectedResultSearch)
        {
            // A true result tells the caller to stop. That happens for a null item and for one
            // already selected, so a second tap on the same row does not reopen it.
            if (selectedResultSearch == null) { return true; }

            bool isItemSelected = selectedResultSearch.IsSelected;
            if (isItemSelected) { return true; }

            // Keeps at most one result marked as selected by clearing all flags before marking the
            // new one.
            foreach (SearchResult item in ResultSearchMeetingList)
            {
                item.IsSelected = false;
            }

            selectedResultSearch.IsSelected = true;

            return false;
        }


        /// <summary>
        /// Event handler for the "Selected Command" event of the result search list.
        /// </summary>
        /// <param name="itemSelectedResultSearch"></param>
        private void SelectedResultSearchClicked(Syncfusion.ListView.XForms.ItemTappedEventArgs itemSelectedResultSearch)
        {
            // ItemData holds the object bound to the tapped row.
            SearchResult selectedResultSearch = itemSelectedResultSearch.ItemData as SearchResult;
            ShowSeletctedSearchResult(selectedResultSearch);
        }

        /// <summary>
        ///  Send the Search Result selected to MeetingPage.
        /// </summary>
        private void ShowSeletctedSearchResult(SearchResult searchResultItem)
        {
            // Results without a MeetingId use their own Id as the meeting id. Both strings must
            // parse as GUIDs. The id is computed before the already-selected check, so it is
            // parsed even for a repeated tap.
            Guid meetingId = searchResultItem.MeetingId == null ? Guid.Parse(searchResultItem.Id) : Guid.Parse(searchResultItem.MeetingId);

            // A tap on the row that is already selected ends here and sends no message.
            if (MakeResultSearchSelected(searchResultItem)) { return; }
            // Writes the id back in the standard 36-character lowercase GUID form, so receivers of
            // the message can always read MeetingId, even for results that had none.
            searchResultItem.MeetingId = meetingId.ToString(); 
            MessagingCenter.Send(this, "OpenSelectedSearchItem", searchResultItem);
        }


        /// <summary>
        /// Event handler for the "Selection Changed" event of the Filter Options Meeting List By TimeFrames.
        /// </summary>
        /// <param name="filterByTimeFrames">Event Arguments of the happening.</param>
        private async Task FilterOptionsSearchByTimeFramesSelectionClicked(ItemTappedEventArgs filterByTimeFrames)
        {

            // The cast yields null when the tapped item is not a FilterItem.
            FilterItem selectedFilterItem = filterByTimeFrames.Item as FilterItem;

            if (selectedFilterItem != null)
            {
                // The context is updated before the already-selected check, so
                // ApplySearchWithFilter later reads this item even when the tap changes nothing
                // here.
                MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames = selectedFilterItem;
                // Re-tapping the selected time frame returns early, without changing the filter
                // flag or sending the flip message.
                if (MakeFilterItemSelected(selectedFilterItem, FilterOptionsSearchByTimeFrames))
                    return;
            }

            // Choosing "undefined" removes the time filter. If no type filter remains either, the
            // whole filter state is reset and the search runs again at once.
            if (selectedFilterItem.Title == "TIMEFRAME_UNDEFINED")
            {
                if (!IsFilterOptionsByMeetingType)
                {
                    await ClearFilterOptionsSearch();
                }
                IsFilterOptionsByMeetingTimeFrame = false;
            }
            else
            {
                // Only marks the filter as set. The dates and the fetch follow when
                // ApplySearchWithFilter runs.
                IsFilterOptionsByMeetingTimeFrame = true;
            }
            // Tells the view to turn from the time-frame list back to the filter options list.
            MessagingCenter.Send(this, "FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch");
        }

        /// <summary>
        /// Set all to active
        /// </summary>
        public void SetAllSearchOptionOn()
        {
            // Each setter recomputes IsSearchOptionsActive and IsSearchPosible, so both are
            // correct after every step, not only at the end.
            IsSearchByMeetings = true; 
            IsSearchByTopics = true;
            IsSearchByAttachments = true;
            IsSearchByTasks = true;
            IsSearchByDecisions = true;
        }

        /// <summary>
        /// Set all to inactive
        /// </summary>
        public void SetAllSearchOptionOff()
        {
            // After the last assignment IsSearchOptionsActive and IsSearchPosible are both false.
            // No request can be started until a flag is turned on again.
            IsSearchByMeetings = false;
            IsSearchByTopics = false;
            IsSearchByAttachments = false;
            IsSearchByTasks = false;
            IsSearchByDecisions = false;
        }

        /// <summary>
        /// This method determines the filtered meetings.
        /// </summary>
        private async Task SetValuesOnFilterOptionsSearch()
        {
            // Read before the connectivity check. Its Ids are used only when
            // IsFilterOptionsByMeetingType is true, so a null value matters only in that case.
            FilterItem selectedMeetingType = FilterOptionsSearchByMeetingsType.Where(selectedFilter => selectedFilter.IsSelected).SingleOrDefault();


            // Offline or without a connection, nothing is fetched or cleared and only an alert is
            // shown.
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                SearchService searchService = new SearchService();
                // SkipRows is 0 because this always fetches the first page of a new search.
                SearchResultFilter searchResultFilter = new SearchResultFilter
                {
                    SearchTerm = SearchTextOnAllItems,
                    SearchVerticals = new List<EntityTypeFilter>
                    {
                        new EntityTypeFilter{Enabled = IsSearchByMeetings, SearchVertical = EntityType.Meeting},
                        new EntityTypeFilter{Enabled = IsSearchByTopics, SearchVertical = EntityType.Topic},
                        new EntityTypeFilter{Enabled = IsSearchByAttachments, SearchVertical = EntityType.Attachment},
                        new EntityTypeFilter{Enabled = IsSearchByTasks, SearchVertical = EntityType.Task},
                        new EntityTypeFilter{Enabled = IsSearchByDecisions, SearchVertical = EntityType.Decision},
                    },
                    MeetingTypeIds = IsFilterOptionsByMeetingType ? selectedMeetingType.Ids : new List<Guid>(),
                    TakeRows = 50,
                    SkipRows = 0,
                    SortOrder = IsSearchFilterSortByAscending ? SortOrder.Ascending : SortOrder.Descending,
                    StartDate = IsFilterOptionsByMeetingTimeFrame ? SearchStartSpecificTime : new DateTime(2000, 1, 1),
                    EndDate = IsFilterOptionsByMeetingTimeFrame ? SearchEndSpecificTime : new DateTime(2299, 12, 31),
                };


                // Switching to loading empties the list, the status text and the filter summary
                // before the request starts.
                IsResultSearchMeetingListLoading = true;
                IEnumerable<SearchResult> getResultSearchMeetingList = await searchService.GetSearchResults(searchResultFilter);

                // A null response leaves the list empty from the loading step, and CanLoadSearch
                // keeps its earlier value.
                if (getResultSearchMeetingList != null)
                {
                    if (ResultSearchMeetingList != null && ResultSearchMeetingList.Count != 0)
                    {
                        ResultSearchMeetingList.Clear();
                    }


                    // A new collection replaces the old one, and the setter raises the change that
                    // makes the view rebind to it.
                    ResultSearchMeetingList = ConvertEnumerableListToObservableCollection.ToObservableCollection<SearchResult>(getResultSearchMeetingList);
                    if (ResultSearchMeetingList.Count() < 10)
                    {
                        CanLoadSearch = false;
                    }
                    else
                    {
                        CanLoadSearch = true;
                    }
                }

                // Saves the sort direction just used as the baseline that the filter and sort
                // setters compare against.
                MinoVanContext.Instance.IsSearchFilterSortByAscending = IsSearchFilterSortByAscending;
                IsResultSearchMeetingListLoading = false;
                // SkipRows was fixed at 0 in the request above, so resetting the offset only after
                // the fetch does not change this request.
                CurrentSkipRowSearch = 0;
                // The results now match the chosen filters, so nothing is pending until another
                // filter or the sort changes.
                IsSearchFilterOptions = false;
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERTS_HEADER"), Localization.Localize("MESSAGES_OFFLINEMODE_CANNOTSIGNIN"), Localization.Localize("BUTTON_OK"));
            }
        }

        /// <summary>
        /// Event handler for the "Selection Changed" event of the Filter Options Meeting List By Meeting Type.
        /// </summary>
        /// <param name="filterByMeetingType">Event Arguments of the happening.</param>
        private async Task FilterOptionsSearchByMeetingTypeSelectionClicked(ItemTappedEventArgs filterByMeetingType)
        {
            // Unlike the time-frame handler, there is no null guard before the context is updated.
            // The selection is stored even for a re-tap of the current item.
            FilterItem selectedFilterItem = filterByMeetingType.Item as FilterItem;
            MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType = selectedFilterItem;
            // Re-tapping the selected meeting type returns early, without changing the flag or
            // sending the flip message.
            if (MakeFilterItemSelected(selectedFilterItem, FilterOptionsSearchByMeetingsType)) { return; }

            // Choosing all types removes the type filter. If no time filter is set either, the
            // full reset runs, which searches again when results exist.
            if (selectedFilterItem.Title == "ALLMEETINGTYPES")
            {
                if (!IsFilterOptionsByMeetingTimeFrame)
                {
                    await ClearFilterOptionsSearch();
                }

                IsFilterOptionsByMeetingType = false;
            }
            else
            {
                // Only marks the filter as set. The request uses the item's Ids once
                // ApplySearchWithFilter runs.
                IsFilterOptionsByMeetingType = true;
            }
            // Tells the view to turn from the meeting-type list back to the filter options list.
            MessagingCenter.Send(this, "FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch");
        }

        /// <summary>
        /// Make filter-item selected.
        /// </summary>
        /// <param name="selectedFilterItem"></param>
        private bool MakeFilterItemSelected(FilterItem selectedFilterItem, ObservableCollection<FilterItem> filterList)
        {
            // Returns true (stop) for null or an already selected item. Otherwise it clears every
            // item in filterList, selects the new one and returns false, so each list keeps
            // exactly one selection.
            if (selectedFilterItem == null) { return true; }

            bool isItemSelected = selectedFilterItem.IsSelected;
            if (isItemSelected) { return true; }

            foreach (FilterItem item in filterList)
            {
                item.IsSelected = false;
            }

            selectedFilterItem.IsSelected = true;

            return false;
        }


        /// <summary>
        /// This command is called when the Filter-Options of FilterOptions(HeaderSection) is tapped.<br/>
        /// Clear the Filter Options section in basic view.<br/>
        /// Reset the SearchList.
        /// </summary>
        private async Task ClearFilterOptionsSearch()
        {
            // The flags are reset before the new search, so the request carries no meeting-type
            // ids and the full 2000 to 2299 date range.
            IsSearchFilterOptions = false;
            IsFilterSearchOptionsViewVisible = false;
            IsFilterOptionsByMeetingType = false;
            IsFilterOptionsByMeetingTimeFrame = false;
            CurrentSkipRowSearch = 0;

            // A null result list means no search has run yet, so there is nothing to search again.
            if (ResultSearchMeetingList != null)
            {
                await ApplySearchWithFilter();
            }

            // Selections are reset after the search. MinoVanContext still holds the last tapped
            // items, which the request ignores while both filter flags are false.
            ClearFilterItems(FilterOptionsSearchByTimeFrames);
            ClearFilterItems(FilterOptionsSearchByMeetingsType);

            SetDeafultValue(FilterOptionsSearchByTimeFrames);
            SetDeafultValue(FilterOptionsSearchByMeetingsType);

            // Reads back as the localized "no filters" text through the getter.
            FilterOptionsSearchByValues = "";
        }

        /// <summary>
        /// Apply search-results from API.
        /// Sets the search results List.<br/>
        /// </summary>
        private async Task ApplySearchWithFilter()
        {

            // The panel closes first, so the user sees the list while it reloads.
            IsFilterSearchOptionsViewVisible = false;


            // Needs the context's time-frame selection to be set, which
            // FillFilterOptionsSearchByTimeFrames does. If no title matches, the dates keep their
            // previous values.
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UNDEFINED")
            {
                // No time frame means a window from 2000 to the end of 2299, the same range the
                // request builders use when the time filter is off.
                SearchStartSpecificTime = new DateTime(2000, 1, 1);
                SearchEndSpecificTime = new DateTime(2299, 12, 31);
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
            {
                // "Upcoming" starts today at midnight and has no real end, so meetings earlier
                // today are still included.
                SearchStartSpecificTime = DateTime.Today;
                SearchEndSpecificTime = new DateTime(2299, 12, 31);
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
            {
                SearchStartSpecificTime = DateTime.Today;
                SearchEndSpecificTime = DateTime.Today.AddDays(7);
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
            {
                SearchStartSpecificTime = DateTime.Today.AddDays(-7);
                SearchEndSpecificTime = DateTime.Today;
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
            {
                // "Last month" means the last 30 days, not the previous calendar month.
                SearchStartSpecificTime = DateTime.Today.AddDays(-30);
                SearchEndSpecificTime = DateTime.Today;
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
            {
                // AddMonths moves to the last day of a shorter month when the current day does not
                // exist there, so the window can be a day or two short.
                SearchStartSpecificTime = DateTime.Today.AddMonths(-6);
                SearchEndSpecificTime = DateTime.Today;
            }
            if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
            {
                SearchStartSpecificTime = DateTime.Today.AddMonths(-12);
                SearchEndSpecificTime = DateTime.Today;
            }
            // The fetch must come before the summary is built, because the loading switch inside
            // it empties FilterOptionsSearchByValues. Built earlier, the summary would be wiped.
            await SetValuesOnFilterOptionsSearch();

            // Builds the header summary from the active filters. With both filters active, an
            // all-types selection shows only the time frame.
            if (IsFilterOptionsByMeetingType && IsFilterOptionsByMeetingTimeFrame)
            {
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title == "ALLMEETINGTYPES")
                {
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "", "");
                    }
                }
                else
                {
                    // A specific type with a time frame uses the search message, with the time
                    // text and the type text as separate arguments.
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_CUSTOM"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    {
                        FilterOptionsSearchByValues = Localization.Localize("MESSAGES_SEARCHFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                }
            }
            // Type only: the summary names the selected type title.
            if (IsFilterOptionsByMeetingType && !IsFilterOptionsByMeetingTimeFrame)
            {
                FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "", "");
            }
            // Time only: the summary names the time frame. When no filter is set, none of these
            // branches runs and the summary stays as the "no filters" fallback.
            if (IsFilterOptionsByMeetingTimeFrame && !IsFilterOptionsByMeetingType)
            {
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", " " + Localization.Localize("MESSAGES_MEETINGFILTERS_UPCOMING"), "", "");
                }
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "", "");
                }
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "", "");
                }
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "", "");
                }
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "", "");
                }
                if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                {
                    FilterOptionsSearchByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET", "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "", "");
                }
            }

            // Messages for an empty result explain which filters caused it. A null list, for
            // example after an offline attempt, skips them.
            if (ResultSearchMeetingList != null && ResultSearchMeetingList.Count() == 0)
            {
                // Empty results under a filter offer the clear-filter action and keep the search
                // button enabled so the user can search again.
                ShowClearSearchFilter = true;
                IsSearchPosible = true;
                if (IsFilterOptionsByMeetingTimeFrame && IsFilterOptionsByMeetingType)
                {
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "");
                    }
                }
                else if (IsFilterOptionsByMeetingTimeFrame && !IsFilterOptionsByMeetingType)
                {
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "", "");
                    }
                    if (MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    {
                        ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "", "");
                    }
                }
                else if (IsFilterOptionsByMeetingType && !IsFilterOptionsByMeetingTimeFrame)
                {
                    // With only a type filter, the empty message names the type and omits the time
                    // text.
                    ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS_WITH_FILTER", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType.Title), "", "");
                }
                else
                {
                    // No filter active: a plain "nothing found" message, with the clear action
                    // hidden and the search button disabled until the term or flags change.
                    ResultSearchMeetingListEmptyStatus = Localization.Localize("MESSAGES_NOSEARCHITEMS", "", "", "", "");
                    ShowClearSearchFilter = false;
                    IsSearchPosible = false;
                }
            }
        }

        /// <summary>
        /// Show or hide options for search.
        /// </summary>
        private void SwitchSearchOptionsViewClicked()
        {
            // Flips the options panel on each tap, with no other state change.
            IsSearchOptionsViewVisible = !IsSearchOptionsViewVisible;
        }

        /// <summary>
        /// Sends the information that the view should be switched.
        /// </summary>
        private void SwitchViewClicked()
        {
            // Sends "SwitchView" with no payload, and the view decides what to switch.
            MessagingCenter.Send(this, "SwitchView");
        }

        /// <summary>
        /// Generate the Filter Options list of the Search.
        /// </summary>
        private void FillFilterOptionsSearchByTimeFrames()
        {
            // TIMEFRAME_UNDEFINED starts selected. IsTranslate marks titles that are localization
            // keys and not display text.
            FilterOptionsSearchByTimeFrames = new ObservableCollection<FilterItem>
            {
                new FilterItem{Title = "TIMEFRAME_UNDEFINED",  IsSelected = true, IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_UPCOMING", IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_NEXT7DAYS",  IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_LAST7DAYS",  IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_LASTMONTH",  IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_LAST6MONTHS",  IsTranslate = true},
                new FilterItem{Title = "TIMEFRAME_LASTYEAR",  IsTranslate = true},
            };
            // Keeps the context in step with the preselected item, which ApplySearchWithFilter
            // needs before the first search.
            MinoVanContext.Instance.SelectedFilterOptionsSearchByTimeFrames = FilterOptionsSearchByTimeFrames.Where(t => t.Title == "TIMEFRAME_UNDEFINED").FirstOrDefault();
        }

        /// <summary>
        /// Generate the Filter Options list of the MeetingType.
        /// </summary>
        private void FillFilterOptionsSearchByMeetingType()
        {
            // Meeting types come from the cache under the "MeetingType" key. A null cache entry
            // leaves only the all-types entry.
            IEnumerable<MeetingType> meetingTypes = CacheHelper.Get<IEnumerable<MeetingType>>("MeetingType");

            FilterOptionsSearchByMeetingsType = new ObservableCollection<FilterItem>();

            // The all-types entry is always first, preselected, and has an empty Ids list, so
            // selecting it sends no type ids.
            FilterOptionsSearchByMeetingsType.Add(new FilterItem { Title = "ALLMEETINGTYPES", IsTranslate = true, IsSelected = true, Ids = new List<Guid>() });

            if (meetingTypes != null)
            {
                for (int i = 0; i < meetingTypes.Count(); i++)
                {
                    // Cached titles are shown as they are, without the translation flag.
                    FilterOptionsSearchByMeetingsType.Add(new FilterItem { Title = meetingTypes.ElementAt(i).Title, Ids = meetingTypes.ElementAt(i).Ids });
                }
                // Set only when the cache entry exists. Without it, the context keeps whatever
                // meeting-type selection it had before.
                MinoVanContext.Instance.SelectedFilterOptionsSearchByMeetingType = FilterOptionsSearchByMeetingsType.Where(f => f.Title == "ALLMEETINGTYPES").FirstOrDefault();
            }
        }
        /// <summary>
        /// Clears every result's selection so the next tap on the same row passes
        /// MakeResultSearchSelected and opens it again. Without a result list, SelectedMeeting is
        /// also left unchanged.
        /// </summary>
        private void UnSelectedListItems()
        {
            if (ResultSearchMeetingList != null)
            {
                foreach (SearchResult item in ResultSearchMeetingList)
                {
                    item.IsSelected = false;
                }
                SelectedMeeting = null;
            }
        }
        /// <summary>
        /// Subscrbe posible Messages
        /// </summary>
        private void SubscribeMessagCenter()
        {
            // The details view-model sends "UnSelectSearchMeetingListItem" to release the
            // highlighted result.
            MessagingCenter.Subscribe<MeetingDetailsViewModel>(this, "UnSelectSearchMeetingListItem", (MeetingDetailsViewModel sender) =>
            {
                UnSelectedListItems();
            });
            // MeetingPage asks for the filter lists to be rebuilt. This replaces both collections,
            // restores the default selections, and sets the context selections that searches read.
            MessagingCenter.Subscribe<MeetingPage>(this, "FillDefaultSearchFilterValue", (MeetingPage sender) =>
            {
                FillFilterOptionsSearchByTimeFrames();
                FillFilterOptionsSearchByMeetingType();
            });
            // Each connectivity message stores its own input and then recomputes the combined
            // flag. Example: offline mode off and no internet gives true.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;
            });
            // Offline mode on gives true whatever the internet state is. Turning it off gives
            // false only when HaveInternet is true.
            MessagingCenter.Subscribe<MinoVanContext, bool>(this, "IsOfflineMode", (sender, _isOfflineMode) =>
            {
                IsOfflineMode = _isOfflineMode;
                IsOfflineModeOrNoInternet = IsOfflineMode || !HaveInternet;
            });
            // Only phones change layout with orientation: landscape uses a 1 to 9 star split, and
            // portrait uses a fixed 50-unit header with the body taking the rest. Tablets and
            // desktops keep their SetDefaultValues sizes.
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
        /// Unsubscrbe posible Messages
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            // Matches each subscription in SubscribeMessagCenter by sender type and message name,
            // so none of the five handlers is left bound to this instance.
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel>(this, "UnSelectSearchMeetingListItem");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext, bool>(this, "IsOfflineMode");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<MeetingPage>(this, "FillDefaultSearchFilterValue");
        }

        /// <summary>
        /// If the ViewModel exit
        /// </summary>
        public void Dispose()
        {
            // After disposal the messages no longer reach this instance, so its handlers stop
            // changing its state.
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
