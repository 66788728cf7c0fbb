using MinoVan.Client.App.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsView : ContentView
    {
        public TaskDetailsView()
        {
            InitializeComponent();

            // Both header views start hidden; the item-tap handler later shows or hides only the
            // second one, so the first stays hidden here.
            Tasks_Header_DetailsView2.IsVisible = false;
            Tasks_Header_DetailsView1.IsVisible = false;
        }

        private async void ItemsListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The cast throws if the BindingContext is not a TaskDetailsViewModel.
            TaskDetailsViewModel vm = (TaskDetailsViewModel)this.BindingContext;

            // The second header shows only while no task is selected.
            if (vm.SelectedTask != null)
            {
                this.Tasks_Header_DetailsView2.IsVisible = false;
            }
            else
            {
                this.Tasks_Header_DetailsView2.IsVisible = true;
            }
        }

        /// <summary>
        /// The swipe and inline delete buttons both raise this handler.
        /// </summary>
        private void DeleteCommentButtonClicked(object sender, EventArgs e)
        {
        }
    }
}
