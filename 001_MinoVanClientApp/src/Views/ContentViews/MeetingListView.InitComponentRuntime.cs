/*
 * Loads the view's XAML, then binds each named element to its field so code-behind can reach the
 * filter expander, its front grid, both back-view stacks and the Syncfusion meeting list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinoVan.Client.App.Views.ContentViews
{
    public partial class MeetingListView : global::Xamarin.Forms.ContentView
    {
        private void __InitComponentRuntime()
        {
            // Must run before the lookups, because FindByName searches the name scope that loading
            // the XAML creates.
            this.LoadFromXaml(typeof(MeetingListView));
            meetingListView = this.FindByName<global::Xamarin.Forms.ContentView>("meetingListView");
            MeetingFilterOptionsView = this.FindByName<global::Xamarin.CommunityToolkit.UI.Views.Expander>("MeetingFilterOptionsView");
            FilterFrontView = this.FindByName<global::Xamarin.Forms.Grid>("FilterFrontView");
            BackViewMeetingType = this.FindByName<global::Xamarin.Forms.StackLayout>("BackViewMeetingType");
            BackViewTimeFrame = this.FindByName<global::Xamarin.Forms.StackLayout>("BackViewTimeFrame");
            MeetingList = this.FindByName<global::Syncfusion.ListView.XForms.SfListView>("MeetingList");
        }
    }
}
