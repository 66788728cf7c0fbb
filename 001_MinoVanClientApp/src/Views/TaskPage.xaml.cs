/*
 * Hosts a horizontally scrolling task list and a lazily loaded task detail pane, and sizes both
 * from the device's orientation and idiom. The constructor registers callbacks on the navigation
 * service, so other code can open or close the detail pane and scroll the container through it.
 * The constructor then applies widths for the current orientation. OnAppearing subscribes to
 * display changes, loads the task view, fetches tasks when none are held and reopens the detail
 * pane if the service reports it open. OnDisappearing unsubscribes and resets the filter state.
 */
using MinoVan.Client.App.Models;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace MinoVan.Client.App.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskPage : ContentPage
    {
        private readonly ContainerViewModel _containerViewModel;
        private readonly ViewNavigationService _viewNavigationService;
        

        private double _taskViewWidth;
        public double TaskViewWidth
        {
            get => _taskViewWidth; set
            {
                // The equality check skips the change notification when the same width is assigned
                // again; TaskDetailsWidth follows the same pattern.
                if (_taskViewWidth.Equals(value)) return;

                _taskViewWidth = value;

                OnPropertyChanged();
            }
        }

        private double _taskDetailsWidth;
        public double TaskDetailsWidth
        {
            get => _taskDetailsWidth;
            set
            {
                if (_taskDetailsWidth.Equals(value)) return;

                _taskDetailsWidth = value;

                OnPropertyChanged();
            }
        }

        public TaskPage()
        {
            _containerViewModel = DependencyService.Resolve<ContainerViewModel>();
            _viewNavigationService = DependencyService.Resolve<ViewNavigationService>();

            // The as cast leaves ControlTemplate null when the resource under that key is not a
            // ControlTemplate.
            ControlTemplate = Application.Current.Resources["SolroRenContainerTemplate"] as ControlTemplate;
            BindingContext = _containerViewModel;
            // This call must come before SetDefaultWidth, because the landscape width path reads
            // IsVisible on the named XAML views synchronously.
            InitializeComponent();
            OpenAndCloseViews();
            ScrollToTaskView();
            ScrollToLastViewTask();
            // Widths are first set from the measured screen proportions and then set again below
            // from the reported orientation, so the second pass wins whenever the two disagree.
            SetDefaultWidth();

            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _containerViewModel.SetDefaultValuesOnLandscapeMode();
                ViewsWidthLandScapeMode();
                _viewNavigationService.ScrollToLastViewTask();
            }
            else
            {
                _containerViewModel.SetDefaultValuesOnPortraitMode();
                ViewsWidthPortraitMode();
                _viewNavigationService.ScrollToLastViewTask();
            }
        }

        /// <summary>
        /// Portrait means height is strictly greater than width, so a square display gets the
        /// landscape widths.
        /// </summary>
        private void SetDefaultWidth()
        {
            var screenHeight = GetScreenHeight();
            var screenWidth = GetScreenWidth();
            var isPortrait = screenHeight > screenWidth;
            if (isPortrait)
            {
                ViewsWidthPortraitMode();
            }
            else
            {
                ViewsWidthLandScapeMode();
            }
        }

        private void ScrollToLastViewTask() => _viewNavigationService.OnScrollToLastViewTask = () => ScrollToLastView();

        private void ScrollToTaskView() => _viewNavigationService.OnScrollToTaskView = async () => await ScrollTaskView();

        private void OpenAndCloseViews()
        {
            // Only LazyTaskDetailView is handled, and other views are ignored. The whole body runs
            // on the main thread because it changes visible UI.
            _viewNavigationService.OnOpenView = async (viewToOpen) =>
            {
                if (viewToOpen == MinoVanViews.LazyTaskDetailView)
                {
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        LazyTaskDetailsView.IsVisible = true;
                        // The narrow side-by-side width applies only when the display reports
                        // landscape and the view model's landscape flag is also set. Otherwise the
                        // pane takes the full device width.
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape && _containerViewModel.IsLandScapeMode)
                            TaskDetailsWidth = _containerViewModel.GetViewWidth(400, 400);
                        else
                            TaskDetailsWidth = MinoVanContext.Instance.DeviceWidth;

                        // The pane is scrolled into view before its content loads. The IsLoaded
                        // check means LoadViewAsync runs only on the first open.
                        await TaskScrollViewContainer.ScrollToAsync(LazyTaskDetailsView, ScrollToPosition.End, true);
                        if (!LazyTaskDetailsView.IsLoaded)
                        {
                            await LazyTaskDetailsView.LoadViewAsync();
                        }
                    });
                }
            };
            _viewNavigationService.OnCloseView = (viewToClose) =>
            {
                if (viewToClose == MinoVanViews.LazyTaskDetailView)
                {
                    LazyTaskDetailsView.IsVisible = false;
                    TaskDetailsWidth = 0;
                }

                // Default widths are recomputed on every close, including for views this handler
                // does not hide.
                SetDefaultWidth();
            };
        }

        private void ViewsWidthPortraitMode()
        {
            var pageWidth = MinoVanContext.Instance.DeviceWidth;
            // The widths are queued to the main thread, so they change after this method returns
            // rather than immediately.
            Device.BeginInvokeOnMainThread(() =>
            {
                TaskViewWidth = LazyTaskView.IsVisible ? pageWidth : 0;
                TaskDetailsWidth = LazyTaskDetailsView.IsVisible ? pageWidth : 0;
            });
        }

        private void ViewsWidthLandScapeMode()
        {
            // Only Desktop and Tablet are handled; on a phone or other idiom, landscape leaves the
            // current widths unchanged.
            switch (Device.Idiom)
            {
                case TargetIdiom.Desktop:
                    // At a device width of exactly 947, both views get 947 whatever their
                    // visibility. Otherwise a visible view gets 800 or 400 and a hidden one 0. For
                    // example, a tablet with the detail pane hidden gets 600 and 0.
                    if(MinoVanContext.Instance.DeviceWidth == 947)
                    {
                        TaskViewWidth = 947;
                        TaskDetailsWidth = 947;
                    }
                    else
                    {
                        TaskViewWidth = LazyTaskView.IsVisible ? 800 : 0;
                        TaskDetailsWidth = LazyTaskDetailsView.IsVisible ? 400 : 0;
                    }
                    
                    break;
                case TargetIdiom.Tablet:
                    TaskViewWidth = LazyTaskView.IsVisible ? 600 : 0;
                    TaskDetailsWidth = LazyTaskDetailsView.IsVisible ? 400 : 0;
                    break;
            }
        }

        /// <summary>
        /// This handler repeats the constructor's orientation branch, so a rotation resets
        /// view-model defaults, widths and the scroll position.
        /// </summary>
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                _containerViewModel.SetDefaultValuesOnLandscapeMode();
                ViewsWidthLandScapeMode();
                _viewNavigationService.ScrollToLastViewTask();
            }
            else
            {
                _containerViewModel.SetDefaultValuesOnPortraitMode();
                ViewsWidthPortraitMode();
                _viewNavigationService.ScrollToLastViewTask();
            }
        }

        private double GetScreenWidth()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = mainDisplayInfo.Width;
            // Dividing pixels by density gives device-independent units; for example, 1080 pixels
            // at density 3 yields 360.
            var widthInDp = width / mainDisplayInfo.Density;
            return widthInDp;
        }

        private static double GetScreenHeight()
        {
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var height = mainDisplayInfo.Height;
            var heightInDp = height / mainDisplayInfo.Density;
            return heightInDp;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;
            // The task view is loaded before its BindingContext is read as a TaskViewModel.
            await LazyTaskView.LoadViewAsync();
            var _taskViewModel = LazyTaskView.BindingContext as TaskViewModel;
            if (_taskViewModel.AllTasks == null || _taskViewModel.AllTasks.Count == 0)
            {
                await _taskViewModel.GetAllTasks();
            }
            // When the service still records the detail pane as open, for example when the page
            // reappears, the pane is reopened through the same callback used elsewhere.
            if (_viewNavigationService.CheckViewIsOpen(MinoVanViews.LazyTaskDetailView))
            {
                await _viewNavigationService.OnOpenView(MinoVanViews.LazyTaskDetailView);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
            var _taskViewModel = LazyTaskView.BindingContext as TaskViewModel;
            // Leaving the page returns the filter to its front view and hides the all-tasks
            // filter.
            _taskViewModel.BackToFilterFrontViewCommand.Execute(null);
            _taskViewModel.IsFilterAllTaksVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page is not popped.
            return true;
        }
    }

    public partial class TaskPage
    {
        /// <summary>
        /// The returned Task is discarded, so the caller continues before the scroll to the end of
        /// the grid completes.
        /// </summary>
        void ScrollToLastView() => MainThread.InvokeOnMainThreadAsync(async () => await TaskScrollViewContainer.ScrollToAsync(TaskGridContainer, ScrollToPosition.End, true));
        /// <summary>
        /// This is awaited, unlike ScrollToLastView, so the registered callback completes only
        /// after the scroll to the start of the task view.
        /// </summary>
        async Task ScrollTaskView() => await MainThread.InvokeOnMainThreadAsync(async () => await TaskScrollViewContainer.ScrollToAsync(LazyTaskView, ScrollToPosition.Start, true));
    }
}
