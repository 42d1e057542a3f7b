/*
 * Fetches the contacts of one group with GET /api/groups/{id}/contacts through the inherited
 * SendAsync, escaping the id into one path segment.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Act.Outlook.WebAPI.Contracts;

namespace Act.Outlook.WebAPI.Repository
{
    /// <summary>
    /// The members of groups, under /api/groups.
    /// </summary>
    public class GroupsClient : WebApiClientBase, IGroupsClient
    {
        public GroupsClient(ActWebApiConfiguration configuration, ILogSupport logSupport)
            : base(configuration, logSupport)
        {
        }

        /// <summary>
        /// The token may be left out, giving one that never cancels; a null groupId throws in
        /// EscapeDataString.
        /// </summary>
        public Task<ApiResponse<ICollection<Contact>>> ContactsGetAsync(string groupId, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<ICollection<Contact>>(HttpMethod.Get, "/api/groups/" + Uri.EscapeDataString(groupId) + "/contacts", null, cancellationToken);
        }
    }
}
