/*
 * Hosts the shared Xamarin.Forms app in the UWP page and wires its platform events.
 */
using MinoVan.Client.App.UWP.Helpers;
using MinoVan.Client.App.UWP.PlatformServices;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Syncfusion.ListView.XForms.UWP;
using MinoVan.Client.App.UWP.PdfViewer;
using MinoVan.Client.App.UWP.CustomRenderers;
using Xamarin.Essentials;

namespace MinoVan.Client.App.UWP
{
    public sealed partial class MainPage : WindowsPage, IDisposable
    {
        private Client.App.App _formsApp;
        private EventBus _eventBus;

        public MainPage()
        {
            InitializeComponent();
            // Startup runs before the forms App is created so the DI container and PDFNet are set
            // up before LoadApplication.
            var startup = new Startup();
            startup.Execute();
            _formsApp = new Client.App.App();
            SfListViewRenderer.Init();
            LoadApplication(_formsApp);
            startup.ExecuteAfterLoad();
            // Subscribing here sets ActivatedThroughProtocol, which App.OnActivated polls for
            // before delivering a launch URI.
            _eventBus = new EventBus(_formsApp);
            _eventBus.RegisterEvents();
        }

        public void Dispose()
        {
            _eventBus?.Dispose();
        }
    }
}
