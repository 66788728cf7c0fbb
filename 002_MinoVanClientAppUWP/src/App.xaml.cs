using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using System.Collections.Generic;
using System.Reflection;
using Forms9Patch.UWP;
using Xamarin.Forms;
using MinoVan.Client.App.Interfaces;
using Syncfusion.XForms.UWP.Border;
using Syncfusion.XForms.UWP.Buttons;
using Syncfusion.ListView.XForms.UWP;
using Syncfusion.XForms.UWP.ProgressBar;

namespace MinoVan.Client.App.UWP
{
    public sealed partial class App : Windows.UI.Xaml.Application
    {
        /// <summary>
        /// Counts one-second ticks spent waiting for ActivatedThroughProtocol; each wait starts it
        /// at zero.
        /// </summary>
        private int _retried;

        public event Helpers.OnActivatedEventHandler ActivatedThroughProtocol;

        public App()
        {
            InitializeComponent();
            Suspending += OnSuspending;
            UnhandledException += App_UnhandledException;
        }

        protected override sealed void OnLaunched(LaunchActivatedEventArgs e)
        {
            handleLaunch(e);
        }

        /// <summary>
        /// Runs for both normal launch and protocol activation; the Frame check keeps Forms and
        /// PDFNet from being initialized twice when the app is already running.
        /// </summary>
        private void handleLaunch(IActivatedEventArgs eventArgs)
        {
            // Do not repeat app initialization when already running, just ensure that
            // the window is active
            if (!(Window.Current.Content is Windows.UI.Xaml.Controls.Frame rootFrame))
            {
                rootFrame = new Windows.UI.Xaml.Controls.Frame();
                rootFrame.NavigationFailed += OnNavigationFailed;
                // Forms.Init only scans these assemblies for renderers, so a Syncfusion control
                // whose renderer assembly is not listed may not render. The border assembly
                // appears twice.
                List<Assembly> assembliesWithCustomRenderers = new List<Assembly>();
                assembliesWithCustomRenderers.Add(typeof(SfBorderRenderer).GetTypeInfo().Assembly);
                assembliesWithCustomRenderers.Add(typeof(SfButtonRenderer).GetTypeInfo().Assembly);
                assembliesWithCustomRenderers.Add(typeof(SfListViewRenderer).GetTypeInfo().Assembly);
                assembliesWithCustomRenderers.Add(typeof(SfLinearProgressRenderer).GetTypeInfo().Assembly);
                assembliesWithCustomRenderers.Add(typeof(SfCircularProgressBarRenderer).GetTypeInfo().Assembly);
                assembliesWithCustomRenderers.Add(typeof(SfBorderRenderer).GetTypeInfo().Assembly);
                Forms.Init(eventArgs, assembliesWithCustomRenderers);
                Settings.Initialize(this);
                pdftron.PDFNet.Initialize(Constants.PdfTronLicenseKey);
            }

            // Place the frame in the current Window
            if (rootFrame.Content == null)
            {
                // When the navigation stack isn't restored navigate to the first page,
                // configuring the new page by passing required information as a navigation
                // parameter
                rootFrame.Navigate(typeof(MainPage), (eventArgs as LaunchActivatedEventArgs)?.Arguments ?? "");
                Window.Current.Content = rootFrame;
            }

            ApplicationView appview = ApplicationView.GetForCurrentView();
            // Requests a window no smaller than 400 by 800 effective pixels; the system may still
            // ignore it.
            appview.SetPreferredMinSize(new Windows.Foundation.Size(400, 800));

            // Ensure the current window is active
            Window.Current.Activate();
        }

        private void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral is completed at once, so no work is done during suspension.
            SuspendingDeferral deferral = e.SuspendingOperation.GetDeferral();
            deferral.Complete();
        }

        private void App_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            ILoggerService loggerService = DependencyService.Resolve<ILoggerService>();
            loggerService.LogUnhandledException("An unhandled exception occured", e.Exception);
        }

        protected override sealed void OnActivated(IActivatedEventArgs args)
        {
            if (args.Kind == ActivationKind.Protocol)
            {
                //Added that to initialize things if the protocol is the first thing that has been activated and not the normal startup
                handleLaunch(args);

                // Kind is Protocol here, so the cast yields ProtocolActivatedEventArgs.
                ProtocolActivatedEventArgs? eventArgs = args as ProtocolActivatedEventArgs;
                Uri uri = eventArgs.Uri;

                //try to activated event handler, wait if not registered yet
                if (ActivatedThroughProtocol != null && Xamarin.Forms.Application.Current?.MainPage != null)
                {
                    ActivatedThroughProtocol(this, new Helpers.OnActivatedEventArgs(uri));
                }
                else
                {
                    // On a cold start via a link MainPage may not have subscribed yet, and the shared
                    // app's OnStart sets its first page only after an await, so delivery is retried
                    // until both are there.
                    waitForEventRegistration(() => ActivatedThroughProtocol?.Invoke(this, new Helpers.OnActivatedEventArgs(uri)));
                }
            }
        }

        private void waitForEventRegistration(Action callback)
        {
            // Polls once per second; returning false stops the timer. With the counter at zero,
            // the callback gets about eleven ticks before the URI is dropped.
            _retried = 0;
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                if (ActivatedThroughProtocol != null && Xamarin.Forms.Application.Current?.MainPage != null)
                {
                    callback?.Invoke();
                    return false;
                }

                if (_retried < 10)
                {
                    _retried++;
                    return true;
                }
                else
                    return false;
            });
        }
    }
}
