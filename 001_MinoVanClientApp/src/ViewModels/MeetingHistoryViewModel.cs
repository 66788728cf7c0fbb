/*
 * A view model for a meeting-history panel. It takes the current meeting type id and title,
 * orientation and connectivity from MessagingCenter messages and loads history items for that
 * type, from a service when online or from a cache when offline. Tapping a minutes item resolves
 * its users and checks local storage, then either opens the PDF viewer or starts a download whose
 * callbacks update the item's progress. Subscriptions are made in the constructor and removed only
 * in Dispose, so the owner must dispose the instance to stop its handlers.
 */
using MinoVan.Client.App.Converters;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Utilities;
using MinoVan.Client.App.WebCallbackServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using MinoVan.Models.Shared.Enums;
namespace MinoVan.Client.App.ViewModels
{
    public class MeetingHistoryViewModel : BasePropertyChanged, IDisposable
    {
        private IPreferencesService _preferencesService;
        private readonly ViewNavigationService _viewNavigationService;
        private FileStorageService _fileStorageService;
        private ISecureStorageService _secureStorage;
        private INavigationService _navigationService;
        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private Guid _currentMeetingTypeId;
        private string _currentMeetingTypeTitle;
        private bool _isAllHistoryLoading;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        private bool _isMeetingHistoryFilterVisible;

        private ObservableCollection<MeetingTypeHistoryItem> _allHistoryItems;

        /// <summary>
        /// Unlike the guarded setters below, this raises a change notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool HaveInternet { get => _haveInternet; set 
            {
                _haveInternet = value;
                OnPropertyChanged(nameof(HaveInternet));
            } }
        public bool IsMeetingHistoryFilterVisible { get => _isMeetingHistoryFilterVisible; set 
            {
                _isMeetingHistoryFilterVisible = value;
                OnPropertyChanged(nameof(IsMeetingHistoryFilterVisible));
            } }

