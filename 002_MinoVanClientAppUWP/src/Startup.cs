/*
 * Prepares the UWP side before the shared app loads: it registers shared and platform services in
 * the shared DependencyManager, builds the container, and initializes PDFNet with the license key.
 */
using MinoVan.Client.App.UWP.CustomRenderers;
using Xamarin.Forms;


using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.UWP.PdfViewer;
using MinoVan.Client.App.UWP.PlatformServices;

namespace MinoVan.Client.App.UWP
{
    internal sealed class Startup : IStartup
    {
        public void Execute()
        {
            initializeDependencyInjection();
            pdftron.PDFNet.Initialize(Constants.PdfTronLicenseKey);
        }

        /// <summary>
        /// Empty; MainPage calls it after LoadApplication.
        /// </summary>
        public void ExecuteAfterLoad()
        {

        }

        private void initializeDependencyInjection()
        {
            Client.App.DependencyManager dependencyManager = Client.App.App.DependencyManager;

            // Returns early when the container is already built, so a second Startup registers
            // nothing; Execute still initializes PDFNet each time.
            if (dependencyManager.ContainerBuilt)
                return;

            dependencyManager.RegisterSharedLibraryTypes();

            // Two-type registrations map shared interfaces to their UWP implementations; the
            // single-type ones below register the PDF viewer classes as themselves.
            dependencyManager.RegisterType<IAuthenticatorPlatformService, AuthenticatorPlatformService>();
            dependencyManager.RegisterType<ILocalizationPlatformService, LocalizationPlatformService>();
            dependencyManager.RegisterType<IHttpMessageHandlerProvider, UWPHttpMessageHandlerProvider>();
            dependencyManager.RegisterType<PdfViewerRenderer>();
            dependencyManager.RegisterType<PdfViewerControl>();
            dependencyManager.RegisterType<PdfViewerUI>();
            dependencyManager.RegisterType<PdfViewerEventBus>();
            dependencyManager.RegisterType<AnnotationManager>();
            dependencyManager.RegisterType<AnnotationListInteraction>();
            dependencyManager.RegisterType<ExportPdfInteraction>();
            dependencyManager.RegisterType<Outline>();
            dependencyManager.RegisterType<ThumbnailList>();
            dependencyManager.RegisterType<PdfSearchControl>();

            // Must come after every registration above.
            dependencyManager.BuildContainer();
        }
    }
}
