/*
 * Drives a filterable, paged list of meetings in a Xamarin.Forms view, together with the filter
 * panel that narrows it by meeting type, time frame and sort order. Filter flags live on this
 * object, while the chosen filter items and the last fetched sort order live on the shared context
 * singleton, so both must agree before a fetch. When online, ApplyFilter asks MeetingService for a
 * first page of 10 rows, and LoadMoreItems appends further pages by advancing CurrentSkipRow. When
 * offline, the list is filtered in memory from a cached result instead. FillFilterList must finish
 * before SetDefaultFilter, ResetFilterMeeting or any fetch, because all of them enumerate the two
 * filter collections. MessagingCenter messages deliver connectivity, offline-mode, orientation and
 * deep-link events, and Dispose removes those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.Services;
using MinoVan.Models.Shared;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    /// <summary>
    /// Most setters below raise OnPropertyChanged only when the value really changes, but
    /// IsMeetingListBusy, EnableFilterButtons, the filter collections, IsOfflineMode, HaveInternet,
    /// IsOfflineModeOrNoInternet and MeetingListEmptyStatus notify on every assignment. Bindings
    /// therefore refresh even when the same value is written again.
    /// </summary>
    public class MeetingListViewModel : BasePropertyChanged, IDisposable
    {
        /// <summary>
        /// These three flags, together with the sort order stored on the context after the last
        /// online fetch, decide IsMeetingFilterOptions. The flags also choose whether the type Ids
        /// and the selected date range go into a request or the defaults are sent.
        /// </summary>
        private bool _isFilterSortByAscending;
        private bool _isFilterByMeetingType;
        private bool _isFilterByMeetingTimeFrame;
        private bool _enableFilterButtons;
        /// <summary>
        /// Holds the raw summary text. An empty or null value means no filter is active, and the
        /// FilterByValues getter turns it into the localized "none" text.
        /// </summary>
        private string _filterByValues;
        private ObservableCollection<FilterItem> _filterByTimeFrames;
        private ObservableCollection<FilterItem> _filterByMeetingsType;
        /// <summary>
        /// These are the star or absolute row sizes of the header and body grid rows.
        /// SetDefaultValues sets them per device idiom, and the IsLandscapMode message changes them
        /// on phones.
        /// </summary>
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        /// <summary>
        /// Both services are resolved once in the constructor through DependencyService and kept
        /// for the life of the instance.
        /// </summary>
        private readonly ViewNavigationService _viewNavigationService;
        private readonly IPreferencesService _preferencesService;

        /// <summary>
        /// LoadMoreItems sets this to true before a page request and clears it in its finally
        /// block. It is therefore false again after both a success and a failure.
        /// </summary>
        public bool IsMeetingListBusy
        {
            get => _isMeetingListBusy;
            set
            {
                _isMeetingListBusy = value;
                OnPropertyChanged(nameof(IsMeetingListBusy));
            }
        }
        /// <summary>
        /// Holds the row offset of the last page requested. LoadMoreItems adds 10 before each
        /// request, so the first load-more asks for rows 10 to 19 with skip 10. A new first-page
        /// fetch, ClearFilter, SetDefaultFilter and switching IsMeetingFilterOptions on all reset
        /// it to 0.
        /// </summary>
        public int CurrentSkipRow
        {
            get
            {
                return _currentSkipRow;
            }
            set
            {
                if (!_currentSkipRow.Equals(value))
                {
                    _currentSkipRow = value;
                    OnPropertyChanged("CurrentSkipRow");
                }
            }
        }
        /// <summary>
        /// This becomes true only when the last fetch returned a full page of at least 10 rows.
        /// LoadMoreItems does nothing while it is false. For example, a first page of 6 meetings
        /// sets it false and stops further paging.
        /// </summary>
        public bool CanLoadMeeting
        {
            get
            {
                return _canLoadMeeting;
            }
            set
            {
                if (!_canLoadMeeting.Equals(value))
                {
                    _canLoadMeeting = value;
                    OnPropertyChanged("CanLoadMeeting");
                }
            }
        }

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

        /// <summary>
        /// Each fetch assigns a new MeetingService here before calling it, so whatever instance is
        /// set from outside is replaced on the next request.
        /// </summary>
        public MeetingService MeetingService { get; set; }

        // Filter
        public bool EnableFilterButtons
        {
            get => _enableFilterButtons;
            set
            {
                _enableFilterButtons = value;
                OnPropertyChanged(nameof(EnableFilterButtons));
            }
        }

        /// <summary>
        /// After storing the new sort direction, the setter recomputes IsMeetingFilterOptions,
        /// which counts a sort direction that differs from the one stored on the context as an
        /// active option. For example, if the stored value is false and this is set to true, the
        /// option becomes active even when no type or time filter is set.
        /// </summary>
        public bool IsFilterSortByAscending
        {
            get => _isFilterSortByAscending;
            set
            {
                if (_isFilterSortByAscending.Equals(value)) return;
                _isFilterSortByAscending = value;
                OnPropertyChanged(nameof(IsFilterSortByAscending));

                var isSortByMeetingChanged =
                    IsFilterSortByAscending != MinoVanContext.Instance.IsMeetingFilterSortByAscendeing;
                IsMeetingFilterOptions = _isFilterByMeetingType || IsFilterByMeetingTimeFrame || isSortByMeetingChanged;
            }
        }

        /// <summary>
        /// The order here differs from the sort setter: IsMeetingFilterOptions is recomputed, and
        /// may reset CurrentSkipRow, before this property's own change is raised. Bindings
        /// therefore see those changes first.
        /// </summary>
        public bool IsFilterByMeetingType
        {
            get => _isFilterByMeetingType;
            set
            {
                if (_isFilterByMeetingType.Equals(value)) return;
                _isFilterByMeetingType = value;

                var isSortByMeetingChanged =
                    IsFilterSortByAscending != MinoVanContext.Instance.IsMeetingFilterSortByAscendeing;
                IsMeetingFilterOptions = _isFilterByMeetingType || IsFilterByMeetingTimeFrame || isSortByMeetingChanged;
                OnPropertyChanged(nameof(IsFilterByMeetingType));
            }
        }

        /// <summary>
        /// This works the same way as IsFilterByMeetingType. Turning the time-frame filter on makes
        /// IsMeetingFilterOptions true, and that resets the paging offset to 0 if the options were
        /// inactive before.
        /// </summary>
        public bool IsFilterByMeetingTimeFrame
        {
            get => _isFilterByMeetingTimeFrame;
            set
            {
                if (_isFilterByMeetingTimeFrame.Equals(value)) return;
                _isFilterByMeetingTimeFrame = value;

                var isSortByMeetingChanged =
                    IsFilterSortByAscending != MinoVanContext.Instance.IsMeetingFilterSortByAscendeing;
                IsMeetingFilterOptions = _isFilterByMeetingTimeFrame || IsFilterByMeetingType || isSortByMeetingChanged;
                OnPropertyChanged(nameof(IsFilterByMeetingTimeFrame));
            }
        }

        /// <summary>
        /// The getter never hands back null or an empty string. Either one reads as the localized
        /// MESSAGES_FILTERS_NONE text. The setter stores the raw value, so that fallback is decided
        /// on every read.
        /// </summary>
        public string FilterByValues
        {
            get
            {
                if (string.IsNullOrEmpty(_filterByValues))
                {
                    return Localization.Localize("MESSAGES_FILTERS_NONE");
                }

                return _filterByValues;
            }
            set
            {
                _filterByValues = value;
                if (string.IsNullOrEmpty(value))
                {
                    value = Localization.Localize("MESSAGES_FILTERS_NONE");
                }

                OnPropertyChanged(nameof(FilterByValues));
            }
        }

        /// <summary>
        /// The first item is always the "ALLMEETINGTYPES" entry with an empty Ids list, and the
        /// meeting types follow it. GetMeetingsWithFilterValues and SaveFiltersToCache read the
        /// selection with SingleOrDefault, which throws when more than one item is selected.
        /// MakeFilterItemSelected keeps the selection to a single item.
        /// </summary>
        public ObservableCollection<FilterItem> FilterByMeetingsType
        {
            get => _filterByMeetingsType;
            set
            {
                _filterByMeetingsType = value;
                OnPropertyChanged(nameof(FilterByMeetingsType));
            }
        }

        /// <summary>
        /// Holds the seven fixed time-frame items built by FillFilterByTimeFrames. Their titles are
        /// localization keys, and SetFilterMeetingTimePeriode, SetFilterValues and
        /// SetMeetingListEmptyMessage compare against those keys as plain strings.
        /// </summary>
        public ObservableCollection<FilterItem> FilterByTimeFrames
        {
            get => _filterByTimeFrames;
            set
            {
                _filterByTimeFrames = value;
                OnPropertyChanged(nameof(FilterByTimeFrames));
            }
        }

        /// <summary>
        /// The check uses reference equality, so assigning a different Meeting object that has the
        /// same Id still raises a change.
        /// </summary>
        public Meeting SelectedMeeting
        {
            get => _selectedMeeting;
            set
            {
                if (_selectedMeeting == value) return;
                _selectedMeeting = value;
                OnPropertyChanged(nameof(SelectedMeeting));
            }
        }

        /// <summary>
        /// SwitchFilterMeetingOptionsViewVisibleCommand toggles this flag. Both ApplyMeetingFilter
        /// and ClearFilter set it to false before they fetch, which closes the filter panel.
        /// </summary>
        public bool IsFilterMeetingOptionsViewVisible
        {
            get => _isFilterMeetingOptionsViewVisible;
            set
            {
                if (_isFilterMeetingOptionsViewVisible == value) return;
                _isFilterMeetingOptionsViewVisible = value;
                OnPropertyChanged(nameof(IsFilterMeetingOptionsViewVisible));
            }
        }

        /// <summary>
        /// This is true while any filter is set or the sort direction differs from the last fetched
        /// one. Only a switch to true resets CurrentSkipRow to 0, so paging restarts from the first
        /// page of the new result. A switch to false leaves the offset as it is.
        /// </summary>
        public bool IsMeetingFilterOptions
        {
            get => _isMeetingFilterOptions;
            set
            {
                if (_isMeetingFilterOptions == value) return;
                _isMeetingFilterOptions = value;
                if (_isMeetingFilterOptions)
                {
                    CurrentSkipRow = 0;
                }

                OnPropertyChanged(nameof(IsMeetingFilterOptions));
            }
        }

        /// <summary>
        /// Entering the loading state clears MeetingListEmptyStatus, so an empty-list message from
        /// an earlier filter is not shown while the request is pending.
        /// </summary>
        public bool IsMeetingListLoading
        {
            get => _isMeetingListLoading;
            set
            {
                if (_isMeetingListLoading == value) return;
                _isMeetingListLoading = value;
                if (_isMeetingListLoading)
                {
                    MeetingListEmptyStatus = "";
                }

                OnPropertyChanged(nameof(IsMeetingListLoading));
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
        /// This mirrors the offline-mode flag on the context. It is set at start-up and by the
        /// IsOfflineMode message, and InternetChangeStatusClicked does not change it directly.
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
        /// A message is sent only when the value becomes false, meaning online with offline mode
        /// off, and it carries that false value. Becoming true sends nothing, and both cases still
        /// raise the property change.
        /// </summary>
        public bool IsOfflineModeOrNoInternet
        {
            get => _isOfflineModeOrNoInternet;
            set
            {
                _isOfflineModeOrNoInternet = value;

                if (!_isOfflineModeOrNoInternet)
                {
                    MessagingCenter.Send(this, "IsOfflineModeOrNoInternet", _isOfflineModeOrNoInternet);
                }

                OnPropertyChanged(nameof(IsOfflineModeOrNoInternet));
            }
        }

        /// <summary>
        /// An empty string means no message is shown. The MeetingList setter and
        /// IsMeetingListLoading clear it, and SetMeetingListEmptyMessage fills it when a filtered
        /// result is empty.
        /// </summary>
        public string MeetingListEmptyStatus
        {
            get => _meetingListEmptyStatus;
            set
            {
                _meetingListEmptyStatus = value;
                OnPropertyChanged(nameof(MeetingListEmptyStatus));
            }
        }

        /// <summary>
        /// Assigning the same collection instance does nothing. A non-empty new list clears the
        /// empty-list message. An empty or null list keeps the current message, and
        /// SetMeetingListEmptyMessage may then replace it.
        /// </summary>
        public ObservableCollection<Meeting> MeetingList
        {
            get => _meetingList;
            set
            {
                if (Equals(_meetingList, value)) return;
                _meetingList = value;
                if (_meetingList != null && _meetingList.Count != 0)
                {
                    MeetingListEmptyStatus = "";
                }

                OnPropertyChanged(nameof(MeetingList));
            }
        }

        public Command<ItemTappedEventArgs> FilterByMeetingTypeSelectionCommand { get; set; }
        public Command<ItemTappedEventArgs> FilterByTimeFramesSelectionCommand { get; set; }
        public IAsyncCommand ApplyFilterCommand { get; set; }
        public IAsyncCommand ReloadCommand { get; set; }
        public IAsyncCommand LoadMoreMeetingApplyFilterCommand { get; set; }
        public IAsyncCommand ClearFilterCommand { get; set; }
        public IAsyncCommand InternetChangeStatusCommand { get; set; }
        /// <summary>
        /// This command takes the Syncfusion ListView tap arguments, while the two filter selection
        /// commands take Xamarin.Forms ItemTappedEventArgs. Each binding must pass the matching
        /// type.
        /// </summary>
        public IAsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs> SelectedMeetingCommand { get; set; }
        public ICommand SwitchViewCommand { get; set; }
        public ICommand SwitchFilterMeetingOptionsViewVisibleCommand { get; set; }

        /// <summary>
        /// These hold the date range of the selected time frame, worked out by
        /// SetFilterMeetingTimePeriode. They are used only while IsFilterByMeetingTimeFrame is
        /// true, and otherwise the fixed default start and end dates are sent.
        /// </summary>
        private DateTime MeetingFilterStartSpecificTime = DateTime.Today;
        private DateTime MeetingFilterEndSpecificTime = DateTime.Today;
        private bool _isMeetingFilterOptions;
        private bool _isMeetingListLoading;
        private bool _isFilterMeetingOptionsViewVisible;
        private bool _isOfflineMode;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        private bool _isOfflineModeOrNoInternet;
        private string _meetingListEmptyStatus;
        private Meeting _selectedMeeting;
        private ObservableCollection<Meeting> _meetingList;
        private bool _isMeetingListBusy;
        private bool _canLoadMeeting;
        private int _currentSkipRow;

        private bool IsDisposed = false;
        /// <summary>
        /// The filter collections stay null after construction. FillFilterList has to run before
        /// any filter or fetch method that enumerates them.
        /// </summary>
        public MeetingListViewModel()
        {

            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _preferencesService = DependencyService.Resolve<IPreferencesService>();

            InitialCommands();
            // Unsubscribing first means a repeated registration for this instance cannot leave two
            // handlers for the same message.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();



        }

        /// <summary>
        /// Header and body share the grid in star proportions. On a phone, 1 to 9 gives the header
        /// 10% of the height, and on a tablet, 0.7 to 9.3 gives it 7%. Idioms not listed here leave
        /// both heights unset.
        /// </summary>
        private void SetDefaultValues()
        {
            switch (Device.Idiom)
            {
                case TargetIdiom.Tablet:
                    ViewHeaderHeight = new GridLength(.7, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.3, GridUnitType.Star);
                    break;
                case TargetIdiom.Phone:
                    ViewHeaderHeight = new GridLength(1, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9, GridUnitType.Star);
                    break;
                case TargetIdiom.Desktop:
                    ViewHeaderHeight = new GridLength(.5, GridUnitType.Star);
                    ViewBodyHeight = new GridLength(9.5, GridUnitType.Star);
                    break;
            }

            // The combined flag is true when there is no connection or offline mode is on. For
            // example, a connected device in offline mode yields true, so no online message is
            // sent.
            IsOfflineModeOrNoInternet = !MinoVanContext.Instance.CheckConnection ||
                                        MinoVanContext.Instance.OfflineModeStatus;
            IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }

        private void InitialCommands()
        {
            // Commands are created once here. The filter and meeting commands forward their tap
            // arguments to the handlers below.
            SwitchViewCommand = new Command(SwitchViewClicked);
            SelectedMeetingCommand =
                new AsyncCommand<Syncfusion.ListView.XForms.ItemTappedEventArgs>(itemTappedEventHandler =>
                    SelectedMeetingClicked(itemTappedEventHandler));

            FilterByMeetingTypeSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterByMeetingTypeSelectionClicked(ItemTappedEventArgs));
            FilterByTimeFramesSelectionCommand = new Command<ItemTappedEventArgs>((ItemTappedEventArgs) => FilterByTimeFramesSelectionClicked(ItemTappedEventArgs));

            SwitchFilterMeetingOptionsViewVisibleCommand = new Command(SwitchFilterMeetingOptionsViewVisibleClicked);

            // Apply and Reload run the same ApplyFilter path, so a reload refetches the first page
            // with the current filter and resets the paging offset.
            ApplyFilterCommand = new AsyncCommand(ApplyFilter);
            ReloadCommand = new AsyncCommand(ApplyFilter);

            // Load-more runs only while CanLoadMeeting is true; LoadMoreItems checks it, since the
            // command's CanExecute is read once when the button binds, before the first page loads.
            LoadMoreMeetingApplyFilterCommand = new AsyncCommand(LoadMoreItems);

            // ClearFilter resets all filters and refetches. InternetChangeStatusClicked offers to
            // leave offline mode.
            ClearFilterCommand = new AsyncCommand(ClearFilter);

            InternetChangeStatusCommand = new AsyncCommand(InternetChangeStatusClicked);
        }

        private bool CanLoadMoreItems()
        {
            return CanLoadMeeting;
        }

        /// <summary>
        /// The method pages only when online, outside offline mode and while CanLoadMeeting holds.
        /// It builds the same filter as the first page but reads the type Ids from the context
        /// selection rather than from FilterByMeetingsType. Each new meeting is appended to the
        /// existing MeetingList, so that list must already be non-null.
        /// </summary>
        private async Task LoadMoreItems()
        {
            // This records whether the offset was incremented, so the catch block undoes only an
            // increment made by this call and not one made by an earlier call.
            var skipRowAdvanced = false;
            try
            {
                if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus && CanLoadMeeting)
                {

                    IsMeetingListBusy = true;
                    // The offset advances before the request so that SkipRows asks for the next
                    // page. With an offset of 10, this request sends skip 20 and take 10.
                    CurrentSkipRow += 10;
                    skipRowAdvanced = true;
                    MeetingService = new MeetingService();
                    var meetingFillter = new MeetingFillter
                    {
                        MeetingTypeIds = IsFilterByMeetingType
                            ? MinoVanContext.Instance.SelectedFilterByMeetingType.Ids
                            : new List<Guid>(),
                        TakeRows = 10,
                        SkipRows = CurrentSkipRow,
                        SortOrder = IsFilterSortByAscending ? 0 : 1,
                        StartDate = IsFilterByMeetingTimeFrame ? MeetingFilterStartSpecificTime : new DateTime(2000, 1, 1),
                        EndDate = IsFilterByMeetingTimeFrame ? MeetingFilterEndSpecificTime : new DateTime(2299, 12, 31)
                        
                    };
                    // A thrown exception lands in the catch block, which rolls the offset back. No
                    // meetings are added in that case.
                    var _retMeetingList = await MeetingService.GetAllMeetingsByFilter(meetingFillter);
                    var newMeetingList = _retMeetingList.ToList();
                    for (var i = 0; i < newMeetingList.Count; i++)
                    {
                        var meeting = newMeetingList[i];
                        // Meetings are added to the existing observable collection one at a time,
                        // so the list view receives an add notification for each row instead of
                        // getting a replaced collection.
                        MeetingList.Add(meeting);
                    }
                    // A full page keeps paging on. If the last page holds exactly 10 rows, one
                    // more call runs, returns nothing and then switches paging off.
                    CanLoadMeeting = _retMeetingList.Count() >= 10;
                }
            }
            catch
            {
                // A failed request returns the offset to the page that was not loaded.
                if (skipRowAdvanced)
                {
                    CurrentSkipRow = Math.Max(0, CurrentSkipRow - 10);
                }
            }
            finally
            {
                // This runs on success, on failure and when the guard skipped the request, so the
                // busy indicator never stays on.
                IsMeetingListBusy = false;
            }


        }

        /// <summary>
        /// The date range has to be computed before the fetch, because GetMeetingsWithFilterValues
        /// and its cached variant read the start and end fields.
        /// </summary>
        private async Task ApplyFilterByMeetingTypeByTimeFrame()
        {
            SetFilterMeetingTimePeriode();

            await GetMeetingsWithFilterValues();
        }

        /// <summary>
        /// The time-frame title selected on the context is mapped to a start and end at midnight.
        /// The checks are independent ifs, so a title matching none of them leaves the previous
        /// range. TIMEFRAME_LASTMONTH means the last 30 days, not a calendar month. AddMonths(-6)
        /// on the 31st of a month lands on the last valid day of the target month, for example the
        /// 30th.
        /// </summary>
        private void SetFilterMeetingTimePeriode()
        {
            // The selected time frame on the context must be non-null here.
            // FillFilterByTimeFrames, SetDefaultFilter, ClearFilter and the selection handler set
            // it.
            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UNDEFINED")
            {

                MeetingFilterStartSpecificTime = new DateTime(2000, 1, 1);
                MeetingFilterEndSpecificTime = new DateTime(2299, 12, 31);
            }
            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
            {
                MeetingFilterStartSpecificTime = DateTime.Today;
                MeetingFilterEndSpecificTime = new DateTime(2299, 12, 31);
            }

            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
            {
                MeetingFilterStartSpecificTime = DateTime.Today;
                MeetingFilterEndSpecificTime = DateTime.Today.AddDays(7);
            }

            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
            {
                MeetingFilterStartSpecificTime = DateTime.Today.AddDays(-7);
                MeetingFilterEndSpecificTime = DateTime.Today;
            }

            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
            {
                MeetingFilterStartSpecificTime = DateTime.Today.AddDays(-30);
                MeetingFilterEndSpecificTime = DateTime.Today;
            }

            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
            {
                MeetingFilterStartSpecificTime = DateTime.Today.AddMonths(-6);
                MeetingFilterEndSpecificTime = DateTime.Today;
            }

            if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
            {
                MeetingFilterStartSpecificTime = DateTime.Today.AddMonths(-12);
                MeetingFilterEndSpecificTime = DateTime.Today;
            }
        }

        /// <summary>
        /// When online, the method requests the first page with skip 0 and take 10 and replaces
        /// MeetingList. It then stores the current sort direction on the context as the baseline
        /// that IsMeetingFilterOptions compares against, and resets the offset. Offline or without
        /// a connection, it filters the cached list instead.
        /// </summary>
        private async Task GetMeetingsWithFilterValues()
        {
            // SingleOrDefault returns null when no type item is selected, and its Ids are read
            // only while IsFilterByMeetingType is true.
            var selectedMeetingType = FilterByMeetingsType.Where(selectedFilter => selectedFilter.IsSelected)
                .SingleOrDefault();

            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                MeetingService = new MeetingService();
                var meetingFillter = new MeetingFillter
                {
                    MeetingTypeIds = IsFilterByMeetingType ? selectedMeetingType.Ids : new List<Guid>(),
                    TakeRows = 10,
                    SkipRows = 0,
                    SortOrder = IsFilterSortByAscending ? 0 : 1,
                    StartDate = IsFilterByMeetingTimeFrame ? MeetingFilterStartSpecificTime : new DateTime(2000, 1, 1),
                    EndDate = IsFilterByMeetingTimeFrame ? MeetingFilterEndSpecificTime : new DateTime(2299, 12, 31)
                };
                // Loading is switched on just before the request, which also clears any earlier
                // empty-list message.
                IsMeetingListLoading = true;
                var getMeetingList = await MeetingService.GetAllMeetingsByFilter(meetingFillter);
                // A null result keeps the current list and CanLoadMeeting. The loading flag, the
                // sort baseline and the offset are still updated below.
                if (getMeetingList != null)
                {
                    if (MeetingList != null && MeetingList.Count != 0)
                    {
                        // The old collection instance is emptied before a new one replaces it, so
                        // anything that still holds the old reference sees it empty.
                        MeetingList.Clear();
                    }

                    MeetingList = getMeetingList.ToObservableCollection();

                    // For example, 10 returned meetings keep load-more on, and 4 switch it off.
                    CanLoadMeeting = MeetingList.Count() >= 10;
                }

                // The sort baseline is stored only on this online path. The offline path leaves it
                // unchanged, so a changed sort stays counted as an active option after an offline
                // apply.
                MinoVanContext.Instance.IsMeetingFilterSortByAscendeing = IsFilterSortByAscending;
                IsMeetingListLoading = false;
                CurrentSkipRow = 0;
            }
            else
            {
                GetMeetingsWithFilterValuescachedData();
            }
        }


        /// <summary>
        /// This works only while the "Meetings_By_Filter" cache entry is unexpired, and an expired
        /// entry leaves MeetingList untouched. A meeting must lie wholly inside the range, with its
        /// start at or after startDate and its end at or before endDate. For example, with
        /// TIMEFRAME_LAST7DAYS, a meeting that starts 8 days ago and ends 6 days ago is excluded.
        /// CanLoadMeeting is not changed here.
        /// </summary>
        private void GetMeetingsWithFilterValuescachedData()
        {
            if (!CacheHelper.IsExpired("Meetings_By_Filter"))
            {
                var getMeetingList = CacheHelper.Get<IEnumerable<Meeting>>("Meetings_By_Filter");
                // As in LoadMoreItems, the type Ids come from the context's selected item, not
                // from the FilterByMeetingsType list.
                var meetingTypeIds = IsFilterByMeetingType
                    ? MinoVanContext.Instance.SelectedFilterByMeetingType.Ids
                    : new List<Guid>();
                var startDate = IsFilterByMeetingTimeFrame ? MeetingFilterStartSpecificTime : new DateTime(2000, 1, 1);
                var endDate = IsFilterByMeetingTimeFrame ? MeetingFilterEndSpecificTime : new DateTime(2299, 12, 31);

                // An empty Ids list, which is also what the "ALLMEETINGTYPES" item carries,
                // applies no type constraint. Only the date range is checked in that case.
                if (meetingTypeIds.Count != 0)
                {
                    var cachedMeetingList = getMeetingList.Where(m =>
                        m.StartTime >= startDate && m.EndTime <= endDate && (meetingTypeIds.Any(id => id == m.MeetingTypeId)));
                    MeetingList = cachedMeetingList.ToObservableCollection();
                }
                else
                {
                    var cachedMeetingList = getMeetingList.Where(m =>
                        m.StartTime >= startDate && m.EndTime <= endDate );
                    MeetingList = cachedMeetingList.ToObservableCollection();
                }
            }
        }

        /// <summary>
        /// The same call serves both lists, because each list contains only one of the two default
        /// titles. That leaves exactly one selected item per list.
        /// </summary>
        private void SetDeafultValue(ObservableCollection<FilterItem> filterList)
        {
            foreach (var filter in filterList)
            {
                filter.IsSelected = filter.Title == "TIMEFRAME_UNDEFINED" || filter.Title == "ALLMEETINGTYPES";
            }
        }

        private void ClearFilterItems(ObservableCollection<FilterItem> filterList)
        {
            foreach (var filter in filterList) filter.IsSelected = false;
        }
        
        /// <summary>
        /// The method acts only while a connection exists and offline mode is on. Answering Yes
        /// turns offline mode off on the context and sets the combined flag to false, which sends
        /// the online message. Answering No keeps offline mode. IsOfflineMode on this object
        /// follows only through the IsOfflineMode message.
        /// </summary>
        private async Task InternetChangeStatusClicked()
        {
            if (HaveInternet && IsOfflineMode)
            {
                var wantToGoOnline = await Application.Current.MainPage.DisplayAlert(
                    Localization.Localize("BUTTON_NOTE"), Localization.Localize("MESSAGES_OFFLINEMODE_OFF"),
                    Localization.Localize("YES"), Localization.Localize("NO"));
                MinoVanContext.Instance.OfflineModeStatus = !wantToGoOnline;
                IsOfflineModeOrNoInternet = !wantToGoOnline || !HaveInternet;
            }
        }

        private void SwitchFilterMeetingOptionsViewVisibleClicked()
        {
            IsFilterMeetingOptionsViewVisible = !IsFilterMeetingOptionsViewVisible;
        }

        /// <summary>
        /// Matching is by Id, so a Meeting that carries only an Id, as built in
        /// OpenSelectedMeetingFromLink, still marks the loaded list entry with the same Id. All
        /// other entries are marked unselected.
        /// </summary>
        private void MakeMeetingSelected(Meeting selectedmeeting)
        {
            if (!selectedmeeting.IsSelected && MeetingList == null) return;

            foreach (var meeting in MeetingList)
                meeting.IsSelected = meeting.Id == selectedmeeting.Id;
        }

        /// <summary>
        /// Taps whose item is not a Meeting are ignored. If the tapped meeting is already current
        /// on the context and its details view is open, the method only scrolls to it and reloads
        /// the details, leaving SelectedMeeting as it is. Otherwise it opens the details view or
        /// scrolls to it, loads the meeting's details, and only then assigns SelectedMeeting.
        /// </summary>
        public async Task SelectedMeetingClicked(Syncfusion.ListView.XForms.ItemTappedEventArgs meeting)
        {
            var currentselectedMeeting = meeting.ItemData as Meeting;
            if (currentselectedMeeting != null)
            {
                // The details view model is resolved on every tap through DependencyService, and
                // the details are loaded through it by meeting Id.
                var _meetingDetailsViewModel = DependencyService.Resolve<MeetingDetailsViewModel>();

                if (MinoVanContext.Instance.CurrentMeeting != null &&
                    MinoVanContext.Instance.CurrentMeeting.Id == currentselectedMeeting.Id &&
                    _viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDetailsView))
                {
                    CloseAllViewsExceptMeetingDetails();
                    MakeMeetingSelected(currentselectedMeeting);
                    await _viewNavigationService.ScrollToMeetingDetailAsync();
                    await _meetingDetailsViewModel.SetAllValuesOnSelectedMeeting(currentselectedMeeting.Id);
                }
                else
                {
                    CloseAllViewsExceptMeetingDetails();
                    MakeMeetingSelected(currentselectedMeeting);
                    if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDetailsView))
                    {
                        await _viewNavigationService.ScrollToMeetingDetailAsync();
                    }
                    else
                    {
                        await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDetailsView);
                    }

                    await _meetingDetailsViewModel.SetAllValuesOnSelectedMeeting(currentselectedMeeting.Id);

                    SelectedMeeting = currentselectedMeeting;
                }
            }
        }

        /// <summary>
        /// Closes the six detail side views opened from a meeting. The meeting details view itself
        /// stays open, so it can be scrolled to or refreshed afterwards.
        /// </summary>
        private void CloseAllViewsExceptMeetingDetails()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTaskDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingDecisionDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllOpenTasksView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingTopicDetailView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingAllAttachmentsView);
        }

        /// <summary>
        /// This is the deep-link path, driven by the OpenSelectedMeetingFromLink message. Unlike a
        /// tap, the branch for a meeting that is already open does not close the other side views
        /// or mark a list item. The other branch opens the details view if needed, scrolls to it
        /// and loads it, even when the meeting is not in the loaded list.
        /// </summary>
        public async Task OpenSelectedMeetingFromLink(Guid meetingId)
        {

            // This placeholder carries only the Id, which is enough for MakeMeetingSelected and
            // for the detail load, both of which match by Id.
            var currentselectedMeeting = new Meeting
            {
                Id = meetingId
            };

            var _meetingDetailsViewModel = DependencyService.Resolve<MeetingDetailsViewModel>();

            if (MinoVanContext.Instance.CurrentMeeting != null &&
                MinoVanContext.Instance.CurrentMeeting.Id == currentselectedMeeting.Id &&
                _viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDetailsView))
            {
                await _viewNavigationService.ScrollToMeetingDetailAsync();
                await _meetingDetailsViewModel.SetAllValuesOnSelectedMeeting(meetingId);
            }
            else
            {
                CloseAllViewsExceptMeetingDetails();
                if (!_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyMeetingDetailsView))
                    await _viewNavigationService.OpenViewAsync(MinoVanViews.LazyMeetingDetailsView);

                MakeMeetingSelected(currentselectedMeeting);

                await _viewNavigationService.ScrollToMeetingDetailAsync();

                await _meetingDetailsViewModel.SetAllValuesOnSelectedMeeting(meetingId);

                // SelectedMeeting changes only when the loaded page contains the meeting, and then
                // it points at the list's own instance. Otherwise it keeps its previous value.
                if (MeetingList?.Any(meeting => meeting.Id == meetingId) ?? false)
                    SelectedMeeting = MeetingList.FirstOrDefault(meeting => meeting.Id == meetingId);
            }
        }

        /// <summary>
        /// The fetch runs while the old filter items are still selected. That causes no harm
        /// because both flags are already false, so the old type Ids and date range are not sent.
        /// The list selections are reset to their defaults only afterwards, and then persisted. The
        /// cleared summary then reads as the localized "none" text.
        /// </summary>
        private async Task ClearFilter()
        {
            IsFilterMeetingOptionsViewVisible = false;

            IsFilterByMeetingType = false;
            IsFilterByMeetingTimeFrame = false;
            // With false, the request sends SortOrder 1, and the online fetch stores false as the
            // new sort baseline.
            IsFilterSortByAscending = false;
            CurrentSkipRow = 0;
            await ApplyFilterByMeetingTypeByTimeFrame();
            // This is forced to false after the fetch, because the flag setters above may have
            // switched it on while the old sort baseline still differed.
            IsMeetingFilterOptions = false;

            // Filter
            ClearFilterItems(FilterByTimeFrames);
            // Every item is cleared first, and then SetDeafultValue selects only the default title
            // in each list, which keeps a single selection.
            ClearFilterItems(FilterByMeetingsType);
            SetDeafultValue(FilterByTimeFrames);
            SetDeafultValue(FilterByMeetingsType);

            // The selected time frame returns to the "TIMEFRAME_UNDEFINED" item in
            // FilterByTimeFrames.
            MinoVanContext.Instance.SelectedFilterByTimeFrames = FilterByTimeFrames.Where(t => t.Title == "TIMEFRAME_UNDEFINED").FirstOrDefault();
            // This writes the cleared state, the undefined time frame and an empty type Id list
            // for the current user, so SetDefaultFilter restores the cleared filter later.
            SaveFiltersToCache();

            FilterByValues = "";
        }

        /// <summary>
        /// When offline, an alert is shown and awaited before filtering. ApplyMeetingFilter then
        /// still runs and takes the cached-data path inside GetMeetingsWithFilterValues.
        /// </summary>
        public async Task ApplyFilter()
        {
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                await ApplyMeetingFilter();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(Localization.Localize("ALERT_HEADER_ATTENTION"),
                    Localization.Localize("MESSAGES_OFFLINE"), Localization.Localize("BUTTON_OK"));
                await ApplyMeetingFilter();
            }
        }

        /// <summary>
        /// The order matters. The summary and the empty-list message read the fetched MeetingList
        /// and the current selections, so they come after the fetch. After an online fetch, the
        /// sort baseline equals the current sort, so only the type and time flags can make
        /// IsMeetingFilterOptions true. For example, if only the sort was toggled and then applied
        /// online, the result is false.
        /// </summary>
        private async Task ApplyMeetingFilter()
        {
            IsFilterMeetingOptionsViewVisible = false;
            await ApplyFilterByMeetingTypeByTimeFrame();
            SetFilterValues();

            SetMeetingListEmptyMessage();

            IsMeetingFilterOptions = IsFilterByMeetingTimeFrame || IsFilterByMeetingType ||
                                     IsFilterSortByAscending != MinoVanContext.Instance.IsMeetingFilterSortByAscendeing;

            SaveFiltersToCache();
        }

        /// <summary>
        /// Builds the localized summary of active filters. With neither flag set it clears the
        /// text, which reads back as "no filters". The argument slots passed to MESSAGES_MEETINGFILTERS_SET vary by
        /// case, which places the time and type phrases in different positions.
        /// </summary>
        private void SetFilterValues()
        {
            // In each inner chain, a time-frame title that matches none of the listed keys, such
            // as TIMEFRAME_UNDEFINED, assigns nothing and keeps the previous summary.
            if (IsFilterByMeetingType && IsFilterByMeetingTimeFrame)
            {
                // Here the type flag is set but the selected item is the all-types entry, so only
                // the time phrase goes into the message.
                if (MinoVanContext.Instance.SelectedFilterByMeetingType.Title == "ALLMEETINGTYPES")
                {
                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), "", "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "", "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "", "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "", "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "", "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "", "");
                }
                else
                {
                    // When a specific type is selected, the type phrase built from its title is
                    // placed in a different argument slot depending on the time frame.
                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING") + " ", "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "");
                    else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                        FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                            "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "");
                }
            }
            else if (IsFilterByMeetingType && !IsFilterByMeetingTimeFrame)
                FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                    "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), "");
            else if (IsFilterByMeetingTimeFrame && !IsFilterByMeetingType)
            {
                if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                         " " + Localization.Localize("MESSAGES_MEETINGFILTERS_UPCOMING"), "", "");
                else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                        "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "");
                else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                        "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "");
                else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                        "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "");
                else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                        "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "");
                else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    FilterByValues = Localization.Localize("MESSAGES_MEETINGFILTERS_SET",
                        "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "");
            }
            else
                FilterByValues = "";
        }

        /// <summary>
        /// The method does something only when MeetingList exists and is empty. A non-empty list
        /// keeps the status that the MeetingList setter already cleared. With neither flag set, or
        /// a title matched by no branch, the status is left unchanged. Where CheckIsDutchLanguage
        /// is checked, the two language variants put the phrases into different argument slots of
        /// MESSAGES_NOMEETINGITEMS.
        /// </summary>
        private void SetMeetingListEmptyMessage()
        {
            if (MeetingList != null && MeetingList.Count() == 0)
            {
                if (IsFilterByMeetingType && IsFilterByMeetingTimeFrame)
                {
                    if (MinoVanContext.Instance.SelectedFilterByMeetingType.Title == "ALLMEETINGTYPES")
                    {
                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), ""), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), ""), "");
                        }

                        else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "");
                        else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "");
                        else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "");
                        else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "");
                        else if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "");
                    }
                    else
                    {
                        // For a specific type, the time-frame checks below are separate ifs rather
                        // than an else-if chain. At most one of them matches because the title is
                        // a single value.
                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), " "), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), " "), "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), "");
                        }

                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), " ", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS")), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS")), "");
                        }

                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), " ", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS")), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_LAST7DAYS")), "");
                        }

                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), " ", Localization.Localize("MESSAGES_FILTERS_LASTMONTH")), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_LASTMONTH")), "");
                        }

                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), " ", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS")), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS")), "");
                        }

                        if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                        {
                            if (MinoVanContext.Instance.CheckIsDutchLanguage)
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title), " ", Localization.Localize("MESSAGES_FILTERS_LASTYEAR")), "");
                            else
                                MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                    "", String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_OFTYPEX", MinoVanContext.Instance.SelectedFilterByMeetingType.Title)), String.Concat(" ", Localization.Localize("MESSAGES_FILTERS_LASTYEAR")), "");
                        }
                    }
                }
                else if (IsFilterByMeetingTimeFrame && !IsFilterByMeetingType)
                {
                    // This covers the time frame alone. The phrase moves between the second and
                    // third argument depending on CheckIsDutchLanguage.
                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_UPCOMING")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), " "), "");
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                String.Concat(Localization.Localize("MESSAGES_SEARCHFILTERS_UPCOMING"), " "), "", "");
                    }

                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_NEXT7DAYS")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", "", " " + Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"));
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", " " + Localization.Localize("MESSAGES_FILTERS_NEXT7DAYS"), "");
                    }

                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST7DAYS")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", "", " " + Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"));
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", " " + Localization.Localize("MESSAGES_FILTERS_LAST7DAYS"), "");
                    }

                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTMONTH")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", "", " " + Localization.Localize("MESSAGES_FILTERS_LASTMONTH"));
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", " " + Localization.Localize("MESSAGES_FILTERS_LASTMONTH"), "");
                    }

                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LAST6MONTHS")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", "", " " + Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"));
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", " " + Localization.Localize("MESSAGES_FILTERS_LAST6MONTHS"), "");
                    }

                    if (MinoVanContext.Instance.SelectedFilterByTimeFrames.Title == "TIMEFRAME_LASTYEAR")
                    {
                        if (MinoVanContext.Instance.CheckIsDutchLanguage)
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", "", " " + Localization.Localize("MESSAGES_FILTERS_LASTYEAR"));
                        else
                            MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                                "", " " + Localization.Localize("MESSAGES_FILTERS_LASTYEAR"), "");
                    }
                }
                else if (IsFilterByMeetingType && !IsFilterByMeetingTimeFrame)
                {
                    // This covers the type alone. Only the type phrase, built from the selected
                    // type's title, fills the second argument.
                    MeetingListEmptyStatus = Localization.Localize("MESSAGES_NOMEETINGITEMS",
                        "", Localization.Localize("MESSAGES_FILTERS_OFTYPEX",
                            MinoVanContext.Instance.SelectedFilterByMeetingType.Title), "", "");
                }
            }
        }

        /// <summary>
        /// The filter state is stored per user, keyed with the login email, under the keys that
        /// SetDefaultFilter reads back. The selected time frame on the context must be non-null
        /// because its title is stored.
        /// </summary>
        private void SaveFiltersToCache()
        {
            _preferencesService.Set("MeetingFilter_IsFilterByMeetingTimeFrame", IsFilterByMeetingTimeFrame,
                MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("MeetingFilter_IsFilterSortByAscending", IsFilterSortByAscending,
                MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("MeetingFilter_IsFilterSortByAscending", IsFilterSortByAscending,
                MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("MeetingFilter_TimeFrame",
                MinoVanContext.Instance.SelectedFilterByTimeFrames.Title,
                MinoVanContext.Instance.GetLoginUserEmail);
            _preferencesService.Set("MeetingFilter_IsFilterByMeetingType", IsFilterByMeetingType,
                MinoVanContext.Instance.GetLoginUserEmail);
            // When no item is selected, or only the all-types item whose Ids are empty, an empty
            // Id list is stored. SetDefaultFilter then falls back to "ALLMEETINGTYPES".
            _preferencesService.Set("MeetingFilter_MeetingTypes",
                FilterByMeetingsType.Where(s => s.IsSelected).SingleOrDefault()?.Ids ?? new List<Guid>(),
                MinoVanContext.Instance.GetLoginUserEmail);
        }

        /// <summary>
        /// The context selection is updated first. Tapping the item that is already selected
        /// returns early without changing the flag or sending the flip message. Otherwise
        /// TIMEFRAME_UNDEFINED turns the time filter off and any other title turns it on. For
        /// example, tapping TIMEFRAME_NEXT7DAYS while TIMEFRAME_UNDEFINED is selected moves the
        /// selection, sets the flag and sends the message.
        /// </summary>
        private void FilterByTimeFramesSelectionClicked(ItemTappedEventArgs filterByTimeFrames)
        {
            var selectedFilterByTimeFrames = filterByTimeFrames.Item as FilterItem;
            if (selectedFilterByTimeFrames != null)
            {
                MinoVanContext.Instance.SelectedFilterByTimeFrames = selectedFilterByTimeFrames;
                if (MakeFilterItemSelected(selectedFilterByTimeFrames, FilterByTimeFrames)) return;
            }

            if (selectedFilterByTimeFrames.Title == "TIMEFRAME_UNDEFINED")
            {
                IsFilterByMeetingTimeFrame = false;
            }
            else
            {
                IsFilterByMeetingTimeFrame = true;
            }

            // This message tells a listener to flip from the time-frame list back to the filter
            // view. The list is not refetched until ApplyFilter runs.
            MessagingCenter.Send(this, "FlipToFilterByMeetingViewFromTimeFrameView");
        }

        /// <summary>
        /// This mirrors the time-frame handler. "ALLMEETINGTYPES" turns the type filter off, any
        /// other type turns it on, and tapping the current selection returns early.
        /// </summary>
        private void FilterByMeetingTypeSelectionClicked(ItemTappedEventArgs filterByMeetingType)
        {
            var selectedFilterByMeetingType = filterByMeetingType.Item as FilterItem;
            MinoVanContext.Instance.SelectedFilterByMeetingType = selectedFilterByMeetingType;
            if (MakeFilterItemSelected(selectedFilterByMeetingType, FilterByMeetingsType)) return;

            if (selectedFilterByMeetingType.Title == "ALLMEETINGTYPES")
            {
                IsFilterByMeetingType = false;
            }
            else
            {
                IsFilterByMeetingType = true;
            }

            MessagingCenter.Send(this, "FlipToFilterByMeetingViewFromMeetingTypeView");
        }

        /// <summary>
        /// It returns true when there is nothing to do, either a null item or one that is already
        /// selected. Otherwise it deselects every item, selects the given one and returns false,
        /// which keeps exactly one item selected per list.
        /// </summary>
        private bool MakeFilterItemSelected(FilterItem selectedFilterItem, ObservableCollection<FilterItem> filterList)
        {
            if (selectedFilterItem == null || selectedFilterItem.IsSelected) return true;

            foreach (var filter in filterList)
            {
                filter.IsSelected = false;
            }

            selectedFilterItem.IsSelected = true;
            return false;
        }

        /// <summary>
        /// The view change itself is left to whoever subscribes to the "SwitchView" message from
        /// this view model.
        /// </summary>
        private void SwitchViewClicked()
        {
            MessagingCenter.Send(this, "SwitchView");
        }

        /// <summary>
        /// A new collection replaces the old one, with TIMEFRAME_UNDEFINED preselected and
        /// IsTranslate set, so the titles are shown translated. The context selection is reset to
        /// the same item, so earlier time-frame choices are discarded.
        /// </summary>
        private void FillFilterByTimeFrames()
        {
            FilterByTimeFrames = new ObservableCollection<FilterItem>
            {
                new FilterItem {Title = "TIMEFRAME_UNDEFINED", IsSelected = true, IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_UPCOMING", IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_NEXT7DAYS", IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_LAST7DAYS", IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_LASTMONTH", IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_LAST6MONTHS", IsTranslate = true},
                new FilterItem {Title = "TIMEFRAME_LASTYEAR", IsTranslate = true}
            };


            MinoVanContext.Instance.SelectedFilterByTimeFrames = FilterByTimeFrames.Where(t => t.Title == "TIMEFRAME_UNDEFINED").FirstOrDefault();
        }


        /// <summary>
        /// Meeting types come from the service when online and from the "MeetingType" cache entry
        /// otherwise. A new list always starts with the selected "ALLMEETINGTYPES" item, and one
        /// item is then added per meeting type with its title and Ids, not marked for translation.
        /// </summary>
        private async Task FillFilterByMeetingTypeAsync()
        {
            IEnumerable<MeetingType> meetingTypeTitles;
            if (MinoVanContext.Instance.CheckConnection && !MinoVanContext.Instance.OfflineModeStatus)
            {
                var meetingService = new MeetingService();
                meetingTypeTitles = await meetingService.GetMeetingTypes();

            }
            else
            {
                meetingTypeTitles = GetMeetingTypecachedData();
            }


            meetingTypeTitles = CacheHelper.Get<IEnumerable<MeetingType>>("MeetingType");
            FilterByMeetingsType = new ObservableCollection<FilterItem>();
            FilterByMeetingsType.Add(new FilterItem
            { Title = "ALLMEETINGTYPES", IsSelected = true, Ids = new List<Guid>(), IsTranslate = true });
            // When no meeting types are available, the list holds only the all-types item and the
            // context's selected type is not reset.
            if (meetingTypeTitles != null)
            {
                for (var i = 0; i < meetingTypeTitles.Count(); i++)
                {
                    FilterByMeetingsType.Add(new FilterItem
                    {
                        Title = meetingTypeTitles.ElementAt(i).Title,
                        Ids = meetingTypeTitles.ElementAt(i).Ids,
                    });
                }

                MinoVanContext.Instance.SelectedFilterByMeetingType = FilterByMeetingsType.Where(f => f.Title == "ALLMEETINGTYPES").FirstOrDefault();
            }

        }

        private IEnumerable<MeetingType> GetMeetingTypecachedData()
        {
            return CacheHelper.Get<IEnumerable<MeetingType>>("MeetingType");
        }

        /// <summary>
        /// Returns both lists and both context selections to their defaults and turns the type and
        /// time flags off. It neither fetches nor persists, so the shown list and the stored
        /// preferences stay as they were until the next apply.
        /// </summary>
        public void ResetFilterMeeting()
        {
            IsFilterByMeetingTimeFrame = false;
            IsFilterByMeetingType = false;
            foreach (var filter in FilterByTimeFrames) filter.IsSelected = filter.Title == "TIMEFRAME_UNDEFINED";
            foreach (var filter in FilterByMeetingsType) filter.IsSelected = filter.Title == "ALLMEETINGTYPES";

            MinoVanContext.Instance.SelectedFilterByTimeFrames = FilterByTimeFrames.Where(t => t.Title == "TIMEFRAME_UNDEFINED").FirstOrDefault();
            MinoVanContext.Instance.SelectedFilterByMeetingType = FilterByMeetingsType.Where(t => t.Title == "ALLMEETINGTYPES").FirstOrDefault();
        }

        /// <summary>
        /// Time frames are filled synchronously before the awaited type fetch. Both lists exist
        /// once this task completes.
        /// </summary>
        public async Task FillFilterList()
        {
            FillFilterByTimeFrames();
            await FillFilterByMeetingTypeAsync();
        }

        /// <summary>
        /// Restores the saved filter for the current user without fetching. When nothing is stored,
        /// the time filter is on with TIMEFRAME_UPCOMING, the sort is ascending and the type filter
        /// is off. A stored title that is not in FilterByTimeFrames also falls back to
        /// TIMEFRAME_UPCOMING.
        /// </summary>
        public void SetDefaultFilter()
        {
            IsFilterByMeetingTimeFrame = _preferencesService.Get("MeetingFilter_IsFilterByMeetingTimeFrame", true,
                MinoVanContext.Instance.GetLoginUserEmail);
            IsFilterSortByAscending = _preferencesService.Get("MeetingFilter_IsFilterSortByAscending", true,
                MinoVanContext.Instance.GetLoginUserEmail);
            var selectedTimeFrameTitle = _preferencesService.Get("MeetingFilter_TimeFrame", "TIMEFRAME_UPCOMING",
                MinoVanContext.Instance.GetLoginUserEmail);
            // This guards against a stored title that is no longer among the fixed time frames, so
            // exactly one time-frame item ends up selected.
            if (!FilterByTimeFrames.Any(t => t.Title == selectedTimeFrameTitle))
                selectedTimeFrameTitle = "TIMEFRAME_UPCOMING";

            foreach (var filter in FilterByTimeFrames)
                filter.IsSelected = filter.Title == selectedTimeFrameTitle;

            CurrentSkipRow = 0;

            MinoVanContext.Instance.SelectedFilterByTimeFrames = FilterByTimeFrames.Where(t => t.Title == selectedTimeFrameTitle).FirstOrDefault();

            IsFilterByMeetingType = _preferencesService.Get("MeetingFilter_IsFilterByMeetingType", false,
                MinoVanContext.Instance.GetLoginUserEmail);
            // Get<List<Guid>> is called without a default value here, so the key is checked first
            // and an empty list is used when it is absent.
            var meetingTypeIds = _preferencesService.ContainsKey("MeetingFilter_MeetingTypes",
                MinoVanContext.Instance.GetLoginUserEmail)
                ? _preferencesService.Get<List<Guid>>("MeetingFilter_MeetingTypes",
                    MinoVanContext.Instance.GetLoginUserEmail)
                : new List<Guid>();
            // An item is selected when any of its Ids appears among the stored Ids. For example,
            // stored Ids [A] select an item whose Ids are [A, B]. The all-types item has no Ids
            // and is never matched here.
            foreach (var filter in FilterByMeetingsType)
                filter.IsSelected = filter.Ids.Any(id =>
                        meetingTypeIds.Any(mid => mid == id));

            // When no stored Id matches any item, "ALLMEETINGTYPES" becomes the only selected
            // item.
            if (FilterByMeetingsType.All(f => !f.IsSelected))
            {
                foreach (var filter in FilterByMeetingsType)
                    filter.IsSelected = filter.Title == "ALLMEETINGTYPES";
            }
           

            // The context takes the first selected item, which is null only if the list holds no
            // items at all.
            MinoVanContext.Instance.SelectedFilterByMeetingType = FilterByMeetingsType.Where(t => t.IsSelected).FirstOrDefault();

        }

        /// <summary>
        /// This runs when MeetingDetailsViewModel sends "UnSelectMeetingListItems". It clears every
        /// row's selection mark and SelectedMeeting, and it needs a non-null MeetingList.
        /// </summary>
        private void UnSelectedListItems()
        {
            foreach (var meeting in MeetingList)
            {
                meeting.IsSelected = false;
            }
            SelectedMeeting = null;
        }

        /// <summary>
        /// MessagingCenter delivers a message only when the sender type and argument type match the
        /// ones subscribed, so each handler listens to one specific sender type. Each subscription
        /// here has a matching Unsubscribe in UnSubscribeMessagCenter.
        /// </summary>
        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<App, string>(this, "OpenSelectedMeetingFromLink",
                async (sender, stringMeetingId) =>
                {
                    // The deep link carries the meeting Id as text. Guid.Parse throws
                    // FormatException for text that is not a GUID.
                    await OpenSelectedMeetingFromLink(Guid.Parse(stringMeetingId));
                });
            MessagingCenter.Subscribe<MeetingDetailsViewModel>(this, "UnSelectMeetingListItems",
                (MeetingDetailsViewModel sender) => { UnSelectedListItems(); });

            // The connection and offline-mode handlers both recompute the combined flag from the
            // two stored values. For example, with internet lost and offline mode off, the result
            // is true.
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

            // Orientation changes resize the rows only on phones. Landscape uses star rows of 1 to
            // 9, and portrait uses a fixed 50-unit header with the body taking the rest. Tablets
            // and desktops keep the heights set in SetDefaultValues.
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
        /// Each call must use the same generic sender and argument types as its Subscribe call, or
        /// that handler would stay registered.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<App, string>(this, "OpenSelectedMeetingFromLink");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel>(this, "UnSelectMeetingListItems");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext, bool>(this, "IsOfflineMode");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
        }

        /// <summary>
        /// After Dispose, the instance receives none of the five messages.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }
    }
}
