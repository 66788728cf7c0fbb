/*
 * Sets up the Xamarin.Forms application and routes the user to the login or meeting screen. The
 * constructor sets the UI culture, registers the component license and broadcasts connectivity as
 * an "IsAppHaveInternet" message, both at startup and on every change. OnStart waits for the
 * cache, then picks the first page by whether a user email is stored. The SQLite database and the
 * dependency manager are static and are built on first access. App links are filtered by host and
 * split into an action from the path and an id from the query; they then open a fresh meeting page
 * with an "OpenSelectedMeetingFromLink" message or fall back to the login page.
 */
namespace MinoVan.Client.App {
    using Autofac;
    using MinoVan.Client.App.Data;
    using MinoVan.Client.App.Helpers;
    using System.Collections.Generic;
    using System;
    using System.IO;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using MinoVan.Client.App.Views;
    using MinoVan.Client.App.Utilities;
    using Microsoft.Identity.Client;
    using Microsoft.AppCenter;
    using Microsoft.AppCenter.Crashes;
    using System.Text.Json;
    using MinoVan.Client.App.Models;
    using Syncfusion.Licensing;
    using Xamarin.CommunityToolkit.Extensions;
    using Microsoft.AppCenter.Analytics;
    using System.Linq;
    using MinoVan.Client.App.Interfaces;
    
    
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class App : Xamarin.Forms.Application {
        
        private static CacheHelper _cacheHelper;
        
        private static AppDatabase _database;
        
        private static DependencyManager _dependencyManager;
        
        public static object RootViewController {
            get;
            set;
        }
        
        public App() {
            _cacheHelper = new CacheHelper();
            // Turns on the experimental Forms views by flag, before any XAML in this class is
            // loaded.
            Xamarin.Forms.Device.SetFlags(new string[] {
                        "CollectionView_Experimental",
                        "Expander_Experimental",
                        "CarouselView_Experimental",
                        "MediaElement_Experimental",
                        "SwipeView_Experimental"});
            this.InitializeComponent();
            // Update localization culture
            var culture = new System.Globalization.CultureInfo(MinoVanContext.Instance.AppLanguage, true);
            Helpers.Localization.Instance.SetCulture(culture);
            MinoVanContext.Instance.SetContextVariables();
            SyncfusionLicenseProvider.RegisterLicense(Constants.SyncfusionLicenseKey);
            Xamarin.Essentials.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            var isConnectionAvailable = MinoVanContext.Instance.CheckConnection;
            // Publishes the current state once at startup, so subscribers have a value before any
            // connectivity change fires.
            MessagingCenter.Send<App, bool>(this, "IsAppHaveInternet", isConnectionAvailable);
            // Each App construction starts with an empty attachment list.
            MinoVanContext.Instance.LoadingAttachment = new List<string>();
        }
        
        /// <summary>
        /// Re-reads connectivity from the context rather than the event args, so the broadcast
        /// value matches what the constructor sent.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e) {
            var isConnectionAvailable = MinoVanContext.Instance.CheckConnection;
            MessagingCenter.Send<App, bool>(this, "IsAppHaveInternet", isConnectionAvailable);
        }
        
