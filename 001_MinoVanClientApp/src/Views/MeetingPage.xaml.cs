/*
 * Hosts a horizontal row of meeting panels inside one scroll container, and shows, sizes, scrolls
 * to and lazily loads each panel when the navigation service asks. The constructor gives the
 * service callbacks for opening and closing panels and for scrolling to several of them, so later
 * calls from the service drive the layout. Each panel's width comes from one of six notifying
 * width properties. A width is zero when its panel is hidden, the full device width in portrait,
 * and a fixed width per idiom in landscape. OnAppearing reopens the service's active views,
 * subscribes to messages and loads the meeting list the first time; OnDisappearing removes the
 * subscriptions and the display-change handler.
 */
using System;
using Xamarin.Forms;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.Control;

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingPage : ContentPage
    {
        /// <summary>
        /// Holds the callback slots this page fills in, the AllActiveViews list reopened on
        /// appearing, and the scroll request made after widths are set.
        /// </summary>
        private readonly ViewNavigationService _viewNavigationService;
        /// <summary>
        /// Acts as the BindingContext and supplies the landscape state: the IsLandScapeMode flag,
        /// GetViewWidth and the default values for each orientation.
        /// </summary>
        private readonly ContainerViewModel _containerViewModel;
        private double _container_MeetingList_SearchViewWidth;
        #region ViewsWidths
        /// <summary>
        /// Backing fields for the panel widths; zero is written whenever the matching panel is
        /// hidden.
        /// </summary>
        private double _meetingDetailWidth;
        private double _meetingTaskDetailsWidth;
        private double _meetingDecisionDetailsWidth;
        /// <summary>
        /// Shared by the type history, all open tasks and users on group panels, so whichever of
        /// them was opened or closed last sets the width for all three.
        /// </summary>
        private double _meetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth;
        /// <summary>
        /// Shared by the topic detail and all attachments panels.
        /// </summary>
        private double _meetingAllAttachmentsAndTopicDetailWidth;
        #endregion ViewsWidths

        #region ViewsWidthsProperty
        /// <summary>
        /// The setter skips unchanged values, so OnPropertyChanged fires only on a real change;
        /// every width property below follows this pattern.
        /// </summary>
        public double MeetingTaskDetailsWidth
        {
            get => _meetingTaskDetailsWidth;
            set
            {
                if (_meetingTaskDetailsWidth.Equals(value))
                    return;

                _meetingTaskDetailsWidth = value;

                OnPropertyChanged(nameof(MeetingTaskDetailsWidth));
            }
        }

        public double MeetingDecisionDetailsWidth
        {
            get => _meetingDecisionDetailsWidth;
            set
            {
                if (_meetingDecisionDetailsWidth.Equals(value))
                    return;

                _meetingDecisionDetailsWidth = value;

                OnPropertyChanged(nameof(MeetingDecisionDetailsWidth));
            }
        }

        public double MeetingDetailWidth
        {
            get => _meetingDetailWidth;
            set
            {
                if (_meetingDetailWidth.Equals(value)) return;

                _meetingDetailWidth = value;

                OnPropertyChanged(nameof(MeetingDetailWidth));
            }
        }

        public double MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth
        {
            get => _meetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth;
            set
            {
                if (_meetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth.Equals(value))
                    return;

                _meetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = value;

                OnPropertyChanged(nameof(MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth));
            }
        }
        public double Container_MeetingList_SearchViewWidth
        {
            get => _container_MeetingList_SearchViewWidth;
            set
            {
                // Uses == where the properties above use Equals; the two differ only for NaN,
                // where == is false, so assigning NaN again still raises the notification here.
                if (_container_MeetingList_SearchViewWidth == value)
                    return;

                _container_MeetingList_SearchViewWidth = value;

                OnPropertyChanged(nameof(Container_MeetingList_SearchViewWidth));
            }
        }

        public double MeetingAllAttachmentsAndTopicDetailWidth
        {
            get => _meetingAllAttachmentsAndTopicDetailWidth;
            set
            {
                if (_meetingAllAttachmentsAndTopicDetailWidth == value)
                    return;

                _meetingAllAttachmentsAndTopicDetailWidth = value;

                OnPropertyChanged(nameof(MeetingAllAttachmentsAndTopicDetailWidth));
            }
        }
        #endregion ViewsWidthsProperty
        public MeetingPage()
        {
            // Services are resolved before InitializeComponent so that the BindingContext is
            // already in place when the XAML is built.
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _containerViewModel = DependencyService.Resolve<ContainerViewModel>();
            // The resource is looked up by key, and the as cast leaves ControlTemplate null if the
            // resource is not a ControlTemplate.
            ControlTemplate = Application.Current.Resources["SolroRenContainerTemplate"] as ControlTemplate;
            BindingContext = _containerViewModel;
            // The named panels and ScrollViewContainer exist only after this call; the callbacks
            // registered below read them when they are invoked.
            InitializeComponent();
            OpenAndCloseViews();
            ScrollToLastMeetingView();
            ScrollToLastMeetingDetail();
            ScrollToLastTopicgDetail();
            ScrollToMeetingList();
            ScrollOnScrollToAllOpenTasksView();
            // Runs last because it reads the panels' IsVisible values and asks the service to
            // scroll, both of which need every callback already in place.
            SetDefaultWidth();
        }

        /// <summary>
        /// Chooses the mode from the physical orientation alone. It sets the view model defaults
        /// first, then the widths, then the scroll request. It runs at construction and on every
        /// display change.
        /// </summary>
        private void SetDefaultWidth()
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _containerViewModel.SetDefaultValuesOnLandscapeMode();
                ViewsWidthLandScapeMode();
            }

            else
            {
                _containerViewModel.SetDefaultValuesOnPortraitMode();
                ViewsWidthPortraitMode();
            }
                
            // The scroll is requested in both orientations, after the widths have changed.
            _viewNavigationService.ScrollToLastViewMeeting();
        }
        private void ScrollToLastMeetingView()
        {
            // Scrolls so the end of the whole grid is in view; unlike the three detail scroll
            // callbacks below, this one is not wrapped in a main-thread call.
            _viewNavigationService.OnScrollToLastViewMeeting = async () =>
            {
                await ScrollViewContainer.ScrollToAsync(MinoVanGridContainer, ScrollToPosition.End, true);
            };
        }
        private void ScrollOnScrollToAllOpenTasksView()
        {
            _viewNavigationService.OnScrollToAllOpenTasks = async () =>
            {
                // Only scrolls to the all open tasks panel; the panel's visibility and width are
                // set by OnOpenView alone.
                await ScrollViewContainer.ScrollToAsync(LazyMeetingAllOpenTasksView, ScrollToPosition.End, true);

            };
        }
        private void ScrollToLastTopicgDetail()
        {
            _viewNavigationService.OnScrollToTopicDetail = async () =>
            {
                // Each of these wrapped callbacks marshals to the main thread, so the service can
                // call them from any thread, and the returned task completes when the animated
                // scroll finishes.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await ScrollViewContainer.ScrollToAsync(LazyMeetingTopicDetailView, ScrollToPosition.End, true);
                });
            };
        }
        private void ScrollToMeetingList()
        {
            _viewNavigationService.OnScrollToMeetingList = async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Aligns the list panel's start rather than its end, unlike the other scroll
                    // callbacks.
                    await ScrollViewContainer.ScrollToAsync(Container_MeetingList_SearchView, ScrollToPosition.Start, true);
                });
            };
        }
        private void ScrollToLastMeetingDetail()
        {
            _viewNavigationService.OnScrollToMeetingDetail = async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await ScrollViewContainer.ScrollToAsync(LazyMeetingDetailView, ScrollToPosition.End, true);
                });
            };
        }
        /// <summary>
        /// On open, each branch makes its panel visible, sets its width, scrolls to the panel's end
        /// and loads the panel's content once. On close, the panel is hidden and its width is
        /// zeroed. A value that no branch matches changes nothing.
        /// </summary>
        private void OpenAndCloseViews()
        {
            _viewNavigationService.OnOpenView = async (viewToOpen) =>
            {
                // The list panel branch only shows and sizes the panel; it neither scrolls nor
                // loads lazily.
                if (viewToOpen == MinoVanViews.Container_MeetingList_SearchView)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        Container_MeetingList_SearchView.IsVisible = true;
                        // A landscape width needs both the physical orientation and the view
                        // model's IsLandScapeMode flag; if either is false the panel takes the
                        // full DeviceWidth. The arguments 400 and 340 match the desktop and tablet
                        // list widths in ViewsWidthLandScapeMode.
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                                Container_MeetingList_SearchViewWidth = _containerViewModel.GetViewWidth(400, 340);
                        else
                            Container_MeetingList_SearchViewWidth = MinoVanContext.Instance.DeviceWidth;
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingHistoryView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // Visibility and width are set before the scroll, so the target already
                        // has its final size when the container scrolls to it.
                        LazyMeetingTypeHistoryView.IsVisible = true;
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = _containerViewModel.GetViewWidth(400, 340);
                        else
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingTypeHistoryView, ScrollToPosition.End, true);
                        // IsLoaded guards the load, so reopening a panel that is already loaded
                        // only shows it and scrolls to it.
                        if (!LazyMeetingTypeHistoryView.IsLoaded)
                        {
                            await LazyMeetingTypeHistoryView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingTaskDetailView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingTaskDetailView.IsVisible = true;
                        // Both arguments are 400 because task details use the same width on
                        // desktop and tablet, as in ViewsWidthLandScapeMode.
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingTaskDetailsWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            MeetingTaskDetailsWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingTaskDetailView, ScrollToPosition.End, true);
                        if (!LazyMeetingTaskDetailView.IsLoaded)
                        {
                            await LazyMeetingTaskDetailView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingDecisionDetailView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingDecisionDetailView.IsVisible = true;
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingDecisionDetailsWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            MeetingDecisionDetailsWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingDecisionDetailView, ScrollToPosition.End, true);
                        if (!LazyMeetingDecisionDetailView.IsLoaded)
                        {
                            await LazyMeetingDecisionDetailView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingAllOpenTasksView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingAllOpenTasksView.IsVisible = true;
                        // Writes the width that is shared with the type history and users on group
                        // panels.
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = _containerViewModel.GetViewWidth(400, 340);
                        else
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingAllOpenTasksView, ScrollToPosition.End, true);
                        if (!LazyMeetingAllOpenTasksView.IsLoaded)
                        {
                            await LazyMeetingAllOpenTasksView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingDetailsView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingDetailView.IsVisible = true;
                        // Meeting detail is the widest panel: 800 and 600 match the desktop and
                        // tablet detail widths.
                        if(DeviceDisplay.MainDisplayInfo.Orientation== DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingDetailWidth = _containerViewModel.GetViewWidth(800, 600);
                        else
                            MeetingDetailWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingDetailView, ScrollToPosition.End, true);
                        if (!LazyMeetingDetailView.IsLoaded)
                        {
                            await LazyMeetingDetailView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingUsersOnGroupView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingUsersOnGroupView.IsVisible = true;
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = _containerViewModel.GetViewWidth(400, 340);
                        else
                            MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingUsersOnGroupView, ScrollToPosition.End, true);
                        if (!LazyMeetingUsersOnGroupView.IsLoaded)
                        {
                            await LazyMeetingUsersOnGroupView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingTopicDetailView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingTopicDetailView.IsVisible = true;
                        // Topic detail and all attachments write the same width property.
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingAllAttachmentsAndTopicDetailWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            MeetingAllAttachmentsAndTopicDetailWidth  = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingTopicDetailView, ScrollToPosition.End, true);
                        if (!LazyMeetingTopicDetailView.IsLoaded)
                        {
                            await LazyMeetingTopicDetailView.LoadViewAsync();
                        }
                    });
                }
                else if (viewToOpen == MinoVanViews.LazyMeetingAllAttachmentsView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyMeetingAllAttachmentsView.IsVisible = true;
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            MeetingAllAttachmentsAndTopicDetailWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            MeetingAllAttachmentsAndTopicDetailWidth = MinoVanContext.Instance.DeviceWidth;
                        await ScrollViewContainer.ScrollToAsync(LazyMeetingAllAttachmentsView, ScrollToPosition.End, true);

                        if (!LazyMeetingAllAttachmentsView.IsLoaded)
                        {
                            await LazyMeetingAllAttachmentsView.LoadViewAsync();
                        }
                    });
                }
            };

            // Unlike OnOpenView, this callback is synchronous with no main-thread wrapper. It uses
            // separate ifs, so the value is tested against every panel.
            _viewNavigationService.OnCloseView = (viewToClose) =>
            {
                if (viewToClose == MinoVanViews.Container_MeetingList_SearchView)
                {
                    Container_MeetingList_SearchView.IsVisible = false;
                    Container_MeetingList_SearchViewWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingAllOpenTasksView)
                {
                    LazyMeetingAllOpenTasksView.IsVisible = false;
                    MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = 0;

                }
                if (viewToClose == MinoVanViews.LazyMeetingDetailsView)
                {
                    LazyMeetingDetailView.IsVisible = false;
                    MeetingDetailWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingHistoryView)
                {
                    LazyMeetingTypeHistoryView.IsVisible = false;
                    // Closing type history also hides users on group, whose width is the same
                    // property that is zeroed below.
                    if (LazyMeetingUsersOnGroupView.IsVisible)
                    {
                        LazyMeetingUsersOnGroupView.IsVisible = false;
                    }
                    MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingUsersOnGroupView)
                {
                    LazyMeetingUsersOnGroupView.IsVisible = false;
                    MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingTopicDetailView)
                {
                    LazyMeetingTopicDetailView.IsVisible = false;
                    MeetingAllAttachmentsAndTopicDetailWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingAllAttachmentsView)
                {
                    LazyMeetingAllAttachmentsView.IsVisible = false;
                    MeetingAllAttachmentsAndTopicDetailWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingDecisionDetailView)
                {
                    LazyMeetingDecisionDetailView.IsVisible = false;
                    MeetingDecisionDetailsWidth = 0;
                }
                if (viewToClose == MinoVanViews.LazyMeetingTaskDetailView)
                {
                    LazyMeetingTaskDetailView.IsVisible = false;
                    MeetingTaskDetailsWidth = 0;
                }
            };
        }
       /// <summary>
       /// Gives every visible panel the full DeviceWidth and every hidden one zero. For example,
       /// with DeviceWidth 390 and only the list and detail panels visible, both get 390 and the
       /// other four widths get 0. The assignments are queued to the main thread, so they take
       /// effect after this method returns.
       /// </summary>
       private void ViewsWidthPortraitMode()
        {
            var pageWidth = MinoVanContext.Instance.DeviceWidth;
            
            Device.BeginInvokeOnMainThread(() =>
            {
                Container_MeetingList_SearchViewWidth = Container_MeetingList_SearchView.IsVisible ? pageWidth : 0;
                MeetingDetailWidth = LazyMeetingDetailView.IsVisible ? pageWidth : 0;
                MeetingTaskDetailsWidth = LazyMeetingTaskDetailView.IsVisible ? pageWidth : 0;
                MeetingDecisionDetailsWidth = LazyMeetingDecisionDetailView.IsVisible ? pageWidth : 0;
                // A shared width stays full while either of its panels is visible.
                MeetingAllAttachmentsAndTopicDetailWidth = LazyMeetingAllAttachmentsView.IsVisible || LazyMeetingTopicDetailView.IsVisible ? pageWidth : 0;
                MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth =
                LazyMeetingTypeHistoryView.IsVisible || LazyMeetingAllOpenTasksView.IsVisible ||
                LazyMeetingUsersOnGroupView.IsVisible ? pageWidth : 0;
            });
        }
        /// <summary>
        /// Sets fixed widths by idiom, directly and without queuing to the main thread. Idioms
        /// other than Desktop and Tablet match no case and keep their current widths.
        /// </summary>
        private void ViewsWidthLandScapeMode()
        {

            switch (Device.Idiom)
            {
                
                case TargetIdiom.Desktop:
                    // When DeviceWidth is exactly 947, fixed widths are set regardless of each
                    // panel's visibility; list plus detail gives 152 + 795 = 947, the full width.
                    if (MinoVanContext.Instance.DeviceWidth == 947)
                    {
                        Container_MeetingList_SearchViewWidth = 152;
                        MeetingDetailWidth = 795;
                        MeetingTaskDetailsWidth = 947;
                        MeetingDecisionDetailsWidth = 947;
                        MeetingAllAttachmentsAndTopicDetailWidth = 947;
                        MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth =  947;
                    }
                    else
                    {
                        // Otherwise a visible panel gets 400 (800 for meeting detail) and a hidden
                        // panel gets 0; with list and detail visible, the row totals 1200.
                        Container_MeetingList_SearchViewWidth = Container_MeetingList_SearchView.IsVisible ? 400 : 0;
                        MeetingDetailWidth = LazyMeetingDetailView.IsVisible ? 800 : 0;
                        MeetingTaskDetailsWidth = LazyMeetingTaskDetailView.IsVisible ? 400 : 0;
                        MeetingDecisionDetailsWidth = LazyMeetingDecisionDetailView.IsVisible ? 400 : 0;
                        MeetingAllAttachmentsAndTopicDetailWidth = LazyMeetingTopicDetailView.IsVisible || LazyMeetingAllAttachmentsView.IsVisible ? 400 : 0;
                        MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth =
                        LazyMeetingAllOpenTasksView.IsVisible || LazyMeetingTypeHistoryView.IsVisible ||
                        LazyMeetingUsersOnGroupView.IsVisible ? 400 : 0;
                    }
                    break;
                case TargetIdiom.Tablet:
                    // Tablet widths are 340 for the list and the shared history panel, 600 for
                    // detail and 400 for the rest; with list and detail visible, the row totals
                    // 940.
                    Container_MeetingList_SearchViewWidth = Container_MeetingList_SearchView.IsVisible ? 340 : 0;
                    MeetingDetailWidth = LazyMeetingDetailView.IsVisible ? 600 : 0;
                    MeetingTaskDetailsWidth = LazyMeetingTaskDetailView.IsVisible ? 400 : 0;
                    MeetingDecisionDetailsWidth = LazyMeetingDecisionDetailView.IsVisible ? 400 : 0;
                    MeetingAllAttachmentsAndTopicDetailWidth = LazyMeetingTopicDetailView.IsVisible || LazyMeetingAllAttachmentsView.IsVisible ? 400 : 0;
                    MeetingTypeHistoryAndAllOpenTasksAndUserOnGroupViewWidth =
                    LazyMeetingAllOpenTasksView.IsVisible || LazyMeetingTypeHistoryView.IsVisible ||
                    LazyMeetingUsersOnGroupView.IsVisible ? 340 : 0;
                    break;
            }
        }
        static double GetScreenHeight()
        {
            // Converts the main display's pixel height to device-independent units by dividing by
            // density; for example, 2400 pixels at density 3 gives 800.
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var screenHeight = mainDisplayInfo.Height;
            var appHeight = screenHeight / mainDisplayInfo.Density;
            return appHeight;
        }
        private void SubscribeMessagCenter()
        {
            // Both subscriptions use this page as subscriber, so UnSubscribeMessagCenter, with the
            // same sender types and message names, removes exactly these two.
            MessagingCenter.Subscribe<MeetingDetailsViewModel>(this, "ScrollToMeetingListView", async (sender) =>
            {
                // MakeVisible scrolls only as far as needed to show the list panel, unlike the
                // Start alignment used by OnScrollToMeetingList.
                await ScrollViewContainer.ScrollToAsync(Container_MeetingList_SearchView, ScrollToPosition.MakeVisible, true);
            });
            MessagingCenter.Subscribe<ContainerViewModel>(this, "DisposeAllMeetingViews", (sender) =>
            {
                DisposeAllViewOnMeetingPage();
            });
        }
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel>(this, "ScrollToMeetingListView");
            MessagingCenter.Unsubscribe<ContainerViewModel>(this, "DisposeAllMeetingViews");
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the += in OnAppearing, so repeated appearances do not stack handlers and
            // display changes stop resizing a page that has disappeared.
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
            UnSubscribeMessagCenter();
        }
        /// <summary>
        /// An async void override: base.OnAppearing runs first, then on every appearance the
        /// display handler, the reopening, the subscriptions and the list load follow in this
        /// order.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
            // Returning from the PDF viewer skips the reopening; the check compares the previous
            // page name with the full type name as a string.
            if (NavigationStateContext.NavigationState.PreviousPageName != "MinoVan.Client.App.Views.PdfViewerPage")
            {
                // Active views are reopened one at a time, each awaited before the next, so
                // widths, scrolls and loads follow the service's list order.
                foreach (var view in _viewNavigationService.AllActiveViews)
                {
                    await _viewNavigationService.OnOpenView(view);
                }
            }

            SubscribeMessagCenter();
            var _meetingListViewModel = DependencyService.Resolve<MeetingListViewModel>();
            // A null MeetingList marks the first load; later appearances skip filling the filters
            // and applying the default filter.
            if(_meetingListViewModel.MeetingList == null)
            {
                await _meetingListViewModel.FillFilterList();
                // Sent only after FillFilterList completes, so subscribers receive it once the
                // filter list is filled.
                MessagingCenter.Send(this, "FillDefaultSearchFilterValue");
                // When the page was opened from a link, the default filter is neither set nor
                // applied.
                if (!MinoVanContext.Instance.OpenFromLink)
                {
                    _meetingListViewModel.SetDefaultFilter();
                    _meetingListViewModel.ApplyFilterCommand.Execute(null);
                }
            }
            // The link counts for this appearing only; a later sign-in loads the list again.
            MinoVanContext.Instance.OpenFromLink = false;
            // Set on every appearance, whether or not the list was loaded this time.
            _containerViewModel.IsMeetingListViewVisible = true;
        }
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            // Each orientation or display change reruns the defaults, the width calculation and
            // the scroll request.
            SetDefaultWidth();
        }
        /// <summary>
        /// Disposes the eight lazily loaded panels but not the list panel; it runs when the
        /// DisposeAllMeetingViews message arrives.
        /// </summary>
        private void DisposeAllViewOnMeetingPage()
        {
            LazyMeetingDetailView.Dispose();
            LazyMeetingTypeHistoryView.Dispose();
            LazyMeetingAllOpenTasksView.Dispose();
            LazyMeetingUsersOnGroupView.Dispose();
            LazyMeetingAllAttachmentsView.Dispose();
            LazyMeetingTopicDetailView.Dispose();
            LazyMeetingTaskDetailView.Dispose();
            LazyMeetingDecisionDetailView.Dispose();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so Xamarin.Forms does not
            // pop this page.
            return true;
        }
    }
}
