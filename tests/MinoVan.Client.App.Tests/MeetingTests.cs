/*
 * Drives the meeting screens end to end through the shared fixture. Each test signs in, sends
 * console actions with Do and asserts on the text printed for the last action. Where the screen
 * can't show a fact, it reaches into resolved view models or the backend Store instead. Handle and
 * Row pull element handles and list row numbers out of that printed text, so no test hard-codes a
 * handle that can move. Tests that cut the network restore it in a finally block, because the app,
 * backend and signed-in state are shared by all tests and run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MinoVan.Client.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    /// <summary>
    /// Tests share one running app, so each one starts from a sign-in or Open rather than relying
    /// on the page an earlier test left.
    /// </summary>
    public class MeetingTests
    {
        // The handle of the first element printed with this icon (or text) on the screen.
        static string Handle(string screen, string shown) =>
            Regex.Match(screen, @"^\s*\S+ (\S+): " + Regex.Escape(shown) + "$", RegexOptions.Multiline).Groups[1].Value;

        // The row number of the first row of a list that ends with this text.
        static string Row(string screen, string text) =>
            Regex.Match(screen, @"^\s*\[(\d+)\]\*? .*" + Regex.Escape(text) + "$", RegexOptions.Multiline).Groups[1].Value;

        // Signs in, clears the list filters (all meetings, newest first) and opens the meeting from the list.
        static string Open(string title)
        {
            // Clearing the filters first lists all meetings newest first, so the wanted title can
            // be reached by paging forward.
            var screen = SignInUnfiltered();
            // Row returns an empty string when no row matches, which is what this loop tests, with
            // at most five Show_more taps. The "| " prefix makes the title match a whole last
            // field: "| Board meeting 45" can't match a row ending in "XBoard meeting 45".
            for (var i = 0; i < 5 && Row(screen, "| " + title) == ""; i++) screen = Do("tap Show_more");
            // Selecting the row opens the meeting details, and the screen printed for that action
            // is what callers assert on.
            return Do("item MeetingList " + Row(screen, "| " + title));
        }

        // Taps the meeting list's filter button (its place moves when the no-connection icon shows).
        static string Filter() => Do("tap " + Handle(Do("show"), "(icon U+F233)"));

        /// <summary>
        /// Run applies the change on the UI thread and fails the test if the app doesn't settle, so
        /// the next action sees the new connectivity.
        /// </summary>
        static void Network(NetworkAccess access) => Run(() => Connectivity.SetNetworkAccess(access));

        [Fact]
        public void MeetingListFiltersSortsPagesReloadsAndShowsTheCachedListOffline()
        {
            // Uses plain SignIn rather than SignInUnfiltered so that clearing the filters and its
            // "No filters" label can be asserted here.
            SignIn();
            Filter();
            var screen = Do("tap Clear_filters");
            Assert.Contains("Label: No filters", screen);
            // The newest meeting starts 62 days from today. The date is formatted with the
            // invariant culture (two-digit day, English short month, apostrophe, two-digit year),
            // so the expected text doesn't depend on the machine's culture.
            Assert.Contains($"[0] {DateTime.Today.AddDays(62).ToString("dd MMM \\'yy", System.Globalization.CultureInfo.InvariantCulture)} | 11:00 - 12:30 | Project review Route planning", screen);
            // Do returns only the output of the last action, so the count is read from the screen
            // printed after the second Show_more tap.
            Assert.Contains("List MeetingList: 21 rows", Do("tap Show_more", "tap Show_more"));

            Filter();
            // Filter choices are picked by list index: item 3 for type and item 4 for time frame,
            // then SfSwitch is toggled. The assertions below pin what these mean: three Team
            // meetings, and a time frame later shown as Last month.
            Do("tap Filter_by_meeting_type", "item List 3", "tap Filter_by_timeframe", "item List 4", "tap SfSwitch");
            screen = Do("tap Apply_filters");
            Assert.Contains("List MeetingList: 3 rows", screen);
            // \s+ crosses the line breaks between printed rows, so meetings 19, 20 and 21 must be
            // the first three rows in that order.
            Assert.Matches(@"\[0\] .*Team meeting 19\s+\[1\] .*Team meeting 20\s+\[2\] .*Team meeting 21", screen);
            // Tapping the button with this icon must keep the filtered count at 3, so the filters
            // survive that action.
            Assert.Contains("List MeetingList: 3 rows", Do("tap " + Handle(screen, "(icon U+F450)")));

            try
            {
                // No connection: the filter runs over the meetings cached above.
                Network(NetworkAccess.None);
                // Filter() looks the button up again from a fresh show, because the no-connection
                // icon shifts its handle.
                Filter();
                Do("tap Filter_by_meeting_type", "item List 1");
                // Applying filters offline first raises an Attention alert. Only after ok does the
                // list show the single cached meeting of type index 1.
                Assert.Contains("== Alert: Attention ==", Do("tap Apply_filters"));
                screen = Do("ok");
                Assert.Contains("List MeetingList: 1 rows", screen);
                Assert.Contains("Board meeting 45", screen);
            }
            finally
            {
                Network(NetworkAccess.Internet);
            }
            // Back online, filters are cleared so later tests don't start from the offline type
            // filter.
            Filter();
            Assert.Contains("Label: No filters", Do("tap Clear_filters"));
            // Clearing selects Undefined and keeps the time frame chosen before (Last month) in the list.
            Filter();
            Assert.Contains("Last month", Do("tap Filter_by_timeframe"));
        }

        [Fact]
        public void MeetingDetailsShowTheTopicTreeParticipantsAndWhatIsOnTheTopics()
        {
            // Topic handles join numbering and title with underscores. The three numbering styles
            // (1., a., I.) are checked as nested levels of the topic tree.
            var screen = Open("Project review Electric fleet");
            Assert.Contains("Label: Project review Electric fleet", screen);
            Assert.Contains("Label: Online", screen);
            Assert.Contains("Tap 1._Scope: 1. Scope", screen);
            Assert.Contains("Tap a._Risks: a. Risks", screen);
            Assert.Contains("Tap I._Mitigation: I. Mitigation", screen);
            Assert.Contains("Demo User", screen);

            screen = Open("Board meeting 45");
            // The numbering in front of the group participant varies, so \S+ accepts any prefix on
            // both the handle and the shown text.
            Assert.Matches(@"Tap \S+_Board_members: \S+ Board members", screen);
            // Task, decision and attachment flags aren't printed, so they are read from the
            // resolved view model. Trim lets the title match ignore surrounding spaces.
            var topics = DependencyService.Resolve<MeetingDetailsViewModel>().TopicsOnSelectedMeeting;
            Assert.True(topics.Single(t => t.Title.Trim() == "Budget 2026").HaveTask);
            Assert.True(topics.Single(t => t.Title.Trim() == "Budget 2026").HaveDecision);
            Assert.True(topics.Single(t => t.Title.Trim() == "Fleet renewal").HaveAttachment);

            // Tapping this icon closes the details. Neither the meeting title nor any row marked
            // selected (an asterisk after its index) may remain.
            screen = Do("tap " + Handle(screen, "(icon U+F15A)"));
            Assert.DoesNotContain("Label: Board meeting 45", screen);
            Assert.DoesNotContain("]*", screen);

            Do("item MeetingList " + Row(Do("show"), "| Board meeting 45"));
            // Closing through the view model's back command directly covers the command path,
            // separately from the button tap above.
            Run(() => DependencyService.Resolve<MeetingDetailsViewModel>().MeetingDetailsBackButtonCommand.Execute(null));
            Assert.DoesNotContain("Label: Board meeting 45", Do("show"));
        }

        [Fact]
        public void OpenOnOrganizerAsksFirstThenOpensTheMeetingAddress()
        {
            var screen = Open("Board meeting 46");
            // Handle of the organizer button, found by its icon.
            var organizer = Handle(screen, "(icon U+F3CB)");
            // Remembers the last opened URI so the test can show that cancel opens nothing.
            var before = Browser.LastOpenedUri;
            Assert.Contains("Are you sure you want to edit Board meeting 46 ", Do("tap " + organizer));
            Do("cancel");
            Assert.Equal(before, Browser.LastOpenedUri);
            // After ok, the opened address must carry the signed-in e-mail, the meeting Id from
            // the Store (looked up by its seed key) and focusOnContent=true.
            Do("tap " + organizer, "ok");
            Assert.EndsWith($"/Meeting/Open?emailaddress=anna@minovan.test&meetingId={Store.Meeting("b46").Id}&focusOnContent=true", Browser.LastOpenedUri.AbsoluteUri);
        }

        [Fact]
        public void MinutesDownloadOpenInTheViewerAndTheCopyCanBeDeleted()
        {
            Open("Board meeting 45");
            // The expected copy lives under the fixture's data folder and the meeting Id, so the
            // download location itself is checked.
            var minutes = Path.Combine(MeetingFolder("b45"), "minutes.pdf");
            var screen = Do("tap Minutes");
            Assert.Contains("== PdfViewerPage", screen);
            Assert.Contains("PdfViewer pdfViewer: " + minutes, screen);
            Assert.True(File.Exists(minutes));
            var meeting = DependencyService.Resolve<MeetingDetailsViewModel>().SelectedMeeting;
            // The download flag is read from the details view model that the page used.
            Assert.True(meeting.IsMinutesDownloaded);

            // Tapping this icon leaves the viewer. Back on the details, the button with that glyph
            // handle shows while the copy exists, and tapping it removes both the button and the
            // file.
            screen = Do("tap " + Handle(screen, "(icon U+F141)"));
            Assert.Contains("SfButtonExt 罹: 罹", screen);
            Assert.DoesNotContain("SfButtonExt 罹: 罹", Do("tap 罹"));
            Assert.False(File.Exists(minutes));
        }

        [Fact]
        public void TopicCommentsCanBeAddedEditedAndDeletedAndShowAtOnceOffline()
        {
            Open("Board meeting 46");
            // The comment is typed and Switch is tapped before Save. Only the shown text is
            // checked afterwards.
            Do("tap 2._Finance", "type EditorComment Shared remark on finance", "tap Switch");
            var screen = Do("tap Save");
            Assert.Contains("Label LabelContent: Shared remark on finance", screen);
            // Tapping this icon on the saved comment edits it in place. The next Save replaces the
            // text and adds the " - Edited" label.
            Do("tap " + Handle(screen, "(icon U+F12C)"), "type EditorComment Edited remark on finance");
            screen = Do("tap Save");
            Assert.Contains("Label LabelContent: Edited remark on finance", screen);
            Assert.Contains("Label:  - Edited", screen);
            // Deleting asks for confirmation, and the comment disappears only after ok.
            Assert.Contains("Deleting comment", Do("tap 罹"));
            Assert.DoesNotContain("remark on finance", Do("ok"));

            try
            {
                // Without the server the new comment comes from the cache key the list reads.
                Network(NetworkAccess.None);
                // Offline, Save still shows the new comment at once, and it can be deleted through
                // the same confirmation.
                screen = Do("type EditorComment Offline remark", "tap Save");
                Assert.Contains("Label LabelContent: Offline remark", screen);
                Do("tap 罹");
                Assert.DoesNotContain("Offline remark", Do("ok"));
            }
            finally
            {
                Network(NetworkAccess.Internet);
            }
        }

        [Fact]
        public void TopicAttachmentDownloadsOpensInTheViewerAndItsCopyCanBeDeleted()
        {
            Open("Board meeting 46");
            // Attachment copies are named by attachment Id plus .pdf under the meeting folder, not
            // by their display name.
            var file = Path.Combine(MeetingFolder("b46"), Store.Data.Attachments.Single(a => a.Key == "budget").Id + ".pdf");
            // The attachment is reached through its topic, so this checks the topic-level link.
            var screen = Do("tap a._Budget_2026", "tap Budget_2026.pdf");
            Assert.Contains("PdfViewer pdfViewer: " + file, screen);
            screen = Do("tap " + Handle(screen, "(icon U+F141)"));
            // After leaving the viewer, the attachment's row is directly followed by the button
            // that marks the downloaded copy.
            Assert.Matches(@"Tap Budget_2026.pdf: Budget 2026.pdf\s+SfButtonExt 罹: 罹", screen);
            Assert.DoesNotContain("SfButtonExt 罹: 罹", Do("tap 罹"));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void MeetingTypeHistoryListsPastMinutesAndOpensThem()
        {
            Open("Board meeting 45");
            var screen = Do("tap History");
            Assert.Contains("Budget 2026 approved | D-201", screen);
            // The history row is found by file name and earlier meeting title, plus its start
            // converted to local time. That date is formatted as day, short month and four-digit
            // year in the current culture, unlike the invariant format in the meeting list.
            screen = Do("item List " + Row(screen, "Minutes board meeting 44.pdf | Board meeting 44 - " + Store.Meeting("b44").StartUtc.ToLocalTime().ToString("dd MMM yyyy")));
            // Minutes picked from history open from the earlier meeting's folder, not the current
            // meeting's.
            Assert.Contains("PdfViewer pdfViewer: " + Path.Combine(MeetingFolder("b44"), "minutes.pdf"), screen);
            Assert.Contains("Label: History", Do("tap " + Handle(screen, "(icon U+F141)")));
        }

        [Fact]
        public void GroupParticipantShowsItsUsers()
        {
            var screen = Open("Board meeting 46");
            // The group's handle carries a numbering prefix, so it is taken from the printed line
            // rather than written out.
            screen = Do("tap " + Regex.Match(screen, @"Tap (\S+_Board_members):").Groups[1].Value);
            Assert.Contains("Label: Board members", screen);
            Assert.Contains("Anna de Vries", screen);
            Assert.Contains("Bob Jansen", screen);
        }

        [Fact]
        public void AllAttachmentsListOpenDownloadAllAndDelete()
        {
            Open("Board meeting 46");
            // Expected copy paths follow Store order; files[1] is expected to be the audit report
            // opened below.
            var files = Store.Data.Attachments.Where(a => a.Key == "budget" || a.Key == "audit").Select(a => Path.Combine(MeetingFolder("b46"), a.Id + ".pdf")).ToList();
            var screen = Do("tap Attachments");
            Assert.Contains("Tap Budget_2026.pdf: Budget 2026.pdf", screen);
            screen = Do("tap Audit_report.pdf");
            Assert.Contains("PdfViewer pdfViewer: " + files[1], screen);
            Do("tap " + Handle(screen, "(icon U+F141)"));
            // With two copies on the device, the second button with the same handle is printed
            // with a #2 suffix.
            screen = Do("tap DOWNLOAD_ALL");
            Assert.All(files, f => Assert.True(File.Exists(f)));
            Assert.Contains("SfButtonExt 罹#2: 罹", screen);
            // Each tap removes one copy, so after two taps no such button remains and neither file
            // exists.
            Do("tap 罹");
            Assert.DoesNotContain("罹", Do("tap 罹"));
            Assert.All(files, f => Assert.False(File.Exists(f)));
        }

        [Fact]
        public void AppLinkOpensTheMeetingWhenSignedInElseTheLoginPage()
        {
            SignIn();
            // The current application is cast to App so link handling can be called as the
            // platform calls it.
            var app = (App)Application.Current;
            // The link identifies the meeting only by its Id in the query string.
            var link = new Uri($"https://app.meetingplanner.example/meeting?id={Store.Meeting("b45").Id}");
            // From another page, as the UWP head hands the link on.
            var screen = Do("tap listView[3].More", "link " + link);
            // The link opens the list with that meeting's details on top, even though it arrived
            // from another page.
            Assert.Contains("List MeetingList", screen);
            Assert.Contains("Label: Board meeting 45", screen);

            Do("tap " + Handle(screen, "(icon U+F15A)"));
            // A link without an id opens the list but no meeting.
            Run(() => app.HandleAppLinkRequestReceived(new Uri("https://app.meetingplanner.example/meeting")));
            screen = Do("show");
            Assert.Contains("List MeetingList", screen);
            Assert.DoesNotContain("Label: Board meeting 45", screen);

            // A link that opened a meeting leaves the next sign-in's list loading as usual.
            Run(() => app.HandleAppLinkRequestReceived(link));
            Assert.Contains("Team meeting", SignIn());

            // Signed out, the same link must land on the login page instead of a meeting.
            SignOut();
            Run(() => app.HandleAppLinkRequestReceived(link));
            Assert.Contains("== LoginPage", Do("show"));
        }
    }
}
