/*
 * Reloads meeting history each time a MeetingDetailsViewModel publishes "LoadAllMeetingHistory",
 * handing the work to a view model taken from the DependencyService.
 */
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingHistoryView : ContentView
    {
        private readonly MeetingHistoryViewModel _meetingHistoryViewModel;

        public MeetingHistoryView()
        {
            InitializeComponent();
            _meetingHistoryViewModel = DependencyService.Resolve<MeetingHistoryViewModel>();
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
        }

        private void SubscribeMessagCenter()
        {
            // Only messages whose sender is a MeetingDetailsViewModel reach this handler, and the
            // subscription belongs to this view instance.
            MessagingCenter.Subscribe<MeetingDetailsViewModel>(this, "LoadAllMeetingHistory", async (sender) =>
            {
                await _meetingHistoryViewModel.GetHistoryOnMeeting();
            });
        }


        private void UnSubscribeMessagCenter()
        {
            // Removes just this view's subscription to that message and sender type.
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel>(this, "LoadAllMeetingHistory");
        }
    }
}
