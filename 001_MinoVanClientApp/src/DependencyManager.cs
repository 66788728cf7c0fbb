using Autofac;
using MinoVan.Client.App.Interfaces;
using MinoVan.Client.App.Services;
using MinoVan.Client.App.Services.HttpMessageHandlerProviders;
using MinoVan.Client.App.ViewModels;
using MinoVan.Client.App.WebCallbackServices;
using Xamarin.Forms.Internals;

namespace MinoVan.Client.App
{
    /// <summary>
    /// Autofac container behind Xamarin.Forms' DependencyService. The platform head registers the
    /// shared types, then its own, then builds the container once.
    /// </summary>
    public class DependencyManager
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();

        private IContainer _container;

        public bool ContainerBuilt => _container != null;

        /// <summary>
        /// Services and view models of the shared app. The view models the container page and its
        /// panels pass around are single instances; the PDF viewer's are new per request and
        /// disposed by their page.
        /// </summary>
        public void RegisterSharedLibraryTypes()
        {
            _builder.RegisterType<LoggerService>().As<ILoggerService>().SingleInstance();
            _builder.RegisterType<PreferencesService>().As<IPreferencesService>().SingleInstance();
            _builder.RegisterType<SecureStorageService>().As<ISecureStorageService>().SingleInstance();
            _builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            _builder.RegisterType<FileStorageService>().As<IFileStorageService>();
            _builder.RegisterType<ManagedHttpMessageHandlerProvider>().As<IHttpMessageHandlerProvider>();
            _builder.RegisterType<AuthenticationService>().As<IAuthenticationService>();
            _builder.RegisterType<AnnotationLocalStorageService>().As<IAnnotationLocalStorageService>();
            _builder.RegisterType<AnnotationRemoteStorageService>().As<IAnnotationRemoteStorageService>();
            _builder.RegisterType<AnnotationSyncService>().As<IAnnotationSyncService>();
            _builder.RegisterType<ViewNavigationService>().SingleInstance();

            _builder.RegisterType<ContainerViewModel>().SingleInstance();
            _builder.RegisterType<TaskViewModel>().SingleInstance();
            _builder.RegisterType<TaskDetailsViewModel>().SingleInstance();
            _builder.RegisterType<DecisionsViewModel>().SingleInstance();
            _builder.RegisterType<DecisionDetailViewModel>().SingleInstance();
            _builder.RegisterType<MeetingListViewModel>().SingleInstance();
            _builder.RegisterType<SearchListViewModel>().SingleInstance();
            _builder.RegisterType<MeetingHistoryViewModel>().SingleInstance();
            _builder.RegisterType<MeetingDetailsViewModel>().SingleInstance();
            _builder.RegisterType<AllOpenTaskViewModel>().SingleInstance();
            _builder.RegisterType<UsersOnGroupViewModel>().SingleInstance();
            _builder.RegisterType<AllAttachmentsViewModel>().SingleInstance();
            _builder.RegisterType<TopicDetailViewModel>().SingleInstance();
            _builder.RegisterType<MeetingTaskDetailsViewModel>().SingleInstance();
            _builder.RegisterType<MeetingDecisionDetailViewModel>().SingleInstance();
            _builder.RegisterType<AccountViewModel>().SingleInstance();
            _builder.RegisterType<LoginPageViewModel>().SingleInstance();
            _builder.RegisterType<PdfViewerViewModel>().ExternallyOwned();
            _builder.RegisterType<ThumbnailListViewModel>().ExternallyOwned();
        }

        public void RegisterType<TInterface, TImplementation>() where TImplementation : TInterface
        {
            _builder.RegisterType<TImplementation>().As<TInterface>();
        }

        /// <summary>
        /// A concrete type, new on every request and disposed by whoever asked for it.
        /// </summary>
        public void RegisterType<T>() where T : class
        {
            _builder.RegisterType<T>().ExternallyOwned();
        }

        /// <summary>
        /// Builds the container and makes DependencyService.Resolve (and renderer creation) go
        /// through it; types it does not know fall back to Forms' own DependencyService.
        /// </summary>
        public void BuildContainer()
        {
            _container = _builder.Build();
            DependencyResolver.ResolveUsing(type => _container.IsRegistered(type) ? _container.Resolve(type) : null);
        }
    }
}
