/*
 * Code-behind for a search-list view that flips between a front filter grid and two back panels,
 * one for meeting type and one for time frame, by toggling IsVisible. Each flip handler starts
 * from a StackLayout, climbs a fixed number of Parent levels and looks the panels up by name, so
 * the handlers depend on the XAML nesting depth. The view model can ask for the return flips
 * through MessagingCenter, and the Apply action runs the view model's filter command.
 */
using System;
using MinoVan.Client.App.ViewModels;
using Xamarin.Forms;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class SearchListView : ContentView
    {
        public SearchListView()
        {
            InitializeComponent();
            // Unsubscribing first removes any earlier registration of this instance for the two
            // messages before they are added again.
            UnSubscribeMessagCenter();
            SubscribeMessagCenter();
        }

        private void FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch(object sender, EventArgs e)
        {
            // The sender must be a StackLayout; otherwise layout is null and the Parent access
            // below throws.
            var layout = sender as StackLayout;
            var backView = layout;
            // In this handler the sender is itself the back panel, and the front grid is found by
            // name from two levels above it.
            var frontView = layout.Parent.Parent.FindByName<Grid>("FilterSearchListFrontView");
            frontView.IsVisible = true;
            backView.IsVisible = false;
        }

        private void FlipToBackViewMeetingTypeFilterOptionsSearchList(object sender, EventArgs e)
        {
            var layout = sender as StackLayout;
            // The front grid lookup goes one Parent level higher than the back panel lookup, so
            // the tapped layout must sit at exactly these depths.
            var frontView = layout.Parent.Parent.Parent.FindByName<Grid>("FilterSearchListFrontView");
            var backView = layout.Parent.Parent.FindByName<StackLayout>("BackViewMeetingTypeFilterOptionsSearchList");
            backView.IsVisible = true;
            frontView.IsVisible = false;
        }

        private void FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch(object sender, EventArgs e)
        {
            var layout = sender as StackLayout;
            // The back panel is looked up from three levels up and the front grid from two, the
            // reverse of the depths used when opening this panel.
            var backView = layout.Parent.Parent.Parent.FindByName<StackLayout>("BackViewMeetingTypeFilterOptionsSearchList");
            var frontView = layout.Parent.Parent.FindByName<Grid>("FilterSearchListFrontView");
            frontView.IsVisible = true;
            backView.IsVisible = false;
        }

        private void FlipToBackViewTimeFrameFilterOptionsSearchList(object sender, EventArgs e)
        {
            var layout = sender as StackLayout;
            var frontView = layout.Parent.Parent.FindByName<Grid>("FilterSearchListFrontView");
            var backView = layout.Parent.Parent.FindByName<StackLayout>("BackViewTimeFrameFilterOptionsSearchList");
            backView.IsVisible = true;
            frontView.IsVisible = false;
        }

        private void BackToFilterSearchListFrontViewFromMeetingType(object sender, EventArgs e)
        {
            // Passes the named back panel as the sender, so the Parent walk starts from the panel
            // rather than from whatever was tapped.
            FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch(BackViewMeetingTypeFilterOptionsSearchList, e);
        }

        private void BackToFilterSearchListFrontViewFromTimeFrame(object sender, EventArgs e)
        {
            FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch(BackViewTimeFrameFilterOptionsSearchList, e);
        }

        private void SearchMeetingCompleteClicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as SearchListViewModel;
            // BindingContext must be a SearchListViewModel; the command runs with no parameter.
            viewModel.ApplyFilterOptionsSearchCommand.Execute(null);
        }

        private void SubscribeMessagCenter()
        {
            // Only messages sent by the SearchListViewModel with exactly this string reach the
            // handler; the string must match the sender's.
            MessagingCenter.Subscribe<SearchListViewModel>(this, "FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch", (SearchListViewModel source) =>
            {
                // Reuses the tap handler with the named panel as sender, so the message and the
                // back button take the same path.
                FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch(BackViewTimeFrameFilterOptionsSearchList, new EventArgs());
            }, null);
            MessagingCenter.Subscribe<SearchListViewModel>(this, "FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch", (SearchListViewModel source) =>
            {
                FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch(BackViewMeetingTypeFilterOptionsSearchList, new EventArgs());
            }, null);
        }

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<SearchListViewModel>(this, "FlipToFilterOptionsSearchList_FromTimeFrameViewFilterOptionsSearch");
            MessagingCenter.Unsubscribe<SearchListViewModel>(this, "FlipToFilterOptionsSearchList_FromMeetingTypeViewFilterOptionsSearch");
        }
    }
}
