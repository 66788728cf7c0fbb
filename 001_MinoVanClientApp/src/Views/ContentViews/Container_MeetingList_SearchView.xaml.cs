/*
 * Shows or hides two lazily loaded list views when the shared ContainerViewModel sends messages
 * through MessagingCenter. The constructor binds to the resolved view model, then registers one
 * handler per message; each handler toggles its view's visibility and loads the view's content the
 * first time it is shown.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Container_MeetingList_SearchView : ContentView
    {
        private readonly ContainerViewModel _containerViewModel;

        public Container_MeetingList_SearchView()
        {
            InitializeComponent();

            _containerViewModel = DependencyService.Resolve<ContainerViewModel>();
            BindingContext = _containerViewModel;

            // Unsubscribing before subscribing keeps this instance at one handler per message
            // name.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
        }

        private void SubscribeMessagCenter()
        {
            // Only ContainerViewModel senders with a bool payload reach this handler; false hides
            // the view but keeps it loaded.
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "SwitchMeetingListView", async (sender, _switchMeetingListView) =>
            {
                if (_switchMeetingListView)
                {
                    LazyMeetingListView.IsVisible = true;

                    // The IsLoaded check stops a second load, so later true messages only toggle
                    // visibility.
                    if (!LazyMeetingListView.IsLoaded)
                    {
                        await LazyMeetingListView.LoadViewAsync();
                    }
                }
                else
                {
                    LazyMeetingListView.IsVisible = false;
                }
            });

            // The search handler is separate from the meeting handler, so both views can be
            // visible together if both get true.
            MessagingCenter.Subscribe<ContainerViewModel, bool>(this, "SwitchSearchListView", async (sender, _switchSearchListView) =>
            {
                if (_switchSearchListView)
                {
                    LazySearchListView.IsVisible = true;
                    if (!LazySearchListView.IsLoaded)
                    {
                        await LazySearchListView.LoadViewAsync();
                    }
                }
                else
                {
                     LazySearchListView.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// Removes both handlers, matched by this subscriber and the message name.
        /// </summary>
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "SwitchMeetingListView");
            MessagingCenter.Unsubscribe<ContainerViewModel, bool>(this, "SwitchSearchListView");
        }
    }
}
