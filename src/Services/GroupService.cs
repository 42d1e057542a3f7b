using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;

namespace ActOutlookAddIn.Services
{
    /// <summary>
    /// Holds the groups returned by the Web API. Groups starts as an empty list.
    /// </summary>
    public class GroupService : IGroupService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;

        public List<Group> Groups { get; set; } = new List<Group>();

        public GroupService(IApiClient client, ILogSupport logSupport)
        {
            _apiClient = client;
            _logSupport = logSupport;
        }

        /// <summary>
        /// Loads and stores all visible groups.
        /// </summary>
        /// <returns>False if Web API call failed. True if successfully loaded.</returns>
        public async Task<bool> LoadGroups(CancellationToken token)
        {
            bool success = false;  // Assume failure
            _logSupport.BeginMethod(nameof(LoadGroups));
            try
            {
                // Make Web API Call
                var response = await _apiClient.GroupsGetAsync(token);

                // Save off the results.
                Groups = response.Result.ToList();
                success = true;     // Result of Web API call was successful if there was no exception, and we are here.
            }
            catch (Exception ex)
            {
                // All exceptions are logged and reported as false, including cancellation through
                // the token; none are rethrown.
                _logSupport.LogError(ex, nameof(LoadGroups));
            }
            _logSupport.EndMethod(nameof(LoadGroups));
            return success;
        }
    }
}