        public GridLength ViewHeaderHeight
        {
            get
            {
                return _viewHeaderHeight;
            }
            set
            {
                // GridLength equality compares both the value and the unit type, so 1 Star and 1
                // Absolute count as different and each raises a notification.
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
        public string CurrentMeetingTypeTitle { get => _currentMeetingTypeTitle; set 
            {
                _currentMeetingTypeTitle = value;
                OnPropertyChanged(nameof(CurrentMeetingTypeTitle));
            } }
        public Guid CurrentMeetingTypeId { get => _currentMeetingTypeId; set 
            {
                // The guard means a repeated message carrying the same id raises nothing; setting
                // the id alone does not reload history.
                if (_currentMeetingTypeId == value) return;
               
                _currentMeetingTypeId = value;
                OnPropertyChanged(nameof(CurrentMeetingTypeId));
            } }

        public bool IsAllHistoryLoading { get => _isAllHistoryLoading; set 
            {
                if (_isAllHistoryLoading == value) return;
                _isAllHistoryLoading = value;
                OnPropertyChanged(nameof(IsAllHistoryLoading));
            } }
        public bool IsLandScapeMode { get => _isLandScapeMode; set 
            {
                if (_isLandScapeMode == value) return;
                _isLandScapeMode = value;
                OnPropertyChanged(nameof(IsLandScapeMode));
            } }

        public ObservableCollection<MeetingTypeHistoryItem> AllHistoryItems
        {
            get => _allHistoryItems;
            set
            {
                _allHistoryItems = value;
                OnPropertyChanged(nameof(AllHistoryItems));
            }
        }

        public IAsyncCommand RefreshMeetingTypeHistoryCommand { get; set; }
        public IAsyncCommand MeetingTypeHistoryBackButtonCommand { get; set; }
        public IAsyncCommand<ItemTappedEventArgs> HistoryItemSelectedCommand { get; set; }
        public Command CloseMeetingTypeHistoryCommand { get; set; }

        private bool IsDisposed = false;


        /// <summary>
        /// The constructor creates the collection before any binding reads it, then builds the
        /// commands. It unsubscribes before subscribing so this instance never holds more than one
        /// handler per message.
        /// </summary>
        public MeetingHistoryViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _fileStorageService = new FileStorageService();
            _secureStorage = DependencyService.Resolve<ISecureStorageService>();
            AllHistoryItems = new ObservableCollection<MeetingTypeHistoryItem>();
            InitialAllCommand();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            SetDefaultValues();
        }

        private void SetDefaultValues()
        {
            // Phones fall to the default case, so both heights keep their default struct value
            // until an orientation message sets them. On desktop, 0.6 and 9.4 stars give the
            // header 6% of the height.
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
                default:
                    break;
            }
            // This is only the starting value; later changes arrive through the IsAppHaveInternet
            // message.
            HaveInternet = MinoVanContext.Instance.CheckConnection;
        }
        private void InitialAllCommand()
        {
            RefreshMeetingTypeHistoryCommand = new AsyncCommand(RefreshMeetingTypeHistoryClicked);
            MeetingTypeHistoryBackButtonCommand = new AsyncCommand(MeetingTypeHistoryBackButtonClicked);
            CloseMeetingTypeHistoryCommand = new Command(CloseMeetingTypeHistoryClicked);
            HistoryItemSelectedCommand = new AsyncCommand<ItemTappedEventArgs>(async (itemTappedEventArgs) => await HistoryItemSelectedClicked(itemTappedEventArgs));
        }
        private async Task HistoryItemSelectedClicked(ItemTappedEventArgs tappedEventArgs)
        {
            // Taps on anything other than a history item, or on items whose output type is not
            // Minutes, do nothing.
            if (tappedEventArgs.ItemData is MeetingTypeHistoryItem meetingTypeHistoryItem)
            {

                if (meetingTypeHistoryItem.MeetingOutputType == MeetingOutputType.Minutes)
                {
                    // Users of the meeting already in context are reused only when the tapped item
                    // belongs to it; any other meeting's users are fetched by id. Guid.Parse
                    // throws if MeetingId is not a valid Guid string.
                    var users = MinoVanContext.Instance.CurrentMeeting.AllUsers;
               
                    if (Guid.Parse(meetingTypeHistoryItem.MeetingId) != MinoVanContext.Instance.CurrentMeeting.Id)
                    {
                        UserService userService = new UserService();
                        users = await userService.GetAllUserByMeetingId(Guid.Parse(meetingTypeHistoryItem.MeetingId));
                    }
                     
                    FileDetail fileDetail = SetMinuteFileDetails(meetingTypeHistoryItem,users);

                    var isFilteDownloaded = await _fileStorageService.CheckFileExists(fileDetail);
                    if (isFilteDownloaded)
                    {
                        // The viewer is not pushed again when it is already the current page.
                        if (NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                            await _navigationService.OpenFileOnPdfViewer(fileDetail);
                    }
                    else
                    {
                        await DownloadFile(meetingTypeHistoryItem, fileDetail);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the file descriptor from the item's meeting id, title and tenant together with
        /// the resolved user list. Both the existence check and the download use it.
        /// </summary>
        private FileDetail SetMinuteFileDetails(MeetingTypeHistoryItem meetingTypeHistoryItem, List<User> users)
        {
            return new FileDetail
                (Guid.Parse(meetingTypeHistoryItem.MeetingId), meetingTypeHistoryItem.MeetingTitle, null,
                true, meetingTypeHistoryItem.TenantId, users);

        }

        private async Task DownloadFile(MeetingTypeHistoryItem meetingTypeHistoryItem, FileDetail fileDetail)
        {
            // A download is not started while this file name is listed in LoadingAttachment, which
            // avoids a second download of the same file.
            if (MinoVanContext.Instance.LoadingAttachment.Contains(fileDetail.FileName))
                return;

            DownloadManager downloadHelper = new DownloadManager();
            // Progress arrives as a percentage and is scaled to a fraction; for example, 45
            // becomes 0.45.
            downloadHelper.OnProgressUpdate = (progress) =>
            {
                meetingTypeHistoryItem.IsProgressVisible = true;
                meetingTypeHistoryItem.DownloadProgress = progress.Percentage / 100d;
            };
            downloadHelper.OnCompleted = async (result) =>
            {
                // The progress bar is hidden either way; progress reads complete only when the
                // file was saved.
                meetingTypeHistoryItem.IsProgressVisible = false;
                if (result.FileSaved)
                    meetingTypeHistoryItem.DownloadProgress = 100;
                // The flag comes from a fresh storage check rather than from the download result,
                // so it reflects whether the file is really present.
                meetingTypeHistoryItem.IsFileDownLoaded = await _fileStorageService.CheckFileExists(fileDetail);
                if (meetingTypeHistoryItem.IsFileDownLoaded && NavigationStateContext.NavigationState.CurrentPageName != "MinoVan.Client.App.Views.PdfViewerPage")
                    await _navigationService.OpenFileOnPdfViewer(fileDetail);
                // The notification is sent whatever the outcome, so listeners re-check the
                // download state even after a failure.
                MessagingCenter.Send(this, "CheckIsMinutesDownloaded");
            };
            // An expired token is refreshed before the access token is read, so the download
            // request carries the current token.
            var checkTokenIsExpired = await MinoVanContext.Instance.CheckTokenIsExpired();
            if (checkTokenIsExpired)
            {
                MinoVanService minovanService = new MinoVanService();
                await minovanService.RefreshToken();
            }
            var accessToken = await MinoVanContext.Instance.GetAccessToken();
            string idProperty = "meetingId";
            DownloadInfo downloadInfo = downloadHelper.SetMinutesInfo(fileDetail, accessToken, idProperty);
            // Both callbacks are assigned above before the download starts, so early progress or
            // completion events have handlers.
            downloadHelper.StartDownload(downloadInfo);

        }

        public async Task GetHistoryOnMeeting()
        {
            // The cache key embeds the meeting type id, for example History_By_MeetingTypeId_
            // followed by the Guid. When offline with an expired cache, nothing happens and the
            // current list stays.
            if (!MinoVanContext.Instance.CheckConnection && !CacheHelper.IsExpired($"History_By_MeetingTypeId_{CurrentMeetingTypeId}"))
            {
                // Replacing the whole collection, instead of filling it, raises AllHistoryItems so
                // the view rebinds.
                AllHistoryItems = new ObservableCollection<MeetingTypeHistoryItem>(CacheHelper.Get<IEnumerable<MeetingTypeHistoryItem>>($"History_By_MeetingTypeId_{CurrentMeetingTypeId}"));
                return;
            }
            // When online, the service is always asked and the cache is not read. A null result
            // keeps the previous items, and the loading flag brackets only the service call.
            if (MinoVanContext.Instance.CheckConnection)
            {
                IsAllHistoryLoading = true;
                HistoryService historyService = new HistoryService();
                var returnHistories = await historyService.GetMeetingHistoryByMeetingTypeId(CurrentMeetingTypeId);
                if (returnHistories!=null)
                    AllHistoryItems = returnHistories.ToObservableCollection();
                IsAllHistoryLoading = false;
            }
        }

        private async Task MeetingTypeHistoryBackButtonClicked()
        {
            // The panel scrolls back to the meeting detail first and then closes this view.
            await _viewNavigationService.ScrollToMeetingDetailAsync();
            CloseMeetingTypeHistoryClicked();
        }

        private void CloseMeetingTypeHistoryClicked()
        {
            _viewNavigationService.CloseView(MinoVanViews.LazyMeetingHistoryView);
        }

        private async Task RefreshMeetingTypeHistoryClicked()
        {
            await GetHistoryOnMeeting();
        }

        private void SubscribeMessagCenter()
        {
            // Each subscription is typed by sender, so only messages sent by the named sender type
            // with a matching argument type reach these handlers.
            MessagingCenter.Subscribe<MeetingDetailsViewModel, Guid>(this, "CurrentMeetingTypeId", (sender, currentMeetingTypeId) =>
            {
                CurrentMeetingTypeId = currentMeetingTypeId;
            });
            MessagingCenter.Subscribe<MeetingDetailsViewModel, string>(this, "CurrentMeetingTypeTitle", (sender, currentMeetingTypeTitle) =>
            {
                CurrentMeetingTypeTitle = currentMeetingTypeTitle;
            });
            // Orientation changes resize only phones. Landscape gives a 1:9 star split, and
            // portrait gives a fixed 50-unit header with the body taking the rest; desktop and
            // tablet keep the ratios set at construction.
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
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
            });
        }

        private void UnSubscribeMessagCenter()
        {
            // Each call must match its subscription's sender type, argument type and message name,
            // or that handler stays registered.
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, Guid>(this, "CurrentMeetingTypeId");
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel, string>(this, "CurrentMeetingTypeTitle");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
        }

        /// <summary>
        /// Removing the subscriptions here stops the messaging handlers from updating this instance
        /// after it is disposed.
        /// </summary>
        public void Dispose()
        {
            UnSubscribeMessagCenter();
            IsDisposed = true;
        }

    }
}
