namespace MinoVan.Client.App.Views.ContentViews
{
    using System;
    using MinoVan.Client.App.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeetingListView : ContentView
    {
        #region Constructors

        public MeetingListView()
        {
            // The filter row is built by LoadFilterItemTemplate.
            Resources["FilterItemTemplate"] = new DataTemplate(LoadFilterItemTemplate);
            this.InitializeComponent();
            SetValue(NavigationPage.HasBackButtonProperty, false);

            // Removing this instance's subscriptions before adding them keeps at most one handler
            // per message for this view, so a message never flips the panel twice.
            this.UnSubscribeMessagCenter();
            this.SubscribeMessagCenter();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reset the filter menu views visibility to initial value.
        /// </summary>
        private void ResetFilterViewsVisibility()
        {
            // Only the main menu stays visible, which is the panel's starting state.
            this.FilterFrontView.IsVisible = true;
            this.BackViewMeetingType.IsVisible = false;
            this.BackViewTimeFrame.IsVisible = false;
        }

        /// <summary>
        /// Enables the TimeFrame filter view.
        /// </summary>
        /// <param name="sender">Sendet Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void FlipToTimeFrameView(object sender, EventArgs e)
        {
            // The handler must be attached to a StackLayout. Any other sender gives null here, and
            // the Parent access below throws.
            var filterByTimeFrameLayout = sender as StackLayout;

            // The number of Parent hops must match the XAML nesting of the tapped layout. Moving
            // it deeper or shallower makes the lookup start from the wrong element.
            var FilterFrontViewGrid = filterByTimeFrameLayout.Parent.Parent.FindByName<Grid>("FilterFrontView");
            var BackViewTimeFrameStackLayout = filterByTimeFrameLayout.Parent.Parent.FindByName<StackLayout>("BackViewTimeFrame");

            BackViewTimeFrameStackLayout.IsVisible = true;
            FilterFrontViewGrid.IsVisible = false;
        }

        /// <summary>
        /// Enables the main filter view (By Meeting Type, By Time Frame).
        /// </summary>
        /// <param name="sender">Sendet Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void FlipToFilterByMeetingViewFromTimeFrameView(object sender, EventArgs e)
        {
            var TimeFrameLayout = sender as StackLayout;
            // The sender is the time frame sub-view itself, so hiding it returns the panel to the
            // main menu.
            var BackToFilterFrontViewFromTimeFrameLayout = TimeFrameLayout;

            var FilterFrontViewGrid = TimeFrameLayout.Parent.FindByName<Grid>("FilterFrontView");

            FilterFrontViewGrid.IsVisible = true;
            BackToFilterFrontViewFromTimeFrameLayout.IsVisible = false;
        }

        /// <summary>
        /// Enables the MeetingTyoe filter view.
        /// </summary>
        /// <param name="sender">Sender Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void FlipToMeetingTypeView(object sender, EventArgs e)
        {
            var filterByMeetingType = sender as StackLayout;

            // The front grid is searched one level higher than the meeting type view, so both hop
            // counts depend on the current XAML nesting.
            var FilterFrontViewGrid = filterByMeetingType.Parent.Parent.Parent.FindByName<Grid>("FilterFrontView");
            var BackViewMeetingTypeGrid = filterByMeetingType.Parent.Parent.FindByName<StackLayout>("BackViewMeetingType");

            BackViewMeetingTypeGrid.IsVisible = true;
            FilterFrontViewGrid.IsVisible = false;
        }

        /// <summary>
        /// Enables the main filter view (By Meeting Type, By Time Frame).
        /// </summary>
        /// <param name="sender">Sendet Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void FlipToFilterByMeetingViewFromMeetingTypeView(object sender, EventArgs e)
        {
            var BackViewMeetingTypeGrid = sender as StackLayout;
            // With BackViewMeetingType as sender, three hops must still reach an element whose
            // name scope contains it.
            var BackToFilterFrontViewFromMeetingTypeGrid = BackViewMeetingTypeGrid.Parent.Parent.Parent.FindByName<StackLayout>("BackViewMeetingType");

            var FilterFrontViewGrid = BackViewMeetingTypeGrid.Parent.Parent.FindByName<Grid>("FilterFrontView");

            FilterFrontViewGrid.IsVisible = true;
            BackToFilterFrontViewFromMeetingTypeGrid.IsVisible = false;
        }

        /// <summary>
        /// Goes back to the main filter view (By Meeting Type, By Time Frame) from MeetingType view.
        /// </summary>
        /// <param name="sender">Sendet Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void BackToFilterFrontViewFromMeetingType(object sender, EventArgs e)
        {
            // The sub-view itself is passed as sender, so the parent walk in the target method
            // starts at BackViewMeetingType rather than at the tapped element.
            this.FlipToFilterByMeetingViewFromMeetingTypeView(this.BackViewMeetingType, new EventArgs());
        }

        /// <summary>
        /// Goes back to the main filter view (By Meeting Type, By Time Frame) from TimeFrame view.
        /// </summary>
        /// <param name="sender">Sendet Parameter.</param>
        /// <param name="e">Event arguments.</param>
        private void BackToFilterFrontViewFromTimeFrame(object sender, EventArgs e)
        {
            // The sub-view itself is passed as sender, so the target method hides
            // BackViewTimeFrame directly and searches from its parent.
            this.FlipToFilterByMeetingViewFromTimeFrameView(this.BackViewTimeFrame, new EventArgs());
        }

        private void SubscribeMessagCenter()
        {
            // Message names must match the strings the view model sends exactly. Only senders of
            // type MeetingListViewModel reach these handlers.
            MessagingCenter.Subscribe<MeetingListViewModel>(this, "FlipToFilterByMeetingViewFromTimeFrameView", (sender) =>
            {
                // Runs the same path as the back button so both routes leave the panel in the same
                // state.
                this.FlipToFilterByMeetingViewFromTimeFrameView(this.BackViewTimeFrame, new EventArgs());
            });

             MessagingCenter.Subscribe<MeetingListViewModel>(this, "FlipToFilterByMeetingViewFromMeetingTypeView", (sender) =>
            {
                this.FlipToFilterByMeetingViewFromMeetingTypeView(this.BackViewMeetingType, new EventArgs());
            });

              MessagingCenter.Subscribe<MeetingListViewModel>(this, "ResetFilterViewsVisibility", (sender) =>
            {
                this.ResetFilterViewsVisibility();
            });
        }

        private void UnSubscribeMessagCenter()
        {
            MessagingCenter.Unsubscribe<MeetingListViewModel>(this, "FlipToFilterByMeetingViewFromTimeFrameView");

            MessagingCenter.Unsubscribe<MeetingListViewModel>(this, "FlipToFilterByMeetingViewFromMeetingTypeView");

            MessagingCenter.Unsubscribe<MeetingListViewModel>(this, "ResetFilterViewsVisibility");
        }

        #endregion
    }
}
