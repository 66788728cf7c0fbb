/*
 * Hosts the open-task list and its filter panel. The constructor supplies the filter item
 * template, loads the XAML, then registers for the "LoadAllOpenTask" message from
 * MeetingDetailsViewModel, which makes the bound AllOpenTaskViewModel fetch open tasks again. The
 * tap handlers swap the filter panel between a front grid and a status or priority back panel.
 * They do this by walking up the parents of the tapped element and toggling the visibility of
 * named elements.
 */
using MinoVan.Client.App.Control;
using MinoVan.Client.App.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllOpenTasksView : ContentView
    {
        public AllOpenTasksView()
        {
            // The filter row is built by FilterItemTemplate; the task row is the app's TaskItemTemplate.
            Resources["FilterItemTemplate"] = new DataTemplate(() => new FilterItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
            InitializeComponent();

            // Removing any existing registration first keeps at most one handler for this view and
            // message.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();


        }
      
        private void SubscribeMessagCenter()
        {
            MessagingCenter.Subscribe<MeetingDetailsViewModel>(this, "LoadAllOpenTask", async (sender) =>
            {
                // The view model is read from BindingContext when the message arrives, not when
                // the view is built, so it uses whichever context is bound at that moment.
                var _allOpenTaskViewModel = this.BindingContext as AllOpenTaskViewModel;
                await _allOpenTaskViewModel.GetAllOpenTasksOnMeeting();

            });
        }
        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingDetailsViewModel>(this, "LoadAllOpenTask");
        }

        #region EVENT TO FILTER OPTION
        void FlipToTaskStatusView(object sender, System.EventArgs e)
        {
       
            StackLayout clickedButton = sender as StackLayout;
            // The front grid is found three parents above the tapped element and the back panel
            // two above. These depths follow the XAML layout tree, so moving elements there breaks
            // the lookups.
            Grid frontView = (Grid)((clickedButton.Parent).Parent).Parent.FindByName("FilterFrontView");
            StackLayout backView = (StackLayout)(clickedButton.Parent).Parent.FindByName("BackViewTaskStatusByView");

            backView.IsVisible = true;
            frontView.IsVisible = false;
        }
        void FlipToTaskPriotityView(object sender, System.EventArgs e)
        {
            StackLayout clickedButton = sender as StackLayout;
            // Here the front grid is found two parents up, one level fewer than in the status
            // handler.
            Grid frontView = (Grid)((clickedButton.Parent).Parent).FindByName("FilterFrontView");
            StackLayout backView = (StackLayout)(clickedButton.Parent).Parent.FindByName("BackViewTaskPriotityView");

            backView.IsVisible = true;
            frontView.IsVisible = false;

        }
        void BackToFilterFrontViewFromTaskStatusView(object sender, System.EventArgs e)
        {
            SfButtonExt clickedButton = sender as SfButtonExt;
            // From the back button, its parent resolves the back panel and its grandparent the
            // front grid.
            StackLayout backView = (StackLayout)(clickedButton.Parent).FindByName("BackViewTaskStatusByView");
            Grid frontView = (Grid)((clickedButton.Parent).Parent).FindByName("FilterFrontView");

            frontView.IsVisible = true;
            backView.IsVisible = false;
        }
        void BackToFilterFrontViewFromTaskPriotity(object sender, System.EventArgs e)
        {
            SfButtonExt clickedButton = sender as SfButtonExt;
            StackLayout backView = (StackLayout)(clickedButton.Parent).FindByName("BackViewTaskPriotityView");
            Grid frontView = (Grid)((clickedButton.Parent).Parent).FindByName("FilterFrontView");

            frontView.IsVisible = true;
            backView.IsVisible = false;
        }
     
        #endregion
    }
}
