/*
 * Turns the Web API's sign-in and its /api collections (contacts, users, groups, companies,
 * preferences, histories, activities and their types) into async methods of one line each. Every
 * method picks the verb and path, escapes any id into a single path segment and appends query
 * options where given. It then returns whatever ApiResponse the inherited SendAsync gives back.
 * Only the token call builds its request itself, from the user and password in the shared
 * configuration that Configuration exposes.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Sign-in and the Web API's collections under /api.
    /// </summary>
    public class ApiClient : WebApiClientBase, IApiClient
    {
        /// <summary>
        /// One PATCH method object, made from the verb's name and shared by all instances for
        /// ContactsPatchAsync.
        /// </summary>
        private static readonly HttpMethod Patch = new HttpMethod("PATCH");

        #region CONSTRUCTOR

        public ApiClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }

        #endregion CONSTRUCTOR

        #region PUBLIC PROPERTIES

        /// <summary>
        /// A plain flag that this class never reads or sets; the sign-in path sets it after a 200
        /// from RefreshAuthenticationTokenAsync.
        /// </summary>
        public bool Connected { get; set; }

        public ActWebApiConfiguration Configuration
        {
            get { return _configuration; }
        }

        #endregion PUBLIC PROPERTIES

        #region IApiClient Methods

        /// <summary>
        /// POST /authorize with the saved user and password as Basic credentials. Any status comes
        /// back; Result is the token on 200 and null otherwise.
        /// </summary>
        public Task<ApiResponse<string>> RefreshAuthenticationTokenAsync()
        {
            // Built by hand rather than through SendAsync, so the Basic header can be set before
            // sending.
            var request = CreateRequest(HttpMethod.Post, "/authorize");
            // User and password are joined with a colon and Base64-encoded: user ann with password
            // pw gives YW5uOnB3.
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(_configuration.User + ":" + _configuration.Password));
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            return SendRequestAsync<string>(request);
        }

        public Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(QueryOptions options, CancellationToken cancellationToken)
        {
            // A null options object adds nothing, since null concatenates as an empty string, so
            // the path stays /api/contacts.
            return SendAsync<ICollection<Contact>>(HttpMethod.Get, "/api/contacts" + options?.ToQueryString(), null, cancellationToken);
        }

        public Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact)
        {
            return SendAsync<Contact>(HttpMethod.Post, "/api/contacts", contact);
        }

        public Task<ApiResponse<Contact>> ContactsPatchAsync(string id, Contact contact)
        {
            // EscapeDataString keeps the id one path segment (a/b becomes a%2Fb) and throws on a
            // null id.
            return SendAsync<Contact>(Patch, "/api/contacts/" + Uri.EscapeDataString(id), contact);
        }

        public Task<ApiResponse<object>> ContactsDeleteAsync(string id)
        {
            return SendAsync<object>(HttpMethod.Delete, "/api/contacts/" + Uri.EscapeDataString(id));
        }

        public Task<ApiResponse<ICollection<UserInfo>>> UsersGetAsync()
        {
            // Takes no token, so callers cannot cancel it, unlike the contacts and groups lookups.
            return SendAsync<ICollection<UserInfo>>(HttpMethod.Get, "/api/users");
        }

        public Task<ApiResponse<ICollection<Group>>> GroupsGetAsync(CancellationToken cancellationToken)
        {
            return SendAsync<ICollection<Group>>(HttpMethod.Get, "/api/groups", null, cancellationToken);
        }

        public Task<ApiResponse<ICollection<Company>>> CompaniesGetAsync()
        {
            return SendAsync<ICollection<Company>>(HttpMethod.Get, "/api/companies");
        }

        public Task<ApiResponse<ICollection<Preference>>> PreferencesGetAsync(QueryOptions options)
        {
            return SendAsync<ICollection<Preference>>(HttpMethod.Get, "/api/preferences" + options?.ToQueryString());
        }

        public Task<ApiResponse<Preference>> PreferencesPostAsync(Preference preference)
        {
            return SendAsync<Preference>(HttpMethod.Post, "/api/preferences", preference);
        }

        public Task<ApiResponse<Preference>> PreferencesPutAsync(string id, Preference preference)
        {
            return SendAsync<Preference>(HttpMethod.Put, "/api/preferences/" + Uri.EscapeDataString(id), preference);
        }

        public Task<ApiResponse<History>> HistoryPostAsync(History history)
        {
            return SendAsync<History>(HttpMethod.Post, "/api/histories", history);
        }

        public Task<ApiResponse<ActivityOccurrence>> ActivitiesPostAsync(ActivityOccurrence activity)
        {
            return SendAsync<ActivityOccurrence>(HttpMethod.Post, "/api/activities", activity);
        }

        public Task<ApiResponse<ActivityOccurrence>> ActivitiesPutAsync(string id, ActivityOccurrence activity)
        {
            return SendAsync<ActivityOccurrence>(HttpMethod.Put, "/api/activities/" + Uri.EscapeDataString(id), activity);
        }

        /// <summary>
        /// GET /api/activities?$filter=externalId eq '...'.
        /// </summary>
        public Task<ApiResponse<ActivityOccurrence[]>> ActivityGetByGlobalIdAsync(string globalId)
        {
            // OData.Quote quotes the global id before it goes into the filter. The result is an
            // array because the filter may match any number of activities.
            var options = new QueryOptions { Filter = "externalId eq " + OData.Quote(globalId) };
            return SendAsync<ActivityOccurrence[]>(HttpMethod.Get, "/api/activities" + options.ToQueryString());
        }

        public Task<ApiResponse<ICollection<HistoryType2>>> HistoryTypesGetAsync()
        {
            return SendAsync<ICollection<HistoryType2>>(HttpMethod.Get, "/api/historytypes");
        }

        public Task<ApiResponse<ICollection<ActivityType>>> ActivityTypesGetAsync()
        {
            return SendAsync<ICollection<ActivityType>>(HttpMethod.Get, "/api/activitytypes");
        }

        #endregion IApiClient Methods
    }
}
