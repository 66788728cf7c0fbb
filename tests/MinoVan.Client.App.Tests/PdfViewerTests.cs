/*
 * Exercises the PDF viewer through console actions: opening attachments and minutes, switching
 * between the agenda and annotation panes, adding notes with "pick pdfViewer note", and syncing
 * them. It then checks what reached the backend Store and the local database. Helpers turn printed
 * rows and lines into indexes and handles, and Stored reads back the single annotation with a
 * given text for an attachment or meeting Id. Each test wraps its body in try/finally with
 * CloseViewer, so even a failure leaves the shared app off the viewer. Note texts get random
 * suffixes so repeated runs against the same Store never break Single.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.Views;
using MinoVan.Models.Shared.Annotation;
using MinoVan.Models.Shared.Enums;
using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    public class PdfViewerTests
    {
        /// <summary>
        /// Attachments are looked up by display file name; if names repeat, the first in Store
        /// order wins.
        /// </summary>
        static Guid AttachmentId(string fileName) => Store.Data.Attachments.First(a => a.FileName == fileName).Id;

        /// <summary>
        /// Unlike the meeting tests' Row, this returns a number and doesn't require the text at
        /// line end; any part of the row may match.
        /// </summary>
        static int Row(string screen, string text)
        {
            // [^\n]* keeps the match within one printed row, and \*? also accepts a row marked as
            // selected.
            var m = Regex.Match(screen, @"\[(\d+)\]\*? [^\n]*" + Regex.Escape(text));
            // Failing here prints the whole screen, instead of int.Parse throwing on an empty
            // group.
            Assert.True(m.Success, $"no row \"{text}\" in:\n{screen}");
            return int.Parse(m.Groups[1].Value);
        }

        /// <summary>The handle of the first line after the line holding text.</summary>
        static string HandleAfter(string screen, string text) => Regex.Match(screen, Regex.Escape(text) + @"[^\n]*\n\s*\S+ (\S+):").Groups[1].Value;

        /// <summary>
        /// True when a row's text starts with this text right after its index and optional
        /// selection mark.
        /// </summary>
        static bool Listed(string screen, string text) => Regex.IsMatch(screen, @"\[\d+\]\*? " + Regex.Escape(text));

        /// <summary>
        /// Valid only while the viewer is the current page; on any other page the cast fails.
        /// </summary>
        static PdfViewerViewModel ViewModel => (PdfViewerViewModel)Page.BindingContext;

        /// <summary>
        /// Reads the Store's annotation JSON for the entity. Single throws unless exactly one has
        /// this text, which the random suffixes provide for.
        /// </summary>
        static JsonObject Stored(Guid entityId, string text) => Store.AnnotationsOf(entityId).Values.Single(n => (string)n["text"] == text);

        /// <summary>Board meeting 46 (two attachments) from the meeting list, then Budget 2026.pdf from its attachments.</summary>
        static string OpenBudget()
        {
            var screen = SignInUnfiltered();
            // Row numbers are ints here and are joined into the action text as digits.
            Do("item MeetingList " + Row(screen, "Board meeting 46"), "tap Attachments", "tap Budget_2026.pdf");
            // Selecting the Agenda pane lists the meeting's items, which later steps pick from.
            return Do("pick ViewSwitchButton Agenda");
        }

        /// <summary>
        /// Adds a note on the PDF and returns the screen, whose annotation list should then include
        /// the text.
        /// </summary>
        static string NewNote(string text) => Do("pick pdfViewer note " + text);

        /// <summary>Closes the viewer with the agenda pane kept as the one to show next.</summary>
        static void CloseViewer()
        {
            // Nothing to close if the test failed before the viewer opened.
            if (!(Page is PdfViewerPage)) return;
            // Run applies the pane choice on the UI thread and waits for it to settle before the
            // close tap.
            Run(() => ViewModel.SetSelectedPaneIndex(0, true));
            // The viewer's unnumbered SfButtonExt handle is the button that closes it.
            Do("tap SfButtonExt");
        }

        [Fact]
        public void AttachmentOpensInTheViewerSwitchesItemsAndKeepsItsPage()
        {
            try
            {
                // Matches the audit report row followed on the next line by the button that marks
                // a downloaded copy.
                const string auditDownloaded = @"Audit report\.pdf\n\s+SfButtonExt \S+: 罹";
                var screen = SignInUnfiltered();
                var audit = Path.Combine(MeetingFolder("b46"), AttachmentId("Audit report.pdf") + ".pdf");
                // Deleted first so the switch below must download, whatever earlier tests left on
                // disk.
                if (File.Exists(audit)) File.Delete(audit);
                Assert.DoesNotMatch(auditDownloaded, Do("item MeetingList " + Row(screen, "Board meeting 46"), "tap Attachments"));
                screen = Do("tap Budget_2026.pdf", "pick ViewSwitchButton Agenda");
                Assert.Matches(@"\[\d+\]\* Budget 2026.pdf", screen);
                Assert.Contains("Opening and welcome", screen);
                // Taps the page indicator (a handle like 1_/_2) and answers with 2, so the budget
                // document is left on page 2.
                Do("tap " + Regex.Match(screen, @"Tap (\d+_/_\d+):").Groups[1].Value, "2");
                // Switching to an item not on the device downloads it first, then opens it.
                screen = Do("item MenuItemsListView " + Row(screen, "Audit report.pdf"));
                // The viewer prints "[pdf] opened" with the path, which proves the download landed
                // where it opened from.
                Assert.Contains("[pdf] opened " + audit, screen);
                Assert.Matches(@"\[\d+\]\* Audit report.pdf", screen);
                // The page read last is kept per document, over a switch and over closing the viewer,
                // which refreshes the download state of the attachments behind it.
                Assert.Matches(@"PdfViewer pdfViewer: \S+ page 2/2", Do("item MenuItemsListView " + Row(screen, "Budget 2026.pdf")));
                // Closing the viewer refreshes the attachments screen, which now shows the audit
                // copy as downloaded.
                Assert.Matches(auditDownloaded, Do("tap SfButtonExt"));
                Assert.Matches(@"PdfViewer pdfViewer: \S+ page 2/2", Do("tap Budget_2026.pdf"));
                // Back closes the viewer too, and a file opens again afterwards.
                Assert.Contains("== MeetingPage", Do("back"));
                // After Back, tapping an attachment must reach the viewer again.
                Assert.Contains("== PdfViewerPage", Do("tap Audit_report.pdf"));
            }
            finally { CloseViewer(); }
        }

        [Fact]
        public void MinutesOpenInTheViewerWithTheirItemSelectedAndTheirAnnotationsSync()
        {
            try
            {
                // Minutes not on the device yet, picked in an attachment's agenda: downloaded under the name the viewer opens.
                SignInUnfiltered();
                var minutes = Path.Combine(MeetingFolder("b45"), "minutes.pdf");
                if (File.Exists(minutes)) File.Delete(minutes);
                // The third SfButtonExt leads to a screen with a Search_for field, where the
                // proposal attachment is found by name.
                var screen = Do("tap SfButtonExt#3", "type Search_for Fleet renewal proposal");
                screen = Do("item List " + Row(screen, "Fleet renewal proposal.pdf"), "tap Fleet_renewal_proposal.pdf", "pick ViewSwitchButton Agenda");
                // Minutes of meeting b45 are saved as minutes.pdf in that meeting's folder even
                // when picked from another document's agenda.
                Assert.Contains("[pdf] opened " + minutes, Do("item MenuItemsListView " + Row(screen, "minutes.pdf")));
                CloseViewer();
                screen = SignInUnfiltered();
                screen = Do("item MeetingList " + Row(screen, "Board meeting 46"), "tap History");
                // Opened from the other meeting's History, the minutes file from the earlier step
                // opens at page 1/1.
                Assert.Contains("minutes.pdf page 1/1", Do("item List " + Row(screen, "Minutes board meeting 45.pdf")));
                // The agenda lists the minutes' meeting as row 0, marked selected.
                Assert.Contains("[0]* Board meeting 45", Do("pick ViewSwitchButton Agenda"));
                var text = "Minutes note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                Do("pick ViewSwitchButton Annotations");
                // No alert may appear when the note is added on the minutes.
                Assert.DoesNotContain("== Alert", NewNote(text));
                // Minutes notes are stored under the meeting Id, not an attachment Id, with the
                // signed-in user as author.
                Assert.Equal("anna@minovan.test", (string)Stored(Store.Meeting("b45").Id, text)["authorEmail"]);
            }
            finally { CloseViewer(); }
        }

        [Fact]
        public void AnnotationsAreStoredLocallySyncedAndSharedOnesMergedIntoTheViewer()
        {
            try
            {
                OpenBudget();
                var screen = Do("pick ViewSwitchButton Annotations");
                // Bob's public note arrives from the server, is listed and is handed back to the viewer to merge.
                Assert.Contains("Check these figures before the meeting. - Bob Jansen", screen);
                // The shared note appears in the viewer's own printout as a text annotation on
                // page 1, so it was merged into the PDF.
                Assert.Matches(@"PdfViewer pdfViewer: [^\n]*text p1 ""Check these figures before the meeting.""", screen);
                var text = "Budget note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Drawn on the PDF: stored in the local database and pushed to the server.
                Assert.True(Listed(NewNote(text), text));
                // Sync pushes the new note so the Store check below can find it.
                Do("tap SyncAnnotationsButton");
                var stored = Stored(AttachmentId("Budget 2026.pdf"), text);
                // 3 is the value stored under the default sharing settings; the sharing test
                // expects 2 after picking people and 1 once the defaults are off.
                Assert.Equal(3, (int)stored["shareType"]);
                // The local row is found by its JSON text; a non-null Synced shows the sync marked
                // it. .Result blocks the test thread on the query.
                var local = App.Database.Context.Table<Models.AnnotationItem>().ToListAsync().Result.Single(a => a.AnnotationJson.Contains(text));
                Assert.NotNull(local.Synced);
                // Removed on the PDF: the viewer tells the view model; the sync button pushes the deletion.
                var annotation = ViewModel.Annotations.Single(a => a.AnnotationComment == text);
                // Run calls removal on the UI thread as the viewer would, by the note's StringId
                // and page.
                Run(() => ViewModel.RemoveAnnotation(annotation.StringId, annotation.Page));
                Assert.DoesNotContain(text, Do("tap SyncAnnotationsButton"));
                // The Store still holds the note, with a deleted field, so Stored can find it
                // after the removal syncs.
                Assert.NotNull(Stored(AttachmentId("Budget 2026.pdf"), text)["deleted"]);
            }
            finally { CloseViewer(); }
        }

        [Fact]
        public void InkStrokesKeepTheirStartingPointThroughXfdf()
        {
            // Reading Host starts the app, so DependencyService can resolve the logger below.
            _ = AppFixture.Host;
            // Points 266, 399 and 532 form one segment, and the cluster starts at 133, distinct
            // from every segment point.
            var segment = new PdfSegment(new PdfPoint(266, 266), new PdfPoint(399, 399), new PdfPoint(532, 532));
            var ink = new PdfAnnotation { Type = AnnotationType.Pen, Page = 1, AuthorEmail = "anna@minovan.test", Stroke = "#ffff0000",
                Clusters = new List<PdfCluster> { new PdfCluster { StartingPoint = new PdfPoint(133, 133), Segments = new List<PdfSegment> { segment } } } };
            var converter = new Utilities.AnnotationConversionManager(Xamarin.Forms.DependencyService.Resolve<Interfaces.ILoggerService>(), 800, "anna@minovan.test");
            var cluster = converter.FromXfdf(converter.ToXfdf(ink)).Clusters.Single();
            // Rounding absorbs float drift from the round trip. The start X (133), first segment
            // point X (266) and last point Y (532) must all come back unchanged.
            Assert.Equal(new[] { 133d, 266, 532 }, new[] { cluster.StartingPoint.X, cluster.Segments.Single().P1.X, cluster.Segments.Single().P3.Y }.Select(v => Math.Round(v)));
        }

        [Fact]
        public void InOfflineModeANewAnnotationStaysLocalUntilTheNextSync()
        {
            try
            {
                OpenBudget();
                Do("pick ViewSwitchButton Annotations");
                var text = "Offline note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Offline mode is set directly on the context and reset in finally, so a failure
                // can't leave the app offline.
                MinoVanContext.Instance.OfflineModeStatus = true;
                try { Assert.True(Listed(NewNote(text), text)); }
                finally { MinoVanContext.Instance.OfflineModeStatus = false; }
                // While offline, the note stays only in the app, so the Store has no entry yet.
                Assert.DoesNotContain(Store.AnnotationsOf(AttachmentId("Budget 2026.pdf")).Values, n => (string)n["text"] == text);
                Do("tap SyncAnnotationsButton");
                // The next online sync sends the note that was held back.
                Assert.NotNull(Stored(AttachmentId("Budget 2026.pdf"), text));
                // A note that can't be converted (its page has no height) is not sent and stays unsynced.
                var page = ViewModel.PageNumber;
                // Removing the current page's height makes conversion of a note on that page fail.
                // The height is saved first and put back in finally.
                var height = ViewModel.PageHeightList[page];
                ViewModel.PageHeightList.Remove(page);
                try
                {
                    text = "Unsent note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                    Assert.True(Listed(NewNote(text), text));
                    // After sync the note is still listed, yet the Store check below shows it
                    // wasn't sent.
                    Assert.True(Listed(Do("tap SyncAnnotationsButton"), text));
                    Assert.DoesNotContain(Store.AnnotationsOf(AttachmentId("Budget 2026.pdf")).Values, n => (string)n["text"] == text);
                }
                finally { ViewModel.PageHeightList[page] = height; }
                // With the height restored, the same unsent note goes out on this sync.
                Do("tap SyncAnnotationsButton");
                Assert.NotNull(Stored(AttachmentId("Budget 2026.pdf"), text));
            }
            finally { CloseViewer(); }
        }

        [Fact]
        public void AnnotationListJumpsSharesDeletesAndSetsDefaultSharing()
        {
            try
            {
                OpenBudget();
                Do("pick ViewSwitchButton Annotations");
                var text = "Shared note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                var screen = NewNote(text);
                // Selecting another user's note in the list prints "[pdf] jump to annotation".
                Assert.Contains("[pdf] jump to annotation", Do("item AnnotationsListView " + Row(screen, "Bob Jansen")));
                // Context menu handles take the row index inside brackets.
                screen = Do("tap AnnotationsListView[" + Row(screen, text) + "].OpenContextMenu", "tap AnnotationsListView.ShareAnnotationButton");
                Assert.Contains("Label: Bob Jansen", screen);
                // Anna switched off, Bob left on: shared with Bob only.
                Do("tap " + HandleAfter(screen, "Label: Anna de Vries"), "tap submitButton", "tap SyncAnnotationsButton");
                var stored = Stored(AttachmentId("Budget 2026.pdf"), text);
                Assert.Equal(2, (int)stored["shareType"]);
                Assert.Equal(new[] { "bob@minovan.test" }, stored["sharedList"].AsArray().Select(e => (string)e));
                // Still shared, now with Anna instead of Bob.
                screen = Do("tap AnnotationsListView[" + Row(Do("show"), text) + "].OpenContextMenu", "tap AnnotationsListView.ShareAnnotationButton");
                // Tapping both switches swaps which participant the note is shared with.
                Do("tap " + HandleAfter(screen, "Label: Anna de Vries"), "tap " + HandleAfter(screen, "Label: Bob Jansen"), "tap submitButton", "tap SyncAnnotationsButton");
                Assert.Equal(new[] { "anna@minovan.test" }, Stored(AttachmentId("Budget 2026.pdf"), text)["sharedList"].AsArray().Select(e => (string)e));
                screen = Do("tap AnnotationsListView[" + Row(Do("show"), text) + "].OpenContextMenu", "tap AnnotationsListView.DeleteAnnotationButton");
                // Deleting from the list prints a "[pdf] annotation" line, and the row disappears.
                Assert.Contains("[pdf] annotation", screen);
                Assert.False(Listed(screen, text));
                // Default sharing all off: the next annotation is private.
                Do("tap EditSharingSettingsButton", "tap SfSwitch", "tap submitButton");
                var privateText = "Private note " + Guid.NewGuid().ToString("N").Substring(0, 6);
                NewNote(privateText);
                Do("tap SyncAnnotationsButton");
                Assert.Equal(1, (int)Stored(AttachmentId("Budget 2026.pdf"), privateText)["shareType"]);
            }
            finally { CloseViewer(); }
        }

        [Fact]
        public void ThumbnailPageFullScreenAndCopyOfOriginal()
        {
            try
            {
                OpenBudget();
                // The fourth SfButtonExt opens the thumbnail modal.
                Assert.Contains("== ThumbnailModal", Do("tap SfButtonExt#4"));
                // Thumbnail items count from zero: item 1 opens page 2 of 2.
                Assert.Matches(@"PdfViewer pdfViewer: \S+ page 2/2", Do("item thumbnailList 1"));
                // Tapping the button with that glyph handle enters full screen, where the
                // back-to-window button shows and the pane switch is hidden.
                var screen = Do("tap ﺔ");
                Assert.Contains("backToWindowButton", screen);
                Assert.DoesNotContain("ViewSwitchButton", screen);
                Assert.Contains("ViewSwitchButton", Do("tap backToWindowButton"));
                // For the audit report, OpenCopyOfOriginal opens the original document's address
                // in the browser, checked through LastOpenedUri.
                Do("item MenuItemsListView " + Row(Do("show"), "Audit report.pdf"), "tap OpenCopyOfOriginal");
                Assert.Equal("https://documents.minovan.test/board/Audit%20report.docx", Xamarin.Essentials.Browser.LastOpenedUri.AbsoluteUri);
            }
            finally { CloseViewer(); }
        }
    }
}
