/*
 * Hosts the account page, where a scroll container holds an account view and one column shared by
 * the change-language and change-password views, each loaded lazily. The constructor resolves a
 * shared view model and navigation service and fills the service's scroll, open and close callback
 * slots, so other code can drive this page through the service. Column widths are recomputed from
 * orientation, device idiom and view visibility each time a view opens or closes, and on display
 * changes while the page is showing. OnAppearing loads the account view, reopens any change view
 * the service still marks as open, and then subscribes to display changes; OnDisappearing removes
 * that subscription.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Control;
using MinoVan.Client.App.Views.ContentViews;

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and used as the page's binding context.
        /// </summary>
        readonly ContainerViewModel _containerViewModel;
        /// <summary>
        /// The page assigns its own delegates to this service's callback slots, which replaces
        /// whatever was assigned to those slots before.
        /// </summary>
        readonly ViewNavigationService _viewNavigationService;
        private double _accountViewWidth;
        /// <summary>
        /// The setter skips equal values, so OnPropertyChanged fires only on a real change. The
        /// sizing methods set it to 0 when the account view is hidden, except in the desktop 947
        /// case.
        /// </summary>
        public double AccountViewWidth
        {
            set{

                if (_accountViewWidth.Equals(value)) return;
                _accountViewWidth = value;
                OnPropertyChanged(nameof(AccountViewWidth));
            }
            get => _accountViewWidth;
        }

        private double _accountChange_Password_Language_Width;
        /// <summary>
        /// A single value serves both change views. It is nonzero whenever either of them is
        /// visible.
        /// </summary>
        public double AccountChange_Password_Language_Width
        {
            set
            {

                if (_accountChange_Password_Language_Width.Equals(value)) return;
                _accountChange_Password_Language_Width = value;
                OnPropertyChanged(nameof(AccountChange_Password_Language_Width));
            }
            get => _accountChange_Password_Language_Width;
        }

        public AccountPage()
        {
            _containerViewModel = DependencyService.Resolve<ContainerViewModel>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            ControlTemplate = Application.Current.Resources["SolroRenContainerTemplate"] as ControlTemplate;
            BindingContext = _containerViewModel;
            // Must run before the calls below, because they use named elements such as
            // LazyAccountView and AccountScrollViewContainer, and some of them read those elements
            // straight away.
            InitializeComponent();
            // The callbacks are in place before the orientation branch below calls
            // ScrollToLastViewDecisions, so any callback that call triggers already reaches this
            // page.
            OpenAndCloseViews();
            ScrollToAccountView();
            ScrollToLastAccountView();
            // This step infers orientation from the display's proportions, while the branch below
            // uses the reported orientation. Both paths run, so widths are computed twice during
            // construction.
            SetDefaultWidth();

            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _containerViewModel.SetDefaultValuesOnLandscapeMode();
                ViewsWidthLandScapeMode();
                _viewNavigationService.ScrollToLastViewDecisions();
            }
            else
            {
                _containerViewModel.SetDefaultValuesOnPortraitMode();
                ViewsWidthPortraitMode();
                _viewNavigationService.ScrollToLastViewDecisions();
            }
        }

        /// <summary>
        /// Portrait is chosen only when height exceeds width in device-independent units, so a
        /// square display counts as landscape. Example: 1080x2340 pixels at density 3 gives
        /// 360x780, which is portrait.
        /// </summary>
        private void SetDefaultWidth()
        {
            var height = GetScreenHeight();
            var width = GetScreenWidth();
            var portraitMode = height > width;

            if (portraitMode)
            {
                ViewsWidthPortraitMode();
            }
            else
            {
                ViewsWidthLandScapeMode();
            }
        }




        /// <summary>
        /// The scroll runs on the main thread and animates LazyAccountView into view. The returned
        /// task completes when the scroll finishes.
        /// </summary>
        private void ScrollToAccountView()
        {
            _viewNavigationService.OnScrollToProfileView = async () =>
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await AccountScrollViewContainer.ScrollToAsync(LazyAccountView, ScrollToPosition.MakeVisible, animated: true);
                });

            };
        }

        /// <summary>
        /// This callback is synchronous, so it returns as soon as the main-thread scroll to the end
        /// of AccountGridContainer has been started.
        /// </summary>
        private void ScrollToLastAccountView()
        {
            _viewNavigationService.OnScrollToLastViewDecision = () =>
            {
                MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await AccountScrollViewContainer.ScrollToAsync(AccountGridContainer,
                        ScrollToPosition.End, animated: true);
                });

            };
        }

        /// <summary>
        /// Any MinoVanViews value other than the two change views leaves visibility alone and only
        /// triggers SetDefaultWidth.
        /// </summary>
        private void OpenAndCloseViews()
        {
            _viewNavigationService.OnOpenView = new Func<MinoVanViews, Task>(async (MinoVanViews viewToOpen) =>
            {
                // Order matters: the view is made visible first so that it can be sized and
                // scrolled to, then it is scrolled into view, and then its content is loaded. The
                // IsLoaded check stops a second open from loading it again.
                if (viewToOpen == MinoVanViews.LazyAccountChangeLanguageView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyAccountChangeLanguageView.IsVisible = true;
                        var landScapeMode = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

                        // The 400 width applies only when the display reports landscape and the
                        // view model also flags landscape. Otherwise the column spans
                        // MinoVanContext.Instance.DeviceWidth.
                        if (landScapeMode && _containerViewModel.IsLandScapeMode)
                            AccountChange_Password_Language_Width =
                                _containerViewModel.GetViewWidth(desktopWidth: 400, deviceWidth: 400);
                        else
                            AccountChange_Password_Language_Width = MinoVanContext.Instance.DeviceWidth;

                        await AccountScrollViewContainer.ScrollToAsync(LazyAccountChangeLanguageView, ScrollToPosition.End, animated:true);
                        if (!LazyAccountChangeLanguageView.IsLoaded)
                        {
                            await LazyAccountChangeLanguageView.LoadViewAsync();
                        }
                    });
                }

                if (viewToOpen == MinoVanViews.LazyAccountChangePasswordView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyAccountChangePasswordView.IsVisible = true;
                        var landScapeMode = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape;

                        if (landScapeMode && _containerViewModel.IsLandScapeMode)
                            AccountChange_Password_Language_Width =
                                _containerViewModel.GetViewWidth(desktopWidth: 400, deviceWidth: 400);
                        else
                            AccountChange_Password_Language_Width = MinoVanContext.Instance.DeviceWidth;

                        await AccountScrollViewContainer.ScrollToAsync(LazyAccountChangePasswordView, ScrollToPosition.End, animated: true);
                        if (!LazyAccountChangePasswordView.IsLoaded)
                        {
                            await LazyAccountChangePasswordView.LoadViewAsync();
                        }
                    });
                }

                // Recomputes both widths from the display's proportions and the idiom, which may
                // replace the width set in the branch above.
                SetDefaultWidth();
            });


            // Mirrors the open callback for hiding. A matching view is hidden on the main thread,
            // then widths are recomputed, so visibility-based columns can drop to 0.
            _viewNavigationService.OnCloseView = (MinoVanViews viewToClose) =>
            {
                if (viewToClose == MinoVanViews.LazyAccountChangeLanguageView)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        LazyAccountChangeLanguageView.IsVisible = false;

                    });
                }

                if (viewToClose == MinoVanViews.LazyAccountChangePasswordView)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        LazyAccountChangePasswordView.IsVisible = false;
                    });
                }

                SetDefaultWidth();
            };
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        #region Viewshandling

        /// <summary>
        /// Each column takes the full MainPage width when its view is visible, otherwise 0.
        /// Example: a page 390 wide with only the language view shown gives 0 for the account
        /// column and 390 for the change column. The work is posted through
        /// BeginInvokeOnMainThread, so it takes effect after the caller returns.
        /// </summary>
        private void ViewsWidthPortraitMode()
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                AccountViewWidth = (LazyAccountView.IsVisible)
                    ? Application.Current.MainPage.Width
                    : 0;


                AccountChange_Password_Language_Width = (LazyAccountChangeLanguageView.IsVisible
                                                         || LazyAccountChangePasswordView.IsVisible)
                    ? Application.Current.MainPage.Width
                    : 0;
            });
        }

        /// <summary>
        /// On phones and other idioms the columns take the full page width, as in portrait.
        /// </summary>
        private void ViewsWidthLandScapeMode()
        {
            // On desktop, a DeviceWidth of exactly 947 sets both columns to 947 whatever is
            // visible; other desktop widths give 400 per visible column, and tablets give 340.
            // Example: a tablet with only the account view visible gets 340 and 0. Unlike the
            // portrait method, these assignments run on the calling thread.
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    if (MinoVanContext.Instance.DeviceWidth == 947)
                    {
                        AccountViewWidth = 947;
                        AccountChange_Password_Language_Width = 947;
                    }
                    else
                    {
                        AccountViewWidth = (LazyAccountView.IsVisible) 
                            ? 400
                            : 0;
                        AccountChange_Password_Language_Width = (LazyAccountChangeLanguageView.IsVisible ||
                                                                 LazyAccountChangePasswordView.IsVisible)
                            ? 400
                            : 0;
                    }
                    break;

                case TargetIdiom.Tablet:
                    AccountViewWidth = (LazyAccountView.IsVisible)
                        ? 340
                        : 0;
                    AccountChange_Password_Language_Width = (LazyAccountChangeLanguageView.IsVisible ||
                                                             LazyAccountChangePasswordView.IsVisible)
                        ? 340
                        : 0;
                    break;

                default:
                    ViewsWidthPortraitMode();
                    break;
            }
        }



        /// <summary>
        /// Subscribed only between OnAppearing and OnDisappearing. It repeats the constructor's
        /// orientation branch, so view model defaults, widths and scroll position follow rotation.
        /// </summary>
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _containerViewModel.SetDefaultValuesOnLandscapeMode();
                ViewsWidthLandScapeMode();
                _viewNavigationService.ScrollToLastViewDecisions();
            }
            else
            {
                _containerViewModel.SetDefaultValuesOnPortraitMode();
                ViewsWidthPortraitMode();
                _viewNavigationService.ScrollToLastViewDecisions();
            }
        }


        /// <summary>
        /// Dividing by Density converts pixels to device-independent units. Both screen helpers use
        /// the same conversion, so SetDefaultWidth compares like with like.
        /// </summary>
        private static double GetScreenWidth()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = mainDisplayInfo.Width;
            var screenWidth = width / mainDisplayInfo.Density;
            return screenWidth;
        }

        private static double GetScreenHeight()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var height = mainDisplayInfo.Height;
            var screenHeight = height / mainDisplayInfo.Density;
            return screenHeight;
        }
        #endregion



        /// <summary>
        /// The framework does not await this async void override. The account view loads first;
        /// each change view the service still marks as open is then reopened through OnOpenView,
        /// which shows it, sizes it, scrolls to it and loads it only if needed.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LazyAccountView.LoadViewAsync();
            var _accountViewModel = LazyAccountView.BindingContext as AccountViewModel;

            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyAccountChangeLanguageView))
            {
                await _viewNavigationService.OnOpenView(MinoVanViews.LazyAccountChangeLanguageView);
            }


            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyAccountChangePasswordView))
            {
                await _viewNavigationService.OnOpenView(MinoVanViews.LazyAccountChangePasswordView);
            }

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Attached on the main thread as the last step. It is paired with the removal in
                // OnDisappearing.
                DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
            });
        }

        protected override void OnDisappearing(){

            base.OnDisappearing();
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
            var _accountViewModel = LazyAccountView.BindingContext as AccountViewModel;
        }

        /// <summary>
        /// Returning true marks the back button press as handled, so the hardware back button does
        /// not navigate away from this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
