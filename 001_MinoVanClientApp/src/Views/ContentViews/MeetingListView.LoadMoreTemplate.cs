/*
 * Builds a load-more footer template for the meeting list: a grid 80 units high holding a spinner
 * that takes its color from resources and runs while MeetingList is busy.
 */
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingListView : ContentView
    {
        private DataTemplate CreateLoadMoreTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { HeightRequest = 80 };
                // The grid's visibility follows IsMeetingListBusy on its binding context, not on
                // MeetingList.
                grid.SetBinding(IsVisibleProperty, "IsMeetingListBusy");

                var indicator = new LoadMoreIndicator
                {
                    Color = (Color)FindResource("PrimaryColor1")
                };
                // The explicit source binds the spinner to MeetingList itself, whatever the
                // template's binding context is.
                indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy", source: MeetingList));
                indicator.VerticalOptions = LayoutOptions.Center;

                grid.Children.Add(indicator);
                return grid;
            });
        }

        private object FindResource(string key)
        {
            // The view's own resources win over the application's, and null means neither has the
            // key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
