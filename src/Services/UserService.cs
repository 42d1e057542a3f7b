/*
 * Loads every user from the Web API, then picks the current user by comparing each Username with
 * the "user" value under the current user's registry key, ignoring case under the current culture.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Act.Outlook.WebAPI;
using Act.Outlook.WebAPI.Contracts;
using Act.Outlook.WebAPI.Repository;

namespace ActOutlookAddIn.Services
{
    public class UserService : IUserService
    {
        private readonly ILogSupport _logSupport;
        private readonly IApiClient _apiClient;

        public List<UserInfo> UserInfos { get; private set; } = new List<UserInfo>();
        public UserInfo CurrentUserInfo { get; private set; } = new UserInfo();

        public UserService(IApiClient apiClient, ILogSupport log)
        {
            _apiClient = apiClient;
            _logSupport = log;
        }

        public async Task<bool> LoadUserInfos()
        {
            var success = false;  // Assume failure
            _logSupport.BeginMethod(nameof(LoadUserInfos));

            try
            {
                // Make Web API Call
                var response = await _apiClient.UsersGetAsync().ConfigureAwait(false);

                // Save off the results
                UserInfos = response.Result.ToList();
                success = true;     // Result of Web API call was successful if there was no exception, and we are here.
            }
            catch (Exception ex)
            {
                _logSupport.LogError(ex, nameof(LoadUserInfos));
            }

            // Runs even when the load failed, in which case it searches the previous list, empty
            // before any successful load.
            var currentUserName = Utilities.HKCUSOFTWARE_KeyValue(@"ACT\APFWOutlookAddressBooks\1", "user");
            // "jsmith" in the registry matches a Username "JSmith"; with no match, Find returns
            // null and CurrentUserInfo becomes null rather than the initial empty UserInfo.
            CurrentUserInfo = UserInfos.Find(ui => string.Equals(ui.Username, currentUserName, System.StringComparison.CurrentCultureIgnoreCase));
            _logSupport.EndMethod(nameof(LoadUserInfos));

            return success;
        }
    }
}
