/*
 * Fetches contacts for the Act add-in in three ways: by company or group id, by email address
 * through an OData-style filter, and by creating a new contact. The async load and add methods go
 * through the injected generated clients, catch and log any exception, and return null when a call
 * fails. The two LoadSelected iterators instead issue a raw HTTP GET with headers taken from the
 * auth bundle and bearer token, then deserialize the JSON themselves. EmailFields caches the
 * database's email field names in _fields, and those names can then be passed as
 * additionalSearchFields to the email lookups.
 */
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;
using Act.Security.Cryptography;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ActOutlookAddIn.Services
{
    public class ContactService : IContactService
    {
        ICompaniesClient _companiesClient;
        ILogSupport _logSupport;
        IApiClient _apiClient;
        IGroupsClient _groupsClient;
        /// <summary>
        /// Cache of email field names filled by EmailFields; it starts null because the constructor
        /// never sets it.
        /// </summary>
        List<string> _fields;
        /// <summary>
        /// Instantiates an instance of the ContactService class
        /// </summary>
        /// <param name="apiClient"></param>
        /// <param name="companiesClient"></param>
        /// <param name="groupsClient"></param>
        /// <param name="logSupport"></param>
        public ContactService(IApiClient apiClient, ICompaniesClient companiesClient, IGroupsClient groupsClient, ILogSupport logSupport)
        {
            _apiClient = apiClient;
            _companiesClient = companiesClient;
            _groupsClient = groupsClient;
            _logSupport = logSupport;
        }

        /// <summary>
        /// Retrieves all the company contacts
        /// </summary>
        /// <param name="companyId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<ICollection<Contact>> LoadCompanyContacts(string companyId, CancellationToken cancellationToken)
        {
            // Stays null if the call throws, so callers must treat null as failure rather than as
            // an empty collection.
            ICollection<Contact> companyContacts = null;
            _logSupport.BeginMethod("LoadCompanyContacts");

            try
            {
                var response = await _companiesClient.ContactsGetAsync(companyId, cancellationToken).ConfigureAwait(false);
                companyContacts = response.Result;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, "LoadCompanyContacts");
            }
            _logSupport.EndMethod("LoadCompanyContacts");
            return companyContacts;
        }

        /// <summary>
        /// As an iterator, nothing here runs until the result is enumerated, so BeginMethod is
        /// logged on the first MoveNext and not at call time.
        /// </summary>
        public IEnumerable<Contact> LoadSelectedCompanyContacts(string companyId)
        {
            _logSupport.BeginMethod("LoadSelectedCompanyContacts");
            // Using the simple HttpClient since there has been a lot of issues using the generated client code for enum serialization.
            using var client = new System.Net.Http.HttpClient();
            // The three headers are only added when a bundle is returned; the bearer token itself
            // comes from the shared API client configuration, not from the bundle.
            var authBundle = Crypto.GetAuthBundle();
            if (authBundle != null)
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _apiClient.Configuration.BearerToken);
                client.DefaultRequestHeaders.Add("Act-Database-Name", authBundle.Database);
                client.DefaultRequestHeaders.Add("Act-Server-Name", authBundle.Host);
            }

            string uri = string.Format("{0}/api/companies/{1}/contacts", authBundle.WebAPIUrl, companyId);
            // Blocks on .Result because an iterator method cannot await; the client and response
            // are disposed when enumeration finishes or the enumerator is disposed.
            using var response = client.GetAsync(uri).Result;

            // A non-success status or empty content yields an empty sequence with no error logged.
            if (response.IsSuccessStatusCode)
            {
                var settings = new JsonSerializerSettings { };
                if (response.Content != null)
                {
                    var headers = Act.Outlook.WebAPI.Repository.HttpHelpers.ExtractHeaders(response);
                    var responseValue = response.Content.ReadAsStringAsync();

                    // Deserialized with default settings; the wrapper built on the next line only
                    // carries the same collection, so iteration is over the parsed list.
                    var contactCollection = JsonConvert.DeserializeObject<ICollection<Contact>>(responseValue.Result, settings);
                    var companyContacts = new ApiResponse<ICollection<Contact>>(response, contactCollection);
                    foreach (var item in companyContacts.Result)
                        yield return item;
                }
            }
            // Reached only if the caller enumerates to the end; stopping early or an exception
            // during enumeration skips this EndMethod entry.
            _logSupport.EndMethod("LoadSelectedCompanyContacts");
        }

        /// <summary>
        /// Retrieves all the group contacts
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<ICollection<Contact>> LoadGroupContacts(string groupId, CancellationToken cancellationToken)
        {
            _logSupport.BeginMethod("LoadGroupContacts");
            ICollection<Contact> groupContacts = null;
            try
            {
                var response = await _groupsClient.ContactsGetAsync(groupId, cancellationToken).ConfigureAwait(false);
                groupContacts = response.Result;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, "LoadGroupContacts");
            }
            _logSupport.EndMethod("LoadGroupContacts");
            return groupContacts;
        }

        /// <summary>
        /// Same flow as LoadSelectedCompanyContacts, differing only in the groups path of the
        /// request URI.
        /// </summary>
        public IEnumerable<Contact> LoadSelectedGroupContacts(string groupId)
        {
            _logSupport.BeginMethod("LoadSelectedGroupContacts");
            // Using the simple HttpClient since there has been a lot of issues using the generated client code for enum serialization.
            using var client = new System.Net.Http.HttpClient();
            var authBundle = Crypto.GetAuthBundle();
            if (authBundle != null)
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", _apiClient.Configuration.BearerToken);
                client.DefaultRequestHeaders.Add("Act-Database-Name", authBundle.Database);
                client.DefaultRequestHeaders.Add("Act-Server-Name", authBundle.Host);
            }

            string uri = string.Format("{0}/api/groups/{1}/contacts", authBundle.WebAPIUrl, groupId);
            using var response = client.GetAsync(uri).Result;

            if (response.IsSuccessStatusCode)
            {
                var settings = new JsonSerializerSettings { };
                if (response.Content != null)
                {
                    var headers = Act.Outlook.WebAPI.Repository.HttpHelpers.ExtractHeaders(response);
                    var payload = response.Content.ReadAsStringAsync();

                    var contactCollection = JsonConvert.DeserializeObject<ICollection<Contact>>(payload.Result, settings);
                    var groupContacts = new ApiResponse<ICollection<Contact>>(response, contactCollection);
                    foreach (var item in groupContacts.Result)
                        yield return item;
                }
            }
            _logSupport.EndMethod("LoadSelectedGroupContacts");
        }

        /// <summary>
        /// Returns the new contact's id, or null if anything throws, including a null result when
        /// reading its Id for the debug log.
        /// </summary>
        public async Task<string> AddContact(Contact contact)
        {
            _logSupport.BeginMethod("AddContact");
            string contactId = null;

            try
            {
                _logSupport.LogDebug(string.Format("{0} {1}",contact.FullName, contact.EmailAddress));
                _logSupport.LogDebug("ContactPostAsync(contact)");
                var response = await _apiClient.ContactsPostAsync(contact).ConfigureAwait(false);
                _logSupport.LogDebug(string.Format("AddContact @ contactResponse.StatusCode {0} - Id {1}", response.StatusCode, response.Result.Id));

                contactId = response.Result.Id;
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, "AddContact");
            }
            _logSupport.EndMethod("AddContact");
            return contactId;
        }
        
        /// <summary>
        /// Queries the database for the contact identified by the supplied email address, 
        /// or the optional list of email fields.
        /// </summary>
        /// <param name="emailAddress"></param>
        /// <param name="additionalSearchFields"></param>
        /// <returns></returns>
        public async Task<List<Contact>> GetContactFromEmail(string emailAddress, List<string> additionalSearchFields)
        {

            Act.Outlook.WebAPI.QueryOptions options = new Act.Outlook.WebAPI.QueryOptions();
            List<string> queryParts = new List<string>();
            string filterValue = emailAddress.ToLower().Replace("'", "''");

            // With no extra fields, only the emailaddress field is compared.
            if (additionalSearchFields == null || additionalSearchFields.Count == 0)
            {
                options.Filter = string.Format("tolower(emailaddress) eq '{0}'", filterValue);
            }
            else
            {
                _logSupport.LogDebug(string.Format("Multiple Email fields searched = {0}", string.Join(",", additionalSearchFields)));
                foreach (string field in additionalSearchFields)
                {
                    queryParts.Add(string.Format("tolower({0}) eq '{1}'", field, filterValue));
                }
                options.Filter = string.Join(" or ", queryParts);
            }

            // No try/catch here, so a failed request surfaces to the caller as an exception.
            ApiResponse<ICollection<Contact>> response = await _apiClient.ContactsGetAsync(options, default(CancellationToken));
            // Both a non-OK status and an empty result give null, never an empty list.
            if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Result.Count > 0)
            {
                return response.Result.ToList();
            }
            return null;
        }

        /// <summary>
        /// Searches one address at a time, in order, and concatenates the matches, so a contact
        /// matched by two of the addresses appears twice; the result is empty, never null, when
        /// nothing is found.
        /// </summary>
        public async Task<List<Contact>> GetContactsFromEmail(List<string> contactEmails, List<string> additionalSearchFields)
        {
            List<Contact> contacts = new List<Contact>();
            foreach (var email in contactEmails) {
                var searchedContacts = await GetContactFromEmail(email, additionalSearchFields);
                if (searchedContacts != null && searchedContacts.Count > 0 ) contacts.AddRange(searchedContacts);
            }
            return contacts;
        }

        public async Task<List<string>> EmailFields()
        {
            // Only a non-empty list counts as cached, so an empty result from a previous call
            // causes the metadata to be fetched again.
            if (_fields != null && _fields.Count > 0) return _fields;
            // The metadata client is resolved from the service container on each uncached call
            // instead of being injected like the other clients.
            IMetadataClient client = ServiceContainer.Current.Get<IMetadataClient>();
            var dbFields = await client.GetContactEmailFields(AddinAPIHelper.CancellationToken);
            // On a non-OK status _fields is left unchanged, so the method returns null if nothing
            // was ever cached.
            if (dbFields.StatusCode == System.Net.HttpStatusCode.OK) {
                _fields = dbFields.Result.Select(f => f.name).ToList();
            }
            return _fields;
        }

    }
}
