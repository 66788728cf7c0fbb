/*
 * Exercises the app's session handling end to end: password, demo and Microsoft sign-in, restoring
 * a stored session on restart, choosing a server environment, resetting and changing a password,
 * switching language, signing out and opening help links. Each test drives the screens with text
 * commands and checks the rendered screen text. It also checks the shared context singleton, the
 * secure storage service and the fixture's server store, which is read under its own lock.
 * Context, secure storage, environment variables and the store persist between tests, so tests
 * that change them put them back in finally blocks.
 */
using System;
using System.Linq;
using MinoVan.Client.App.Helpers;
using MinoVan.Client.App.Interfaces;
using MinoVan.Models.Shared.Enums;
using Xamarin.Forms;
using Xunit;
using static MinoVan.Client.App.Tests.AppFixture;

namespace MinoVan.Client.App.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// A single process-wide instance, so language, offline mode and environment left by one
        /// test are seen by the next.
        /// </summary>
        static MinoVanContext Context => MinoVanContext.Instance;
        /// <summary>
        /// Blocks on the storage task with Result; tokens are keyed per user as the prefix plus the
        /// e-mail, and tests expect null once sign-out has removed the key.
        /// </summary>
        static string Secure(string key) => DependencyService.Resolve<ISecureStorageService>().Get(key).Result;
        /// <summary>
        /// The null check short-circuits, so a missing stored token counts as unknown to the server
        /// without looking it up.
        /// </summary>
        static bool ServerKnows(string token) { lock (Store) return token != null && Store.Tokens.ContainsKey(token); }
        /// <summary>
        /// The first server address plus a trailing slash; it is the value put back into the
        /// localhost environment variable after a test points it elsewhere.
        /// </summary>
        static string Url => AppFixture.Server.Urls.First() + "/";

        /// <summary>Signs out, leaving the login page's front panel with the environment picker shown.</summary>
        static string Login()
        {
            // Each step reads the screen text and backs out of whichever panel is open: the
            // reset-password panel first, then any panel with a Back label, and finally the front
            // panel is opened if the environment picker is not yet visible.
            SignOut();
            var screen = Do("show");
            if (screen.Contains("Back_to_sign_in")) screen = Do("tap Back_to_sign_in");
            if (screen.Contains("Label Back:")) screen = Do("tap Back");
            return screen.Contains("Picker EnviromentList") ? screen : Do("tap SfButtonExt");
        }

        [Fact]
        public void SignInWithPasswordShowsTheMeetingList()
        {
            var screen = SignIn();
            Assert.Contains("== MeetingPage", screen);
            Assert.Contains("Team meeting", screen);
            Assert.Equal(LoginType.Private, Context.CheckLoginBy);
            // Proves the token kept in secure storage is one the server actually issued, not just
            // any stored value.
            Assert.True(ServerKnows(Secure("accessToken_anna@minovan.test")));
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessageAndStays()
        {
            Login();
            var screen = Do("tap Sign_in_using_email_address_and_password", "type Email_address anna@minovan.test", "type Password wrong", "tap Sign_in");
            Assert.Contains("The user name or password is incorrect.", screen);
            // Dismissing the error must leave the app on the login page rather than navigating
            // away.
            Assert.Contains("== LoginPage", Do("ok"));
            // An empty e-mail shows the failed attempt stored no user.
            Assert.Equal("", Context.GetLoginUserEmail);
            Do("tap Back");
        }

        [Fact]
        public void StartRestoresTheStoredSession()
        {
            SignIn();
            // The session must be rebuilt from stored data alone, landing straight on the meeting
            // page.
            Restart();
            Assert.Contains("Team meeting", Do("show"));
            Assert.IsType<Views.MeetingPage>(AppFixture.Page);
            SignOut();
            // After sign-out nothing is left to restore, so start falls back to the login page.
            Restart();
            Assert.IsType<Views.LoginPage>(AppFixture.Page);
        }

        [Fact]
        public void DemoSignInShowsTheDemoUsersMeetings()
        {
            Login();
            var screen = Do("tap Read_more_about_it");
            // The demo account's meeting list has seven rows.
            Assert.Contains("MeetingList: 7 rows", screen);
            Assert.Equal("demo@minovan.test", Context.GetLoginUserEmail);
            Assert.Equal(LoginType.Demo, Context.CheckLoginBy);
        }

        [Fact]
        public void MicrosoftSignInRefreshesAndSignsOutThroughMicrosoft()
        {
            Login();
            // The test supplies the account through this variable; the finally block clears it so
            // later tests run with no account.
            System.Environment.SetEnvironmentVariable("MINOVAN_MS_ACCOUNT", "bob@minovan.test");
            try
            {
                Assert.Contains("== MeetingPage", Do("tap Sign_in_with_Microsoft_account"));
                Assert.Equal(LoginType.Microsoft, Context.CheckLoginBy);
                // Accounts signed in this way get no change-password option on the More page.
                Assert.DoesNotContain("ShowChangePasswrodOption", Do("tap listView[3].More"));
                // An expired token is refreshed silently through the Microsoft sign-in, not the password grant.
                DependencyService.Resolve<ISecureStorageService>().Set("accessTokenExpiresUtc_bob@minovan.test", DateTime.UtcNow.AddMinutes(-1).ToString("o")).Wait();
                Assert.Contains("== TaskPage", Do("tap listView[1].Tasks"));
                Assert.False(Context.CheckTokenIsExpired().Result);
                // A refused token whose silent refresh fails: the refresh is tried once, the resends end in the offline question.
                System.IO.File.Delete(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "msal-account.txt"));
                // A token value the server does not recognise, so the next request is refused.
                DependencyService.Resolve<ISecureStorageService>().Set("accessToken_bob@minovan.test", "refused").Wait();
                Assert.Contains("Your token needs to be refreshed", Do("tap listView[2].Decisions"));
                Assert.Contains("answer: Work offline | Try again", Do("ok"));
                Do("Work offline");
                // Offline mode is switched back off so later tests talk to the server again.
                Run(() => Context.OfflineModeStatus = false);
                SignOut();
                Assert.Null(Secure("accessToken_bob@minovan.test"));
                // The sign-out cleared the Microsoft cache: without an account the sign-in is cancelled.
                System.Environment.SetEnvironmentVariable("MINOVAN_MS_ACCOUNT", null);
                Assert.Contains("== LoginPage", Do("tap Sign_in_with_Microsoft_account"));
            }
            finally { System.Environment.SetEnvironmentVariable("MINOVAN_MS_ACCOUNT", null); }
        }

        [Fact]
        public void ChosenEnvironmentIsKeptAndUsed()
        {
            // Using a host name rather than the server's numeric address makes this differ from
            // the default address, so the BaseUri check proves the picked environment was used.
            var url = Url.Replace("127.0.0.1", "localhost");
            System.Environment.SetEnvironmentVariable("MINOVAN_DEVELOPMENT_URL", url);
            try
            {
                Login();
                Do("pick EnviromentList Development");
                // Restarting shows the picked environment was stored, not only held in memory.
                Restart();
                Assert.Contains("EnviromentList: Development", Do("show"));
                Assert.Equal(url, Context.BaseUri);
                var screen = Do("tap Sign_in_using_email_address_and_password", "type Email_address anna@minovan.test", "type Password Welcome1!", "tap Sign_in");
                Assert.Contains("Team meeting", screen);
                // An environment with no address set here answers as a server that can't be reached.
                Login();
                Do("pick EnviromentList Acceptance", "tap Sign_in_using_email_address_and_password", "type Email_address anna@minovan.test", "type Password Welcome1!");
                // Acceptance has no address variable set here, so sign-in ends in the offline
                // question.
                Assert.Contains("answer: Work offline | Try again", Do("tap Sign_in"));
                Do("Work offline", "tap Back");
            }
            finally
            {
                // Offline mode, the picker and the variable are all restored so later tests sign
                // in against the local server.
                Run(() => Context.OfflineModeStatus = false);
                Login();
                Do("pick EnviromentList Localhost");
                System.Environment.SetEnvironmentVariable("MINOVAN_DEVELOPMENT_URL", null);
            }
        }

        [Fact]
        public void ResetPasswordSendsAndReportsErrors()
        {
            Login();
            Do("tap Sign_in_using_email_address_and_password", "tap Forgot_password", "type Email_address carol@minovan.test");
            Assert.Contains("== Alert: Success", Do("tap Send"));
            Do("ok");
            // Reading the outbox under the store's lock, as the fixture's server writes to it too.
            lock (Store) Assert.Contains(Store.Outbox, m => m.StartsWith("To carol@minovan.test"));
            Assert.Contains("No account is known for this e-mail address.", Do("type Email_address nobody@minovan.test", "tap Send"));
            Do("ok");
            // The request itself fails: no server answers at this address.
            var errors = AppFixture.Host.Loop.Errors.Count;
            System.Environment.SetEnvironmentVariable("MINOVAN_TESTING_URL", "http://127.0.0.1:9/");
            try
            {
                // Switching environments points the request at the unreachable address just set.
                Do("pick EnviromentList Testing");
                Assert.Contains("== Alert: Note", Do("tap Send"));
                Do("ok");
                Assert.Equal(errors, AppFixture.Host.Loop.Errors.Count);
            }
            finally
            {
                Run(() => Context.OfflineModeStatus = false);
                Do("pick EnviromentList Localhost", "tap Back_to_sign_in", "tap Back");
                System.Environment.SetEnvironmentVariable("MINOVAN_TESTING_URL", null);
            }
        }

        [Fact]
        public void SideBarOpensEachPage()
        {
            SignIn();
            Assert.Contains("== TaskPage", Do("tap listView[1].Tasks"));
            var screen = Do("tap listView[2].Decisions");
            Assert.Contains("== DecisionsPage", screen);
            Assert.Contains("listView[3].More", screen);
            screen = Do("tap listView[3].More");
            Assert.Contains("== AccountPage", screen);
            Assert.Contains("listView[0].Meetings", screen);
            Assert.Contains("== MeetingPage", Do("tap listView[0].Meetings"));
        }

        [Fact]
        public void LanguageChangesLabelsAndSurvivesRestart()
        {
            SignIn();
            try
            {
                Assert.Contains("Vergaderingen", Do("tap listView[3].More", "tap Change_language", "tap Dutch", "tap Ok"));
                Assert.Contains("[0] Afmelden", Do("tap listView[3].Meer"));
                Restart();
                Assert.Contains("listView[3].Meer", Do("show"));
            }
            finally
            {
                Run(() => { Context.AppLanguage = "en"; Localization.Instance.SetCulture("en"); });
                SignOut();
            }
        }

        [Fact]
        public void ChangePasswordSignsInAgainWithTheNewPassword()
        {
            SignIn("bob@minovan.test", "Welcome2!");
            try
            {
                Assert.Contains("ShowChangePasswrodOption", Do("tap listView[3].More"));
                var screen = Do("tap ShowChangePasswrodOption", "type Old_password wrong", "type New_password Welcome22!", "type Repeat_password Welcome22!", "tap Save");
                Assert.Contains("The current password is incorrect.", screen);
                // A digit counts as well as punctuation.
                Do("ok", "type Old_password Welcome2!", "type New_password Welcome222", "type Repeat_password Welcome222");
                Assert.True(DependencyService.Resolve<ViewModels.ContainerViewModel>().IsPasswordMatch);
                // No server answers: the failure is reported, nothing breaks.
                var errors = AppFixture.Host.Loop.Errors.Count;
                System.Environment.SetEnvironmentVariable("MINOVAN_LOCALHOST_URL", "http://127.0.0.1:9/");
                // Re-reads the environment variables so the base address changes; it must be
                // called again after restoring the variable, or later tests keep the unreachable
                // address.
                Context.SetContextVariables();
                try { Assert.Contains("The server did not respond.", Do("tap Save")); }
                finally
                {
                    System.Environment.SetEnvironmentVariable("MINOVAN_LOCALHOST_URL", Url);
                    Context.SetContextVariables();
                }
                Assert.Equal(errors, AppFixture.Host.Loop.Errors.Count);
                // The fields are typed again before the save that is expected to succeed.
                Do("ok", "type New_password Welcome22!", "type Repeat_password Welcome22!");
                Assert.Contains("== Alert: Success", Do("tap Save"));
                Do("ok");
                // The stored password must follow the change, so later silent sign-ins use the new
                // one.
                Assert.Equal("Welcome22!", Context.GetLoginUserPassword().Result);
                Assert.True(ServerKnows(Secure("accessToken_bob@minovan.test")));
            }
            finally
            {
                // Puts the old password back in the store so other tests can still sign in with
                // it.
                lock (Store) Store.Data.Users.First(u => u.Email == "bob@minovan.test").Password = "Welcome2!";
                SignOut();
            }
        }

        [Fact]
        public void SignOutRemovesTheTokenAndDisposesTheMeetingViews()
        {
            SignIn();
            // Opening the first meeting loads the detail view, whose IsLoaded flag is checked
            // across sign-out.
            Do("item MeetingList 0");
            var meetingPage = AppFixture.Page;
            // Read through dynamic so IsLoaded is resolved at run time on whatever view type the
            // name finds.
            dynamic detail = meetingPage.FindByName("LazyMeetingDetailView");
            Assert.True(detail.IsLoaded);
            var token = Secure("accessToken_anna@minovan.test");
            SignOut();
            Assert.IsType<Views.LoginPage>(AppFixture.Page);
            // The same view instance must be unloaded by sign-out, not merely hidden.
            Assert.False(detail.IsLoaded);
            Assert.Null(Secure("accessToken_anna@minovan.test"));
            Assert.False(ServerKnows(token));

            SignIn();
            token = Secure("accessToken_anna@minovan.test");
            // Leaves search text behind so the check below can show sign-out clears it.
            Do("tap SfButtonExt#3", "type Search_for budget");
            // The first item on the More page signs out, as the Dutch labels test shows with its
            // first entry.
            Assert.Contains("== LoginPage", Do("tap listView[3].More", "item List 0"));
            Assert.Null(DependencyService.Resolve<ViewModels.SearchListViewModel>().SearchTextOnAllItems);
            Assert.Null(Secure("accessToken_anna@minovan.test"));
            Assert.False(ServerKnows(token));
            Assert.Equal("", Context.GetLoginUserEmail);
        }

        [Fact]
        public void HelpAndLegalLinksOpenTheirAddress()
        {
            Login();
            Do("tap Get_support");
            // Before sign-in the support link opens a different address than it does from the More
            // page after sign-in.
            Assert.Equal("https://www.meetingsupport.example/en/knowledge/kb-tickets/new", Xamarin.Essentials.Browser.LastOpenedUri.AbsoluteUri);
            SignIn();
            Do("tap listView[3].More", "tap Get_support");
            Assert.Equal("https://www.meetingvendor.example/en/knowledge/kb-tickets/new", Xamarin.Essentials.Browser.LastOpenedUri.AbsoluteUri);
        }
    }
}
