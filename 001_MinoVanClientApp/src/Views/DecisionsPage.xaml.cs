/*
 * Shows a decisions list and a lazily loaded details panel inside one scroll container, and sets
 * each panel's width from the device orientation and idiom. The constructor resolves the shared
 * container view model and the navigation service. It then assigns delegates on that service, so
 * that open, close and scroll requests run on the main thread against this page's named controls.
 * Both widths are change-notifying properties, and a width of 0 collapses a panel. OnAppearing
 * loads the list view, fetches decisions if none are held, restores the details panel if the
 * service records it as open, and only then subscribes to display changes; OnDisappearing
 * unsubscribes and resets the filter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#pragma warning disable CS0618

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DecisionsPage : ContentPage
    {
        private readonly ContainerViewModel _containerViewModel;
        private readonly ViewNavigationService _viewNavigationService;

        /// <summary>
        /// Width of the decision list; the setter returns early on an equal value, so repeated
        /// layout passes raise no redundant PropertyChanged.
        /// </summary>
        private double _decisionViewWidth;
        public double DecisionViewWidth
        {
            get => _decisionViewWidth;
            set
            {
                if (_decisionViewWidth.Equals(value))
                    return;

                _decisionViewWidth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Width of the details panel; it is set to 0 whenever the panel is closed or hidden.
        /// </summary>
        private double _decisionDetailsWidth;
        public double DecisionDetailsWidth
        {
            get => _decisionDetailsWidth;
            set
            {
                if (_decisionDetailsWidth.Equals(value))
                    return;

                _decisionDetailsWidth = value;
                OnPropertyChanged();
            }
        }


        public DecisionsPage()
        {
            _containerViewModel = DependencyService.Resolve<ContainerViewModel>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();
            ControlTemplate = Application.Current.Resources["SolroRenContainerTemplate"] as ControlTemplate;
            BindingContext = _containerViewModel;

            InitializeComponent();

            // The navigation delegates are assigned before any width or scroll logic runs, so
            // requests from the view model reach this instance.
            OpenAndCloseViews();
            ScrollToDecisionView();
            ScrollToLastDecsionView();
            // Width logic reads the named lazy views, so it must follow InitializeComponent; the
            // orientation branch below then sets the widths again from DeviceDisplay's reported
            // orientation.
            SetDefaultWidth();

            //Set initial Data on screen orientation (Landscape or Portrait)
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

        private void SetDefaultWidth()
        {
            var screenHeight = GetScreenHeight();
            var screenWidth = GetScreenWidth();

            // A square screen is not portrait here, so it takes the landscape branch; e.g.
            // 1080x2340 px at density 3 gives 360x780 units, so portrait.
            var isPortraitMode = screenHeight > screenWidth;

            if (isPortraitMode)
            {
                ViewsWidthPortraitMode();
            }
            else
            {
                ViewsWidthLandScapeMode();
            }
        }

        private void ScrollToDecisionView()
        {
            // The async lambda is invoked as fire-and-forget by whoever calls the delegate, so
            // scroll exceptions are not seen by the caller.
            _viewNavigationService.OnScrollToDecisionView = async () => { await MainThread.InvokeOnMainThreadAsync(ScrollToDecisionViewAsync); };
        }

        private void ScrollToLastDecsionView()
        {
            // InvokeOnMainThreadAsync is not awaited, so the delegate returns before the scroll
            // has finished.
            _viewNavigationService.OnScrollToLastViewDecision = () => { MainThread.InvokeOnMainThreadAsync(ScrollToLastViewAsync); };
        }

        private void OpenAndCloseViews()
        {
            _viewNavigationService.OnOpenView = async viewToOpen =>
            {
                // Only the details view is handled; requests for any other view are ignored.
                if (viewToOpen == MinoVanViews.LazyDecisionDetailView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        // The panel is made visible and sized before scrolling, so ScrollToAsync
                        // has a laid-out target; landscape sizing needs both the display
                        // orientation and the view model's IsLandScapeMode flag, and otherwise the
                        // panel takes the full device width.
                        LazyDecisionDetailsView.IsVisible = true;

                        //On Landscape mode Accomodate Decision List view width
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            DecisionDetailsWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            DecisionDetailsWidth = MinoVanContext.Instance.DeviceWidth;

                        await DecisionScrollViewContainer.ScrollToAsync(LazyDecisionDetailsView, ScrollToPosition.End, true);

                        // Content is loaded after the scroll and only once, so reopening the panel
                        // reuses what was already loaded.
                        if (!LazyDecisionDetailsView.IsLoaded) {
                            await LazyDecisionDetailsView.LoadViewAsync();
                        }
                    });
                }
            };

            _viewNavigationService.OnCloseView = viewToClose =>
            {
                if (viewToClose == MinoVanViews.LazyDecisionDetailView)
                {
                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        LazyDecisionDetailsView.IsVisible = false;
                        // Zeroing the width collapses the panel's column as well as hiding it.
                        DecisionDetailsWidth = 0;
                    });
                }
            };
        }

        private void ViewsWidthPortraitMode()
        {
            var pageWidth = MinoVanContext.Instance.DeviceWidth;

            // The widths are posted to the main thread, so they take effect after this method
            // returns, not immediately.
            Device.BeginInvokeOnMainThread(() =>
            {
                DecisionViewWidth = LazyDecisionView.IsVisible ? pageWidth : 0;
                DecisionDetailsWidth = LazyDecisionDetailsView.IsVisible ? pageWidth : 0;
            });
        }

        private void ViewsWidthLandScapeMode()
        {
            // On Phone and the other idioms the widths are left untouched, so the values from the
            // previous layout stay in place.
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    {
                        // A device width of exactly 947 gives both panels that same width, instead
                        // of the 800/400 split.
                        if (MinoVanContext.Instance.DeviceWidth == 947)
                        {
                            DecisionViewWidth = 947;
                            DecisionDetailsWidth = 947;
                        }
                        else
                        {
                            DecisionViewWidth = LazyDecisionView.IsVisible ? 800 : 0;
                            DecisionDetailsWidth = LazyDecisionDetailsView.IsVisible ? 400 : 0;
                        }
                        break;
                    }
                case TargetIdiom.Tablet:
                    DecisionViewWidth = LazyDecisionView.IsVisible ? 600 : 0;
                    DecisionDetailsWidth = LazyDecisionDetailsView.IsVisible ? 400 : 0;
                    break;
                case TargetIdiom.Unsupported:break;
                case TargetIdiom.Phone:break;
                case TargetIdiom.TV:break;
                case TargetIdiom.Watch:break;
                default:break;
            }
        }

        /// <summary>
        /// Repeats the constructor's orientation handling on every display change, such as a
        /// rotation, while the page is subscribed.
        /// </summary>
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            //Set Data on screenRotate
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

        private static double GetScreenWidth()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var density = displayInfo.Density;
            // MainDisplayInfo reports pixels, so dividing by density gives device-independent
            // units.
            return width / density;
        }

        private static double GetScreenHeight()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var height = displayInfo.Height;
            var density = displayInfo.Density;
            return height / density;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The list view must be loaded before its BindingContext is read, because the cast
            // below depends on it.
            await LazyDecisionView.LoadViewAsync();

            var _decisionsViewModel = LazyDecisionView.BindingContext as DecisionsViewModel;

            //Loading All Decisions
            if (_decisionsViewModel.AllDecisions == null || _decisionsViewModel.AllDecisions.Count == 0)
            {
               // Decisions are fetched only when none are held, so returning to the page keeps the
               // existing list.
               await _decisionsViewModel.GetAllDecisions();
            }

            // Restores the details panel when the navigation service still records it as open, for
            // example after navigating back.
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyDecisionDetailView))
            {
                await _viewNavigationService.OnOpenView(MinoVanViews.LazyDecisionDetailView);
            }

            // Subscribing only after the awaits means rotations during loading are not handled;
            // OnDisappearing removes the handler, so it is attached only while the page is shown.
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;

            var _decisionsViewModel = LazyDecisionView.BindingContext as DecisionsViewModel;

            //Reset FilterSearch 
            _decisionsViewModel.BackToFilterFrontViewCommand.Execute(null);
            _decisionsViewModel.IsFilterDecisionVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so this page is never popped that
            // way.
            return true;
        }

        //Scroll
        private async Task ScrollToDecisionViewAsync()
        {
            // MakeVisible scrolls only as far as needed to bring the list into view.
            await DecisionScrollViewContainer.ScrollToAsync(LazyDecisionView, ScrollToPosition.MakeVisible, true);
        }

        //Scroll
        private async Task ScrollToLastViewAsync()
        {
            // Scrolls to the end of the grid container, which shows the last panel, such as the
            // open details view.
            await DecisionScrollViewContainer.ScrollToAsync(DecisionGridContainer, ScrollToPosition.End, true);
        }
    }
}
