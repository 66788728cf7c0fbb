// Starts the app as the README's start command joins it: the replacement backend in-process on a free
// loopback port, then the console host (stand-in for the UWP head) with the real App, once per process.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MinoVan.Client.Host;
using MinoVan.Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoVan.Client.App.Tests
{
    public static class AppFixture
    {
        static readonly Lazy<HostApp> host = new Lazy<HostApp>(StartAll);
        static readonly StringBuilder output = new StringBuilder();

        static WebApplication server;
        /// <summary>The replacement backend; reading it starts the app first.</summary>
        public static WebApplication Server { get { _ = Host; return server; } }
        public static Store Store => Server.Services.GetRequiredService<Store>();
        public static string DataDir { get; private set; }
        public static HostApp Host => host.Value;

        /// <summary>The folder the app downloads a meeting's files to.</summary>
        public static string MeetingFolder(string key) => Path.Combine(DataDir, "MinoVan", Store.Meeting(key).Id.ToString());

        static HostApp StartAll()
        {
            server = MinoVanServer.StartAsync("http://127.0.0.1:0").GetAwaiter().GetResult();
            DataDir = Path.Combine(Path.GetTempPath(), "minovan-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MINOVAN_DATA_DIR", DataDir);
            Environment.SetEnvironmentVariable("MINOVAN_LOCALHOST_URL", server.Urls.First() + "/");
            Environment.SetEnvironmentVariable("MINOVAN_DEMO_EMAIL", "demo@minovan.test");
            Environment.SetEnvironmentVariable("MINOVAN_DEMO_PASSWORD", "Demo1!");
            Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet);
            return HostApp.Start(new StringWriter(output));
        }

        /// <summary>Runs typed actions as the start command takes them; returns what the console printed for the last one.</summary>
        public static string Do(params string[] lines)
        {
            var text = "";
            foreach (var line in lines)
            {
                var start = output.Length;
                Host.Ui.Do(line);
                text = output.ToString(start, output.Length - start);
            }
            return text;
        }

        public static Page Page => Host.Ui.CurrentPage;

        /// <summary>Runs code on the UI thread and lets the app settle.</summary>
        public static void Run(Action action) => Assert.True(Host.Loop.Run(action), "the app did not settle");

        /// <summary>Starts the app again (new App(), OnStart) with what it stored, as a restart does.</summary>
        public static void Restart() => Run(() => { var app = new App(); app.SendStart(); });

        /// <summary>Signs out through the app's own sign-out when signed in, so the login page shows.</summary>
        public static void SignOut()
        {
            if (Page is Views.LoginPage || Page == null) return;
            var container = DependencyService.Resolve<ViewModels.ContainerViewModel>();
            Run(() => container.SignOutCommand.Execute(null));
        }

        /// <summary>Signs in and clears the meeting list's filters that other tests may have kept (all meetings, newest first).</summary>
        public static string SignInUnfiltered()
        {
            var screen = SignIn();
            Do("tap " + Regex.Match(screen, @"SfButtonExt (\S+): \(icon U\+F233\)").Groups[1].Value);
            return Do("tap Clear_filters");
        }

        /// <summary>Handle of the delete button (the second row button) of the comment with this text.</summary>
        public static string DeleteButton(string screen, string comment)
        {
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            var row = lines.FindIndex(l => l.EndsWith(": " + comment));
            return lines.Skip(row).Where(l => l.StartsWith("Button ")).ElementAt(1).Split(' ')[1].TrimEnd(':');
        }

        /// <summary>Signs in with e-mail and password on the Localhost environment, through the login page.</summary>
        public static string SignIn(string email = "anna@minovan.test", string password = "Welcome1!")
        {
            SignOut();
            Do("show");
            if (!Do("show").Contains("EnviromentList: Localhost")) Do("tap SfButtonExt", "pick EnviromentList Localhost");
            return Do("tap Sign_in_using_email_address_and_password", "type Email_address " + email, "type Password " + password, "tap Sign_in");
        }
    }
}
