/*
 * Backs the account screen. It tracks which language check mark is shown, the connection and
 * offline-mode flags, and the header and body row heights, and it exposes commands that close the
 * change-language and change-password sub-views. The constructor resolves services, builds the
 * commands, unsubscribes and then resubscribes its MessagingCenter handlers, and finally seeds its
 * state from the device idiom and from MinoVanContext. The orientation, internet and offline-mode
 * messages update the same flags that the offline-toggle command reads. After each of these
 * updates, IsOfflineModeOrNoInternet is recomputed as "offline mode on or no connection". Dispose
 * removes the subscriptions.
 */
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Services;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace MinoVan.Client.App.ViewModels
{
    public class AccountViewModel : BasePropertyChanged, IDisposable
    {
        IPreferencesService _preferencesService { get; set; }
        private readonly ViewNavigationService _viewNavigationService;

        #region properties

        private GridLength _viewHeaderHeight;
        private GridLength _viewBodyHeight;
        private bool _isLandScapeMode;
        private bool _haveInternet;
        /// <summary>
        /// Combined flag that is true when offline mode is on or there is no connection.
        /// SetDefaultValues, the two status message handlers and InternetChangeStatusClicked keep
        /// it in step with its two inputs.
        /// </summary>
        private bool _isOfflineModeOrNoInternet;
        private bool _isOfflineMode;
        private bool _isLanguageChanged;
        private bool _englishLanguageIsCheckVisible;
        private bool _dutchLanguageNameIsCheckVisible;
        public bool EnglishLanguageIsCheckVisible
        {
            get => _englishLanguageIsCheckVisible;
            set
            {
                if (_englishLanguageIsCheckVisible.Equals(value))
                    return;
                _englishLanguageIsCheckVisible = value;
                OnPropertyChanged(nameof(EnglishLanguageIsCheckVisible));
            }
        }

        public bool DutchLanguageNameIsCheckVisible
        {
            get => _dutchLanguageNameIsCheckVisible;
            set
            {
                if (_dutchLanguageNameIsCheckVisible.Equals(value))
                    return;
                _dutchLanguageNameIsCheckVisible = value;
                OnPropertyChanged(nameof(DutchLanguageNameIsCheckVisible));
            }
        }

        public bool IsLanguageChanged
        {
            get => _isLanguageChanged;
            set
            {
                if (_isLanguageChanged.Equals(value))
                    return;
                _isLanguageChanged = value;
                OnPropertyChanged(nameof(IsLanguageChanged));
            }
        }


        /// <summary>
        /// Unlike the language properties, this setter has no equality guard, so it raises a change
        /// notification even when the value is the same.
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
        /// The setter broadcasts "IsOfflineModeOrNoInternet" only when the flag becomes false,
        /// meaning the app is online with offline mode off, so the message always carries false. A
        /// true value is announced only through the property change.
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

        public GridLength ViewHeaderHeight
        {
            get => _viewHeaderHeight;
            set
            {
                if (_viewHeaderHeight.Equals(value)) return;
                _viewHeaderHeight = value;
                OnPropertyChanged("ViewHeaderHeight");
            }
        }

        public GridLength ViewBodyHeight
        {
            get => _viewBodyHeight;
            set
            {
                if (_viewBodyHeight.Equals(value)) return;
                _viewBodyHeight = value;
                OnPropertyChanged("ViewBodyHeight");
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

        #endregion properties



        #region Commands

        public IAsyncCommand CloseLanguageViewCommand { get; set; }
        public IAsyncCommand CloseChangePasswordViewCommand { get; set; }
        public IAsyncCommand AccountChangeLanguageBackButtonCommand { get; set; }
        public IAsyncCommand CloseAccountChangeLanguageCommand { get; set; }
        public IAsyncCommand AccountChangePasswordBackButtonCommand { get; set; }
        public IAsyncCommand CloseAccountChangePasswordCommand { get; set; }
        public IAsyncCommand InternetChangeStatusCommand { get; set; }


        private bool IsDisposed = false;
        #endregion Commands

        #region constructor

        public AccountViewModel()
        {
            _preferencesService = DependencyService.Resolve<IPreferencesService>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            InitialCommands();
            // Unsubscribing first clears any handlers this instance already holds for the same
            // messages, so the following subscribe cannot register them twice.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
            // Runs after subscribing. The starting values come straight from MinoVanContext and
            // not from earlier messages.
            SetDefaultValues();
        }

        #endregion constructor

        /// <summary>
        /// Shows exactly one of the two check marks, chosen by
        /// MinoVanContext.Instance.CheckIsDutchLanguage. CloseChangeLanguageView calls it again
        /// when the language view closes, so the marks match the context's language at that moment.
        /// </summary>
        public void SetActiveLanguage()
        {
           
            if (MinoVanContext.Instance.CheckIsDutchLanguage)
            {
                DutchLanguageNameIsCheckVisible = true;
                EnglishLanguageIsCheckVisible = false;
            }
            else
            {
                DutchLanguageNameIsCheckVisible = false;
                EnglishLanguageIsCheckVisible = true;
            }
        }

        private void SetDefaultValues()
        {
            // Tablet and desktop get fixed star-sized rows here; for example, tablet 0.6:9.4 gives
            // the header 6% of the height. Phones keep their defaults until an orientation message
            // arrives.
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
            // Computed from the context directly, not from the two properties set just below. For
            // example, with a connection and offline mode off the result is false, which also
            // sends the "IsOfflineModeOrNoInternet" message during construction.
            IsOfflineModeOrNoInternet = (!MinoVanContext.Instance.CheckConnection || MinoVanContext.Instance.OfflineModeStatus) ? true : false;
            IsOfflineMode = MinoVanContext.Instance.OfflineModeStatus;
            HaveInternet =  MinoVanContext.Instance.CheckConnection;
        }

        #region initial comands


        /// <summary>
        /// Three commands share each close handler, so the close button, back button and close
        /// command of a sub-view all behave the same way.
        /// </summary>
        private void InitialCommands()
        {
            InternetChangeStatusCommand = new AsyncCommand(InternetChangeStatusClicked);
            CloseLanguageViewCommand = new AsyncCommand(CloseChangeLanguageView);
            AccountChangeLanguageBackButtonCommand = new AsyncCommand(CloseChangeLanguageView);
            CloseAccountChangeLanguageCommand = new AsyncCommand(CloseChangeLanguageView);
            CloseChangePasswordViewCommand = new AsyncCommand(CloseChangePasswordView);
            AccountChangePasswordBackButtonCommand = new AsyncCommand(CloseChangePasswordView);
            CloseAccountChangePasswordCommand = new AsyncCommand(CloseChangePasswordView);

        }
        /// <summary>
        /// Scrolls back to the profile view before closing the language view. It then clears
        /// IsLanguageChanged and reapplies the check marks from the context.
        /// </summary>
        private async Task CloseChangeLanguageView()
        {
            ViewNavigationService _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            await _viewNavigationService.ScrollToProfileView();
            _viewNavigationService.CloseView(MinoVanViews.LazyAccountChangeLanguageView);
            IsLanguageChanged = false;
            SetActiveLanguage();

        }

        /// <summary>
        /// Static because it uses no instance state; it resolves the navigation service itself.
        /// </summary>
        private static async Task CloseChangePasswordView()
        {
            ViewNavigationService _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            await _viewNavigationService.ScrollToProfileView();
            _viewNavigationService.CloseView(MinoVanViews.LazyAccountChangePasswordView);
        }
        /// <summary>
        /// Acts only when there is a connection and offline mode is on; otherwise it does nothing.
        /// The dialog asks whether to go back online: "Yes" clears the context's offline status and
        /// "No" keeps it. The IsOfflineMode property is not changed here; only the "IsOfflineMode"
        /// message or SetDefaultValues changes it.
        /// </summary>
        private async Task InternetChangeStatusClicked()
        {
            if (HaveInternet && IsOfflineMode)
            {
                bool wantToGoOnline = await Application.Current.MainPage.DisplayAlert(Helpers.Localization.Localize("BUTTON_NOTE"),
                                            Helpers.Localization.Localize("MESSAGES_OFFLINEMODE_OFF"), Helpers.Localization.Localize("YES"),
                                             Helpers.Localization.Localize("NO"));


                MinoVanContext.Instance.OfflineModeStatus = (wantToGoOnline) ? false : true;
                // The guard above ensures HaveInternet is true here, so the result is simply
                // !wantToGoOnline. "Yes" gives false and sends the message; "No" gives true.
                IsOfflineModeOrNoInternet = (!wantToGoOnline || !HaveInternet) ? true : false;
            }
        }
        #endregion initial comands

        #region messagingCenter
        private void SubscribeMessagCenter()
        {
            // Only phones resize on rotation. Landscape uses a 1:9 star split, giving the header
            // 10%, while portrait uses a 50-unit absolute header and the body takes the rest.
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
            // Recomputes the combined flag from the new connection state and the current
            // IsOfflineMode.
            MessagingCenter.Subscribe<App, bool>(this, "IsAppHaveInternet", (sender, _isAppHaveInternet) =>
            {
                HaveInternet = _isAppHaveInternet;
                IsOfflineModeOrNoInternet = (IsOfflineMode || !HaveInternet) ? true : false;
            });
            
            // Mirrors the context's offline status and recomputes the combined flag with the
            // current HaveInternet.
            MessagingCenter.Subscribe<MinoVanContext, bool>(this, "IsOfflineMode", (sender, _isOfflineMode) =>
            {
                IsOfflineMode = _isOfflineMode;
                IsOfflineModeOrNoInternet = (IsOfflineMode || !HaveInternet) ? true : false;
            });
        }
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "IsLandscapMode");
            MessagingCenter.Unsubscribe<App, bool>(this, "IsAppHaveInternet");
            MessagingCenter.Unsubscribe<MinoVanContext, bool>(this, "IsOfflineMode");
        }
        #endregion messagingCenter

        /// <summary>
        /// Removes the three subscriptions so the messaging center stops invoking this instance's
        /// handlers.
        /// </summary>
        public void Dispose() { UnSubscribeMessagCenter(); IsDisposed = true;}
    }
}
