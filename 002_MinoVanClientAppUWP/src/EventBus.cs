/*
 * Bridges UWP-level events into the shared Xamarin.Forms app: URIs raised by the UWP App's
 * ActivatedThroughProtocol event go to the forms app's link handler, and AppDomain unhandled
 * exceptions go to the ILoggerService from DependencyService. RegisterEvents subscribes to both
 * and Dispose removes both.
 */
using System;
using Windows.UI.Xaml;
using Xamarin.Forms;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.UWP.Helpers;

namespace MinoVan.Client.App.UWP
{
    public sealed class EventBus : IEventBus, IDisposable
    {
        private Client.App.App _formsApp;

        public EventBus(Client.App.App formsApp )
        {
            _formsApp = formsApp;
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice would forward every URI twice.
        /// </summary>
        public void RegisterEvents()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            (Windows.UI.Xaml.Application.Current as App).ActivatedThroughProtocol += App_ActivatedThroughProtocol;
        }

        public void Dispose()
        {
            (Windows.UI.Xaml.Application.Current as App).ActivatedThroughProtocol -= App_ActivatedThroughProtocol;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
        }


        private void App_ActivatedThroughProtocol(object source, OnActivatedEventArgs e)
        {
            _formsApp.HandleAppLinkRequestReceived(e.Uri);
        }

        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            ILoggerService loggerService = DependencyService.Resolve<ILoggerService>();
            // ExceptionObject need not be an Exception; such objects are not logged.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                loggerService.LogUnhandledException("An unhandled exception occured", ex);
            }
        }
    }
}
