using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// Sign-in and the Web API's collections. Every call answers with the status code of the
    /// server; Result holds the body of a success.
    /// </summary>
    public interface IApiClient
    {
        /// <summary>
        /// Whether the last sign-in reached the server and was accepted; kept by the add-in.
        /// </summary>
        bool Connected { get; set; }

        ActWebApiConfiguration Configuration { get; }

        /// <summary>
        /// Signs in with the saved user, password and database; Result is the bearer token (200).
        /// </summary>
        Task<ApiResponse<string>> RefreshAuthenticationTokenAsync();

        /// <summary>
        /// One page of the contacts that match the options; Pages is the page count.
        /// </summary>
        Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(QueryOptions options, CancellationToken cancellationToken);

        /// <summary>
        /// Creates the contact (201); Result holds it with its new id.
        /// </summary>
        Task<ApiResponse<Contact>> ContactsPostAsync(Contact contact);

        /// <summary>
        /// Changes the fields of the contact that are set (200); Result is the contact.
        /// </summary>
        Task<ApiResponse<Contact>> ContactsPatchAsync(string id, Contact contact);

        /// <summary>
        /// Deletes the contact (204).
        /// </summary>
        Task<ApiResponse<object>> ContactsDeleteAsync(string id);

        Task<ApiResponse<ICollection<UserInfo>>> UsersGetAsync();

        Task<ApiResponse<ICollection<Group>>> GroupsGetAsync(CancellationToken cancellationToken);

        Task<ApiResponse<ICollection<Company>>> CompaniesGetAsync();

        /// <summary>
        /// The signed-in user's preferences; options may be null.
        /// </summary>
        Task<ApiResponse<ICollection<Preference>>> PreferencesGetAsync(QueryOptions options);

        Task<ApiResponse<Preference>> PreferencesPostAsync(Preference preference);

        Task<ApiResponse<Preference>> PreferencesPutAsync(string id, Preference preference);

        /// <summary>
        /// Creates the history (201); Result holds it with its new id.
        /// </summary>
        Task<ApiResponse<History>> HistoryPostAsync(History history);

        Task<ApiResponse<ActivityOccurrence>> ActivitiesPostAsync(ActivityOccurrence activity);

        Task<ApiResponse<ActivityOccurrence>> ActivitiesPutAsync(string id, ActivityOccurrence activity);

        /// <summary>
        /// The activities whose ExternalId is the Outlook appointment's global id (none, or more).
        /// </summary>
        Task<ApiResponse<ActivityOccurrence[]>> ActivityGetByGlobalIdAsync(string globalId);

        Task<ApiResponse<ICollection<HistoryType2>>> HistoryTypesGetAsync();

        Task<ApiResponse<ICollection<ActivityType>>> ActivityTypesGetAsync();
    }
}
