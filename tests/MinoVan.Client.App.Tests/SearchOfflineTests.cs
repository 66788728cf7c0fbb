/*
 * Tests for search and offline behaviour, run through the fixture's Do commands against a local
 * server. They cover search filters and paging, entering and leaving offline mode when requests
 * fail, sending comments that were queued while the network was off, the file and annotation
 * cleanup at start-up, and the daily log file. Tests that change process-wide state, such as the
 * server address, the network access or the offline flag, restore it in finally blocks. Waits for
 * background work go through Until, which polls a condition for up to 15 seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using MinoVan.Client.App.Models;
using MinoVan.Client.App.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    public class SearchOfflineTests
    {
        [Fact]
        public void SearchWithFiltersLoadsMoreAndOpensEachKindInItsPanel()
        {
            SignIn();
            // SfButtonExt#3 on the meeting page opens the search panel with its Search_for entry.
            Assert.Contains("Entry Search_for", Do("tap SfButtonExt#3"));
            var s = Do("type Search_for budget");
            Assert.Contains("Prepare budget proposal |", s);
            // The five kinds: with agenda items off no topic is found.
            s = Do("tap SfButtonExt#4", "tap SfSwitch#2", "tap SfButtonExt#3");
            Assert.DoesNotContain("Finance |", s);
            Assert.Contains("Budget 2026.pdf |", s);
            // Turns agenda items back on and leaves the kind filters, so that later searches find
            // every kind.
            Do("tap SfSwitch#2", "tap SfButtonExt#4");
            // Each filter pick flips back to the filter front view, then the search applies both filters.
            Do("type Search_for e", "tap SfButtonExt#2", "tap Filter_by_meeting_type");
            Assert.Contains("Tap Filter_by_timeframe", Do("item List 4"));
            Do("tap Filter_by_timeframe");
            Assert.Contains("Tap Filter_by_meeting_type", Do("item List 6"));
            s = Do("tap SfButtonExt#3");
            Assert.Contains("Project review", s);
            Assert.DoesNotContain("Team meeting", s);
            Assert.DoesNotContain("Project review Route planning", s);
            Do("tap SfButtonExt#2", "tap Clear_filters");
            // Load more appends the next page without repeating the first one.
            Assert.Contains("List List: 50 rows", Do("type Search_for e"));
            Do("tap Show_more");
            var results = DependencyService.Resolve<SearchListViewModel>().ResultSearchMeetingList;
            Assert.True(results.Count > 50);
            // The distinct kind-and-id pairs must match the total count, so no result is repeated
            // after Show_more.
            Assert.Equal(results.Count, results.Select(r => r.EntityType + r.Id).Distinct().Count());
            // A result of each kind opens in its panel.
            s = Do("type Search_for budget");
            Assert.Contains("Label: Quarterly figures and the budget.", Do("item List " + Row(s, "Finance | Board meeting 46")));
            Assert.Contains("Tap Budget_2026.pdf", Do("item List " + Row(s, "Budget 2026.pdf |")));
            // Tasks and decisions found open with their comments, as from the agenda.
            Assert.Contains(": Please add the van lease costs.", Do("item List " + Row(s, "Prepare budget proposal |")));
            Assert.Contains(": Minutes say one abstention, correct.", Do("item List " + Row(s, "Budget 2026 approved |")));
            // A meeting result opens the meeting itself, without a decision panel.
            s = Do("type Search_for Board meeting 47", "item List 0");
            Assert.Contains("Label: Board meeting 47", s);
            Assert.DoesNotContain("Decision details", s);
            Assert.Contains("List MeetingList", Do("tap SfButtonExt"));
        }

        [Fact]
        public void FailedRequestTurnsOfflineModeOnScreensReadTheCacheAndTheSwitchTurnsItOff()
        {
            SignInUnfiltered();
            // Saved so that the finally block can point the app back at the real server.
            var server = System.Environment.GetEnvironmentVariable("MINOVAN_LOCALHOST_URL");
            // View models that follow offline mode. They share no type here, so IsOfflineMode is
            // read through reflection.
            var listeners = new object[] { Vm<MeetingListViewModel>(), Vm<SearchListViewModel>(), Vm<TaskViewModel>(), Vm<DecisionsViewModel>(), Vm<AccountViewModel>() };
            bool offline(object vm) => (bool)vm.GetType().GetProperty("IsOfflineMode").GetValue(vm);
            try
            {
                var s = Do("show");
                // Opens both meetings while online, so that they can be shown from the cache once
                // offline.
                Do("item MeetingList " + Row(s, "Board meeting 47"), "item MeetingList " + Row(s, "Board meeting 46"));
                // ClosedPort gives a local port that nothing listens on, so the next refresh
                // fails.
                PointAt("http://127.0.0.1:" + ClosedPort() + "/");
                Assert.Contains("Work offline", Do("tap SfButtonExt"));
                s = Do("yes");
                Assert.True(MinoVanContext.Instance.OfflineModeStatus);
                Assert.All(listeners, vm => Assert.True(offline(vm), vm.GetType().Name));
                // This icon appears in the rendering only while offline mode is on.
                Assert.Contains("(icon U+F5AA)", s);
                Assert.Contains("Label: Board meeting 47", Do("item MeetingList " + Row(s, "Board meeting 47")));
                // Waits until today's log holds the error line of the failed request.
                Until(() => Log().Contains("[ERROR] Execution of request has failed."));
                PointAt(server);
                // With the real server back, the same button asks whether to leave offline mode,
                // and yes turns it off for every listener.
                Assert.Contains("answer: Yes | No", Do("tap SfButtonExt"));
                s = Do("yes");
                Assert.False(MinoVanContext.Instance.OfflineModeStatus);
                Assert.All(listeners, vm => Assert.False(offline(vm), vm.GetType().Name));
                Assert.DoesNotContain("(icon U+F5AA)", s);
            }
            finally
            {
                // The server address, offline flag and network access are process-wide, so they
                // are restored even after a failed assertion.
                PointAt(server);
                Run(() => { MinoVanContext.Instance.OfflineModeStatus = false; Connectivity.SetNetworkAccess(NetworkAccess.Internet); });
            }
        }

        [Fact]
        public void CommentsMadeWithoutConnectionAreSentWhenItReturnsDeletionsFirst()
        {
            SignInUnfiltered();
            var text = "Offline sync " + Guid.NewGuid().ToString("N").Substring(0, 6);
            try
            {
                Do("item MeetingList " + Row(Do("show"), "Board meeting 46"), "tap 2._Finance");
                Do("type EditorComment " + text + " online", "tap Save");
                // Keeps the server's comment object itself. Its Deleted flag and DeletedAt change
                // in place when the deletion arrives.
                var online = Store.Data.Comments.Single(c => c.Text == text + " online");
                // Network access is changed through Run, on the fixture's UI loop.
                Run(() => Connectivity.SetNetworkAccess(NetworkAccess.None));
                Do("tap " + DeleteButton(Do("show"), text + " online"), "yes");
                Do("type EditorComment " + text + " offline", "tap Save");
                // While there is no network, neither the deletion nor the new comment reaches the
                // server.
                Assert.False(online.Deleted);
                Assert.DoesNotContain(Store.Data.Comments, c => c.Text == text + " offline");
                Run(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                // Restoring network access starts the sync. Until waits for the queued comment to
                // reach the server.
                Until(() => Store.Data.Comments.Any(c => c.Text == text + " offline"));
                Assert.True(online.Deleted);
                // Every App built in this process (Restart) sends "IsAppHaveInternet", so several syncs may run at once.
                Assert.True(online.DeletedAt <= Store.Data.Comments.Where(c => c.Text == text + " offline").Min(c => c.Created));
            }
            finally
            {
                Run(() => Connectivity.SetNetworkAccess(NetworkAccess.Internet));
                // The fixture's server reads the same list, so test comments are removed under the
                // store's lock.
                lock (Store) Store.Data.Comments.RemoveAll(c => c.Text?.StartsWith(text) == true);
            }
        }

        [Fact]
        public void CleanupAtStartRemovesOldDownloadsAndSyncedAnnotationsAndKeepsTheRest()
        {
            var dir = Path.Combine(DataDir, "file-cleaner");
            Directory.CreateDirectory(dir);
            // Backdates the last access time, which is the age the cleanup test relies on.
            string file(string name, int daysAgo)
            {
                var path = Path.Combine(dir, name);
                File.WriteAllText(path, "x");
                File.SetLastAccessTimeUtc(path, DateTime.UtcNow.AddDays(-daysAgo));
                return path;
            }
            // A test-only SignedInKey keeps these rows apart from real annotations. A non-null
            // Synced marks an item that the server already has.
            AnnotationItem annotation(int daysAgo, bool synced) => new AnnotationItem
            {
                SignedInKey = "file-cleaner", LocalIdentifier = Guid.NewGuid(), TimeLastModified = DateTimeOffset.UtcNow.AddDays(-daysAgo),
                Synced = synced ? DateTimeOffset.UtcNow.AddDays(-daysAgo) : (DateTimeOffset?)null
            };
            // Old and synced, old and unsynced, recent and synced: only the first one should be
            // removed.
            var annotations = new[] { annotation(40, true), annotation(40, false), annotation(5, true) };
            var db = App.Database.Context;
            try
            {
                var (oldPdf, newPdf, oldTxt) = (file("old.pdf", 40), file("new.pdf", 1), file("old.txt", 40));
                foreach (var a in annotations) db.InsertAsync(a).Wait();
                // Restart builds the app again, which runs the cleanup at start-up.
                Restart();
                int left() => db.Table<AnnotationItem>().Where(a => a.SignedInKey == "file-cleaner").CountAsync().Result;
                // The cleanup runs in the background, so the test polls until old.pdf is gone and
                // two annotations remain.
                Until(() => !File.Exists(oldPdf) && left() == 2);
                // old.txt is as old as old.pdf but stays, so the cleanup removes only old PDF
                // downloads.
                Assert.True(File.Exists(newPdf) && File.Exists(oldTxt));
                var kept = db.Table<AnnotationItem>().Where(a => a.SignedInKey == "file-cleaner").ToListAsync().Result.Select(a => a.LocalIdentifier);
                // Orders the kept ids by their place in the array, so the comparison does not
                // depend on database order.
                Assert.Equal(new[] { annotations[1].LocalIdentifier, annotations[2].LocalIdentifier }, kept.OrderBy(id => Array.FindIndex(annotations, a => a.LocalIdentifier == id)));
            }
            finally
            {
                Directory.Delete(dir, true);
                // Removes the test rows even when the test failed, so later runs start with none.
                db.ExecuteAsync("DELETE FROM [AnnotationItem] WHERE [SignedInKey] = ?", "file-cleaner").Wait();
            }
        }

        [Fact]
        public void LogWriterWritesTheAppsLinesToTodaysFile()
        {
            // Counts INFO lines with a full timestamp prefix. A Restart must add exactly one start
            // line and one cleanup line.
            int count(string line) => Regex.Matches(Log(), @"\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\] \[INFO\] " + line).Count;
            var (starts, cleans) = (count("App starts"), count("FileCleaner started"));
            Restart();
            Until(() => count("App starts") == starts + 1 && count("FileCleaner started") == cleans + 1);
        }

        /// <summary>
        /// Returns the view model that the DependencyService resolves for type T.
        /// </summary>
        static T Vm<T>() where T : class => DependencyService.Resolve<T>();

        /// <summary>Index of the first list row whose text contains <paramref name="text"/>.</summary>
        static int Row(string screen, string text) =>
            int.Parse(Regex.Match(screen, @"\[(\d+)\]\*?[^\n]*" + Regex.Escape(text)).Groups[1].Value);

        /// <summary>
        /// SetContextVariables reads the environment again, so the new base address applies without
        /// a restart.
        /// </summary>
        static void PointAt(string baseUrl)
        {
            System.Environment.SetEnvironmentVariable("MINOVAN_LOCALHOST_URL", baseUrl);
            MinoVanContext.Instance.SetContextVariables();
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port. Stopping the listener leaves that port closed, so
        /// connections to it are refused.
        /// </summary>
        static int ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Today's log file (the name LoggerService gives it), read while the app may append.</summary>
        static string Log()
        {
            // Uses the local date, for example 20240131.log, under the Logs folder of the data
            // directory.
            var path = Path.Combine(DataDir, "Logs", DateTime.Now.ToString("yyyyMMdd") + ".log");
            try
            {
                // FileShare.ReadWrite allows reading while the app still holds the file open for
                // writing.
                using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                return reader.ReadToEnd();
            }
            catch (IOException)
            {
                // A missing or locked file reads as an empty log, so Until keeps polling instead
                // of failing.
                return "";
            }
        }

        /// <summary>
        /// Polls up to 150 times, 100 ms apart, which is about 15 seconds. The final assertion
        /// checks the condition once more.
        /// </summary>
        static void Until(Func<bool> done)
        {
            for (var i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }
    }
}
