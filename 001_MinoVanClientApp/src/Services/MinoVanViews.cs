/*
 * Enumerates fifteen named views. The values start at zero and follow declaration order, so
 * inserting or reordering members shifts the numbers of every member after that point.
 */
namespace MinoVan.Client.App.Services
{
    public enum MinoVanViews
    {
        LazyTaskView,
        LazyTaskDetailView,
        LazyDecisionDetailView,
        LazyDecisionView,
        LazyAccountChangeLanguageView,
        LazyAccountChangePasswordView,
        Container_MeetingList_SearchView,
        LazyMeetingTaskDetailView,
        LazyMeetingDecisionDetailView,
        LazyMeetingAllOpenTasksView,
        LazyMeetingDetailsView,
        LazyMeetingHistoryView,
        LazyMeetingUsersOnGroupView,
        LazyMeetingTopicDetailView,
        LazyMeetingAllAttachmentsView,
    }
}
