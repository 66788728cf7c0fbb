using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MinoVan.Client.App.Services
{
    /// <summary>
    /// Holds the set of open views and forwards scroll, open and close requests to delegates the UI
    /// assigns; each request does nothing when its delegate is unset.
    /// </summary>
    public class ViewNavigationService : BasePropertyChanged
    {
        private List<MinoVanViews> _allActiveViews;
        /// <summary>
        /// Replacing the list raises a change notification, but Add, Remove and Clear on it do not.
        /// </summary>
        public List<MinoVanViews> AllActiveViews { get => _allActiveViews; set { _allActiveViews = value; OnPropertyChanged(nameof(AllActiveViews)); } }
        public Func<Task> OnScrollToTopicDetail { get; set; }
        public Func<Task> OnScrollToAllOpenTasks { get; set; }
        public Func<Task> OnScrollToTaskView { get; set; }

        public Func<Task> OnScrollToDecisionView { get; set; }
        public Func<Task> OnScrollToMeetingDetail { get; set; }
        public Func<Task> OnScrollToMeetingList { get; set; }
        public Action OnScrollToLastViewMeeting { get; set; }
        public Action OnScrollToLastViewTask { get; set; }
        public Action OnScrollToLastViewDecision { get; set; }
        public Func<Task> OnScrollToProfileView { get; set; }
        public Func<MinoVanViews, Task> OnOpenView { get; set; }
        public Action<MinoVanViews> OnCloseView { get; set; }

        /// <summary>
        /// Initilalize a new instance of the ViewNavigationService
        /// </summary>
        public ViewNavigationService()
        {
            AllActiveViews = new List<MinoVanViews>(); 
        }

        /// <summary>
        /// Closes the passed in view if the view is open and remove from openview list.
        /// </summary>
        /// <param name="viewName"></param>
        public void CloseView(MinoVanViews viewName)
        {
            if (CheckViewIsOpen(viewName))
            {

                // The UI callback runs before the view leaves the list, so a handler can still see
                // it as open.
                OnCloseView?.Invoke(viewName);
                if (AllActiveViews.Contains(viewName))
                {
                    AllActiveViews.Remove(viewName);
                }
            }
        }


        /// <summary>
        /// Close all Open Views , should be called once we want to close all views like going back to Meetings view.
        /// </summary>
        public void CloseAllViews()
        {
            // Only clears the tracking list; OnCloseView is not raised for any view.
            AllActiveViews.Clear();
        }

        /// <summary>
        /// Scroll to the Topic Detail
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToTopicDetailAsync()
        {
            // When no handler is set, the call completes without doing anything; the same holds
            // for every awaited callback here.
            await (OnScrollToTopicDetail?.Invoke() ?? Task.CompletedTask);
        }


        /// <summary>
        /// Scroll to the Open Tasks List
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToAllOpenTasksAsync()
        {
            await (OnScrollToAllOpenTasks?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Scroll to the Task view
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToTaskView()
        {
            await (OnScrollToTaskView?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Scroll to the Decision View
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToDecisionView()
        {
            await (OnScrollToDecisionView?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Ascync Task to navigate back to Meeting Detail View
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToMeetingDetailAsync()
        {
            await (OnScrollToMeetingDetail?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Async Task to navigate back to Meeting List View
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToMeetingListAsync()
        {
            await (OnScrollToMeetingList?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Sync Action to navigate back to Meeting Detail View
        /// </summary>
        /// <returns></returns>
        public void ScrollToLastViewMeeting()
        {
            OnScrollToLastViewMeeting?.Invoke();
        }

        /// <summary>
        /// Sync Action to navigate back to Task View
        /// </summary>
        /// <returns></returns>
        public void ScrollToLastViewTask()
        {
            OnScrollToLastViewTask?.Invoke();
        }

        /// <summary>
        /// Sync Action to navigate back to Decisions View
        /// </summary>
        /// <returns></returns>
        public void ScrollToLastViewDecisions()
        {
            OnScrollToLastViewDecision?.Invoke();
        }

        /// <summary>
        /// Async task to navigate to profile view
        /// </summary>
        /// <returns></returns>
        public async Task ScrollToProfileView()
        {
            await (OnScrollToProfileView?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Open up a view or a page
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public async Task OpenViewAsync(MinoVanViews viewName)
        {
            // The view is recorded as open only after the handler completes; if the handler
            // throws, it is not added.
            await (OnOpenView?.Invoke(viewName) ?? Task.CompletedTask);
            // The Contains check keeps each view at most once in the list, so CloseView's single
            // Remove clears it.
            if (!AllActiveViews.Contains(viewName))
            {
                AllActiveViews.Add(viewName);
            }

        }

        /// <summary>
        /// Open up a view or a page
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public void OpenTaskView(MinoVanViews viewName)
        {
            // The returned Task is not awaited, so the view is added to the list while the open
            // may still be running and handler exceptions are not observed.
            OnOpenView?.Invoke(viewName);
            if (!AllActiveViews.Contains(viewName))
            {
                AllActiveViews.Add(viewName);
            }

        }

        /// <summary>
        /// Open up a view or a page
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public void OpenDecsionView(MinoVanViews viewName)
        {
             OnOpenView?.Invoke(viewName);
            if (!AllActiveViews.Contains(viewName))
            {
                AllActiveViews.Add(viewName);
            }

        }

        /// <summary>
        /// Checks if the View is Already Active in the stack.
        /// </summary>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public bool CheckViewIsOpen(MinoVanViews viewName)
        {
            bool retVal = false;
            // The loop does not stop at the first match; the result equals
            // AllActiveViews.Contains(viewName).
            foreach (MinoVanViews eachView in AllActiveViews)
            {
                if (eachView == viewName)
                {
                    retVal = true;
                }
            }
                return retVal;

        }
    }
}
