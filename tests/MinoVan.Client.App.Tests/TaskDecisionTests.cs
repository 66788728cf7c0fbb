/*
 * End-to-end UI tests for meeting tasks, decisions and their comments, built from scripted
 * commands such as tap, type and item. Each test asserts on the screen text it reads back, and for
 * comments and filters also on the stored data. Row and Buttons pull row numbers and button
 * handles out of that text so later commands can target them. OpenMeeting gets each meeting test
 * to a known detail screen. CommentAddEditDelete runs the shared comment cycle against whichever
 * detail panel is open.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Models.Filters;
using MinoVan.Client.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    public class TaskDecisionTests
    {
        /// <summary>Number of the first list row holding text.</summary>
        static string Row(string screen, string text)
        {
            // Matches a line such as "[3]* Board meeting 45" and returns "3". The asterisk is
            // optional, the text is escaped so its characters match literally, and [^\n]* keeps
            // the match on one line.
            var m = Regex.Match(screen, @"\[(\d+)\]\*? [^\n]*" + Regex.Escape(text));
            Assert.True(m.Success, text + " is not listed:\n" + screen);
            return m.Groups[1].Value;
        }

        /// <summary>Handles of the SfButtonExt buttons printed after the line holding label.</summary>
        static string[] Buttons(string screen, string label) =>
            Regex.Matches(screen.Substring(screen.IndexOf(label)), @"SfButtonExt (\S+):").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>Signs in, sets the meeting list's time frame (row of its list) and opens the meeting.</summary>
        static string OpenMeeting(int timeFrame, string title)
        {
            SignIn();
            // Time frame is picked by list row, so OpenMeeting(4, ...) selects row 4 of the
            // time-frame list.
            var screen = Do("tap SfButtonExt#2", "tap Filter_by_timeframe", "item List " + timeFrame);
            // If Apply_filters is not on screen after the choice, SfButtonExt#4 is tapped first so
            // the next command can reach it.
            if (!screen.Contains("Apply_filters")) Do("tap SfButtonExt#4");
            // The row number is read from the filtered list, so the meeting must fall inside the
            // chosen time frame or Row fails.
            return Do("item MeetingList " + Row(Do("tap Apply_filters"), title));
        }

        /// <summary>Adds, edits and deletes a comment in a meeting detail panel that has its Save button.</summary>
        static void CommentAddEditDelete(string editor, string text)
        {
            // Each step is checked on screen and in Store.Data.Comments.
            Assert.Contains(text, Do($"type {editor} {text}", "tap Save"));
            Assert.Contains(Store.Data.Comments, c => c.Text == text && !c.Deleted);
            var screen = Do("tap Button", $"type {editor} {text} (edited)", "tap Save");
            Assert.Contains(text + " (edited)", screen);
            Assert.Contains("Edited", screen);
            Assert.DoesNotContain(text + " (edited)", Do("tap " + DeleteButton(screen, text + " (edited)"), "yes"));
            // Deletion keeps the comment in the store and only sets Deleted, so the edited text is
            // still found there.
            Assert.Contains(Store.Data.Comments, c => c.Text == text + " (edited)" && c.Deleted);
        }

        /// <summary>
        /// Opens a topic task and runs the comment cycle on it, then closes the task panel.
        /// </summary>
        [Fact]
        public void MeetingTaskFromTopicCommentsAddEditDeleteAndClose()
        {
            OpenMeeting(4, "Board meeting 45");
            var screen = Do("tap a._Budget_2026", "tap Prepare_budget_proposal");
            Assert.Contains("Task details", screen);
            Assert.Contains("In progress", screen);
            Assert.Contains("First draft is in the shared folder.", screen);
            CommentAddEditDelete("EditorComment#2", "Topic task note");
            // The first button listed after the "Task details" label is the one that closes the
            // panel. A fresh screen is read because the button handle is looked up from the
            // current text.
            screen = Do("tap " + Buttons(Do("show"), "Label: Task details")[0]);
            Assert.DoesNotContain("Task details", screen);
            Assert.Contains("Label: Decisions", screen);
        }

        [Fact]
        public void MeetingDecisionCommentsAddEditDeleteCloseAndBack()
        {
            OpenMeeting(4, "Board meeting 45");
            var screen = Do("tap a._Budget_2026", "tap Budget_2026_approved");
            Assert.Contains("Decision details", screen);
            Assert.Contains("Minutes say one abstention, correct.", screen);
            CommentAddEditDelete("EditorComment#2", "Decision note");
            // The decision panel is closed here, so it is reopened before the back command is
            // tested.
            Assert.DoesNotContain("Decision details", Do("tap " + Buttons(Do("show"), "Label: Decision details")[0]));

            // Back (portrait header) goes to the topic and closes the panel.
            var vm = DependencyService.Resolve<MeetingDecisionDetailViewModel>();
            Do("tap Budget_2026_approved");
            // Runs the command from the view model directly instead of tapping a control.
            Run(() => vm.DecisionBackButtonCommand.Execute(null));
            Assert.DoesNotContain("Decision details", Do("show"));
        }

        /// <summary>
        /// Checks the open-task list filters and refresh, then opens one task and goes back.
        /// </summary>
        [Fact]
        public void AllOpenTasksFiltersRefreshAndOpenTask()
        {
            OpenMeeting(4, "Board meeting 45");
            var screen = Do("tap Upcoming");
            var header = Buttons(screen, "Label: Upcoming");
            // Relies on the button order under the "Upcoming" label: refresh first, filter second.
            string refresh = header[0], filter = header[1];
            // Filters are cleared before each check so that earlier choices do not narrow the next
            // count.
            screen = Do("tap " + filter, "tap Clear_filters");
            Assert.Contains("List#2: 4 rows", Do("tap " + filter, "tap Filter_by_task_status"));
            Assert.Contains("List: 2 rows", Do("item List 1", "tap Back", "tap Apply_filters"));
            // Refreshing keeps the status filter, so the count stays at 2.
            Assert.Contains("List: 2 rows", Do("tap " + refresh));
            Do("tap " + filter, "tap Clear_filters");
            Assert.Contains("List: 2 rows", Do("tap " + filter, "tap Filter_by_task_priority", "item List 0", "tap Back", "tap Apply_filters"));
            Do("tap " + filter, "tap Clear_filters");
            // The switch alone cuts the list to 3 rows and drops the electric-vans task.
            screen = Do("tap " + filter, "tap SfSwitch", "tap Apply_filters");
            Assert.Contains("List: 3 rows", screen);
            Assert.DoesNotContain("Request quotes for electric vans", screen);

            screen = Do("item List " + Row(screen, "Follow up the audit findings"));
            Assert.Contains("Task details", screen);
            Assert.Contains("Not started", screen);
            Run(() => DependencyService.Resolve<MeetingTaskDetailsViewModel>().TaskBackButtonCommand.Execute(null));
            screen = Do("show");
            Assert.DoesNotContain("Task details", screen);
            // Going back keeps the switch filter in force, so the list still has 3 rows.
            Assert.Contains("List: 3 rows", screen);
            Do("tap " + filter, "tap Clear_filters");
        }

        [Fact]
        public void TaskPageFiltersSortRefreshAndTaskComments()
        {
            SignIn();
            Do("tap listView[1].Tasks", "tap SfButtonExt#2", "tap Clear_filters");
            var screen = Do("tap SfButtonExt#2", "tap Sort_by", "item List 2", "tap SfSwitch#2", "tap Apply_filters");
            // After sort option 2 and the second switch, the risk register must be row 0 and the
            // audit task row 1. The [^\[]* part means no other row lies between them.
            Assert.Matches(@"\[0\] Draft the risk register[^\[]*\[1\] Follow up the audit findings", screen);
            Assert.Contains("List: 3 rows", Do("tap SfButtonExt#2", "tap Filter_by_task_priority", "item List 0", "tap Apply_filters", "tap SfButtonExt"));

            screen = Do("tap SfButtonExt#2", "tap Clear_filters");
            screen = Do("item List " + Row(screen, "Prepare budget proposal"));
            Assert.Contains("In progress", screen);
            Assert.Contains("Please add the van lease costs.", screen);
            screen = Do("type EditorComment Task page note");
            // The comment is stored without tapping Save and is tied to task T-101 with On set to
            // "task".
            Assert.Contains(Store.Data.Comments, c => c.Text == "Task page note" && c.On == "task" && c.TargetId == Store.Data.Tasks.First(t => t.Ref == "T-101").Id);
            screen = Do($"tap ItemsListView[{Row(screen, "Task page note")}].罹", "yes");
            Assert.DoesNotContain("Task page note", screen);
            Assert.DoesNotContain("Task details", Do("tap SfButtonExt#3"));
        }

        [Fact]
        public void DecisionsPageFiltersDetailCommentsAndOfflineCache()
        {
            SignIn();
            var prefs = DependencyService.Resolve<IPreferencesService>();
            // Re-read on each call, so it returns the meeting-type filters as last saved for that
            // user.
            List<FilterItem> saved() => prefs.Get<List<FilterItem>>("FilterDecisionsViewByMeetingsType", "anna@minovan.test");
            Do("tap listView[2].Decisions", "tap SfButtonExt#2", "tap Clear_filters");
            var screen = Do("tap SfButtonExt#2", "tap Filter_by_meeting_type", "item List 1", "tap Apply_filters");
            Assert.Contains("List: 2 rows", screen);
            // Picking row 1 stores "Board meeting" as unselected. Clearing the filters then marks
            // every entry selected.
            Assert.Contains(saved(), f => f.Title == "Board meeting" && !f.IsSelected);
            screen = Do("tap SfButtonExt#2", "tap Clear_filters");
            Assert.Contains("List: 5 rows", screen);
            Assert.All(saved(), f => Assert.True(f.IsSelected));

            screen = Do("item List " + Row(screen, "Budget 2026 approved"), "type EditorComment Decision page note", "tap Save");
            Assert.Contains("Minutes say one abstention, correct.", screen);
            Assert.Contains("Decision page note", screen);
            // The close handle is found again from the current screen every time it is used.
            string close() => "tap " + Buttons(Do("show"), "Label: Decision details")[0];
            try
            {
                // Network access is cut, and the finally block restores it even if an assert
                // fails. The reopened decision must then still show its details and the new
                // comment.
                Run(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
                screen = Do(close(), "item List " + Row(screen, "Budget 2026 approved"));
                Assert.Contains("Minutes say one abstention, correct.", screen);
                Assert.Contains("Decision page note", screen);
            }
            finally { Run(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet)); }
            // The comment is deleted only after access is back, then the panel is closed.
            Assert.DoesNotContain("Decision page note", Do("tap 罹", "yes"));
            Assert.DoesNotContain("Decision details", Do(close()));
        }
    }
}
