/*
 * Keeps one process-wide map from a type to a single registered instance, created on the first
 * read of Current with a LogSupport already registered. Startup builds the Web API clients from
 * the configuration and then the services on top of them, registering each under its interface.
 * Services receive their dependencies through constructors, so clients must be registered before
 * the services that take them, and the preference service before the activity service. Callers
 * then fetch instances with Get.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Repository;
using System;
using System.Collections.Generic;

namespace ActOutlookAddIn.Services
{
    public class ServiceContainer
    {
        static private ServiceContainer _instance;
        private Dictionary<Type, object> _service = new Dictionary<Type, object>();

        static public ServiceContainer Current
        {
            // The container is built on the first read of Current, and its constructor registers
            // ILogSupport before anything else can.
            get => _instance ?? (_instance = new ServiceContainer());
        }

        private ServiceContainer()
        {
            this.RegisterInstance<ILogSupport>(new LogSupport());
        }

        public T RegisterInstance<T>(object instance) where T : class
        {
            // Dictionary.Add throws if T is already registered, so Startup can succeed only once
            // per process; a second call fails at INotificationService, since the container
            // persists.
            this._service.Add(typeof(T), instance);
            // The instance is stored even when it does not implement T, in which case this returns
            // null.
            return instance as T;
        }

        public bool ServiceExists<T>()
        {
            return this._service.ContainsKey(typeof(T));
        }

        public T Get<T>() where T : class
        {
            // Returns null when T is not registered or the stored object is not a T.
            return this.ServiceExists<T>() ? this._service[typeof(T)] as T : null;
        }

        static public void Startup(ActWebApiConfiguration configuration)
        {
            var container = ServiceContainer.Current;


            // Dependency injection of ActWebAPIClient dependencies.
            var logSupport = container.Get<ILogSupport>();
            container.RegisterInstance<INotificationService>(new NotificationService());

            // RegisterInstance hands back the stored instance cast to its interface, which lets it
            // be passed straight into the services below.
            var locApiClient        = container.RegisterInstance<IApiClient>(new ApiClient(configuration, logSupport));
            var locCompaniesClient  = container.RegisterInstance<ICompaniesClient>(new CompaniesClient(configuration, logSupport));
            var locGroupsClient     = container.RegisterInstance<IGroupsClient>(new GroupsClient(configuration, logSupport));
            var locAttachmentClient = container.RegisterInstance<IAttachmentsClient>(new AttachmentsClient(configuration, logSupport));
            var locContactsClient   = container.RegisterInstance<IContactsClient>(new ContactsClient(configuration, logSupport));
            var locMetadataClient   = container.RegisterInstance<Act.Outlook.WebAPI.Repository.IMetadataClient>(new MetadataClient(configuration, logSupport));

            // Registered before ActivityService because that service takes it as a constructor
            // argument.
            var locPreferenceService    = container.RegisterInstance<IPreferenceService>(new PreferenceService(locApiClient, logSupport));
            var locActivityService      = container.RegisterInstance<IActivityService>(new ActivityService(locApiClient, locAttachmentClient, locPreferenceService, logSupport));
            var locCompanyService       = container.RegisterInstance<ICompanyService>(new CompanyService(locApiClient, logSupport));
            var locContactService       = container.RegisterInstance<IContactService>(new ContactService(locApiClient, locCompaniesClient, locGroupsClient, logSupport));
            var locUserService          = container.RegisterInstance<IUserService>(new UserService(locApiClient, logSupport));
            // GroupService receives only the shared API client and logger.
            var locGroupService         = container.RegisterInstance<IGroupService>(new GroupService(locApiClient, logSupport));
        }
    }
}