        public static AppDatabase Database {
            get {
                // Built once and reused; for example, the file is AppDataDirectory/AppSQLite.db3.
                if ((_database != null)) {
                    return _database;
                }
                _database = new AppDatabase(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "AppSQLite.db3"));
                return _database;
            }
        }
        
        /// <summary>
        /// Lazy Initialization of DependencyManager.
        /// Reduce the app startup time by instantiating when requested.
        /// </summary>
        public static DependencyManager DependencyManager {
            get {
                if ((_dependencyManager != null)) {
                    return _dependencyManager;
                }
                _dependencyManager = new DependencyManager();
                return _dependencyManager;
            }
        }
        
        protected override async void OnStart() {
            Xamarin.Essentials.VersionTracking.Track();
            AppCenter.Start(
                    "ios={ios-app-secret};" +
                    "uwp={uwp-app-secret};" +
                    "android={android-app-secret}",
                    typeof(Analytics),
                    typeof(Crashes));
            var logger = DependencyService.Resolve<ILoggerService>();
            logger.Log("App starts");
            // The cache is awaited before MainPage is assigned, so the first page is chosen only
            // after initialization completes.
            await _cacheHelper.Initialize();
            // A stored login email alone decides the start page: present means the meeting page,
            // absent means the login page.
            MainPage = !string.IsNullOrEmpty(MinoVanContext.Instance.GetLoginUserEmail) ? new NavigationPage(new MeetingPage()) : new NavigationPage(new LoginPage());
            var cleanup = new AppCleanup();
            cleanup.Execute();
            base.OnStart();
        }
        
        protected override void OnSleep() {
            var logger = DependencyService.Resolve<ILoggerService>();
            logger.Log("App enters sleep mode");
            // Handle when your app sleeps
            base.OnSleep();
        }
        
        protected override void OnResume() {
            var logger = DependencyService.Resolve<ILoggerService>();
            logger.Log("App resumes");
            // Subscribers get the "OnResumed" message to refresh after the app returns to the
            // foreground.
            MessagingCenter.Send(this, "OnResumed");
            base.OnResume();
        }
        
        protected override void OnAppLinkRequestReceived(Uri uri) {
            // EndsWith also accepts subdomains; for example, "x.app.meetingplanner.example"
            // matches. Links to other hosts are only passed to the base handler.
            if (uri.Host.EndsWith("app.meetingplanner.example", StringComparison.OrdinalIgnoreCase)) {
                var id = "";
                if (uri.Query.Contains("=")) {
                    // Takes everything after the last '='; for example, "?meetingId=42" yields
                    // "42". A query without '=' leaves the id empty.
                    id = uri.Query.Substring((uri.Query.LastIndexOf("=") + 1));
                }
                // Slashes are trimmed from the path; for example, "/meeting/" becomes the action
                // "meeting".
                HandleAppLinkRequestReceived(uri.AbsolutePath.Trim('/'), id);
            }
            base.OnAppLinkRequestReceived(uri);
        }
        
        /// <summary>
        /// The UWP head hands over links that activate the app (protocol and app-URI activation);
        /// they are read exactly as Forms app links are.
        /// </summary>
        public void HandleAppLinkRequestReceived(Uri uri) {
            OnAppLinkRequestReceived(uri);
        }

        public async void HandleAppLinkRequestReceived(string action, string id) {
            var logger = DependencyService.Resolve<ILoggerService>();
            try {
                logger.Log($"Handle AppLink Request: {action} / {id}");
                if (!string.IsNullOrEmpty(MinoVanContext.Instance.GetLoginUserEmail)) {
                    // Replaces the navigation root unless it is already a lone MeetingPage, so a
                    // link never stacks on pushed pages.
                    if (MainPage.Navigation.NavigationStack.FirstOrDefault() as MeetingPage == null || MainPage.Navigation.NavigationStack.Count > 1) {
                        // Read (and cleared) by the new MeetingPage's OnAppearing: a link that opens
                        // a meeting skips the default list filter and reload.
                        MinoVanContext.Instance.OpenFromLink = !string.IsNullOrEmpty(id);
                        MainPage = new NavigationPage(new MeetingPage());
                    }
                    if (!string.IsNullOrEmpty(id)) {
                        // Sent after any page swap, so the meeting page is in place when the
                        // message arrives.
                        MessagingCenter.Send(this, "OpenSelectedMeetingFromLink", id);
                    }
                }
                else {
                    // Without a stored login email the link is dropped, and the user is sent to
                    // the login page.
                    MainPage = new NavigationPage(new LoginPage());
                }
            }
            catch (Exception ex) {
                logger.LogError("Something went wrong while deeplinking", ex);
                // Failures are logged and then shown to the user with the exception message,
                // instead of crashing the async void handler.
                await Application.Current.MainPage.DisplayAlert("error", ex.Message, "Ok", "Cancel", FlowDirection.LeftToRight);
            }
        }
    }
}
